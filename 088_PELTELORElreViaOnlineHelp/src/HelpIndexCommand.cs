using System;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Drawing;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineHelp
{
	#region HelpIndexCommand

	/// <summary>
	/// With two topic attributes, ShowContextSensitiveHelp for this command passes both URLs
	/// together to ShowTopic2 instead of opening a single topic.
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Index.htm")]
	[AssociatedOnlineHelpTopic("core.Onlinehelp.help.chm::/Index....htm")]
	[TypeGuid("{fd5aed6e-7f03-49f0-90bb-b6b623bfbc13}")]
	public class HelpIndexCommand : IStandardCommand
	{
		#region IBatchCommand Members

		/// <summary>
		/// Batch keyword path "help index". It is also passed to BatchTooManyArgumentsException
		/// when extra arguments are given.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "help", "index" };

		/// <summary>
		/// Called to create the arguments used to start the command with the batch command processor
		/// </summary>
		/// <returns>The arguments for the batch command or null, if the command does not support batch commands.</returns>
		public string[] CreateBatchArguments()
		{
			// Empty because the command takes no arguments; ExecuteBatch rejects any.
			return new string[] { };
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// The tooltip text for this command item
		/// </summary>
		public string ToolTipText
		{
			get { return Name; }
		}

		/// <summary>
		/// Determines if the item is visible 
		/// </summary>
		/// <param name="bContextMenu">True if the items context menu is to be viewed, otherwise false</param>
		/// <returns>True if the item is to be visible, otherwise false</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Is not visible in context menu
			return !bContextMenu;
		}

		/// <summary>
		/// Provides the icon(s) needed when the command is presented as a large icon in a tool bar
		/// </summary>
		public Icon LargeIcon
		{
			// The small icon is reused, so both toolbar sizes show the same resource.
			get { return SmallIcon; }
		}

		/// <summary>
		/// The description that will be displayed for this command
		/// </summary>
		public string Description
		{
			get { return Properties.Resources.HelpIndexCommand_Description; }
		}

		/// <summary>
		/// The name that will be displayed for this command
		/// </summary>
		public string Name
		{
			get { return Properties.Resources.HelpIndexCommand_Name; }
		}

		/// <summary>
		/// Is this command available in this context
		/// </summary>
		public bool Enabled
		{
			get { return true; }
		}

		/// <summary>
		/// Executes the command
		/// </summary>
		/// <param name="arguments">The batch arguments</param>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
			{
				throw new ArgumentNullException("arguments");
			}

			// Only an empty argument list is accepted; 0 is the allowed count reported in the
			// exception.
			if(arguments.Length > 0)
			{
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			}
			
			// The service is created on every call, so a vendor-configured service replaces the
			// default one. Failures are reported by the service as error messages and are not
			// thrown back to the batch processor.
			Common.CreateOnlineHelpService().ShowIndex();
		}

		/// <summary>
		/// Signals that the command has been added successfully
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Provides the icon(s) needed when the command is presented as a small icon in a tool bar
		/// </summary>
		public Icon SmallIcon
		{
			// The resource name must match the embedded icon's full manifest name, including
			// namespace and folder.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.OnlineHelp.Resources.IndexSmall.ico"); }
		}

		/// <summary>
		/// Signals that the command is to be removed from the user interface
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// The GUID that uniquely identifies the command category
		/// </summary>
		public Guid Category
		{
			get { return Common.GUID_HELPCOMMANDCATEGORY; }
		}

		/// <summary>
		/// Provides the arguments to start the command with the batch command processor
		/// </summary>
		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion
	}

	#endregion
}
