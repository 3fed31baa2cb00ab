using System;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Command which executes object adding.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/add_object.htm")]
	[TypeGuid("{C03A1A6F-D66E-4bca-8866-E281F901CCE6}")]
	public class AddObjectCommand : IStandardCommand2
	{
		#region Command interface implementation

		/// <summary>
		/// Called by the UI to let the command know that it has been added to the UI.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Called by the UI to let the command know that it has been removed from the UI.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		///        Gets the batch command
		/// </summary>
		/// <value>
		/// The batch command that is associated with the command. 
		/// A string array containing the command path and arguments. 
		/// </value>
		public string[] BatchCommand
		{
			// Returns the shared static array of command group and command name.
			get { return BATCH_COMMAND; }
		}

		/// <summary>
		/// Gets the category of the command.
		/// </summary>
		/// <value>The <see cref="System.Guid"/> of the category of this command.</value>
		/// <remarks>
		/// <para>
		/// The category is used to assign similar commands to one group.
		/// If the command has no category the function must return <see cref="System.Guid.Empty"/>.
		/// </para>
		/// <para>
		/// Use the 'information'-commands in <see cref="PELTELOR.ElreVia.Core.Commands.InfoCommandCategory"/> class to show or hide
		/// commands e.g. the project-management commands.
		/// </para>
		/// </remarks>
		public Guid Category
		{
			get { return ObjectCommandCategory.Guid; }
		}

		/// <summary>
		/// Gets the description of the command.
		/// </summary>
		/// <value>The command's description text.</value>
		/// <remarks>
		/// The command description is displayed in the status bar of ElreVia main window if the command is selected.
		/// </remarks>
		public string Description
		{
			get	{ return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddObjectDescription"); }
		}

		/// <summary>
		/// Gets the command's availability.
		/// </summary>
		/// <value><c>true</c> if the command is enabled and can be run, or <c>false</c> if no project is open.</value>
		public bool Enabled
		{
			// The dialogs read the primary project without a null check, so the command is
			// available only while a project is open.
			get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
		}
		
		/// <summary>
		/// This function is executed when the command associated with this batch command is needed.
		/// </summary>
		/// <param name="arguments">Arguments of the command where pos 0 is the command group and pos 1 is the name of the command.</param>
		/// <exception cref="BatchTooFewArgumentsException">Thrown if <paramref name="arguments"/> has less items than declared in <see cref="BatchCommand"/>.</exception>
		/// <exception cref="BatchTooManyArgumentsException">Thrown if <paramref name="arguments"/> has more items than declared in <see cref="BatchCommand"/>.</exception>
		/// <exception cref="BatchInteractiveException">
		/// Thrown if a command is not batchable because it depends on the standard user interface.
		/// This may happen if an element of <paramref name="arguments"/> can not be converted into the needed type.
		/// </exception>
		/// <example>
		/// See this example to get information about how to use this function
		/// <code><![CDATA[
		/// public virtual void ExecuteBatch(string[] arguments)
		///	{
		///	    if (arguments == null)
		///		    throw new ArgumentNullException("arguments");
		///
		///     // Test some stuff    
		///	    if (arguments.Length < 2)
		///	        throw new BatchTooFewArgumentsException(BATCH_COMMAND, arguments.Length, 2);
		///	    else if (arguments.Length > 4)
		///	        throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 1);
		///
		///	    bool valid;
		///	    try
		///	    {
		///	        valid = bool.Parse(arguments[0]);
		///	    }
		///	    catch (FormatException)
		///	    {
		///	        throw new BatchWrongArgumentTypeException(BATCH_COMMAND, 0, typeof(bool).FullName);
		///	    }
		///	    if (SystemInstances.Engine.Frame == null)
		///	        throw new BatchInteractiveException(BATCH_COMMAND);
		///
		///		// do somthing
		///	}
		///]]></code>
		/// </example>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// Exactly one argument is expected: the context menu flag written by
			// CreateBatchArguments.
			if (arguments.Length < 1)
				throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, 1);
			else if (arguments.Length > 1)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);

			bool bInvokedFromContextMenu = false;
			try
			{
				// bool.Parse accepts "True" or "false" in any case, with surrounding whitespace.
				// Anything else, including null, is reported as a wrong type for argument 0.
				bInvokedFromContextMenu = bool.Parse(arguments[0]);
			}
			catch
			{
				throw new BatchWrongArgumentTypeException (this.BatchCommand, 0, typeof (bool).FullName);
			}
			// The dialog is modal UI, so batch execution without a main frame is refused.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException (this.BatchCommand);

			using (AddObjectDialog dlg = new AddObjectDialog())
			{
				dlg.Initialize (bInvokedFromContextMenu);
				// Only OK counts as success; Cancel or closing the window leaves the object unedited.
				bool dialogResult = (dlg.ShowDialog (SystemInstances.FrameForm) == DialogResult.OK);

				// The object is edited only if the dialog succeeded, reported a GUID and has not
				// already completed the editing itself.
				if (dialogResult && dlg.ObjectGuid != Guid.Empty && !dlg.CompletelyInitialized)
				{
					ObjectCommandHelper.EditObject (SystemInstances.Engine.Projects.PrimaryProject.Handle, dlg.ObjectGuid);
				}
			}
		}

		/// <summary>
		/// Gets the command's large icon.
		/// </summary>
		/// <value>An <see cref="System.Drawing.Icon"/> instance, or <c>null</c> if no icon provided.</value>
		/// <seealso cref="SmallIcon"/>
		public Icon LargeIcon
		{
			// The same icon serves both sizes.
			get	{ return SmallIcon; }
		}
		
		/// <summary>
		/// Gets the command's name.
		/// </summary>
		/// <value>The name of the command. </value>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString (typeof(Strings), "AddObjectName"); }
		}

		/// <summary>
		/// Gets the command's small icon.
		/// </summary>
		/// <value>An <see cref="System.Drawing.Icon"/> instance, or <c>null</c> if no icon provided.</value>
		/// <seealso cref="LargeIcon"/>
		public Icon SmallIcon
		{
			get	{ return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),"PELTELOR.ElreVia.ObjectCommands.Resources.AddObject.ico"); }
		}
		
		/// <summary>
		/// Gets the tool tip text of the command.
		/// </summary>
		/// <value>The command's name string, may be empty.</value>
		/// <remarks>
		/// <para>
		/// Use tool tip text only if you have an icon.
		/// The tool tip text is displayed if the cursor is over the icon for some seconds.
		/// If you have no icon showing the name of the command is sufficient.
		/// </para>
		/// <seealso cref="CommandBarButton"/>.
		/// </remarks>
		public string ToolTipText
		{
			get	{ return this.Name; }
		}

		/// <summary>
		/// Determines if the command is visible in the context menu.
		/// </summary>
		/// <param name="bContextMenu"><c>true</c> if visible in the current context menu; <c>false</c> otherwise.</param>
		public bool IsVisible (bool bContextMenu)
		{
			// Shown only outside context menus.
			return !bContextMenu;
		}

		/// <returns>The batch arguments for a global (non context-menu) invocation.</returns>
		/// <remarks>
		/// Due to the ICommand2 specification, this method must not be called directly if the command was not constructed from 'remote',
		/// because the UI always calls another overloaded method!
		/// </remarks>
		public string[] CreateBatchArguments()
		{
			// use the context-menu variant for backward-compatibility with earlier ElreVia runtime versions!
			return CreateBatchArguments (false);
		}

		/// <param name="bInvokedFromContextMenu"><c>true</c>, if the command was invoked from a context-menu; <c>false</c> in case of global invocation.</param>
		public string[] CreateBatchArguments (bool bInvokedFromContextMenu)
		{
			// Yields "True" or "False", which bool.Parse in ExecuteBatch reads back.
			return new string[] {bInvokedFromContextMenu.ToString ()};
		}

		#endregion

		/// <summary>The one and only batch command for this command implementation.</summary>
		private static readonly string[] BATCH_COMMAND = new string[] {"object", "add"};
	}
}
