/*
 * Holds eight movement expressions as strings, each with a flag that records whether its property
 * was ever assigned. They are absolute X, Y, rotation and scaling, plus the X and Y of the
 * top-left and bottom-right corners for relative movement. Each getter returns the stored string,
 * which is null until it is set. Callers read the values back through the getters.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation
{
    /// <summary>
    /// The movement animation of an element (absolute move, rotation, scaling and relative corner moves from variables). Its creators keep the values; none of them writes them into the element yet.
    /// </summary>
    sealed class AnimatedRectangularElementCreatorHelper : IAnimatedRectangularElementCreator
    {
        /// <summary>
        /// Each expression is paired with the Set flag that follows it. The property setter updates
        /// both together, turning the flag true before it stores the value.
        /// </summary>
        private string _absoluteMovementX;
        private bool _absoluteMovementXSet;
        private string _absoluteMovementY;
        private bool _absoluteMovementYSet;
        private string _absoluteMovementRotation;
        private bool _absoluteMovementRotationSet;
        private string _absoluteMovementScaling;
        private bool _absoluteMovementScalingSet;
        /// <summary>
        /// The relative fields keep each corner coordinate as its own expression, so any one of
        /// them can be set without the others.
        /// </summary>
        private string _relativeMovementTopLeftX;
        private bool _relativeMovementTopLeftXSet;
        private string _relativeMovementTopLeftY;
        private bool _relativeMovementTopLeftYSet;
        private string _relativeMovementBottomRightX;
        private bool _relativeMovementBottomRightXSet;
        private string _relativeMovementBottomRightY;
        private bool _relativeMovementBottomRightYSet;

        /// <summary>
        /// Assigning any value, null included, marks the X expression as set. The flag stays true
        /// from then on, because no member clears it.
        /// </summary>
        public string AbsoluteMovementX
        {
            get { return _absoluteMovementX; }
            set
            {
                _absoluteMovementXSet = true;
                _absoluteMovementX = value;
            }
        }

        public string AbsoluteMovementY
        {
            get { return _absoluteMovementY; }
            set
            {
                _absoluteMovementYSet = true;
                _absoluteMovementY = value;
            }
        }

        /// <summary>
        /// Rotation and scaling are stored like the coordinates, as expression text rather than
        /// numbers, so no range or format is checked here.
        /// </summary>
        public string AbsoluteMovementRotation
        {
            get { return _absoluteMovementRotation; }
            set
            {
                _absoluteMovementRotationSet = true;
                _absoluteMovementRotation = value;
            }
        }

        public string AbsoluteMovementScaling
        {
            get { return _absoluteMovementScaling; }
            set
            {
                _absoluteMovementScalingSet = true;
                _absoluteMovementScaling = value;
            }
        }

        public string RelativeMovementTopLeftX
        {
            get { return _relativeMovementTopLeftX; }
            set
            {
                _relativeMovementTopLeftXSet = true;
                _relativeMovementTopLeftX = value;
            }
        }

        public string RelativeMovementTopLeftY
        {
            get { return _relativeMovementTopLeftY; }
            set
            {
                _relativeMovementTopLeftYSet = true;
                _relativeMovementTopLeftY = value;
            }
        }

        public string RelativeMovementBottomRightX
        {
            get { return _relativeMovementBottomRightX; }
            set
            {
                _relativeMovementBottomRightXSet = true;
                _relativeMovementBottomRightX = value;
            }
        }

        public string RelativeMovementBottomRightY
        {
            get { return _relativeMovementBottomRightY; }
            set
            {
                _relativeMovementBottomRightYSet = true;
                _relativeMovementBottomRightY = value;
            }
        }
    }
}
