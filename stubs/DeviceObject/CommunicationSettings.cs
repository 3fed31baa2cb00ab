// Part of the stand-in for the platform: the communication settings that a device keeps and saves with
// the project (the gateway that reaches it, its address behind that gateway).
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{4a8ca64c-eaa7-4982-83b9-44066b3d92ce}")]
    [StorageVersion("3.3.0.0")]
    public class CommunicationSettings : GenericObject2, ICommunicationSettings5
    {
        // The settings of the newer versions: kept in memory while the project is open (not saved). No
        // tracking and no monitoring interval of its own, until the communication page sets them.
        private readonly StoredScanInformation _scanInformation = new StoredScanInformation();

        public bool SecureOnlineMode { get; set; }

        /// <summary>The node name of the device, as the last scan that found it gave it.</summary>
        public string Name
        {
            get { return _scanInformation.DeviceName ?? string.Empty; }
        }

        public CommSettingFilterEnum CommunicationSettingFilter { get; set; }

        public CommSettingSortingEnum CommunicationSettingSorting { get; set; }

        public int MonitoringIntervalMsec
        {
            get { return 0; }
        }

        public IScanInformation ScanInformation
        {
            get { return _scanInformation; }
        }

        public DeviceTrackingMode TrackingMode { get; set; }

        internal void UpdateScanInformation(IScanInformation scanInformation)
        {
            _scanInformation.IPAddressAndPort = scanInformation.IPAddressAndPort;
            _scanInformation.DeviceName = scanInformation.DeviceName;
            _scanInformation.TargetType = scanInformation.TargetType;
            _scanInformation.TargetID = scanInformation.TargetID;
            _scanInformation.TargetName = scanInformation.TargetName;
            _scanInformation.TargetVendor = scanInformation.TargetVendor;
            _scanInformation.TargetVersion = scanInformation.TargetVersion;
        }

        private class StoredScanInformation : IScanInformation
        {
            public string IPAddressAndPort { get; set; }
            public string DeviceName { get; set; }
            public string TargetType { get; set; }
            public string TargetID { get; set; }
            public string TargetName { get; set; }
            public string TargetVendor { get; set; }
            public string TargetVersion { get; set; }
        }

        [DefaultSerialization("Gateway")]
        private Guid _gateway;

        [DefaultSerialization("Address")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private object _address;

        public Guid Gateway
        {
            get { return _gateway; }
            set { _gateway = value; }
        }

        public IDeviceAddress Address
        {
            get { return _address as IDeviceAddress; }
            set { _address = value; }
        }
    }
}
