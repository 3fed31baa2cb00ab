using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    /// <summary>
    /// How an image is fitted into the element, under the member path its creator gives; the extended kind is written when set, else the plain one.
    /// </summary>
    sealed class ScalingElementCreatorHelper
    {
        private string _stScaleTypePath;

        public ScalingElementCreatorHelper(string stScaleTypePath)
        {
            _stScaleTypePath = stScaleTypePath;
        }

        private VisuEnumIsotropicType _scaleType;
        private bool _scaleTypeSet;
        private VisuEnumIsotropicTypeExtended _scaleTypeExtended;
        private bool _scaleTypeExtendedSet;

        /// <summary>
        /// Writes only what was set.
        /// </summary>
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (_scaleTypeExtendedSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stScaleTypePath, _scaleTypeExtended.ToString());
            else if (_scaleTypeSet)
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, _stScaleTypePath, _scaleType.ToString());
        }

        public VisuEnumIsotropicType ScaleType
        {
            get { return _scaleType; }
            set
            {
                _scaleTypeSet = true;
                _scaleType = value;
            }
        }

        public VisuEnumIsotropicTypeExtended ScaleTypeExtended
        {
            get { return _scaleTypeExtended; }
            set
            {
                _scaleTypeExtendedSet = true;
                _scaleTypeExtended = value;
            }
        }
    }
}
