namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;

    /// <summary>
    /// Provides positions of the items that are contained in the generated HMI source code.
    /// </summary>
    /// <remarks>Added in V3.5.0.0</remarks>
    internal static class HMISourcePosition
    {
        /// <summary>
        /// Source position of the device configuration.
        /// </summary>
        public const Int64 DeviceConfiguration = 1;
        /// <summary>
        /// Source position of the identifier of the code provider that adds the missing 
        /// device communication variable.
        /// </summary>
        public const Int64 MissingDeviceCommunication = 2;
        /// <summary>
        /// Source position of the identifier of the code provider that adds a missing startup visualization.
        /// </summary>
        public const Int64 MissingStartVisu = 3;

        /// <summary>
        /// Source position of the identifier of the code provider that adds the missing appname and appversion strings.
        /// </summary>
        /// <remarks>Added in V3.5.0.20</remarks>
        public const Int64 MissingScanPlcName = 4;
        /// <summary>
        /// Source position of the identifier of the code provider that adds the missing appid string.
        /// </summary>
        /// <remarks>Added in V3.5.0.20</remarks>
        public const Int64 MissingScanPlcId = 5;
        /// <summary>
        /// Source position of the identifier of the code provider that adds the missing appversion string.
        /// </summary>
        /// <remarks>Added in V3.5.0.20</remarks>
        public const Int64 MissingScanPlcVersion = 6;
        /// <summary>
        /// Source position of the identifier of the code provider that adds the missing apppath string.
        /// </summary>
        /// <remarks>Added in V3.5.0.20</remarks>
        public const Int64 MissingScanPlcParentAddr = 7;
    }
}
