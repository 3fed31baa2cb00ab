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
        SLAVE = Child,
        // The CANopen online page's (part 032) spelling: a remote device's connector on the bus.
        ProviderConnector = Child,
        // The PROFIBUS DP editor's (part 069) spellings; its GSD converter calls the connector by which a
        // device is hosted Host, the one that hosts devices Device.
        Master = Parent,
        Slave = Child,
        Host = Child,
        Device = Parent,
        // The FDT integration's (part 145) spellings: the connector that hosts the devices below, the one to the parent.
        UpperConnector = Parent,
        LowerConnector = Child,
        // The EtherCAT editors' (part 157) spellings.
        ConnectorMaster = Parent,
        Client = Child,
        // The CANopen DTM channel's (part 032): the connector that provides the I/O of the devices below.
        IoProvider = Parent
    }
}
