/*
  * @brief This file contains the compiled script handed out by the executor, and the helper that
  *        reads its hosting objects back.
  */

using System;
using Microsoft.Scripting.Hosting;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// A compiled script of one executor: the hosting source, its compiled code and the listener
    /// that took the notes of the compiler.
    /// </summary>
    internal class ScriptSourceWrapper : IScriptSource
    {
        internal ScriptSourceWrapper(ScriptSource source, CompiledCode compiled, ScriptExecutor executor, ErrorListenerImpl listener)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (compiled == null)
                throw new ArgumentNullException("compiled");
            if (executor == null)
                throw new ArgumentNullException("executor");
            if (listener == null)
                throw new ArgumentNullException("listener");

            Source = source;
            Compiled = compiled;
            _executor = executor;
            Listener = listener;
        }

        public string Path
        {
            get { return Source.Path; }
        }

        public IScriptExecutor2 Executor
        {
            get { return _executor; }
        }

        internal readonly ScriptSource Source;
        internal readonly CompiledCode Compiled;
        internal readonly ErrorListenerImpl Listener;
        private readonly ScriptExecutor _executor;
    }

    /// <summary>
    /// Reads the hosting objects of a compiled script back. Only sources compiled by a
    /// ScriptExecutor of this assembly are accepted.
    /// </summary>
    internal static class ScriptSourceHelper
    {
        internal static CompiledCode GetCompiled(this IScriptSource source)
        {
            return Unwrap(source).Compiled;
        }

        internal static ScriptSource GetSource(this IScriptSource source)
        {
            return Unwrap(source).Source;
        }

        internal static ErrorListenerImpl GetErrorListener(IScriptSource source)
        {
            return Unwrap(source).Listener;
        }

        private static ScriptSourceWrapper Unwrap(IScriptSource source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            ScriptSourceWrapper wrapper = source as ScriptSourceWrapper;
            if (wrapper == null)
                throw new ArgumentException("The script source was not created by a script executor of the script engine!");
            return wrapper;
        }
    }

    /// <summary>
    /// The variables of the executor's main scope.
    /// </summary>
    internal class ScriptScopeWrapper : IScriptScope
    {
        internal ScriptScopeWrapper(ScriptScope scope)
        {
            if (scope == null)
                throw new ArgumentNullException("scope");
            _scope = scope;
        }

        public bool ContainsVariable(string name)
        {
            return _scope.ContainsVariable(name);
        }

        public object GetVariable(string name)
        {
            return _scope.GetVariable(name);
        }

        public void SetVariable(string name, object value)
        {
            _scope.SetVariable(name, value);
        }

        public System.Collections.Generic.IEnumerable<string> GetVariableNames()
        {
            return _scope.GetVariableNames();
        }

        private readonly ScriptScope _scope;
    }
}
