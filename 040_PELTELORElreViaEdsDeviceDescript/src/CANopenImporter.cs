using System;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    /// <summary>
    /// A basic class that imports an EDS device description into ElreVia.
    /// </summary>
    public partial class CANopenImporter : PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverter3,
                                   PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverter2,
                                   PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverter,
                                   PELTELOR.ElreVia.DeviceObject.IDeviceDescriptionConverterMessages
    {
        /// <summary>
        /// A built in parameter type. CAN-Node-Id.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psCANparameter;
        /// <summary>
        /// A built in parameter type. Tx Pdo Mapping
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psTxPDOMapping;
        /// <summary>
        /// A built in parameter type. Rx Pdo Mapping
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psRxPDOMapping;
        /// <summary>
        /// A built in parameter type. All Possible RxPDOs
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psAvailableRXPDOs;
        /// <summary>
        /// A built in parameter type. All possible TxPDOs
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psAvailableTXPDOs;
        /// <summary>
        /// A built in parameter type. Heartbeattiming.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psHeartbeatParameter;
        /// <summary>
        /// A built in parameter type. SupportedFunctions.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psSupportedFunctions;
        /// <summary>
        /// A built in parameter type. An Array of PDOs.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psPDOs;
        /// <summary>
        /// A built in parameter type. An Array of RxPDOs.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psRxPDOs;
        /// <summary>
        /// A built in parameter type. An Array of TxPDOs.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderParameterSection _psTxPDOs;

        /// <summary>
        /// The eds File.
        /// </summary>
        private PELTELOR.ElreVia.EdsFiles.CanEdsFile _edsFile;
        /// <summary>
        /// Builder for the device description being produced. It is kept in a field so every part
        /// of this partial class uses the same instance for one import.
        /// </summary>
        private PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilder2 _builder;

        /// <summary>
        /// Slave description name. It starts as an empty string rather than null, so reading it
        /// before any assignment gives a string.
        /// </summary>
        private string _stSlaveDescriptionName = "";
    }
}
