// Part of the stand-in for the platform: the communication settings of a device (the gateway that
// reaches it and its address behind that gateway).
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICommunicationSettings
    {
        /// <summary>The gateway's guid, Guid.Empty for none.</summary>
        Guid Gateway { get; set; }

        /// <summary>The device's address, null for none.</summary>
        IDeviceAddress Address { get; set; }
    }

    /// <summary>How the address of a device is kept up to date when the device moves.</summary>
    public enum DeviceTrackingMode
    {
        // The first four follow the list of part 130's AddDeviceForm, which casts the list index to the mode.
        Automatic,
        ClassicMode,
        UdpIp,
        TcpIp,
        NoTracking,
        TrackingOnDeviceName,
        TrackingOnIPAddress,
        Active,
        ActiveGateway,
        DirectDevice,
        Disabled,
        ElreviaAddress,
        GatewayAndName,
        IPAddressScan,
        NetworkScan,
        NoChange,
        NodeAddress,
        Online,
        /// <summary>The system address as given: the name that part 130's address check uses for ElreviaAddress.</summary>
        Permanent = ElreviaAddress,
        PlcLogicExpression = Online + 2,
        SymName,
        System,
        SystemScan,
        TCP,
        TCPB_Scan,
        TCP_IP,
        VirtualDevice
    }

    /// <summary>What a scan found out about the device.</summary>
    public interface IScanInformation
    {
        /// <summary>"ip" or "ip:port", null where the scan gave none.</summary>
        string IPAddressAndPort { get; set; }

        string DeviceName { get; set; }

        string TargetType { get; set; }

        string TargetID { get; set; }

        string TargetName { get; set; }

        string TargetVendor { get; set; }

        string TargetVersion { get; set; }
    }

    public interface ICommunicationSettings2 : ICommunicationSettings
    {
        /// <summary>Whether online actions are confirmed before they run.</summary>
        bool SecureOnlineMode { get; set; }

        /// <summary>The node name of the device.</summary>
        string Name { get; }
    }

    public interface ICommunicationSettings3 : ICommunicationSettings2
    {
        /// <summary>How the communication page filters and sorts the devices of a scan.</summary>
        CommSettingFilterEnum CommunicationSettingFilter { get; set; }

        CommSettingSortingEnum CommunicationSettingSorting { get; set; }
    }

    public interface ICommunicationSettings4 : ICommunicationSettings3
    {
        /// <summary>The interval of monitoring, in milliseconds.</summary>
        int MonitoringIntervalMsec { get; }
    }

    public interface ICommunicationSettings5 : ICommunicationSettings4
    {
        /// <summary>The name of the device on the network.</summary>
        string Name { get; }

        IScanInformation ScanInformation { get; }

        DeviceTrackingMode TrackingMode { get; set; }
    }

    /// <summary>Communication settings that can be kept apart from the project (on this computer).</summary>
    public interface ICommunicationSettingsWithStorageLocation
    {
        /// <summary>Whether the settings are kept on this computer instead of in the project.</summary>
        bool SaveLocally { get; set; }

        /// <summary>The settings as the project keeps them.</summary>
        ICommunicationSettings ProjectCommunicationSettings { get; }
    }
}
