using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The fill style animation of an element. Its creators keep the value; none of them writes it into the element yet.
    /// </summary>
    sealed class AnimatedFilledElementCreatorHelper : IAnimatedFilledElementCreator
    {
        private string _fillAttributesExpression;
        private bool _fillAttributesExpressionSet;

        public string FillAttributesExpression
        {
            get { return _fillAttributesExpression; }
            set
            {
                _fillAttributesExpressionSet = true;
                _fillAttributesExpression = value;
            }
        }
    }
}
