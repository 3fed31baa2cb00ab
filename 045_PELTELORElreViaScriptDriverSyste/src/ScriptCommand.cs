/*
 * Exposes one engine command to scripts as a read-through wrapper: each property reads the wrapped
 * command live, and execution goes back through the engine's command manager.
 */
namespace PELTELOR.ElreVia.ScriptDriverSystem
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
	using System;

	public class ScriptCommand : IScriptCommand
	{
		private readonly ICommand _command;

		internal ScriptCommand(ICommand command)
		{
			_command = command;
		}

		public string name
		{
			get { return _command.Name; }
		}

		public string description
		{
			get { return _command.Description; }
		}

		public string[] tokens
		{
			get { return _command.BatchCommand; }
		}

		public Guid guid
		{
			get { return TypeGuidAttribute.FromObject(_command).Guid; }
		}

		public void execute(params string[] stBatchArguments)
		{
			// Execution is dispatched by guid, so the manager looks the command up again rather
			// than calling the wrapped instance directly.
			var commandManager = ((ICommandManager2) SystemInstances.Engine.CommandManager);
			commandManager.ExecuteCommand(this.guid, stBatchArguments);
		}
	}
}
