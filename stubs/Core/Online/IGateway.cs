// Part of the stand-in for the platform: a gateway of the online manager, the driver that reaches
// devices through it, a device's address behind it, and the devices a gateway finds.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>A device's address behind a gateway; ToString gives its text.</summary>
    public interface IDeviceAddress
    {
    }

    public interface IGatewayDriver
    {
        /// <summary>The address of the text, null where the text is no address of this driver.</summary>
        IDeviceAddress CreateDeviceAddress(string stAddress);
    }

    public interface IGatewayDriver2 : IGatewayDriver
    {
        /// <summary>How long a connect may take.</summary>
        int ConnectionTimeoutSeconds { get; }
    }

    public interface IGateway
    {
        Guid GatewayGuid { get; }
        string Name { get; }
        IGatewayDriver Driver { get; }
    }

    [Flags]
    public enum GatewayFlags
    {
        None = 0
    }

    public enum BlockDriverType
    {
        None
    }

    /// <summary>Called once for each device that a scan or address resolution finds.</summary>
    public delegate void EnumDevicesCallback(ITargetDescription device, IAsyncResult asyncResult);

    public interface IGateway2 : IGateway { }

    /// <summary>The parameters of a gateway's driver, by parameter id.</summary>
    public interface IGatewayParams : ICloneable
    {
    }

    public interface IGatewayConfigEditorFactory { }

    /// <summary>A device that a gateway found (its name, address, identity).</summary>
    public interface ITargetDescription { }

    public interface ITargetDescription2 : ITargetDescription { }

    public interface ITargetDescription3 : ITargetDescription2 { }

    /// <summary>The identity of a target (type, id, version).</summary>
    public interface ITargetIdent { }
}
