// Part of the stand-in for the platform: the interface of the script engine service (the engine is
// PELTELOR.ElreVia.ScriptEngine.ScriptEngine of part 042, reached as a system instance).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine
{
    public interface IScriptEngine
    {
        /// <summary>Runs a script file (or source text) in a new executor with all drivers loaded.</summary>
        void Execute(string stScript);

        IScriptExecutor CreateScriptExecutor();

        /// <summary>The script-side type of a CLR class or enum.</summary>
        object PrepareType(Type classOrEnum);

        IExtendedObject<T> CreateExtendedObject<T>(T baseObject) where T : IBaseObject<T>;

        IDictionary<object, object> CreatePythonDictionary();
        IList<object> CreatePythonList();
        IList<object> CreatePythonTuple(params object[] contents);
        IList<object> CreatePythonTuple(IEnumerable<object> contents);
    }

    public interface IScriptEngine2 : IScriptEngine
    {
        IScriptExecutor2 CreateScriptExecutor(IDictionary<string, object> options);

        /// <summary>The trace setting that new executors start with.</summary>
        bool TracingEnabledByDefault { get; set; }
    }
}
