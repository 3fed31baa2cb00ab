// Part of the stand-in for the platform: a custom item of a device description, its XML as text.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICustomItem
    {
        string Data { get; }

        /// <summary>The name of the item (its element's name).</summary>
        string Name { get; }
    }
}
