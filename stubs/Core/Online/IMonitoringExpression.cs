// Part of the stand-in for the platform: an expression that the online manager monitors, writes or
// forces on a device (a watch, a flow value, a parameter).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IMonitoringExpression
    {
        /// <summary>Whether the value is forced on the device.</summary>
        bool Forced { get; set; }

        /// <summary>The value last read, as the device's bytes.</summary>
        byte[] RawValue { get; set; }

        /// <summary>When the value was read.</summary>
        DateTime Timestamp { get; }

        VarRefState State { get; set; }

        bool MonitoringSuspended { get; }

        /// <summary>The value that the next write or force sends (or a PreparedValues mark), null for none.</summary>
        object PreparedValue { get; set; }

        byte[] PreparedRawValue { get; }

        IVarRef VarRef { get; }
    }

    public interface IMonitoringExpression2 : IMonitoringExpression
    {
        /// <summary>Whether the flow value's position was reached.</summary>
        bool Reached { get; set; }
    }

    public interface IMonitoringExpression3 : IMonitoringExpression2 { }
}
