/*
  * @brief This file contains the error listener of the script compiler.
  */

using System;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Severity = PELTELOR.ElreVia.Core.Messages.Severity;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Receives the notes of the compiler for one script source, passes each on as a
    /// ScriptNotificationEventArgs and keeps the most severe error as the exception to throw.
    /// </summary>
    internal class ErrorListenerImpl : ErrorListener
    {
        internal ErrorListenerImpl(EventHandler<ScriptNotificationEventArgs> handler, ScriptExecutor executor)
        {
            if (executor == null)
                throw new ArgumentNullException("executor");

            _executor = executor;
            if (handler != null)
                ScriptEvent += handler;
        }

        /// <summary>
        /// Notes of the compiler, and of the executor's own checks (old print statements).
        /// </summary>
        internal event EventHandler<ScriptNotificationEventArgs> ScriptEvent;

        internal IScriptExecutor2 Executor
        {
            get { return _executor; }
        }

        /// <summary>
        /// True once an error or fatal error was reported.
        /// </summary>
        internal bool HadErrors
        {
            get { return _mostSevereException != null; }
        }

        /// <summary>
        /// The first error of the highest severity reported, as a SyntaxErrorException with its
        /// line and column; the traceback text of the script lies in its Data.
        /// </summary>
        internal Exception MostSevereException
        {
            get { return _mostSevereException; }
        }

        public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Microsoft.Scripting.Severity severity)
        {
            if (severity >= Microsoft.Scripting.Severity.Error
                && (_mostSevereException == null || severity > _mostSevereSeverity))
            {
                _mostSevereSeverity = severity;
                _mostSevereException = CreateException(source, message, span, errorCode, severity);
            }

            OnScriptEvent(source, message, span, errorCode, Convert(severity));
        }

        internal void OnScriptEvent(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
        {
            EventHandler<ScriptNotificationEventArgs> handler = ScriptEvent;
            if (handler != null)
                handler(_executor, new ScriptNotificationEventArgsImpl(message, severity, span, errorCode, _executor, source == null ? null : source.Path));
        }

        private static Exception CreateException(ScriptSource source, string message, SourceSpan span, int errorCode, Microsoft.Scripting.Severity severity)
        {
            int iLine = span.IsValid ? span.Start.Line : -1;
            int iColumn = span.IsValid ? span.Start.Column : -1;
            string stLine = null;
            if (source != null && iLine > 0)
            {
                try
                {
                    stLine = source.GetCodeLine(iLine);
                }
                catch (Exception)
                {
                }
            }

            var scriptError = new Microsoft.Scripting.SyntaxErrorException(
                message, source == null ? null : source.Path, null, stLine, span, errorCode, severity);
            var result = new SyntaxErrorException(message, scriptError, iLine, iColumn);
            string stFormatted;
            try
            {
                stFormatted = source.Engine.GetService<ExceptionOperations>().FormatException(scriptError);
            }
            catch (Exception)
            {
                stFormatted = String.Format("File \"{0}\", line {1}, column {2}: {3}", source == null ? null : source.Path, iLine, iColumn, message);
            }
            result.Data["PELTELOR.ElreVia.ScriptEngine.Formatted"] = stFormatted;
            return result;
        }

        private static Severity Convert(Microsoft.Scripting.Severity severity)
        {
            switch (severity)
            {
                case Microsoft.Scripting.Severity.FatalError:
                    return Severity.FatalError;
                case Microsoft.Scripting.Severity.Error:
                    return Severity.Error;
                case Microsoft.Scripting.Severity.Warning:
                    return Severity.Warning;
                default:
                    return Severity.Info;
            }
        }

        private readonly ScriptExecutor _executor;
        private Exception _mostSevereException;
        private Microsoft.Scripting.Severity _mostSevereSeverity;
    }
}
