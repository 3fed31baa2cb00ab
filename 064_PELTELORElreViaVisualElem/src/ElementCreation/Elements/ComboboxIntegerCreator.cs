/*
 * Collects optional settings for an integer combo box element and writes them onto a new element
 * when the base class's CreateVisualElement calls SetVisualElementMembers. Each setter stores its
 * value and raises a matching flag, so only members that were actually assigned are written; the
 * rest keep the values the element got from initialisation or from the template it was copied
 * from. Variable, Invisible, Tooltip and Position are forwarded to a BooleanElementCreatorHelper.
 * That helper is the only creator yielded to Fill, and its members are applied before this class's
 * own.
 */
using System;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
    sealed class ComboboxIntegerCreator : AbstractVisualElemCreator, IComboboxIntegerCreator
    {
        /// <summary>
        /// The helper is built with the member path that Variable writes to, so for this element
        /// the bound variable lands under m_pVariable..pVarNumber rather than a path fixed inside
        /// the helper.
        /// </summary>
        private BooleanElementCreatorHelper _booleanElementCreatorHelper = new BooleanElementCreatorHelper("m_pVariable..pVarNumber");

        protected override string TypeName
        {
            // Passed as the type name to GenericVisualElem.Init when the base class builds a fresh
            // element rather than copying a template.
            get { return "VisuFbComboboxInteger"; }
        }

        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Helper members are written first; none of its paths overlap the ones below, so the
            // order does not change the result.
            _booleanElementCreatorHelper.SetVisualElementMembers(genericVisualElem);

            // Each block runs only when its setter was called; a string set to null still raises
            // the flag, but SetVisualElementMember skips null, so nothing is written.
            if (_bDeactivateInputsSet)
            {
                SetVisualElementMember(genericVisualElem, "m_pStateVariables..State.bInputDeactivated", _deactivateInputs);
            }
            if (_bImagepoolSet)
            {
                SetVisualElementMember(genericVisualElem, "m_pDynamicImagePool..m_stImagePool", _imagepool);
            }
            if (_bMaximumValueSet)
            {
                SetVisualElementMember(genericVisualElem, "m_iMaxValue", _maximumValue);
            }
            // The start index, the end index and the UseSubrange flag are each written
            // independently and only if set, so a caller may set the range without enabling it.
            if (_bSubrangeEndIndexSet)
            {
                SetVisualElementMember(genericVisualElem, "m_SubRange.iEndIndex", _subrangeEndIndex);
            }
            if (_bSubrangeStartIndexSet)
            {
                SetVisualElementMember(genericVisualElem, "m_SubRange.iStartIndex", _subrangeStartIndex);
            }
            if (_bTextlistSet)
            {
                SetVisualElementMember(genericVisualElem, "m_pDynamicText..stTextList", _textlist);
            }
            if (_bUseSubrangeSet)
            {
                SetVisualElementMember(genericVisualElem, "m_SubRange.bSubRange", _useSubrange);
            }
        }

        #region IComboboxIntegerCreator Members
        public string Textlist
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                // Wraps the name in single quotes only when neither end already has one: Colors
                // becomes 'Colors', both 'Colors' and 'Colors stay as given, and an empty string
                // becomes ''. A null value fails on Length, so callers must pass a string.
                if (value.Length == 0 || (value.Substring(0, 1) != "'" && value.Substring(value.Length - 1, 1) != "'"))
                    _textlist = "'" + value + "'";
                else
                    _textlist = value;
                _bTextlistSet = true;
            }
        }

        public string Imagepool
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _imagepool = value;
                _bImagepoolSet = true;
            }
        }

        public int MaximumValue
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _maximumValue = value;
                _bMaximumValueSet = true;
            }
        }

        public bool UseSubrange
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _useSubrange = value;
                _bUseSubrangeSet = true;
            }
        }

        public int SubrangeStartIndex
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _subrangeStartIndex = value;
                _bSubrangeStartIndexSet = true;
            }
        }

        public int SubrangeEndIndex
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _subrangeEndIndex = value;
                _bSubrangeEndIndexSet = true;
            }
        }

        public string DeactivateInputs
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _deactivateInputs = value;
                _bDeactivateInputsSet = true;
            }
        }

        /// <summary>
        /// Stored values; each one is only used when its matching flag below is true.
        /// </summary>
        private string _textlist;
        private string _imagepool;
        private int _maximumValue;
        private bool _useSubrange;
        private int _subrangeStartIndex;
        private int _subrangeEndIndex;
        private string _deactivateInputs;

        private bool _bTextlistSet;
        private bool _bImagepoolSet;
        private bool _bMaximumValueSet;
        private bool _bUseSubrangeSet;
        private bool _bSubrangeStartIndexSet;
        private bool _bSubrangeEndIndexSet;
        private bool _bDeactivateInputsSet;

        public string Variable
        {
            get
            {
                return _booleanElementCreatorHelper.Variable;
            }
            set
            {
                _booleanElementCreatorHelper.Variable = value;
            }
        }

        public string Invisible
        {
            get
            {
                return _booleanElementCreatorHelper.Invisible;
            }
            set
            {
                _booleanElementCreatorHelper.Invisible = value;
            }
        }

        public string Tooltip
        {
            get
            {
                return _booleanElementCreatorHelper.Tooltip;
            }
            set
            {
                _booleanElementCreatorHelper.Tooltip = value;
            }
        }

        public System.Drawing.Rectangle Position
        {
            get
            {
                return _booleanElementCreatorHelper.Position;
            }
            set
            {
                _booleanElementCreatorHelper.Position = value;
            }
        }
        #endregion
        #region Underlying members
        override protected System.Collections.Generic.IEnumerable<object> GetUnderlyingCreators()
        {
            yield return _booleanElementCreatorHelper;
        }
        #endregion
    }
}
