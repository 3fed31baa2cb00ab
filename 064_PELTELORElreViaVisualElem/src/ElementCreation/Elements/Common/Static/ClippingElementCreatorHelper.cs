/*
 * Holds two switches, content clipping and frame drawing, and writes the assigned ones into a
 * GenericVisualElem under member paths the creator supplies to the constructor.
 */
using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// Whether an element clips its content and draws its frame, under the member paths its creator gives.
    /// </summary>
    sealed class ClippingElementCreatorHelper
    {
        /// <summary>
        /// The paths are stored unchecked, so each creator decides which element members the two
        /// flags are written to.
        /// </summary>
        private string _stClippingPath;
        private string _stShowFramePath;

        public ClippingElementCreatorHelper(string stClippingPath, string stShowFramePath)
        {
            _stClippingPath = stClippingPath;
            _stShowFramePath = stShowFramePath;
        }

        private bool _clipping;
        private bool _clippingSet;
        private bool _showFrame;
        private bool _showFrameSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            // The Set flags matter because false is also the default. Without them, an explicit
            // Clipping = false could not be told apart from no assignment, and only an assigned
            // false is written.
            if (_clippingSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stClippingPath, _clipping);
            if (_showFrameSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stShowFramePath, _showFrame);
        }

        public bool Clipping
        {
            get { return _clipping; }
            set
            {
                _clippingSet = true;
                _clipping = value;
            }
        }

        public bool ShowFrame
        {
            get { return _showFrame; }
            set
            {
                _showFrameSet = true;
                _showFrame = value;
            }
        }
    }
}
