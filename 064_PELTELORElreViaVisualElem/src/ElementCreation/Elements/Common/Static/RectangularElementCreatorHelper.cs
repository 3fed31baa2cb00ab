/*
 * Stores an element's bounds and rotation centre, and on SetVisualElementMembers writes the
 * assigned ones as separate integer members of a GenericVisualElem.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// The position of an element and its centre (the point it turns about).
    /// </summary>
    sealed class RectangularElementCreatorHelper : IRectangularElementCreator
    {
        /// <summary>
        /// Rectangle and Point are structs, so both start as zero values. The flags tell an
        /// assigned zero apart from no assignment.
        /// </summary>
        private Rectangle _position;
        private bool _positionSet;
        private Point _center;
        private bool _centerSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // Position is split into four members: X, Y, Width and Height. For example,
            // Rectangle(10, 20, 100, 50) writes m_StaticPosition.iX 10, iY 20, iWidth 100 and
            // iHeight 50.
            if (_positionSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
            }
            // The centre is written as its own two members and is not derived from Position, so it
            // must be set separately.
            if (_centerSet)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticCenter.iX", _center.X);
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_StaticCenter.iY", _center.Y);
            }
        }

        public Rectangle Position
        {
            get { return _position; }
            set
            {
                _positionSet = true;
                _position = value;
            }
        }

        public Point Center
        {
            get { return _center; }
            set
            {
                _centerSet = true;
                _center = value;
            }
        }
    }
}
