// Part of the stand-in for the platform: the device property {F9BBAEA0-...} of a device object's meta object (saved
// with it): the identification of the device's description. The device manager gives it to every device object
// that is added to a project.
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{F9BBAEA0-E5F1-4ED4-9012-633F02AD268F}")]
    [StorageVersion("3.3.0.0")]
    public class DeviceProperty : GenericObject2, IDeviceProperty
    {
        [DefaultSerialization("Type")]
        [StorageVersion("3.3.0.0")]
        private int _nType;

        [DefaultSerialization("Id")]
        [StorageVersion("3.3.0.0")]
        private string _stId = string.Empty;

        [DefaultSerialization("Version")]
        [StorageVersion("3.3.0.0")]
        private string _stVersion = string.Empty;

        public DeviceProperty()
        {
        }

        public DeviceProperty(IDeviceIdentification identification)
        {
            _nType = identification.Type;
            _stId = identification.Id;
            _stVersion = identification.Version;
        }

        public IDeviceIdentification DeviceIdentification
        {
            get { return DeviceObject.Repository == null ? null : DeviceObject.Repository.CreateDeviceIdentification(_nType, _stId, _stVersion); }
        }
    }
}
