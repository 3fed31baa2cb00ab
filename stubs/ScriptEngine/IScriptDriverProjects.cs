// Part of the stand-in for the platform: the interface of the projects script driver (implemented by
// PELTELOR.ElreVia.ScriptDriverProjects.ScriptDriverProjects of part 039), through which other
// script drivers wrap projects and objects for scripts.
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptEngine
{
    public interface IScriptDriverProjects : IScriptDriver
    {
        IExtendedObject<IScriptObject> CreateScriptObject(IExtendedObject<IScriptProject> project, Guid guid);
        IExtendedObject<IScriptProject> CreateScriptProject(int project);
        IExtendedObject<IScriptProject> CreateScriptProject(IProject project);
        IExtendedObject<IScriptProject> PrimaryScriptProject { get; }
    }

    public interface IScriptDriverProjects2 : IScriptDriverProjects
    {
        IScriptProjectArchiveCategories ArchiveCategories { get; }
    }
}
