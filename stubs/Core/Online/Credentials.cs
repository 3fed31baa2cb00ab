// Part of the stand-in for the platform: the credentials of a login to a device, asked for through the
// handler that the user interface sets on the online manager.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    [Flags]
    public enum CredentialsType
    {
        None = 0,
        UserPassword = 1
    }

    public enum CredentialSourceKind
    {
        All
    }

    public abstract class Credentials
    {
    }

    public interface IProvideCredentialsArgs
    {
    }

    public interface IProvideDeviceCredentialsArgs : IProvideCredentialsArgs
    {
    }

    /// <summary>Asks for the credentials; false where the user cancels.</summary>
    public delegate bool ProvideCredentialsHandler(IProvideCredentialsArgs args);

    /// <summary>Credentials that logins use while the context lives.</summary>
    public interface ITemporaryLoginCredentialsContext : IDisposable
    {
    }
}
