// Part of the stand-in for the platform: an expression that the online manager monitors, writes or
// forces on a device (a watch, a flow value, a parameter).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IMonitoringExpression
    {
    }

    public interface IMonitoringExpression2 : IMonitoringExpression { }

    public interface IMonitoringExpression3 : IMonitoringExpression2 { }
}
