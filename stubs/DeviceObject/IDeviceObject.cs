// Part of the stand-in for the platform: IDeviceObject, the project object of a device (a controller,
// a rack, a bus device); objects such as applications sit under it.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceObject : IObject
    {
        /// <summary>What the device description says about the device (its name among it).</summary>
        IDeviceInfo DeviceInfo { get; }

        bool Disable { get; }

        /// <summary>Excluded from the build.</summary>
        bool Exclude { get; }

        /// <summary>The type, id and version of the device's description in the device repository.</summary>
        IDeviceIdentification DeviceIdentification { get; }

        /// <summary>The interfaces of the devices that may be inserted as child at the index.</summary>
        string[] GetPossibleInterfacesForInsert(int nInsertPosition);
    }

    public interface IDeviceObject2 : IDeviceObject
    {
        IDriverInfo DriverInfo { get; }
    }

    public interface IDeviceObject3 : IDeviceObject2
    {
    }

    public interface IDeviceObject4 : IDeviceObject3
    {
        bool SimulationMode { get; }
    }
}
