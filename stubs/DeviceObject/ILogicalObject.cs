// Part of the stand-in for the platform: an object of the logical I/O (a logical device or its variables).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ILogicalObject
    {
    }
}
