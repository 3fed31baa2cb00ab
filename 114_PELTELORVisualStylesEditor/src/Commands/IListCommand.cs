using System;
using System.Windows.Forms;
using PELTELOR.VisualStylesEditor.Commands;
using System.Collections.Generic;

namespace PELTELOR.VisualStylesEditor.Commands
{
	/// <summary>
	/// A command with arguments.
	/// </summary>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.IListCommand"/>
	public interface ICommandWithArgs : ICommandBase
	{
	    /// <summary>
	    /// <see cref="IListCommand.Execute"/>
	    /// </summary>
	    void Execute(MainForm form, Object args);
	}
	
	
	/// <summary>
	/// A command which has a collection of possible subcommands.
	/// </summary>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.IListCommand"/>
	public interface IListCommand : PELTELOR.VisualStylesEditor.Commands.ICommandWithArgs
	{
		/// <summary>
		/// The possible subcommands.
		/// </summary>
		IEnumerable<string>	SubCommands
		{
			// IListCommand does not extend ICommand, so the toolbar skips these commands unless
			// the class also implements ICommand.
			get;
		}
	}
}
