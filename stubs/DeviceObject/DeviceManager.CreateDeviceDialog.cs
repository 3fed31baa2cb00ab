// Part of the stand-in for the platform: the device manager's create-device dialog (IDeviceManager2).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceManager : IDeviceManager2
    {
        public ICreateDeviceDialog GetCreateDeviceDialog(IMetaObject target, IDeviceCatalogueFilter filter)
        {
            return new CreateDeviceDialog(target, filter);
        }
    }
}
