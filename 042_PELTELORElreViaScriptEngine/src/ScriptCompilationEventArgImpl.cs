/*
  * @brief This file contains an implementation of the 
  *        ScriptCompilationEventArgs interface.
  */

using System;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Helper class for the script compiler. Allows reporting of errors.
    /// </summary>
    internal class ScriptCompilationEventArgImpl : ScriptCompilationEventArgs
    {
        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="origin">the object which triggers the compilation event</param>
        /// <param name="stPath">path of the script</param>
        /// <param name="errorListener">the error listener in charge of the processed script</param>
        internal ScriptCompilationEventArgImpl(
            object               origin,
            string               stPath, 
            ErrorListenerImpl    errorListener)
        {
            // Only the listener is required, because Executor and Notifications go through it.
            // Origin and path may be null and are returned as given.
            if (errorListener == null)
                throw new ArgumentNullException("errorListener");

            _origin         = origin;
            _stPath         = stPath;
            _errorListener  = errorListener;
        }

        #region ScriptCompilationEventArgs Implementation

        /// <summary>
        /// Exceptin during the compilation, NULL if there wasn't
        /// an exception.
        /// </summary>
        public override Exception Exception
        {
            get { return ExceptionMember; }
        }

        /// <summary>
        /// path of the script
        /// </summary>
        public override string Path
        {
            get { return _stPath; }
        }
        
        /// <summary>
        /// script executor
        /// </summary>
        public override IScriptExecutor2 Executor
        {
            get { return _errorListener.Executor; }
        }
        
        /// <summary>
        /// compiled script
        /// </summary>
        public override IScriptSource Source
        {
            get { return SourceMember; }
        }

        /// <summary>
        /// process who triggers the compilation event
        /// </summary>
        public override object Origin
        {
            get { return _origin; }
        }

        /// <summary>
        /// Event which is issued repeatedly with script
        /// notifications (like errors, warnings, etc) during
        /// script compilation.
        /// </summary>
        public override event EventHandler<ScriptNotificationEventArgs> Notifications
        {
            // Handlers are attached to the listener itself. They stay subscribed there and receive
            // its events until they are removed again, independent of this event args object.
            add     { _errorListener.ScriptEvent += value; }
            remove  { _errorListener.ScriptEvent -= value; }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// These are assigned by code in this assembly after construction. Until then, Exception
        /// and Source return null.
        /// </summary>
        internal Exception ExceptionMember;
        internal IScriptSource SourceMember;

        private readonly object             _origin;
        private readonly string             _stPath;
        private readonly ErrorListenerImpl  _errorListener;
    
        #endregion
        
    }
}
