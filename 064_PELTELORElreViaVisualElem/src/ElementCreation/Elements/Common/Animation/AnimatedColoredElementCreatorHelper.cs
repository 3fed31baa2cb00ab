/*
 * Collects three expressions for an element's colour variables and writes them into a
 * GenericVisualElem. Each setter raises a flag beside its value, and SetVisualElementMembers
 * writes only the members whose flag is up. That call may therefore follow any subset of the
 * setters, and members never set are left untouched on the element.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The colour animation of an element: the variables for the fill colours and the one that toggles to the alarm colours.
    /// </summary>
    sealed class AnimatedColoredElementCreatorHelper : IAnimatedColoredElementCreator
    {
        /// <summary>
        /// Flags start false; only the setters raise them and nothing lowers them, so a helper
        /// reused across elements keeps writing its earlier values.
        /// </summary>
        private string _colorExpression;
        private bool _colorExpressionSet;
        private string _colorAlarmExpression;
        private bool _colorAlarmExpressionSet;
        private string _toggleColorExpression;
        private bool _toggleColorExpressionSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Tested on the flag, not on null: a ColorExpression set to null is still written,
            // passed as null to SetVisualElementMember.
            if (_colorExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pColorVariables..ColorVars.NormalColors.dwFillColor", _colorExpression);
            if (_colorAlarmExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pColorVariables..ColorVars.AlarmColors.dwFillColor", _colorAlarmExpression);
            // Normal and alarm fill colours go to sibling paths under ColorVars, while ToggleColor
            // sits directly under m_pColorVariables.
            if (_toggleColorExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pColorVariables..ToggleColor", _toggleColorExpression);
        }

        public string ColorExpression
        {
            get { return _colorExpression; }
            set
            {
                // Raising the flag here is what makes SetVisualElementMembers write this member;
                // assigning the field directly would leave it unwritten.
                _colorExpressionSet = true;
                _colorExpression = value;
            }
        }

        public string ColorAlarmExpression
        {
            get { return _colorAlarmExpression; }
            set
            {
                _colorAlarmExpressionSet = true;
                _colorAlarmExpression = value;
            }
        }

        public string ToggleColorExpression
        {
            get { return _toggleColorExpression; }
            set
            {
                _toggleColorExpressionSet = true;
                _toggleColorExpression = value;
            }
        }
    }
}
