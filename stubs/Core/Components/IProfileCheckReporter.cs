// Part of the stand-in for the platform: the reporter of the profile check (ComponentManager3.CheckProfile).
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public interface IProfileCheckReporter
    {
        /// <summary>A plug-in of the profile of which no installed version meets its constraint (null
        /// where the profile has none for it).</summary>
        void ReportMissingPlugIn(Guid plugInGuid, VersionConstraint constraint);
    }
}
