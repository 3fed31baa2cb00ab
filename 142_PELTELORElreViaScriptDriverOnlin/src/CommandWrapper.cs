using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
	/// <summary>
	/// Wraps running a command and execption handling.
	/// </summary>
	static class CommandWrapper
	{
		/// <summary>
		/// Execute a command by its GUID.
		/// </summary>
		/// <param name="guid">The GUID of the command.</param>
		/// <param name="batchArguments">The parameters of the command.</param>
		public static void ExecuteCommand(Guid guid, string[] batchArguments)
		{
			Exception commandException = null;

			EventHandler<CommandExceptionEventArgs> handler = delegate(object sender, CommandExceptionEventArgs args)
			{
				// Only exceptions of this command are captured, and their message box is
				// suppressed.
				if (args.CommandGuid == guid)
				{
					commandException = args.Exception;
					args.SuppressMessage();
				}
			};	

			try
			{
				MANAGER.CommandRaisedException += handler;
				MANAGER.ExecuteCommand(guid, batchArguments);
			}

			finally
			{
				// The handler is removed before rethrowing. A captured exception thrown here
				// replaces any exception thrown by ExecuteCommand itself.
				MANAGER.CommandRaisedException -= handler;

				if (commandException != null)
				{
					throw new Exception(string.Format(Resources.ExceptionWasRaisedX0, commandException.Message), commandException);
				}
			}
		}

		/// <summary>
		/// The command manager
		/// </summary>
		private static readonly ICommandManager7 MANAGER = (ICommandManager7)SystemInstances.Engine.CommandManager;
	}
}
