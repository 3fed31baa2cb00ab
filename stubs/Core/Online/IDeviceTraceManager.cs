// Part of the stand-in for the platform: the trace manager of a device (its traces, their variables,
// packets and state) and the factory of trace objects that it reads into.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface ITraceMgrVariable { }

    public interface ITraceMgrPacket { }

    public interface ITraceMgrPacket2 : ITraceMgrPacket { }

    public interface ITraceMgrPacket3 : ITraceMgrPacket2 { }

    public interface ITraceMgrInfo { }

    public interface ITraceMgrStatus { }

    public interface ITraceObjectFactory { }

    public interface IDeviceTraceManager { }

    public interface IDeviceTraceManager2 : IDeviceTraceManager { }

    public interface IDeviceTraceManager3 : IDeviceTraceManager2 { }

    public interface IDeviceTraceManager4 : IDeviceTraceManager3 { }

    public interface IDeviceTraceManager5 : IDeviceTraceManager4 { }
}
