// Part of the stand-in for the platform: the trace manager of a device (its traces, their variables,
// packets and state) and the factory of trace objects that it reads into.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>How the address of a traced variable is given.</summary>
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
        BoolMonitor2 = 64
    }

    [Flags]
    public enum TriggerFlags : uint
    {
        None = 0,
        AlwaysOn = 1,
        PreTrigger = 2
    }

    [Flags]
    public enum PacketFlags : uint
    {
        None = 0,
        ConditionalTrace = 1
    }

    public enum TriggerEdge : byte
    {
        Rising,
        Falling,
        Both
    }

    public enum TriggerState : uint
    {
        Idle,
        Active,
        Triggered
    }

    public enum PacketState : uint
    {
        NotCreated,
        Created,
        Running,
        Stopped
    }

    public interface ITraceMgrVariable { }

    public interface ITraceMgrVariable2 : ITraceMgrVariable { }

    public interface ITraceMgrVariable3 : ITraceMgrVariable2 { }

    public interface ITraceMgrPacket { }

    public interface ITraceMgrPacket2 : ITraceMgrPacket { }

    public interface ITraceMgrPacket3 : ITraceMgrPacket2 { }

    public interface ITraceMgrInfo { }

    public interface ITraceMgrInfo2 : ITraceMgrInfo { }

    public interface ITraceMgrInfo3 : ITraceMgrInfo2 { }

    public interface ITraceMgrStatus { }

    public interface ITraceObjectFactory { }

    public interface IDeviceTraceManager { }

    public interface IDeviceTraceManager2 : IDeviceTraceManager { }

    public interface IDeviceTraceManager3 : IDeviceTraceManager2 { }

    public interface IDeviceTraceManager4 : IDeviceTraceManager3 { }

    public interface IDeviceTraceManager5 : IDeviceTraceManager4 { }
}
