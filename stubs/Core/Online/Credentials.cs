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

    [Flags]
    public enum CredentialSourceKind
    {
        None = 0,
        User = 1,
        Stored = 2,
        All = User | Stored
    }

    public abstract class Credentials
    {
    }

    /// <summary>The question for credentials, answered by setting them or cancelled with an error.</summary>
    public interface IProvideCredentialsArgs
    {
        /// <summary>The kinds of credentials that may be given.</summary>
        CredentialsType SupportedCredentialTypes { get; }

        Credentials Credentials { get; set; }

        /// <summary>Ends the login with the error.</summary>
        void Cancel(Exception ex);
    }

    /// <summary>The question for the credentials of a device.</summary>
    public interface IProvideDeviceCredentialsArgs : IProvideCredentialsArgs
    {
        IDeviceAddress Address { get; }

        Guid DeviceObjectGuid { get; }

        int DeviceObjectProjectHandle { get; }
    }

    /// <summary>Asks for the credentials (the user interface sets the handler).</summary>
    public delegate void ProvideCredentialsHandler(object sender, IProvideCredentialsArgs args);

    /// <summary>Credentials that logins use while the context lives.</summary>
    public interface ITemporaryLoginCredentialsContext
    {
        /// <summary>Gives the credentials; false where the context has none for the question.</summary>
        bool QueryForCredentials(object sender, IProvideCredentialsArgs args);

        /// <summary>Where else credentials may come from where the context has none (none: nowhere).</summary>
        CredentialSourceKind PermittedSourceKindsForFallback { get; }
    }
}
