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

        /// <summary>As IFdtIntegration4's (the version that part 032's CANopen online page asks this interface for).</summary>
        bool IsObjectDtmEnabled(int nProjectHandle, Guid objectGuid);

        string GetDtmStateString(int nProjectHandle, Guid objectGuid);

        /// <summary>Shows the DTM of the device object as offline (its connection was lost; part 032's CANopen channel).</summary>
        void SetDtmOffline(int nProjectHandle, Guid objectGuid);
    }

    public interface IFdtIntegration3 : IFdtIntegration2
    {
        /// <summary>bool.TrueString or bool.FalseString, or another text where the object is no FDT object.</summary>
        string CheckFdtFeatureSupport(FdtFeature feature, Guid objectGuid, bool bDefault, object parameter);
    }
}
