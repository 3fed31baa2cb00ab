// Part of the stand-in for the platform: a slot of a device, into which a device can be plugged.
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ISlotDeviceObject : IDeviceObject
    {
        /// <summary>The device plugged into the slot, null while empty.</summary>
        IDeviceObject GetDeviceObject();
    }
}
