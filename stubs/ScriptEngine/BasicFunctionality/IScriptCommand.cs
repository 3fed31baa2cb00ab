// Part of the stand-in for the platform: the commands and object factories that scripts see (the
// system script driver of part 045 implements them).
using System;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptCommand
    {
        string name { get; }
        string description { get; }
        string[] tokens { get; }
        Guid guid { get; }
        void execute(params string[] stBatchArguments);
    }

    public interface IScriptObjectFactory
    {
        Guid guid { get; }
        Guid object_type { get; }
        Guid object_namespace { get; }
        string name { get; }
        string description { get; }
    }
}
