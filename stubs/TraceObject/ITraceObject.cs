// Part of the stand-in for the platform: a trace object (part 086 TraceObject).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceObject : IObject
    {
    }
}
