/*
 * Collects two state expressions, one for hiding an element and one for switching its inputs off,
 * and writes them into a GenericVisualElem through
 * AbstractVisualElemCreator.SetVisualElementMember when SetVisualElementMembers is called. The
 * properties may be set in any order before that call. Only the assigned ones are written, so the
 * element keeps its own values for the rest.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The state animation of an element: the variables that hide it and that switch its inputs off.
    /// </summary>
    sealed class AnimatedElementCreatorHelper : IAnimatedElementCreator
    {
        /// <summary>
        /// The expression text. A setter may store null, and that value is still passed on, because
        /// the flag below records the assignment.
        /// </summary>
        private string _invisibleExpression;
        private bool _invisibleExpressionSet;
        private string _deactivateInputsExpression;
        private bool _deactivateInputsExpressionSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // The flag decides each write, not a null check, so an assigned null or empty string
            // still reaches SetVisualElementMember.
            if (_invisibleExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pStateVariables..State.bInvisible", _invisibleExpression);
            if (_deactivateInputsExpressionSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_pStateVariables..State.bInputDeactivated", _deactivateInputsExpression);
        }

        public string InvisibleExpression
        {
            get { return _invisibleExpression; }
            set
            {
                _invisibleExpressionSet = true;
                _invisibleExpression = value;
            }
        }

        public string DeactivateInputsExpression
        {
            get { return _deactivateInputsExpression; }
            set
            {
                _deactivateInputsExpressionSet = true;
                _deactivateInputsExpression = value;
            }
        }
    }
}
