// Part of the stand-in for the platform: the script object `online` (part 142 implements it): online
// applications and devices of the project, and the credentials that script logins use.
using System;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptOnline
    {
        IScriptOnlineApplication create_online_application(IExtendedObject<IScriptObject> application);

        IScriptOnlineDevice create_online_device(IExtendedObject<IScriptObject> device = null);

        string UNFORCE { get; }

        string UNFORCE_RESTORE { get; }
    }

    public interface IScriptOnline2 : IScriptOnline
    {
        void set_default_credentials(string username, string password = null);

        void set_specific_credentials(object target, string username, string password = null);

        void clear_all_credentials();
    }

    public interface IScriptOnline3 : IScriptOnline2
    {
        PELTELOR.ElreVia.Core.Online.CredentialSourceKind auth_fallback_modes { get; set; }
    }
}
