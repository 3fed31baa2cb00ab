/*
 * Stores the target device name and address, plus a gateway name and GUID, as plain fields behind
 * the ICommunicationSettings properties. Each field is saved under its fixed serialization name
 * and cloned on duplication. HMIVisualizationObject owns one instance and exposes it read-only.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Class to handle default communication settings.
    /// </summary>
    [TypeGuid("{9E0420C8-C4D5-4472-BB6B-3B40D90207F3}")]
    [StorageVersionAttribute("3.4.3.0")]
    public class HMICommSettings :
                        GenericObject2,
                        ICommunicationSettings
    {

        #region Serialized member fields
        [DefaultSerializationAttribute("DeviceName"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stDeviceName;

        /// <summary>
        /// Held as an interface reference, so whichever IDeviceAddress implementation is assigned
        /// is what gets serialized and cloned.
        /// </summary>
        [DefaultSerializationAttribute("DeviceAddr"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private IDeviceAddress _deviceAddress;

        [DefaultSerializationAttribute("GatewayName"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private string _stGatewayName;

        /// <summary>
        /// Starts as Guid.Empty until assigned; unlike the string fields it can never be null.
        /// </summary>
        [DefaultSerializationAttribute("GatewayGuid"),
        StorageVersionAttribute("3.4.3.0"), 
        DefaultDuplication(DuplicationMethod.Cloned)]
        private Guid _gatewayGuid;
        #endregion

        #region ICommunicationSettings Members
        public string DeviceName
        {
            get { return _stDeviceName; }
            // No null check here, unlike the validating setters of the neighbouring settings
            // classes, so null is stored as given.
            set { _stDeviceName = value; }
        }

        public IDeviceAddress DeviceAddress
        {
            get { return _deviceAddress; }
            set { _deviceAddress = value; }
        }

        public string GatewayName
        {
            get { return _stGatewayName; }
            set { _stGatewayName = value; }
        }

        public Guid GatewayGuid
        {
            get { return _gatewayGuid; }
            set { _gatewayGuid = value; }
        }
        #endregion
    }
}
