using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Public GUIDs used in this plug-in.
    /// </summary>
    public static class Guids
    {
        #region public static readonly Guid TaskObject
        /// <summary>
        /// Guid for the task plug-in.
        /// </summary>
        public static readonly Guid TaskObject = new Guid("{98A2708A-9B18-4f31-82ED-A1465B24FA2D}");
        #endregion
        #region public static readonly Guid TaskConfigObject

        /// <summary>
        /// GUID of the task config plug-in.
        /// </summary>
        public static readonly Guid TaskConfigObject = new Guid("{AE1DE277-A207-4a28-9EFB-456C06BD52F3}");
        #endregion
        #region public static readonly Guid FlatVisualElemList

        /// <summary>
        /// GUID of the visual object type VisualElemFlatList.
        /// </summary>
        public static readonly Guid FlatVisualElemList = new Guid("{E9944537-8140-42d4-AEA4-CE359EE646D6}");
        #endregion
        #region public static readonly Guid VisualObjectSearchAlgorithms

        /// <summary>
        /// GUID of the visual search algorithms object type VisualObjectSearchAlgorithms.
        /// </summary>
        public static readonly Guid VisualObjectSearchAlgorithms = new Guid("{BDF35711-9D78-4929-A9B3-FBEA729D6915}");
        #endregion

        /// <summary>
        /// GUID of the build message category.
        /// </summary>
        public static readonly Guid BuildMessageCategory = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");

        /// <summary>
        /// The signature flags of the data server's generated declarations.
        /// </summary>
        public enum EsfFlags : long
        {
            SIG_DATASERVER = PELTELOR.ElreVia.Core.LanguageModel.SignatureFlag.DataServer,
            SIG_DATASERVER_IMPLEMENTATION = PELTELOR.ElreVia.Core.LanguageModel.SignatureFlag.DataServer | PELTELOR.ElreVia.Core.LanguageModel.SignatureFlag.Implemented
        }
    }
}
