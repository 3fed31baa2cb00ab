namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    /// <summary>
    /// The system interface of the CAN device notification service (CANDeviceNotification).
    /// </summary>
    public interface ICANDeviceNotification
    {
    }
}
