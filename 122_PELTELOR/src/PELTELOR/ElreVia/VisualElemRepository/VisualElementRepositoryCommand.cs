using System;
using System.Collections.Generic;
using System.ComponentModel;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Displays the Visual element repository dialog.
	/// </summary>
	[TypeGuid("{3841219E-E84B-4C48-BC1D-1384B84A4DC6}")]
	[AssociatedOnlineHelpTopic(@"core.VisualElemRepository.Installation.chm::/Visual_Element_Repository.htm")]
	public class VisualElementRepositoryCommand : IStandardCommand
	{
		/// <summary>
		/// The BATCH_COMMAND is <c>installation visualelementrepository</c>.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "installation", "visualelementrepository" };

		#region IBatchableCommand Members

		/// <summary>
		/// The command takes no arguments; ExecuteBatch rejects any.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion

		#region ICommand Members

		/// <summary>
		/// The tool tip text
		/// </summary>
		/// <value>Gets the tool tip text which is the same as the <see cref="System.Windows.Forms.Button.Text"/></value>
		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		/// <summary>
		/// Determines whether this instance is visible.
		/// </summary>
		/// <param name="bContextMenu">true if this command has to be added to a context-menu, false if to the commandframe.</param>
		/// <returns>true if [is visible] [the specified b context menu]; otherwise, false.</returns>
		public bool IsVisible(bool bContextMenu)
		{
			// Visible only in the command frame, and only while no primary project is open. The
			// placeholder command uses the opposite project condition.
			return !bContextMenu
						 && SystemInstances.Engine.Projects.PrimaryProject == null;
		}

		/// <summary>
		/// Gets the large icon.
		/// </summary>
		/// <value>Gets Icon of the command, the icon should be 48 x 48 size</value>
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemLarge.ico");
			}
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>String that gets displayed on the corresponding command</value>
		public string Description
		{
			get
			{
				return Strings.RepositoryCommand_Description;
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return Strings.RepositoryCommand_Name;
			}
		}

		/// <summary>
		/// Gets the enabled.
		/// </summary>
		/// <value>true if [enabled]; otherwise, false.</value>
		public bool Enabled
		{
			get
			{
				// Always enabled; visibility alone controls when the command is offered.
				return true;
			}
		}

		#endregion

		#region IBatchableCommand Members

		/// <summary>
		/// Executes the batch.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="arguments"/> is null</exception>
		/// <exception cref="BatchTooManyArgumentsException"><paramref name="arguments"/> contains too many arguments.</exception>
		/// <exception cref="BatchInteractiveException">The command could not be executed because it is only available in interactive mode.</exception>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");

			// Any argument fails here. For example, one argument reports 1 given and 0 expected.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);

			// Without a frame, as in a non-interactive batch run, the dialog cannot be shown.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BATCH_COMMAND);

			// The consistency message box appears before the repository dialog opens.
			CheckConsistency();

			using (RepositoryDialog dlg = new RepositoryDialog())
			{
				// This fixed GUID keys the stored dialog size and position. Changing it loses the
				// state saved from earlier sessions.
				Guid dlgGuid = new Guid("{8BCCC92F-FB6E-4f70-B37B-E0F69DE28818}");
				// State is restored before ShowDialog and stored after it returns, so the next opening
				// reuses the last layout.
				Controls.Common.DialogHelper.RestoreStateWithPosition(dlg, dlgGuid);
				dlg.ShowDialog(SystemInstances.FrameForm);
				Controls.Common.DialogHelper.StoreState(dlg, dlgGuid);
			}

		}

		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Added to UI.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Gets the small icon.
		/// </summary>
		/// <value>Icon of the command, should be the size 16 x 16</value>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(),  "PELTELOR.ElreVia.VisualElemRepository.Resources.VisualElemSmall.ico");
			}
		}

		/// <summary>
		/// Removed from UI.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// Gets the category.
		/// </summary>
		/// <value>The category.</value>
		public Guid Category
		{
			get
			{
				return CommandGuids.InstallationCommandCategory;
			}
		}

		#endregion

		#region IBatchableCommand Members

		/// <summary>
		/// Gets the batch command.
		/// </summary>
		/// <value>The batch command.</value>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		#endregion
		#region Helper

		/// <summary>
		/// Check all repository sources for consistency.
		/// </summary>
		/// <remarks>Display a message box if inconsistencies are found.</remarks>
		void CheckConsistency()
		{
			List<string> allMessages = new List<string>();
			// Messages from all sources are gathered into one box; a source that reports null
			// messages adds nothing.
			foreach (IRepositorySource src in Common.VisualElementRepository.Sources)
			{
				string[] messages;
				Common.VisualElementRepository.CheckConsistency(src.RootFolder, src.Name, out messages);
				if (messages != null)
					allMessages.AddRange(messages);
			}

			// show the consistency message box with the overall messages
			Utilities.ShowConsistencyMessageBox(allMessages);
		}

		#endregion
	}

}
