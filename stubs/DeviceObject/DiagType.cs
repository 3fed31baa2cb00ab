// Part of the stand-in for the platform: the diagnosis kind of a device parameter.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum DiagType
    {
        None,
        Status,
        AcknowledgeError,
        StringDiag,
        GenericAck,
        /// <summary>The GSD converter's (part 069) diagnosis parameters: read on notification, written.</summary>
        ReadNotification,
        Write,
        /// <summary>The CANopen DTM devices' (part 032) diagnosis parameters: a string the PLC answers on demand, its echo.</summary>
        PLCBaseDemandDialog,
        PLCBaseEcho
    }
}
