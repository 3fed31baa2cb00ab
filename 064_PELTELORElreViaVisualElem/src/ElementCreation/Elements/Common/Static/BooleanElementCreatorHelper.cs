/*
 * Holds the shared settings for simple bound elements: the bound variable, the invisible setting,
 * the tooltip and the rectangle. Setters store the value and raise a flag, and the owning creator
 * calls SetVisualElementMembers during creation, so only assigned settings are written.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    sealed class BooleanElementCreatorHelper : IBooleanElementCreator
    {
        /// <summary>
        /// variablePath is the member that Variable is written to, so each owning creator decides
        /// where the variable goes.
        /// </summary>
        public BooleanElementCreatorHelper(string variablePath)
        {
            _variablePath = variablePath;
        }


        private string _variablePath;
        /// <summary>
        /// Each flag records that its setter ran, and the flag rather than the value decides
        /// whether anything is written, so a default Rectangle that was set explicitly is still
        /// written.
        /// </summary>
        private bool _bVariableSet;
        private bool _bInvisibleSet;
        private bool _bTooltipSet;
        private bool _bPositionSet;

        private string _variable;
        private string _invisible;
        private string _tooltip;
        private System.Drawing.Rectangle _position;

        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // A flag set together with a null string still writes nothing, because
            // SetVisualElementMember ignores null.
            if (_bVariableSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _variablePath, _variable);
            }
            if (_bInvisibleSet)
            {
                // Invisible and Tooltip go to fixed paths regardless of the constructor argument.
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pStateVariables..State.bInvisible", _invisible);
            }
            if (_bTooltipSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticTexts.pstToolTip", _tooltip);
            }
            // Position is split over four members; for example, Rectangle(10, 20, 100, 30) writes
            // iX 10, iY 20, iWidth 100 and iHeight 30.
            if (_bPositionSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
            }
        }

        #region IBooleanElementCreator Members
        public string Variable
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bVariableSet = true;
                _variable = value;
            }
        }

        public string Invisible
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bInvisibleSet = true;
                _invisible = value;
            }
        }

        public string Tooltip
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bTooltipSet = true;
                _tooltip = value;
            }
        }

        public System.Drawing.Rectangle Position
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bPositionSet = true;
                _position = value;
            }
        }
        #endregion
    }
}
