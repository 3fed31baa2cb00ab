/*
  * @brief This file contains an implementation of the 
  *        ScriptNotificationEventArgs interface.
  */

using System;
using PELTELOR.ElreVia.Core.Messages;
using Microsoft.Scripting;
using Severity = PELTELOR.ElreVia.Core.Messages.Severity;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// An implementation of the ScriptNotificationEventArgs interface
    /// </summary>
    internal class ScriptNotificationEventArgsImpl : ScriptNotificationEventArgs
    {
        /// <summary>
        /// Interal constructor
        /// </summary>
        /// <param   name="stMessage"> messageon notification </param>
        /// <param   name="severity"> cate gory of message same values as severerity in message category </param>
        /// <param   name="span"> span in source file where notification appeared </param>
        /// <param   name="errorCode"> internal ErrorCode </param>
        /// <param   name="executor"> script executor </param>
        /// <param   name="path"> path of the script </param>
        public ScriptNotificationEventArgsImpl(
            string              stMessage,
            Severity            severity,
            SourceSpan          span,
            int                 errorCode,
            IScriptExecutor2    executor,
            string              path)
        {
            // The executor is required because notification handlers call back into it, for
            // example to add script messages. The message falls back to a default and the path may
            // be null.
            if (executor == null)
                throw new ArgumentNullException("executor");

            // A null message becomes an empty string, so Message never returns null.
            _stMessage  = stMessage ?? "";
            _severity   = severity;
            _span       = span;
            _errorCode  = errorCode;
            _executor   = executor;
            _path       = path;
        }

        /// <summary>
        /// message on notification
        /// </summary>
        public override string Message
        {
            get
            {
                return _stMessage;
            }
        }

        /// <summary>
        /// category of message same values as severerity in message category
        /// </summary>
        public override Severity Severity
        {
            get
            {
                return _severity;
            }
        }

        /// <summary>
        /// Start of position in file
        /// </summary>
        public override int StartIndex
        {
            // When the span is not valid, meaning no source location is known, this and every
            // other position property return -1 instead of reading the span. Callers test for
            // positive values before printing a location.
            get { return _span.IsValid ? _span.Start.Index : -1; }
        }

        /// <summary>
        /// Start of line in file
        /// </summary>
        public override int StartLine
        {
            get { return _span.IsValid ? _span.Start.Line : -1; }
        }

        /// <summary>
        /// Start of column in file
        /// </summary>
        public override int StartColumn
        {
            get { return _span.IsValid ? _span.Start.Column : -1; }
        }

        /// <summary>
        /// Length of tokenspan in file
        /// </summary>
        public override int Length
        {
            // The same rule applies here: -1 means the length is unknown, while 0 is a real empty
            // span.
            get { return _span.IsValid ? _span.Length : -1; }
        }

        /// <summary>
        /// end line of token in file
        /// </summary>
        public override int EndLine
        {
            get { return _span.IsValid ? _span.End.Line : -1; }
        }

        /// <summary>
        /// end column of token in file
        /// </summary>
        public override int EndColumn
        {
            get { return _span.IsValid ? _span.End.Column : -1; }
        }

        /// <summary>
        /// end index of token in file
        /// </summary>
        public override int EndIndex
        {
            get { return _span.IsValid ? _span.End.Index : -1; }
        }

        /// <summary>
        /// internal Errorcode
        /// </summary>
        public override int ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// path of the script
        /// </summary>
        public override string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// script executor
        /// </summary>
        public override IScriptExecutor2 Executor
        {
            get { return _executor; }
        }

        private readonly string             _stMessage;
        private readonly Severity           _severity;
        private readonly SourceSpan         _span;
        private readonly int                _errorCode;
        private readonly IScriptExecutor2   _executor;
        private readonly string             _path;
    }
}
