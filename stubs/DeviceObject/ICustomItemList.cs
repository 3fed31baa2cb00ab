// Part of the stand-in for the platform: the custom items of a device's description (data that only
// particular editors read).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICustomItemList
    {
    }
}
