/*
  * @brief This file contains an implementation of the 
  *        ScriptExecutionEventArgs3 interface.
  */

using System;
using Microsoft.Scripting;

namespace PELTELOR.ElreVia.ScriptEngine
{
	/// <summary>
	/// Implementation of the ScriptExecutionEventArgs3 interface
	/// </summary>
	internal class ScriptExecutionEventargImpl 
	    : ScriptExecutionEventArgs3
	{
        #region Internal helper methods

		/// <summary>
		/// Internal constructor
		/// </summary>
		/// <param name="source"> script source </param>
		internal ScriptExecutionEventargImpl(IScriptSource source)
		{
            // Path, Executor and Notifications all read through the source, so a null source is
            // rejected here instead of failing later in one of those getters.
            if (source == null)
                throw new ArgumentNullException("source");

			_source = source;
		}

        /// <summary>
        /// Retrieves all error listeners associated with the script source
        /// </summary>
		private ErrorListenerImpl ErrorListener
		{
			get
			{
                // The listener is looked up on every access, not cached, so Notifications add and
                // remove always reach whatever listener the helper returns for this source at that
                // moment.
                return ScriptSourceHelper.GetErrorListener(_source);
			}
		}

        #endregion

        #region Interface ScriptExecutionEventArgs3

        /// <summary>
        /// ExitArg property which can be used of script execution.
        /// </summary>
        public override object ExitArg
        {
            get { return ExitArgMember; }
        }

        /// <summary>
        /// Exception valid if script hasn't executed properly.
        /// </summary>
        public override Exception Exception
        {
            get { return ExceptionMember; }
        }

        /// <summary>
        /// ExitCode property which can be used of script execution.
        /// </summary>
        public override int ExitCode
        {
            get { return ExitCodeMember; }
        }

        /// <summary>
        /// path of the script
        /// </summary>
        public override string Path
        {
            get { return _source.Path; }
        }
	
        /// <summary>
        /// Script executor
        /// </summary>
		public override IScriptExecutor Executor
		{
			get { return Source.Executor; }
		}

        /// <summary>
        /// Compiled script
        /// </summary>
		public override IScriptSource Source
		{
			get { return _source; }
		}

        /// <summary>
        /// Event which is triggered for each script notification which has been issued
        /// during script execution.
        /// </summary>
		public override event EventHandler<ScriptNotificationEventArgs> Notifications
		{
			add 
            { ErrorListener.ScriptEvent += value; } 
			remove
            { ErrorListener.ScriptEvent -= value; }
		}

		/// <summary>
		/// return value of the scipt execution
		/// </summary>
		public override object ReturnValue
		{
			get{return ReturnValueMember;}
		}
        #endregion

        #region Attributes

        /// <summary>
        /// These fields are internal so code in this assembly can fill them in after the run. Until
        /// they are set, the getters return null and zero.
        /// </summary>
        internal object ExitArgMember;
        internal Exception ExceptionMember;
        internal int ExitCodeMember;
        internal object ReturnValueMember;

        private readonly IScriptSource _source;	

        #endregion
	}
}
