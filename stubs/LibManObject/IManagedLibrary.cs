// Part of the stand-in for the platform: an installed managed library (implemented by part 027).
using System;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibrary
    {
        string DisplayName { get; }
        IProjectInfoObject ProjectInfo { get; }
        string Company { get; }
        string Title { get; }
        Version Version { get; }
        string[] Dependencies { get; }
        string DefaultNamespace { get; }
    }

    public interface IManagedLibrary2 : IManagedLibrary
    {
        Guid[] CategoryIds { get; }
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibrary3 : IManagedLibrary2
    {
        /// <summary>The library needs a licence (a dongle of its firm and product code).</summary>
        bool LicenseRequired { get; }
        bool GetRequiredLicenseInfo(out uint firmCode, out uint productCode);
        bool GetRequiredLicenseInfo(out uint firmCode, out uint productCode, out string activationUrl, out string activationMail);
        /// <summary>Whether the licence the library needs is present.</summary>
        bool CheckLicense();
    }
}
