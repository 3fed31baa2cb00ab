// Part of the stand-in for the platform: the diagnosis kind of a device parameter.
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum DiagType
    {
        None,
        Status,
        AcknowledgeError,
        StringDiag,
        GenericAck
    }
}
