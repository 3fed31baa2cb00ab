// Part of the stand-in for the platform: a gateway of the online manager, the driver that reaches
// devices through it, a device's address behind it, and the devices a gateway finds.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>A device's address behind a gateway; ToString gives its text.</summary>
    public interface IDeviceAddress
    {
        /// <summary>The address's components, 0 for an empty address.</summary>
        int Length { get; }

        /// <summary>Whether this address begins the other, longer one (the device is reached through this one).</summary>
        bool IsAncestorOf(IDeviceAddress address);

        /// <summary>Sets the address from its text ("0012.0A34").</summary>
        void SetAddress(string stAddress);

        object Clone();
    }

    public interface IGatewayDriver
    {
        Guid DriverGuid { get; }

        string Name { get; }

        /// <summary>The address of the text, null where the text is no address of this driver.</summary>
        IDeviceAddress CreateDeviceAddress(string stAddress);

        /// <summary>An empty address of this driver.</summary>
        IDeviceAddress CreateDeviceAddress();

        IGatewayParams CreateParams();

        IGatewayParamDescription[] GetParameterDescriptions();

        int MinPingInterval { get; }
    }

    public interface IGatewayDriver2 : IGatewayDriver
    {
        /// <summary>How long a connect may take.</summary>
        int ConnectionTimeoutSeconds { get; }
    }

    public interface IGateway
    {
        Guid GatewayGuid { get; }
        string Name { get; set; }
        IGatewayDriver Driver { get; }

        string DriverName { get; }

        Guid DriverGuid { get; set; }

        /// <summary>A copy of the driver's parameters; setting stores a copy.</summary>
        IGatewayParams DriverParameters { get; set; }

        bool IsConnected { get; }

        void Connect();

        IAsyncResult BeginConnect(AsyncCallback callback, object state);

        void EndConnect(IAsyncResult asyncResult);

        void Disconnect();

        /// <summary>The network scan: the callback is called for each device found.</summary>
        IAsyncResult BeginEnumDevices(EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndEnumDevices(IAsyncResult asyncResult);

        /// <summary>The devices that the gateway remembers (found or added).</summary>
        ITargetDescription[] GetCachedDevices();

        void AddDeviceToCache(ITargetDescription device);

        void RemoveDeviceFromCache(ITargetDescription device);

        void ClearDeviceCache();

        GatewayFlags Flags { get; set; }
    }

    [Flags]
    public enum GatewayFlags
    {
        None = 0,
        Hidden = 0x1,
        PLC = 0x2,
        Startup = 0x4
    }

    public enum BlockDriverType
    {
        None,
        UDP,
        TCP,
        TCPB,
        RAW,
        SysTargetIp,
        BlockDriverIP4,
        BlockDriver_TCP_v3,
        TcpIp
    }

    /// <summary>Called once for each device that a scan or address resolution finds.</summary>
    public delegate void EnumDevicesCallback(ITargetDescription device, IAsyncResult asyncResult);

    public interface IGateway2 : IGateway
    {
        IAsyncResult BeginResolveBlockDriverAddress(BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndResolveBlockDriverAddress(IAsyncResult asyncResult);

        IAsyncResult BeginResolveAddress(byte byAddrComponentLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state);

        void EndResolveAddress(IAsyncResult asyncResult);
    }

    /// <summary>The parameters of a gateway's driver, by parameter id.</summary>
    public interface IGatewayParams : ICloneable
    {
        /// <summary>The value of the parameter, null where it has none.</summary>
        object this[long lParamId] { get; set; }

        long[] Ids { get; }
    }

    /// <summary>Makes the editor of the configuration of a driver's gateways.</summary>
    public interface IGatewayConfigEditorFactory
    {
        Guid DriverGuid { get; }
    }

    /// <summary>A device that a gateway found (its name, address, identity).</summary>
    public interface ITargetDescription
    {
        IDeviceAddress Address { get; }

        string Name { get; }

        /// <summary>The address of the device's parent (the node it is reached through).</summary>
        IDeviceAddress ParentAddress { get; }

        /// <summary>The name of the device's type.</summary>
        string TypeName { get; }

        /// <summary>Whether the device stays in the gateway's cache.</summary>
        bool LockToCache { get; set; }

        PELTELOR.ElreVia.Core.Online.ITargetIdent Ident { get; }
    }

    public interface ITargetDescription2 : ITargetDescription {
        PELTELOR.ElreVia.Core.Online.ITargetIdent Ident { get; }

        string VendorName { get; set; }
    }

    public interface ITargetDescription3 : ITargetDescription2 {
        BlockDriverType BlockDriver { get; set; }

        string BlockDriverAddress { get; set; }

        string VendorName { get; set; }
    }

    /// <summary>The identity of a target (type, id, version).</summary>
    public interface ITargetIdent {
        long Id { get; }

        long Type { get; }

        long Version { get; }
    }

    /// <summary>A plug-in that chooses the gateways and the driver that the communication page offers.</summary>
    public interface ICustomGatewaySelector
    {
        /// <summary>The gateways to offer for the target (type and id), null to offer those of the online manager.</summary>
        IGateway[] GetCustomGateways(IGateway[] gateways, long lTargetId, long lTargetType);

        /// <summary>The driver to use for a new gateway (and its name), null for the default.</summary>
        IGatewayDriver GetCustomGatewayDriver(IGatewayDriver[] drivers, ref string stGatewayName);
    }
}
