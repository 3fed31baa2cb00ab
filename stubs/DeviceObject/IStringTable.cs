// Part of the stand-in for the platform: the localized strings of a device description.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IStringTable
    {
    }

    public interface IStringTable2 : IStringTable
    {
    }

    public interface IStringTable3 : IStringTable2
    {
    }
}
