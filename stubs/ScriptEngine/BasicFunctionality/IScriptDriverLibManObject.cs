// Part of the stand-in for the platform: the library categories that scripts see and the library
// manager script driver that wraps them (ScriptDriverLibManObject of part 018).
using System;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface ILibCategory
    {
        Guid guid { get; }
        ILibCategory parent { get; }
    }
}

namespace PELTELOR.ElreVia.ScriptEngine
{
    public interface IScriptDriverLibManObject
    {
        ILibCategory Wrap(PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory category);
        PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory Unwrap(ILibCategory scriptCategory);
    }
}
