using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Commands of the settings service.
    /// </summary>
    internal abstract class SettingsCommand
    {
        /// <summary>
        /// Settings command that gets an integer value.
        /// </summary>
        public const UInt16 SRV_GET_INT_VALUE = 1;
        /// <summary>
        /// Settings command that sets an integer value.
        /// </summary>
        public const UInt16 SRV_SET_INT_VALUE = 2;
        /// <summary>
        /// Settings command that gets a string value.
        /// </summary>
        public const UInt16 SRV_GET_STRING_VALUE = 3;
        /// <summary>
        /// Settings command that sets a string value.
        /// </summary>
        public const UInt16 SRV_SET_STRING_VALUE = 4;
        /// <summary>
        /// Settings command that removes a key.
        /// </summary>
        public const UInt16 SRV_REMOVE_KEY = 5;

    }
}
