// Part of the stand-in for the platform: what the start hands to the component manager to check the
// licences of the plug-ins while their cache is built.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Licensing
{
    public interface ILicensingInitializationReporter
    {
        /// <summary>True where the plug-in's licence is present.</summary>
        bool CheckLicense(PlugInInformation plugInInfo);

        /// <summary>True disables the plug-ins that lack their licence; false loads them anyway.</summary>
        bool ReportMissingLicenses(IEnumerable<PlugInInformation> plugInInfos);
    }
}
