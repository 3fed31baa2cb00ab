// Part of the stand-in for the platform: the trace manager of a device (its traces, their variables,
// packets and state) and the factory of trace objects that it reads into. The enums carry a TypeGuid, as
// the trace object (part 086) keeps them in the project archive.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>How the address of a traced variable is given.</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{94467861-272C-4740-B82A-40045A189B2F}")]
    [Flags]
    public enum AddressFlags
    {
        None = 0,
        AbsoluteMemory = 1,
        Direct = 2,
        Module = 4,
        MemberOfFB = 8,
        AreaExt = 16,
        MonitoringServices = 32,
        BoolMonitor2 = 64,
        /// <summary>The variable may move with an online change (the trace object's default).</summary>
        VarOnlineChangeable = 128,
        // The trace editor's (part 143) names, matched to the branches in which the online manager (153)
        // encodes an address: memory with area and offset (Direct | AreaExt), a monitoring service or
        // monitoring_2 byte code of a member (Direct | ...), a property as an FB member, a parameter as
        // a module's. A system record parameter and a dereference are flags of their own.
        AF_UNKNOWN = None,
        AF_MEMORY = Direct,
        AF_MEMBER = Direct,
        AF_ADDRESS = AreaExt,
        AF_MONITOR = MonitoringServices,
        AF_MONITOR2 = BoolMonitor2,
        AF_PROPERTY = MemberOfFB,
        AF_PARAMETER = Module,
        AF_PARAMETER_SYSRECORD = 256,
        AF_DEREFERENCE = 512,
        /// <summary>The parameter helper's (part 143) names: a parameter, a system record parameter.</summary>
        BIT = AF_PARAMETER,
        PARAMETER = AF_PARAMETER_SYSRECORD
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{69E2C023-5147-4DAD-ADF7-6D6E851689CF}")]
    [Flags]
    public enum TriggerFlags : uint
    {
        None = 0,
        AlwaysOn = 1,
        PreTrigger = 2,
        /// <summary>The trigger variable and edge are used (the trace object's names).</summary>
        UseTriggerCondition = 4,
        TRIGF_NONE = None,
        TRIGF_USE_TRIGGER_VARIABLE = UseTriggerCondition,
        // The trace editor's (part 143) names of the trigger in use; Trigger2 is a flag of its own that
        // the editor adds to every packet with a trigger.
        Enable = UseTriggerCondition,
        Enabled = UseTriggerCondition,
        ENABLED = UseTriggerCondition,
        ACTIVE = UseTriggerCondition,
        Triggered = UseTriggerCondition,
        Trigger2 = 8
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{6188D795-D831-43B4-9FA4-BFD9DAB7D858}")]
    [Flags]
    public enum PacketFlags : uint
    {
        None = 0,
        ConditionalTrace = 1,
        // The trace editor's (part 143) names: time stamps in ms or µs (DATETIME is its older name of
        // the µs flag), a packet that starts with the application, the record condition.
        TimestampMS = 2,
        TimestampUS = 4,
        Autostart = 8,
        DATETIME = TimestampUS,
        AUTOSTART = Autostart,
        Condition = ConditionalTrace,
        // Further members the visualization elements (part 064) use.
        PackageMilliseconds = TimestampMS,
        PackageMicroseconds = TimestampUS,
        PackageAutoStart = Autostart,
        /// <summary>The packet keeps recording while its condition is false.</summary>
        PackageKeepWhenCondtionFalse = 0x10,
        MilliSeconds = TimestampMS,
        MicroSeconds = TimestampUS,
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{227B5C12-6A10-407A-926C-A0D95E83C3C5}")]
    public enum TriggerEdge : byte
    {
        /// <summary>No trigger; the edges follow from 1 on, as the trace editor's (part 143) edge list
        /// (index + 1) and a new record (no edge) take them. The trace object's names follow.</summary>
        None = 0,
        Rising = 1,
        Falling = 2,
        Both = 3,
        TRIG_NONE = None,
        TRIG_RAISING_EDGE = Rising,
        TRIG_FALLING_EDGE = Falling,
        TRIG_BOTH_EDGES = Both,
        TRIG_EDGE_NONE = None,
        TRIG_EDGE_POS = Rising,
        TRIG_EDGE_NEG = Falling,
        TRIG_EDGE_POS_NEG = Both,
        // Further members the visualization elements (part 064) use.
        Positive = Rising,
        Negative = Falling,
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{1F341420-545D-454B-B067-44AB853655AC}")]
    public enum TriggerState : uint
    {
        Idle,
        Active,
        Triggered,
        /// <summary>The recording was aborted; the state could not be read (the trace editor's states).</summary>
        Aborted,
        ReadStateUnknown,
        // The trace editor's (part 143) names: not started, waiting for the trigger, trigger found.
        NotStarted = Idle,
        running = Active,
        TRG_READY = Active,
        TRIGGERED = Triggered,
        TriggerFound = Triggered,
        reached = Triggered,
        TRG_HARDWARE = Triggered,
        aborted = Aborted,
        READSTATE_UNKNOWN = ReadStateUnknown
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{CE32507D-7D33-4496-A4BA-402F2A0FEB3B}")]
    public enum PacketState : uint
    {
        NotCreated,
        Created,
        Running,
        Stopped,
        /// <summary>The samples were uploaded; the state could not be read (the trace editor's states).</summary>
        Uploaded,
        Unknown,
        // The trace editor's (part 143) names: no packet (reset), started, stopped.
        Empty = NotCreated,
        STARTED = Running,
        STOPPED = Stopped,
        UNKNOWN = Unknown
    }

    /// <summary>A traced variable: its handle on the device, name, graph and warning settings, address.</summary>
    public interface ITraceMgrVariable
    {
        int nHandle { get; set; }

        string stVariableName { get; set; }

        int nGraphType { get; set; }

        int nGraphColor { get; set; }

        bool bActivateMinWarning { get; set; }

        float fMinWarningArea { get; set; }

        int nMinColor { get; set; }

        bool bActivateMaxWarning { get; set; }

        float fMaxWarningArea { get; set; }

        int nMaxColor { get; set; }

        int nYAxis { get; set; }

        ITraceMgrInfo tmiVariableInfo { get; }
    }

    public interface ITraceMgrVariable2 : ITraceMgrVariable
    {
        /// <summary>Whether the variable's graph is shown.</summary>
        bool bVisible { get; set; }
    }

    public interface ITraceMgrVariable3 : ITraceMgrVariable2
    {
        /// <summary>The time stamps and values read from the device.</summary>
        List<ulong> TimeStampBuffer { get; }

        List<object> ValueBuffer { get; }
    }

    /// <summary>A trace on the device: its packet's settings, trigger, status and variables.</summary>
    public interface ITraceMgrPacket
    {
        int nPacketHandle { get; set; }

        string stPacketName { get; set; }

        string stComment { get; set; }

        string stApplicationName { get; set; }

        string stTaskName { get; set; }

        uint uiEveryNCycles { get; set; }

        uint uiBufferEntries { get; set; }

        PacketFlags pfPacketFlags { get; set; }

        string stCondition { get; set; }

        ITraceMgrInfo tmiCondition { get; }

        string stTriggerVariable { get; set; }

        ITraceMgrInfo tmiTrigger { get; }

        TriggerEdge teTriggerEdge { get; set; }

        TriggerFlags tfTriggerFlags { get; set; }

        byte byTriggerPosition { get; set; }

        ITraceMgrStatus tmsStatus { get; }

        ITraceMgrVariable[] Variables { get; set; }
    }

    public interface ITraceMgrPacket2 : ITraceMgrPacket
    {
        /// <summary>The trigger level as an IEC literal.</summary>
        string TriggerLevel { get; set; }
    }

    public interface ITraceMgrPacket3 : ITraceMgrPacket2
    {
        uint uiPostTriggerSamples { get; set; }
    }

    /// <summary>Where a traced value lies on the device.</summary>
    public interface ITraceMgrInfo
    {
        AddressFlags afAddressFlags { get; set; }

        ushort usArea { get; set; }

        uint uiOffset { get; set; }

        uint uiAddress { get; set; }

        uint uiParameterId { get; set; }

        uint uiModuleType { get; set; }

        uint uiInstance { get; set; }

        uint uiSize { get; set; }

        int nBitOffset { get; set; }

        TypeClass tcTypeClass { get; set; }
    }

    public interface ITraceMgrInfo2 : ITraceMgrInfo
    {
        /// <summary>The monitoring service that reads the value.</summary>
        byte[] MonitoringService { get; set; }
    }

    public interface ITraceMgrInfo3 : ITraceMgrInfo2
    {
        /// <summary>The byte code that reads the value.</summary>
        LList<byte> Monitoring2ByteCode { get; set; }
    }

    public interface ITraceMgrStatus
    {
        PacketState psPacketState { get; set; }

        TriggerState tsTriggerState { get; set; }

        ulong ulTraceStartTimeStamp { get; set; }

        ulong ulTriggerTimeStamp { get; set; }

        DateTime dtTriggerStartDate { get; set; }

        /// <summary>The time stamps of the triggers recorded so far; null where there are none.</summary>
        System.Collections.Generic.List<ulong> alTriggerTimeStampHistory { get; set; }
    }

    /// <summary>Makes the packets and variables that the trace manager reads from the device.</summary>
    public interface ITraceObjectFactory
    {
        ITraceMgrPacket CreateTraceMgrPacket();

        ITraceMgrVariable CreateTraceMgrVariable();
    }

    /// <summary>The traces (packets) on the device: create, start, stop, delete, list, read their
    /// configuration, reset their trigger.</summary>
    public interface IDeviceTraceManager
    {
        void CreatePacket(ITraceMgrPacket tracePacket);

        void StartPacket(int nPacketHandle);

        void StopPacket(int nPacketHandle);

        List<string> ReadPacketList();

        void ResetTrigger(int nPacketHandle);

        void DeletePacket(string stPacketName);

        ITraceMgrPacket ReadPacketConfig(string stPacketName);
    }

    public interface IDeviceTraceManager2 : IDeviceTraceManager, IOfflineDeviceTraceManager
    {
        bool IsTriggerLevelValid(string stTriggerLevel, TypeClass tcTrigger, Guid gdApp);
    }

    public interface IDeviceTraceManager3 : IDeviceTraceManager2 { }

    public interface IDeviceTraceManager4 : IDeviceTraceManager3
    {
        /// <summary>Reads the packet's status and the samples recorded after the time stamp; false
        /// where the packet is not on the device.</summary>
        bool ReadPacket3(ITraceMgrPacket tmp, ulong ulPacketTimeStamp);
    }

    public interface IDeviceTraceManager5 : IDeviceTraceManager4 { }
}
