/*
 * Holds an optional time resolution and writes its enum name to m_eEnumResolution during creation.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
    sealed class TimeResolutionElementCreator: ITimeResolutionElementCreator
    {
        /// <summary>
        /// -1 marks the resolution as not set; SetVisualElementMembers writes only non-negative
        /// values, so assigning a negative value also counts as unset.
        /// </summary>
        private VisuEnumResolution _resolution = (VisuEnumResolution)(-1);

        #region Internal methods
        internal void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            if (0 <= (int)_resolution)
            {
                AbstractVisualElemCreator.SetVisualElementMember(genericVisualElem, "m_eEnumResolution", _resolution.ToString());
            }
        }
        #endregion
        #region ITimeResolutionElementCreator Members
        public VisuEnumResolution Resolution
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _resolution = value;
            }
        }
        #endregion
    }
}
