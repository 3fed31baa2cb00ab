/*
 * Pairs one archive category plug-in instance with the type guid it was registered under, for use
 * from scripts.
 */
using System;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    public class ScriptProjectArchiveCategory : IScriptProjectArchiveCategory
    {
        private readonly Guid _guid;
        internal readonly IProjectArchiveCategory RawCategory;

        public ScriptProjectArchiveCategory(IProjectArchiveCategory rawCategory, Guid typeGuid)
        {
            RawCategory = rawCategory;
            _guid = typeGuid;
        }

        public Guid guid { get { return _guid; } }
        /// <summary>
        /// These properties read through to the plug-in on every access; nothing is cached here.
        /// </summary>
        public string name { get { return RawCategory.Name; } }
        public string description { get { return RawCategory.Description; } }
        public bool selected_by_default { get { return RawCategory.SelectByDefault; } }
    }
}
