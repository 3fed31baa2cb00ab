// Part of the stand-in for the platform: an application as the script object `online` gives it (part
// 142 implements it): login, start/stop, values.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>How a login treats a changed application.</summary>
    public enum OnlineChangeOption
    {
        Never,
        Try,
        Force
    }

    public interface IScriptOnlineApplication
    {
        IExtendedObject<IScriptObject> application { get; }

        void login(OnlineChangeOption onlineChangeOption, bool bDeleteForeignApps);

        void logout();

        bool is_logged_in { get; }

        void start();

        void stop();

        ApplicationState application_state { get; }

        OperatingState operation_state { get; }

        void create_boot_application();

        void source_download();

        void set_prepared_value(string stExpression, string stText);

        string get_prepared_value(string stExpression);

        string read_value(string stExpression);

        IList<string> read_values(IEnumerable<string> expressions);

        IList<string> read_values(params string[] expressions);

        IList<string> get_prepared_expressions();

        IList<string> get_forced_expressions();

        void write_prepared_values();

        void force_prepared_values();

        void unforce_all_values();

        int timeout { get; set; }
    }

    public interface IScriptOnlineApplication2 : IScriptOnlineApplication
    {
        void set_unforce_value(string stExpression, bool bRestore);

        void reset(ResetOption resetOption, bool forceKill);

        IScriptOnlineDevice get_online_device();
    }

    /// <summary>Values that could not be written, forced or unforced; their expressions.</summary>
    public class ValuesFailedException : Exception
    {
        public ValuesFailedException(IList<string> expressions)
            : base("Failed for: " + string.Join(", ", expressions))
        {
            this.expressions = expressions;
        }

        public IList<string> expressions { get; }
    }
}
