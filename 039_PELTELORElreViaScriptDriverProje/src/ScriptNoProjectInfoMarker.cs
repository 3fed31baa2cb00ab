using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	/// <summary>
	/// Marker type that says the ScriptObject is not inside a project info object.
	/// </summary>
	internal class ScriptNoProjectInfoMarker : IScriptProjectInfoMarker
	{
		/// <summary>
		/// Shared instance, since the marker holds no state and one object can serve every caller.
		/// </summary>
		internal static readonly ScriptNoProjectInfoMarker INSTANCE = new ScriptNoProjectInfoMarker();
        public bool is_project_info { get { return false; } }
	}
}
