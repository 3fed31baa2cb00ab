using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IPMCLI
{
    /// <summary>
    /// Takes each plug-in that the profile check reports missing out of the profile.
    /// </summary>
    class CleanupProfileReporter : IProfileCheckReporter
    {
        private readonly Profile _profile;

        internal CleanupProfileReporter(Profile profile)
        {
            _profile = profile;
        }

        public void ReportMissingPlugIn(Guid plugInGuid, VersionConstraint constraint)
        {
            Console.WriteLine("Removing {0} [{1}]", plugInGuid.ToString("B"), constraint);
            _profile.SetVersionConstraint(plugInGuid, null);
        }
    }
}
