// Part of the stand-in for the platform: the device manager's newer version, which gives the create-device
// dialog of the device catalogue (for a target object, with a filter of the catalogue's devices).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManager2 : IDeviceManager
    {
        /// <summary>A (not yet shown) dialog that adds a device of the catalogue that the filter passes below the target.</summary>
        ICreateDeviceDialog GetCreateDeviceDialog(IMetaObject target, IDeviceCatalogueFilter filter);
    }
}
