// Part of the stand-in for the platform: the functional attributes of a device (its description's
// Functional > Attribute name=".." entries).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceAttributesCollection
    {
        /// <summary>The value of the named attribute, null where the device has none.</summary>
        string this[string stName] { get; }
    }
}
