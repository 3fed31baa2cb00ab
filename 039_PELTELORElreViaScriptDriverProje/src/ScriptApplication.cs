using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	/// <summary>
	/// Extension of a script object that is an application: builds, cleans and generates code for it
	/// through the commands that act on the active application, after making it the active one.
	/// </summary>
	internal class ScriptApplication : IScriptApplication
	{
		readonly IScriptObject _baseObject;

		internal ScriptApplication(IScriptObject baseObject)
		{
			_baseObject = baseObject;
		}

		public bool is_application
		{
			get { return true; }
		}

		public void build()
		{
			Execute(Common.GUID_BUILDACTIVEAPPLICATION);
		}

		public void rebuild()
		{
			Execute(Common.GUID_REBUILDCOMMAND);
		}

		public void clean()
		{
			Execute(Common.GUID_CLEANACTIVEAPPLICATION);
		}

		public void generate_code()
		{
			Execute(Common.GUID_GENERATECODEFORACTAPP);
		}

		void Execute(Guid commandGuid)
		{
			_baseObject.project.BaseObject.active_application = _baseObject.Extender;
			((ICommandManager2)Common.CommandManager).ExecuteCommand(commandGuid, new string[0]);
		}
	}

	/// <summary>
	/// Marker for script objects that are not applications, so scripts can always read
	/// is_application.
	/// </summary>
	internal class NoScriptApplicationObject : IScriptApplicationMarker
	{
		internal static readonly NoScriptApplicationObject INSTANCE = new NoScriptApplicationObject();

		public bool is_application
		{
			get { return false; }
		}
	}
}
