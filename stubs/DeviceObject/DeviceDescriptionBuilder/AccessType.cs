// Part of the stand-in for the platform: the access of a parameter of the device description builder.
namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public enum AccessType
    {
        None,
        Read,
        ReadOnly,
        Write,
        ReadAndWrite,
        Const
    }
}
