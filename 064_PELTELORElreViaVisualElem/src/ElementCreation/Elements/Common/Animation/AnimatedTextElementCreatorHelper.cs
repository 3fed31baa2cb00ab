/*
 * Gathers up to ten expressions that drive an element's text: the variables shown in text and
 * tooltip, the text list with its text and tooltip indexes, and five font properties. Callers
 * assign any subset of the string properties, and each setter records the assignment in a matching
 * flag. SetVisualElementMembers then checks the flags in a fixed order. It passes each assigned
 * value, with its member path, to AbstractVisualElemCreator.SetVisualElementMember and leaves
 * unassigned members of the GenericVisualElem untouched.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The text animation of an element: the variables shown in the text and tooltip, the text list with its indexes and the font properties taken from variables.
    /// </summary>
    sealed class AnimatedTextElementCreatorHelper : IAnimatedTextElementCreator
    {
        /// <summary>
        /// The text and tooltip variable expressions go to the m_pTextChanges members, separate
        /// from the text list entries further down.
        /// </summary>
        private string _textVariableExpression;
        private bool _textVariableExpressionSet;
        private string _tooltipVariableExpression;
        private bool _tooltipVariableExpressionSet;
        /// <summary>
        /// The text list and both indexes are written under m_pDynamicText. An index is kept as a
        /// string like every other field here, so no numeric check is made.
        /// </summary>
        private string _textlist;
        private bool _textlistSet;
        private string _textIndex;
        private bool _textIndexSet;
        private string _tooltipIndex;
        private bool _tooltipIndexSet;
        /// <summary>
        /// The five font fields map to members under m_pTextPropChanges..FontProperties: Name,
        /// Height, Flags, Color and CharSet.
        /// </summary>
        private string _fontNameExpression;
        private bool _fontNameExpressionSet;
        private string _fontHeightExpression;
        private bool _fontHeightExpressionSet;
        private string _fontFlagsExpression;
        private bool _fontFlagsExpressionSet;
        private string _fontColorExpression;
        private bool _fontColorExpressionSet;
        private string _charSetExpression;
        private bool _charSetExpressionSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Each of the ten checks is independent. Setting only FontColorExpression writes
            // exactly one member, and the other nine keep the element's values.
            if (_textVariableExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextChanges..pVarText", _textVariableExpression);
            if (_tooltipVariableExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextChanges..pVarTooltip", _tooltipVariableExpression);
            // The text list and its indexes are written separately, so setting TextIndex without
            // Textlist writes only the index member.
            if (_textlistSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pDynamicText..stTextList", _textlist);
            if (_textIndexSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pDynamicText..stTextIndex", _textIndex);
            if (_tooltipIndexSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pDynamicText..stTooltipIndex", _tooltipIndex);
            // The flag alone decides each font write, so an empty FontNameExpression is written as
            // an empty string rather than skipped.
            if (_fontNameExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextPropChanges..FontProperties.Name", _fontNameExpression);
            if (_fontHeightExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextPropChanges..FontProperties.Height", _fontHeightExpression);
            if (_fontFlagsExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextPropChanges..FontProperties.Flags", _fontFlagsExpression);
            if (_fontColorExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextPropChanges..FontProperties.Color", _fontColorExpression);
            if (_charSetExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pTextPropChanges..FontProperties.CharSet", _charSetExpression);
        }

        /// <summary>
        /// Every setter turns its flag on before storing, and nothing turns a flag off again. Once
        /// a property has been assigned, its member is written on every later call of
        /// SetVisualElementMembers.
        /// </summary>
        public string TextVariableExpression
        {
            get { return _textVariableExpression; }
            set
            {
                _textVariableExpressionSet = true;
                _textVariableExpression = value;
            }
        }

        public string TooltipVariableExpression
        {
            get { return _tooltipVariableExpression; }
            set
            {
                _tooltipVariableExpressionSet = true;
                _tooltipVariableExpression = value;
            }
        }

        public string Textlist
        {
            get { return _textlist; }
            set
            {
                _textlistSet = true;
                _textlist = value;
            }
        }

        /// <summary>
        /// TextIndex and TooltipIndex are stored independently, so text and tooltip can be given
        /// different index expressions.
        /// </summary>
        public string TextIndex
        {
            get { return _textIndex; }
            set
            {
                _textIndexSet = true;
                _textIndex = value;
            }
        }

        public string TooltipIndex
        {
            get { return _tooltipIndex; }
            set
            {
                _tooltipIndexSet = true;
                _tooltipIndex = value;
            }
        }

        public string FontNameExpression
        {
            get { return _fontNameExpression; }
            set
            {
                _fontNameExpressionSet = true;
                _fontNameExpression = value;
            }
        }

        public string FontHeightExpression
        {
            get { return _fontHeightExpression; }
            set
            {
                _fontHeightExpressionSet = true;
                _fontHeightExpression = value;
            }
        }

        public string FontFlagsExpression
        {
            get { return _fontFlagsExpression; }
            set
            {
                _fontFlagsExpressionSet = true;
                _fontFlagsExpression = value;
            }
        }

        public string FontColorExpression
        {
            get { return _fontColorExpression; }
            set
            {
                _fontColorExpressionSet = true;
                _fontColorExpression = value;
            }
        }

        public string CharSetExpression
        {
            get { return _charSetExpression; }
            set
            {
                _charSetExpressionSet = true;
                _charSetExpression = value;
            }
        }
    }
}
