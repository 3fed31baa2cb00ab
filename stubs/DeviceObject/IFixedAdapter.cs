// Part of the stand-in for the platform: an adapter of a connector with a fixed set of modules.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IFixedAdapter : IAdapter
    {
    }
}
