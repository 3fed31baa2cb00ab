// Part of the stand-in for the platform: the `system` object of scripts (messages, prompts, commands,
// object factories, delays, exit) and its helpers; the system script driver of part 045 implements them.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    /// <summary>Code that a script runs on the primary thread.</summary>
    public delegate void PieceOfCode();

    /// <summary>Answers a multiple choice prompt: the index of the chosen option.</summary>
    public delegate int MultipleChoiceSelector(string[] options);

    /// <summary>Answers a selection prompt: whether the item (as text) is selected.</summary>
    public delegate bool PromptChoiceFilter(string item);

    /// <summary>How the prompts and messages of the message service are handled while a script runs.</summary>
    [Flags]
    public enum PromptHandling
    {
        None = 0,
        /// <summary>Simple messages and OK prompts are written to the script messages.</summary>
        Log = 0x01,
        /// <summary>Simple messages and OK prompts are passed on to the message service.</summary>
        MessageService = 0x02,
        /// <summary>The message key of each message is written to the script messages.</summary>
        MessageKeyInLog = 0x04,
        /// <summary>The console message service writes to the console (it is silent otherwise).</summary>
        ConsoleOutput = 0x08,
        /// <summary>system.ui's messages and prompts go through the (script's) message service.</summary>
        MessageServiceOrNothing = 0x10,
        /// <summary>Without a window, system.ui asks on the console.</summary>
        NoUi = 0x20
    }

    public interface IScriptCommands : IEnumerable<IScriptCommand>
    {
        IScriptCommand this[Guid guid] { get; }
    }

    public interface IScriptObjectFactories : IEnumerable<IScriptObjectFactory>
    {
        IScriptObjectFactory this[Guid factory_guid] { get; }
        IEnumerable<IScriptObjectFactory> search_factories_for(Guid typeguid);
    }

    /// <summary>A message of the message storage as scripts see it.</summary>
    public interface IScriptMessage
    {
        IExtendedObject<IScriptProject> project { get; }
        IExtendedObject<IScriptObject> @object { get; }
        long position { get; }
        string position_text { get; }
        short position_offset { get; }
        short length { get; }
        string text { get; }
        Severity severity { get; }
        bool has_details_handler { get; }
        void call_details_handler();
        Icon icon { get; }
        uint? number { get; }
        string prefix { get; }
    }

    /// <summary>Messages, prompts and dialogs of scripts (a window or the console).</summary>
    public interface IScriptUI
    {
        void error(string message, string messageKey = null, params object[] arguments);
        void warning(string message, string messageKey = null, params object[] arguments);
        void info(string message, string messageKey = null, params object[] arguments);
        PromptResult prompt(string message, PromptChoice choice, PromptResult default_result, string store_description = null, string store_key = null, string messageKey = null, params object[] arguments);
        IList<object> select_many(string message, PromptChoice choice, PromptResult defaultresult, IList<object> items, string message_key = null, params object[] arguments);
        IList<object> choose(string message, IList<object> options, int initial_selection = 0, bool cancellable = false, string messageKey = null, params object[] arguments);
        void reset_stored_result(string store_key);
        object open_file_dialog(string title = null, string filename = null, string directory = null, string filter = null, int? filterIndex = null, string default_extension = null, Guid? stateguid = null, bool multiselect = false, bool check_file_exists = true, bool check_path_exists = true);
        string save_file_dialog(string title = null, string filename = null, string directory = null, string filter = null, int? filterIndex = null, string default_extension = null, Guid? stateguid = null, bool check_file_exists = false, bool check_path_exists = true, bool check_overwrite = true, bool check_create = false);
        string browse_directory_dialog(string message = null, string path = null, Environment.SpecialFolder root_folder = Environment.SpecialFolder.Desktop, bool new_folder_button = true);
        string query_string(string message = null, string text = "", bool multi_line = false, bool cancellable = false);
        string query_password(string message = null, string password = "", bool cancellable = false);
        IList<object> query_credentials(string message = null, string username = "", string password = "", bool cancellable = false);
    }

    public interface ISystem
    {
        void exit(int exitcode);
        bool trace { get; set; }
        bool ui_present { get; }
        void write_message(Severity severity, string stMessage, IScriptTreeObject obj = null, long position = -1, short length = 0);
        void write_message(Severity severity, string stMessage, IExtendedObject<IScriptObject> obj, long position, short length);
        void write_message(Severity severity, string stMessage, IExtendedObject<IScriptProject> obj);
        IList<string> get_messages(Guid categoryGuid);
        IList<string> get_messages(string stCategoryGuid = null);
        void process_messageloop();
        void delay(int nMilliSeconds);
        IDictionary<object, object> prompt_answers { get; }
        string executable_filename { get; }
        PromptHandling prompt_handling { get; set; }
        IScriptUI ui { get; }
    }

    public interface ISystem2 : ISystem
    {
        Guid search_command_guid(params string[] tokens);
        void execute_on_primary_thread(PieceOfCode code, bool async = false);
        IEnumerable<Guid> search_factories_for(Guid typeguid);
        Guid object_produced_by_factory(Guid factoryguid);
        IScriptCommands commands { get; }
        IScriptObjectFactories factories { get; }
    }

    public interface ISystem3 : ISystem2
    {
        IList<IScriptMessage> get_message_objects(string stCategoryGuid = null, Severity severities = (Severity)uint.MaxValue);
        IList<IScriptMessage> get_message_objects(Guid categoryGuid, Severity severities = (Severity)uint.MaxValue);
        IList<Guid> get_message_categories(bool bActive = true);
        string get_message_category_description(Guid categoryGuid);
        void clear_messages(string stCategoryGuid = null);
        void clear_messages(Guid categoryGuid);
    }
}
