// Part of the stand-in for the platform: a device editor or page that draws itself instead of the generic device editor
// (a marker; the stand-in device editor shows every page alike).
namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface ICustomBaseDeviceEditor
    {
    }
}
