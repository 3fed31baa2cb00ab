// Part of the stand-in for the platform: the event arguments of the script executor (compiling,
// executing, notifications of the compiler), implemented by part 042.
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine
{
    public abstract class ScriptCompilationEventArgs : EventArgs
    {
        public abstract Exception Exception { get; }
        public abstract string Path { get; }
        public abstract IScriptExecutor2 Executor { get; }
        public abstract IScriptSource Source { get; }
        public abstract object Origin { get; }
        public abstract event EventHandler<ScriptNotificationEventArgs> Notifications;
    }

    public abstract class ScriptExecutionEventArgs : EventArgs
    {
        public abstract string Path { get; }
        public abstract IScriptExecutor Executor { get; }
        public abstract IScriptSource Source { get; }

        /// <summary>The exception that ended the run, or null.</summary>
        public abstract Exception Exception { get; }
        public abstract event EventHandler<ScriptNotificationEventArgs> Notifications;
    }

    public abstract class ScriptExecutionEventArgs2 : ScriptExecutionEventArgs
    {
        public abstract object ReturnValue { get; }
    }

    public abstract class ScriptExecutionEventArgs3 : ScriptExecutionEventArgs2
    {
        /// <summary>The exit code of a script that called sys.exit.</summary>
        public abstract int ExitCode { get; }
        public abstract object ExitArg { get; }
    }

    /// <summary>A note of the compiler (error, warning) with its place in the script.</summary>
    public abstract class ScriptNotificationEventArgs : EventArgs
    {
        public abstract string Message { get; }
        public abstract Severity Severity { get; }
        public abstract int StartIndex { get; }
        public abstract int StartLine { get; }
        public abstract int StartColumn { get; }
        public abstract int Length { get; }
        public abstract int EndLine { get; }
        public abstract int EndColumn { get; }
        public abstract int EndIndex { get; }
        public abstract int ErrorCode { get; }
        public abstract string Path { get; }
        public abstract IScriptExecutor2 Executor { get; }
    }

    /// <summary>A script that does not compile, with the place of the fault.</summary>
    public class SyntaxErrorException : Exception
    {
        public SyntaxErrorException(string message, Exception innerException, int line, int column)
            : base(message, innerException)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
    }
}
