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
        VarOnlineChangeable = 128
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
        TRIGF_USE_TRIGGER_VARIABLE = UseTriggerCondition
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{6188D795-D831-43B4-9FA4-BFD9DAB7D858}")]
    [Flags]
    public enum PacketFlags : uint
    {
        None = 0,
        ConditionalTrace = 1
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{227B5C12-6A10-407A-926C-A0D95E83C3C5}")]
    public enum TriggerEdge : byte
    {
        Rising,
        Falling,
        Both,
        /// <summary>No trigger (the trace object's names follow).</summary>
        None,
        TRIG_NONE = None,
        TRIG_RAISING_EDGE = Rising,
        TRIG_FALLING_EDGE = Falling,
        TRIG_BOTH_EDGES = Both
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{1F341420-545D-454B-B067-44AB853655AC}")]
    public enum TriggerState : uint
    {
        Idle,
        Active,
        Triggered
    }

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{CE32507D-7D33-4496-A4BA-402F2A0FEB3B}")]
    public enum PacketState : uint
    {
        NotCreated,
        Created,
        Running,
        Stopped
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

    public interface ITraceMgrVariable2 : ITraceMgrVariable { }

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

    public interface IDeviceTraceManager { }

    public interface IDeviceTraceManager2 : IDeviceTraceManager { }

    public interface IDeviceTraceManager3 : IDeviceTraceManager2 { }

    public interface IDeviceTraceManager4 : IDeviceTraceManager3 { }

    public interface IDeviceTraceManager5 : IDeviceTraceManager4 { }
}
