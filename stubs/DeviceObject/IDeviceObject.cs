// Part of the stand-in for the platform: IDeviceObject, the project object of a device (a controller,
// a rack, a bus device); objects such as applications sit under it.
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject : IObject
    {
        /// <summary>What the device description says about the device (its name among it).</summary>
        IDeviceInfo DeviceInfo { get; }

        bool Disable { get; set; }

        /// <summary>Excluded from the build.</summary>
        bool Exclude { get; }

        /// <summary>The type, id and version of the device's description in the device repository.</summary>
        IDeviceIdentification DeviceIdentification { get; }

        /// <summary>The interfaces of the devices that may be inserted as child at the index.</summary>
        string[] GetPossibleInterfacesForInsert(int nInsertPosition);

        /// <summary>The gateway and address by which the device is reached.</summary>
        ICommunicationSettings CommunicationSettings { get; }

        /// <summary>The parameters of the device itself.</summary>
        IParameterSet DeviceParameterSet { get; }

        IConnectorCollection Connectors { get; }

        /// <summary>The functional attributes of the description (Functional > Attribute).</summary>
        IDeviceAttributesCollection Attributes { get; }

        /// <summary>The custom items of the description, null where it has none.</summary>
        ICustomItemList CustomItems { get; }

        /// <summary>Whether the program talks to the device itself (a controller with its own gateway
        /// connection), not only through its parent.</summary>
        bool AllowsDirectCommunication { get; }
    }

    public interface IDeviceObject2 : IDeviceObject
    {
        IDriverInfo DriverInfo { get; }

        /// <summary>The object types of the functional children that the description lists.</summary>
        System.Guid[] FunctionalChildrenTypeGuids { get; }
    }

    public interface IDeviceObject3 : IDeviceObject2
    {
        /// <summary>An iterator over the module tree below the device, starting at the device.</summary>
        IIoModuleIterator CreateModuleIterator();
    }

    public interface IDeviceObject4 : IDeviceObject3
    {
        bool SimulationMode { get; set; }
    }

    public interface IDeviceObject5 : IDeviceObject4
    {
        /// <summary>The identification of the device itself, also while it is simulated.</summary>
        IDeviceIdentification DeviceIdentificationNoSimulation { get; }
    }
    public interface IDeviceObject6 : IDeviceObject5
    {
        /// <summary>The device's user management kept in the project (the XML of IDeviceUserManagement.Save).</summary>
        string UserManagement { get; set; }

        /// <summary>The device's rights management kept in the project (XML).</summary>
        string RightsManagement { get; set; }

        /// <summary>The localized strings of the device's description, null where it has none.</summary>
        IStringTable2 StringTable { get; }
    }
    public interface IDeviceObject7 : IDeviceObject6
    {
        /// <summary>The device is being updated to another version (the data sources, part 005, wait for it).</summary>
        bool IsInUpdate { get; }
    }

    public interface IDeviceObject8 : IDeviceObject7
    {
        /// <summary>Empties the slot of this device that holds the plugged device.</summary>
        void UnplugDeviceFromSlot(System.Guid deviceGuid);
    }

    public interface IDeviceObject9 : IDeviceObject8 { }

    public interface IDeviceObject10 : IDeviceObject9
    {
        /// <summary>The task usage of the device's I/O channels in the given I/O application.</summary>
        System.Collections.Generic.List<IIOTaskUsage> GetTaskMappings(System.Guid applicationGuid);
    }

    public interface IDeviceObject11 : IDeviceObject10
    {
        /// <summary>The I/O channels of the device's bit-sized parameters are made as single bits.</summary>
        bool CreateBitChannels { get; set; }
    }

    public interface IDeviceObject12 : IDeviceObject11
    {
        /// <summary>Keeps what a scan found out about the device in its communication settings.</summary>
        void UpdateScanInformation(IScanInformation scanInformation);
    }
}
