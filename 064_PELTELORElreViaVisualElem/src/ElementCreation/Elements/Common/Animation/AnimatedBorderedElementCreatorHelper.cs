/*
 * Holds four frame-animation expressions, each with a paired flag that its setter raises. No
 * member lowers a flag again. A flag is raised even when the value set is null or empty.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The frame animation of an element (frame colours, line width and style from variables). Its creators keep the values; none of them writes them into the element yet.
    /// </summary>
    sealed class AnimatedBorderedElementCreatorHelper : IAnimatedBorderedElementCreator
    {
        /// <summary>
        /// Each string field pairs with the bool below it; the bool starts false and only the
        /// matching setter turns it true.
        /// </summary>
        private string _frameColorExpression;
        private bool _frameColorExpressionSet;
        private string _frameColorAlarmExpression;
        private bool _frameColorAlarmExpressionSet;
        private string _lineWidthExpression;
        private bool _lineWidthExpressionSet;
        private string _frameAttributesExpression;
        private bool _frameAttributesExpressionSet;

        public string FrameColorExpression
        {
            get { return _frameColorExpression; }
            set
            {
                // The flag records that a set happened, not which value: setting null still raises
                // it, while the getter returns null both then and when nothing was set.
                _frameColorExpressionSet = true;
                _frameColorExpression = value;
            }
        }

        public string FrameColorAlarmExpression
        {
            get { return _frameColorAlarmExpression; }
            set
            {
                _frameColorAlarmExpressionSet = true;
                _frameColorAlarmExpression = value;
            }
        }

        public string LineWidthExpression
        {
            get { return _lineWidthExpression; }
            set
            {
                _lineWidthExpressionSet = true;
                _lineWidthExpression = value;
            }
        }

        public string FrameAttributesExpression
        {
            get { return _frameAttributesExpression; }
            set
            {
                _frameAttributesExpressionSet = true;
                _frameAttributesExpression = value;
            }
        }
    }
}
