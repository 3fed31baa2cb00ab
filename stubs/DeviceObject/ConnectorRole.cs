// Part of the stand-in for the platform: the role of a device's connector (it hosts children, or
// attaches the device to its parent).
namespace PELTELOR.ElreVia.DeviceObject
{
    public enum ConnectorRole
    {
        Parent,
        Child,

        // Further spellings used by the parts.
        MasterConnector = Parent,
        SlaveConnector = Child,
        ConnectorRoleClient = Child,
        ChildConnector = Child,
        parent = Parent,
        child = Child,
        // The CANopen bus editor's (part 032) spellings.
        MASTER = Parent,
        SLAVE = Child
    }
}
