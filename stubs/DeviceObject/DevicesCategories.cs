// Part of the stand-in for the platform: device category numbers that get their own icons.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum DevicesCategories
    {
        Safety = 8192,
        IOExtension = 8193,
        SafetyIOExtension = 8194
    }
}
