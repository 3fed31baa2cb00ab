using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The bitmap animation of an element (the image id from a variable). Its creator keeps the value; it does not write it into the element yet.
    /// </summary>
    sealed class AnimatedBitmapElementCreatorHelper
    {
        private string _bitmapIDExpression;
        private bool _bitmapIDExpressionSet;

        public string BitmapIDExpression
        {
            get { return _bitmapIDExpression; }
            set
            {
                _bitmapIDExpressionSet = true;
                _bitmapIDExpression = value;
            }
        }
    }
}
