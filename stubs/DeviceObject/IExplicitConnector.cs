// Part of the stand-in for the platform: a connector of a device that is an object of its own in the
// project tree.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IExplicitConnector : IObject, IConnector
    {
        /// <summary>The interfaces of the devices that may be inserted as child at the index.</summary>
        string[] GetPossibleInterfacesForInsert(int nInsertPosition);

        /// <summary>The device object that the connector belongs to.</summary>
        IDeviceObject GetDeviceObject();
    }
}
