// Part of the stand-in for the platform: the FDT integration service (a system instance that only
// exists where an FDT part is loaded) and the features it answers for.
using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public enum FdtFeature
    {
        ExportChangesOnly
    }

    public interface IFdtIntegration
    {
        /// <summary>Lets the user pick device type managers and installs their descriptions; null where cancelled.</summary>
        PELTELOR.ElreVia.Core.Device.IDeviceIdentification[] SelectAndInstallDtms(System.Windows.Forms.IWin32Window owner);
    }

    public interface IFdtIntegration2 : IFdtIntegration
    {
        /// <summary>Runs a standard command on the DTM of the device object; its answer as XML.</summary>
        string ExecuteStandardDtmCommand(int nProjectHandle, System.Guid objectGuid, StandardDtmCommands command, string stParameter);
    }

    public interface IFdtIntegration3 : IFdtIntegration2
    {
        /// <summary>bool.TrueString or bool.FalseString, or another text where the object is no FDT object.</summary>
        string CheckFdtFeatureSupport(FdtFeature feature, Guid objectGuid, bool bDefault, object parameter);
    }
}
