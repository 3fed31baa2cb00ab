// Part of the stand-in for the platform: the script executor family (one script runtime, created by
// IScriptEngine.CreateScriptExecutor; the executor of part 042 implements them).
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>Decides whether a script driver is loaded into an executor.</summary>
    public delegate bool DriverFilter(IScriptDriver driver);

    public interface IScriptExecutor
    {
        IScriptEngine Engine { get; }

        /// <summary>Runs a script file, or the text itself where it is not a script file path.</summary>
        void Execute(string stFileOrPath);
        void ExecuteFile(string stFilePath);
        void ExecuteSource(string stScriptSource);

        void LoadDrivers();
        void LoadDrivers(DriverFilter accepted);

        /// <summary>Makes the value a global of the scripts run by this executor.</summary>
        void ProvideObjectForScript(string name, object value);

        bool TraceActive { get; set; }

        IMessageCategory ScriptMessageCategory { get; set; }
        IMessage AddScriptMessage(Severity sev, string stText);
        IMessage AddScriptMessage(Severity sev, string stText, Color messageColor);
        IMessage AddScriptMessage(Severity sev, string stText, int iProject, Guid obj, long lPosition, short sLength);

        event EventHandler<ScriptExecutionEventArgs> Executing;
        event EventHandler<ScriptExecutionEventArgs> Executed;
    }

    public interface IScriptExecutor2 : IScriptExecutor
    {
        void ExecuteSource(string stScriptSource, string stModulePath);
        IScriptSource CompileSource(string stSource, string stModulePath, EventHandler<ScriptNotificationEventArgs> handler = null);
        IScriptSource CompileFile(string stFilePath, EventHandler<ScriptNotificationEventArgs> handler = null);
        void Execute(IScriptSource source, EventHandler<ScriptNotificationEventArgs> handler = null);

        /// <summary>The globals of the scripts run by this executor.</summary>
        IScriptScope ScriptScope { get; }

        event EventHandler<ScriptCompilationEventArgs> Compiling;
        event EventHandler<ScriptCompilationEventArgs> Compiled;
    }

    public interface IScriptExecutor3 : IScriptExecutor2
    {
        /// <summary>The script's sys.argv; element 0 is the script path.</summary>
        IList<object> ScriptArguments { get; }
    }

    /// <summary>A compiled script of one executor.</summary>
    public interface IScriptSource
    {
        string Path { get; }
        IScriptExecutor2 Executor { get; }
    }

    /// <summary>The variables of a script scope.</summary>
    public interface IScriptScope
    {
        bool ContainsVariable(string name);
        object GetVariable(string name);
        void SetVariable(string name, object value);
        IEnumerable<string> GetVariableNames();
    }
}
