using System;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    #region PDOType
    /// <summary>
    /// This enum describes the type of the PDO.
    /// </summary>
    public enum PDOType
    {
        /// <summary>
        /// Defines a Transmit-PDO.
        /// </summary>
        TPDO = 0,
        /// <summary>
        /// Defines a Receive-PDO
        /// </summary>
        RPDO = 1
    };
    #endregion
    #region SDOType
    /// <summary>
    /// This enum describes all possible SDO types.
    /// </summary>
    public enum SDOType
    {
        /// <summary>
        /// Enables the ImplicitSDO-Mechanism
        /// </summary>
        ImplicitSDO = 0,
        /// <summary>
        /// Enables the Parameter (SDO-Mechanism)
        /// </summary>
        SendBeforeConfigSDO = 1,
        /// <summary>
        /// Every member has an explicit value, so reordering the declarations keeps the numbers;
        /// changing a value changes every cast to or from int.
        /// </summary>
        CreateAllSDO = 2,
        /// <summary>
        /// User created SDO
        /// </summary>
        UserSDO = 3
    };
    #endregion

    /// <summary>
    /// This enumeration describes all devices used in the DeviceEditorCanbus Plugin.
    /// </summary>
    public enum CANopenDeviceType
    {
        /// <summary>
        /// If device type couldn´t identified this one is the result.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// This is the type of the CANbus device
        /// </summary>
        CANBUS = 1,
        /// <summary>
        /// This is the type of the CANopen manager.
        /// </summary>
        CANOPEN_MANAGER = 2,
        /// <summary>
        /// This is the type of the CANopen remote Device.
        /// </summary>
        CANOPEN_REMOTEDEVICE = 3,
        /// <summary>
        /// This is the type no CANopen Device at all. It is a standard CAN Device.
        /// </summary>
        CAN_MODULE = 4
    };



    /// <summary>
    /// This enumeration describes all supported network management commands in CANopen.
    /// </summary>
    public enum CANopenNMTTypes : byte
    {
        /// <summary>
        /// This command is to Start a Node.
        /// </summary>
        STARTNODE = 0,
        /// <summary>
        /// This command is to stop a Node.
        /// </summary>
        STOPNODE = 1,
        /// <summary>
        /// Sets the Node to pre operational state.
        /// </summary>
        ENTERPREOPERATIONAL = 2,
        /// <summary>
        /// Resets the Node.
        /// </summary>
        RESETNODE = 3,
        /// <summary>
        /// Resets the communication of the Node.
        /// </summary>
        RESETCOMMUNICATION = 4
    };

    /// <summary>
    /// This enumeration describes all supported PDO commands in CANopen.
    /// </summary>
    public enum CANopenPDOCommands
    {
        /// <summary>
        /// This command is to start a PDO-Request.
        /// </summary>
        PDOREAD = 0,
        /// <summary>
        /// This command is to start a PDO-Write.
        /// </summary>
        PDOWRITE = 1,
        /// <summary>
        /// This command is to indicate a PDO-Response is available. Event message from CANopen. This command could not be initialized by the PLC (online services)
        /// </summary>
        PDOREADRESPONSE = 2,
        /// <summary>
        /// This command is to indicate a PDO-Write-Response is available. Event message from CANopen. This command could not be initialized by the PLC (online services)
        /// </summary>
        PDOWRITERESPONSE = 3
    };

    /// <summary>
    /// This enumeration describes all supported SDO commands in CANopen.
    /// </summary>
    public enum CANopenSDOCommands : byte
    {
        /// <summary>
        /// This command is to start a SDO-Read.
        /// </summary>
        SDOREAD = 0,
        /// <summary>
        /// This command is to start a SDO-Write (The data of the SDO-Write needs to be included in the Payload).
        /// </summary>
        SDOWRITE = 1,
        /// <summary>
        /// This command is to start a SDO-Abort.
        /// </summary>
        SDOABORT = 2,
        /// <summary>
        /// This command is to indicate an internal error in CANopen.
        /// </summary>
        SDOERROR = 3,
        /// <summary>
        /// This command is to indicate a SDO-Response is available. Event message from CANopen. This command could not be initialized by the PLC (online services).
        /// </summary>
        SDOREADRESPONSE = 4,
        /// <summary>
        /// This command is to indicate a SDO-Write-Response is available. Event message from CANopen. This command could not be initialized by the PLC (online services).
        /// </summary>
        SDOWRITERESPONSE = 5,
        /// <summary>
        /// This command is to indicate a SDO-Abort-Response is available. Event message from CANopen. This command could not be initialized by the PLC (online services).
        /// </summary>
        SDOABORTRESPONSE = 6
    };

    /// <summary>
    /// This enumeration describes all CANopen Services inside CANopen.
    /// </summary>
    public enum CANOpenServices : byte
    {
        /// <summary>
        /// Indicates a NMT-Command.
        /// </summary>
        CANopenNMT = 0,
        /// <summary>
        /// Indicates an Emergency.
        /// </summary>
        CANopenEmergency = 1,
        /// <summary>
        /// Indicates a SDO-Command or -Response.
        /// </summary>
        CANopenSDO = 2,
        /// <summary>
        /// Indicates a PDO-Command or -Response.
        /// </summary>
        CANopenPDO = 3

    };

    #region internal enums
    /// <summary>
    /// Members are numbered explicitly from 0, so an unassigned field or default(ObjectType) reads
    /// as DigInputs and cannot be told apart from a real DigInputs.
    /// </summary>
    internal enum ObjectType
    {
        DigInputs = 0,
        DigOutputs = 1,
        AnaInputs = 2,
        AnaOutputs = 3,
        /// <summary>
        /// Encoder is the highest named value, 4. Casting an int outside 0 to 4 still compiles and
        /// yields an unnamed value.
        /// </summary>
        Encoder = 4
    }

    /// <summary>
    /// This enumeration describes all availabe tristate of a Object.
    /// </summary>
    internal enum Tristate
    {
        /// <summary>
        /// This state is equal to "Yes" or better "on".
        /// </summary>
        on = 0,
        /// <summary>
        /// This state is equal to "No" or better "off".
        /// </summary>
        off = 1,
        /// <summary>
        /// This state is equal to "Empty" in horizontal editor or "not possible" in CANmopen resource editor.
        /// </summary>
        tristate = 2
    }
    #endregion


    /// <summary>
    /// This enumeration describes all possible Heartbeat mechanisms to guard devices.
    /// </summary>
    public enum SupervisingMechanism
    {
        /// <summary>
        /// This enum is used to show that the device isn´t monitored.
        /// </summary>
        NONE,
        /// <summary>
        /// This enum is used to show that the monitoring gets done with heartbeat or node guarding.
        /// </summary>
        AUTO,
        /// <summary>
        /// This enum is used to show that the device is monitored by consumption of heartbeats.
        /// </summary>
        HEARTBEAT,
        /// <summary>
        /// This enum is used to show that the device is monitored with the node guarding procedure.
        /// </summary>
        NODEGUARDING
    }

    /// <summary>
    /// This structure describes the producing heartbeat parameter: Nodeid and the heartbeat
    /// producing time.
    /// </summary>
    public struct HeartbeatProducingParameter
    {
        /// <summary>
        /// Node ID of the desired device.
        /// </summary>
        public uint uiNodeID;
        /// <summary>
        /// Producing time for the desired device.
        /// </summary>
        public uint uiProducerTime;
    }

    /// <summary>
    /// This structure describes the consuming hartbeat parameter: NodeId and consuming time.
    /// </summary>
    public struct HeartbeatConsumingParameter
    {
        /// <summary>
        /// Node ID of the desired device.
        /// </summary>
        public uint uiNodeID;
        /// <summary>
        /// Consuming time for the desired device.
        /// </summary>
        public uint uiConsumingTime;
    }

    /// <summary>
    /// This structure describes the node-guarding parameter: Guard time and life time factor.
    /// </summary>
    public struct NodeguardingParameter
    {
        /// <summary>
        /// Produced guard time for the desired device.
        /// </summary>
        public uint uiGuardTime;
        /// <summary>
        /// Produced life time factor for the desired device.
        /// </summary>
        public byte byLifeTimeFactor;
    }

    #region SYNC Handling
    /// <summary>
    /// This enumeration describes all Sync handling possibilities.
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// This enum means work like standard by the device itself. It neither produces Sync messages nor reacts on them.
        /// </summary>
        DISABLED,
        /// <summary>
        /// In normal case this enum will be set on a single device. This device produces sync messages.
        /// </summary>
        SYNC_PRODUCING,
        /// <summary>
        /// This enum will be set on many devices. This devices will react on sync messages.
        /// </summary>
        SYNC_CONSUMING
    }
    /// <summary>
    /// This structure implements Sync handling.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The new master version supports SYNC for sending PDOs. To setup this, "Sync Config" tab can be selected in CAN Device Editor (master only).
    /// Two Sync types are available: Producing and Consuming.<br/>
    /// When "Sync Producing" option is ON, the master produces SYNC telegrams at the defined "Sync Cycle Time".
    /// "Sync COBID" can be defined by the customer. Normally, "0x80" must be set for devices which could produce sync telegrams.<br/>
    /// When "Sync Consuming" option is ON, master would be listening for any incoming SYNC telegrams. 
    /// The device which acts as a sync producer could be on this same network (but other device). <br/>
    /// <para>
    /// The "Sync Window Length" can be used to define the valid time in which a PDO could be sent. If a PDO is to be sent, and the "Sync Window Length"
    /// is over, the PDO gets delayed until the next SYNC telegram and the next "Sync Window Length". PDOs with inferior priority are sent first.
    /// If it is not possible to send all PDOs before the end of the "Sync Window Length", no more PDO will be sent for the rest of this
    /// "Sync Cycle Time" and the remaining PDOs get delayed to the next SYNC. So it is no longer certain that a slave receives all PDOs for all inputs/outputs
    /// with the sync.<br/>
    /// First the standard PDOs of all devices get sent, second the user defined PDOs. So there is no defined order of sent PDOs. 
    /// To ensure that all user PDOs get sent (only with lower priority than standard PDOs) you can set a high priority for the user PDOs. 
    /// This way they would be sent before standard PDOs.
    /// <br/><br/>
    /// In a ring network with PDOs which should get received by all nodes, you must activate SYNC Consumption. 
    /// In this case all nodes would add the messages from others to their process image. 
    /// </para>
    /// </para>
    /// </remarks>
    public struct SyncParameter
    {
        /// <summary>
        /// Defines Sync type: Disabled, Producing or Consuming.
        /// </summary>
        public SyncType eSyncType;
        /// <summary>
        /// Defines range in which Sync messages can be sent.
        /// </summary>
        public uint uiSyncCOBID;
        /// <summary>
        /// Defines Sync Cycle time for device in useconds.
        /// </summary>
        public uint uiSyncCycleTime;
        /// <summary>
        /// Defines 0x1007 OD Entry: Time in microseconds for the length of the synchronous window.
        /// </summary>
        public uint uiWindowLength;

    }

    #endregion
}
