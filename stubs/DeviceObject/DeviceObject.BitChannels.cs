// Part of the stand-in for the platform: a device's option to make bit channels (IDeviceObject11), stored with the device.
namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceObject
    {
        public bool CreateBitChannels
        {
            get { return GetValue("CreateBitChannels") == "true"; }
            set { SetValue("CreateBitChannels", value ? "true" : "false"); }
        }
    }
}
