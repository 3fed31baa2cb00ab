// Part of the stand-in for the platform: the interface of a profile (its plug-ins with their version
// constraints, and the extensions that installed packages control), implemented by Profile.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public interface IProfile
    {
        Guid[] GetEntries();
        IVersionConstraint GetVersionConstraint(Guid plugInGuid);
        Version GetControlledExtension(string stOriginator, Guid plugInGuid);
        void AddControlledExtension(string stOriginator, Guid plugInGuid, Version version);
        void RemoveControlledExtension(string stOriginator, Guid plugInGuid);
    }
}
