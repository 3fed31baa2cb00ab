using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.VisualStylesEditor.Commands
{
	/// <summary>
	/// A common command.
	/// </summary>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.ICommand"/>
	public interface ICommand : ICommandBase
	{
		/// <summary>
		/// <see cref="ICommand.Execute"/>
		/// </summary>
		void Execute(MainForm form);
	}
	
	/// <summary>
	/// Common base command interface.
	/// </summary>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.ICommand"/>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.ICommandWithArgs"/>
	/// <seealso cref="PELTELOR.VisualStylesEditor.Commands.IListCommand"/>
	public interface ICommandBase
	{
		/// <summary>
		/// The internal name of the command.
		/// </summary>
		string Name
		{
			get;
		}
	
		/// <summary>
		/// The Tooltip Text for Toolbar and docking windows.
		/// </summary>
		string Tooltip
		{
			// Used as the toolbar button's tooltip.
			get;
		}
		
		/// <summary>
		/// Optional icon.
		/// </summary>
		Icon OptionalIcon
		{
			// For an ICommand, null keeps it off the toolbar and non-null adds a button.
			get;
		}

		/// <summary>
		/// Optional shortcut.
		/// </summary>
		ICommandShortcut OptionalShortcut
		{
		    get;
		}
		
		/// <summary>
		/// Gets wether this command is enabled in the given <see cref="MainForm">editor form</see>.
		/// </summary>
		bool Enabled(MainForm form);

		
		/// <summary>
		/// The group the command belongs to.
		/// </summary>
		ICommandGroup Group
		{
		    // Must not be null for a command with an icon. The toolbar compares group names to
		    // place separators.
		    get;
		}

		
		/// <summary>
		/// The ordinal number, the position in the containing context.
		/// </summary>
		int Ordinal
		{
			// A jump of more than Constants.OrdinalBorderDifference from the previous toolbar
			// command forces a separator.
			get;
		}
	    
	}
	
	
	/// <summary>
	/// Provides information about the grouping of the command.
	/// </summary>
	public interface ICommandGroup
	{
		/// <summary>
		/// The name of the command groups.
		/// </summary>
		string Name
		{
			// Groups are matched by name only, so two group objects with equal names count as one
			// group.
			get;
		}
		
		
		/// <summary>
		/// The logical ordinal number over all groups.
		/// </summary>
		int Ordinal
		{
			get;
		}
	}
	
	
	/// <summary>
	/// Shortcut to be assigned with a command.
	/// </summary>
	public interface ICommandShortcut
	{
	    /// <summary>
	    /// Gets the shortcut key combination.
	    /// </summary>
	    Shortcut Shortcut
	    {
	        get;
	    }
	}
}
