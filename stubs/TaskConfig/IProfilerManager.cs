// Part of the stand-in for the platform: the profiler manager (system instance; part 072 holds it).
using System;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface IProfilerManager
    {
        /// <summary>The profiler of the application in the project (made on first request).</summary>
        IProfiler GetProfiler(Guid appGuid, int projectHandle);
    }
}
