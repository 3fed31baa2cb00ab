using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// The image of an element (its id in an image pool), under the member path its creator gives.
    /// </summary>
    sealed class BitmapElementCreatorHelper
    {
        private string _stBitmapIDPath;

        public BitmapElementCreatorHelper(string stBitmapIDPath)
        {
            _stBitmapIDPath = stBitmapIDPath;
        }

        private string _bitmapID;
        private bool _bitmapIDSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (_bitmapIDSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stBitmapIDPath, _bitmapID);
        }

        public string BitmapID
        {
            get { return _bitmapID; }
            set
            {
                _bitmapIDSet = true;
                _bitmapID = value;
            }
        }
    }
}
