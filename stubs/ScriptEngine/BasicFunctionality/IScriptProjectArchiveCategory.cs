// Part of the stand-in for the platform: the categories of a project archive as scripts see them
// (the `ArchiveCategories` global of part 039).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptProjectArchiveCategory
    {
        Guid guid { get; }
        string name { get; }
        string description { get; }
        bool selected_by_default { get; }
    }

    public interface IScriptProjectArchiveCategories : IEnumerable<IScriptProjectArchiveCategory>
    {
        IScriptProjectArchiveCategory this[Guid guid] { get; }
        IScriptProjectArchiveCategory this[string name] { get; }
        IList<IScriptProjectArchiveCategory> @default { get; }
        IList<IScriptProjectArchiveCategory> none { get; }
        IList<IScriptProjectArchiveCategory> all { get; }
    }
}
