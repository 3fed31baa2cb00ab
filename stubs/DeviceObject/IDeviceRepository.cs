// Part of the stand-in for the platform: the device repository (the installed device descriptions,
// a system instance of part 154) with its events, and a device's connector.
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    /// <summary>The arguments of the repository's events: the source and the description concerned.</summary>
    public class DeviceRepositoryEventArgs : EventArgs
    {
        public DeviceRepositoryEventArgs(IRepositorySource source, IDeviceIdentification deviceId)
        {
            RepositorySource = source;
            DeviceIdentification = deviceId;
        }

        public IRepositorySource RepositorySource { get; private set; }

        public IDeviceIdentification DeviceIdentification { get; private set; }
    }

    public delegate void DescriptionEventHandler(object sender, DeviceRepositoryEventArgs e);

    /// <summary>An OEM's own import of a description (engine customization "DeviceRepository",
    /// "ImportDevice"); false cancels the import.</summary>
    public delegate bool ImportDeviceDelegate(Stream stream, IRepositorySource src, string stSourcePath);

    public interface IDeviceRepository
    {
        IDeviceIdentification CreateDeviceIdentification(int nType, string stId, string stVersion);

        IModuleIdentification CreateModuleIdentification(int nType, string stId, string stVersion, string stModuleId);

        /// <summary>The repository locations, in their order of precedence.</summary>
        IRepositorySourceCollection Sources { get; }

        /// <summary>Reads a description without installing it.</summary>
        IDeviceDescription LoadDevice(string stFile);

        IDeviceDescription LoadDevice(Stream stream, string stSourcePath);

        /// <summary>Installs a description into the location (null: the default location).</summary>
        IDeviceIdentification ImportDevice(string stFile, IRepositorySource src);

        IDeviceIdentification ImportDevice(Stream stream, IRepositorySource src, string stSourcePath);

        void RemoveDevice(IDeviceIdentification device, IRepositorySource src);

        void AddReference(IDeviceIdentification device, Guid guidObject);

        void RemoveReference(IDeviceIdentification device, Guid guidObject);

        IDeviceCollection GetAllDevices();

        /// <summary>All devices, with the modules in the context of the device.</summary>
        IDeviceCollection GetAllDevices(IDeviceIdentification contextDeviceId);

        IDeviceCollection GetAllDevices(IRepositorySource source);

        IDeviceCollection GetAllDevices(IDeviceIdentification contextDeviceId, IRepositorySource source);

        IDeviceCollection GetDevicesConnectableTo(string stConnectorType);

        /// <summary>The installed description of the device, or null.</summary>
        IDeviceDescription GetDevice(IDeviceIdentification deviceId);

        IDeviceDescription GetDevice(IDeviceIdentification device, out IRepositorySource source);

        XmlReader GetXmlDeviceDescription(IDeviceIdentification device);

        /// <summary>The &lt;Device&gt; element of the installed description, or null.</summary>
        XmlNode GetXmlDeviceNode(IDeviceIdentification device);

        /// <summary>The first element of the name in the description's document, or null.</summary>
        XmlNode GetXmlGlobalNode(IDeviceIdentification device, string stNodeName);

        IDeviceCategory GetDeviceCategory(Guid typeGuid);

        IDeviceCategory GetDeviceCategory(int nDeviceCategory);

        /// <summary>The family "VendorId:FamilyId", or null.</summary>
        IDeviceFamily GetDeviceFamily(string stFamily);
    }

    public interface IDeviceRepository2 : IDeviceRepository
    {
        IVendorDescription LoadVendorDescription(string stFile);

        IVendorDescription LoadVendorDescription(Stream stream, string stSourcePath);

        IVendorDescription ImportVendorDescription(string stFile, IRepositorySource src);

        IVendorDescription ImportVendorDescription(Stream stream, IRepositorySource src, string stSourcePath);

        void RemoveVendorDescription(int nVendorId, IRepositorySource src);

        IVendorDescription GetVendorDescription(int nVendorId);

        IVendorDescription GetVendorDescription(int nVendorId, out IRepositorySource src);

        IVendorDescription[] GetAllVendorDescriptions();

        IVendorDescription[] GetAllVendorDescriptions(IRepositorySource src);

    }

    public interface IDeviceRepository3 : IDeviceRepository2
    {
        event DescriptionEventHandler DescriptionInstalled;

        event DescriptionEventHandler DescriptionUpdated;

        event DescriptionEventHandler DescriptionUninstalled;
    }
    /// <summary>A connector of a device, by which devices of its interface are attached.</summary>
    public interface IConnector
    {
        string Interface { get; }

        /// <summary>The interface name shown to the user.</summary>
        string VisibleInterfaceName { get; }

        int ModuleType { get; }

        /// <summary>The connector's id within its device.</summary>
        int ConnectorId { get; }

        /// <summary>The id of the device's connector that hosts this one, -1 for none.</summary>
        int HostPath { get; }

        ConnectorRole ConnectorRole { get; }

        /// <summary>The connector is an object of its own in the project tree.</summary>
        bool IsExplicit { get; }

        /// <summary>The parameters that the connector gives the device attached to it.</summary>
        IParameterSet HostParameterSet { get; }

        /// <summary>The adapters that hold the devices plugged into the connector.</summary>
        IAdapterList Adapters { get; }

        /// <summary>The driver of the connector needs a bus cycle task (DriverInfo needsBusCycle).</summary>
        bool NeedsBusCycle { get; }
    }

    public interface IConnector2 : IConnector
    {
        /// <summary>The driver settings of the connector.</summary>
        IDriverInfo DriverInfo { get; }
    }

    public interface IConnector3 : IConnector2
    {
        /// <summary>The device object that hosts the connector: the device through which it is reached
        /// (the controller above it; its own device where nothing is above).</summary>
        IDeviceObject GetHost();
    }

    public interface IConnector4 : IConnector3 { }
    public interface IConnector5 : IConnector4
    {
        /// <summary>Walks the modules below the connector (part 069 calls it on IConnector5).</summary>
        IIoModuleIterator CreateModuleIterator();
    }
    public interface IConnector6 : IConnector5
    {
        /// <summary>The connector's I/O channels are always updated, even where no variable is mapped.</summary>
        bool AlwaysMapping { get; set; }
    }

    public interface IConnector8 : IConnector7 { }
    public interface IConnector9 : IConnector8 { }

    public interface IConnector7 : IConnector6
    {
        /// <summary>Further interfaces by which devices may be attached (besides Interface).</summary>
        IList<string> AdditionalInterfaces { get; }

        /// <summary>Walks the modules below the connector (the devices plugged into it, their connectors, ...).</summary>
        IIoModuleIterator CreateModuleIterator();
    }
}
