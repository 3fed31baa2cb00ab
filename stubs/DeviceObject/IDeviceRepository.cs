// Part of the stand-in for the platform: the device repository (the installed device descriptions,
// a system instance), the device catalogue with its filters, and a device's connector.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceIdentification
    {
        int Type { get; }
        string Id { get; }
        string Version { get; }
    }

    public interface IDeviceInfo
    {
        string Name { get; }
    }

    public interface IDeviceDescription
    {
        IDeviceIdentification DeviceIdentification { get; }
        IDeviceInfo DeviceInfo { get; }
    }

    public interface IDeviceRepository
    {
        /// <summary>The installed description of the device, or null.</summary>
        IDeviceDescription GetDevice(IDeviceIdentification deviceId);
    }

    public interface IDeviceCatalogueFilter
    {
        bool Match(IDeviceDescription device);
    }

    public interface IDeviceCatalogue
    {
        /// <summary>A filter that matches the devices that fit a connector with one of the interfaces.</summary>
        IDeviceCatalogueFilter CreateChildConnectorFilter(string[] interfaces);
    }

    /// <summary>A connector of a device, by which devices of its interface are attached.</summary>
    public interface IConnector
    {
        string Interface { get; }
    }
}
