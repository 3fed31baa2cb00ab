/*
 * Opens every node selected in the primary project for editing through
 * ObjectCommandHelper.EditObject, both from the UI and as the batch command "object edit". It
 * keeps no state and attaches no handlers, so AddedToUI and RemovedFromUI are empty. Enabled
 * requires a primary project with at least one selected node, and ExecuteBatch takes no arguments,
 * matching the empty array from CreateBatchArguments.
 */
using System.Text;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Edit object command.
	/// </summary>
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}")]
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/edit_object.htm")]
	public class EditObjectCommand : IStandardCommand
	{
		#region ICommand Members

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.AddedToUI"/>
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.RemovedFromUI"/>
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.BatchCommand"/>
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.ICommand.ExecuteBatch"/>
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			// A null array is rejected, and any argument at all is too many: one argument throws
			// with count 1 against 0 expected.
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// Debug.Assert is checked only in debug builds; release builds rely on Enabled having
			// required a primary project.
			Debug.Assert(project != null);

			ISVNode[] svnodes = project.SelectedSVNodes;
			// Each selected node is edited in turn with its own project handle, so a selection of
			// three nodes makes three EditObject calls.
			foreach (ISVNode node in svnodes)
				ObjectCommandHelper.EditObject(node.ProjectHandle, node.ObjectGuid);
		}
		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Category"/>
		/// </summary>
		public Guid Category
		{
			get
			{
				return ObjectCommandCategory.Guid;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Description"/>
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditObjectDescription");
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Enabled"/>
		/// </summary>
		public bool Enabled
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				// Both a null selection and an empty one leave the command disabled.
				return project != null && project.SelectedSVNodes != null && project.SelectedSVNodes.Length > 0;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.LargeIcon"/>
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				// The large icon reuses the small icon resource.
				return SmallIcon;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.Name"/>
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EditObjectName");
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.SmallIcon"/>
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.ObjectCommands.Resources.EditObject.ico");
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.ToolTipText"/>
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// See: <see cref="PELTELOR.ElreVia.Core.Commands.IStandardCommand.IsVisible"/>
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			if (!bContextMenu)
				return true;

			// In the context menu, ObjectCommandHelper decides visibility with both flags false.
			return ObjectCommandHelper.IsVisibleInContextMenu(false, false);
		}

		/// <summary>
		/// Returns an empty array.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			// An empty array, not null, so the zero-argument check in ExecuteBatch passes and the
			// command runs on the current selection.
			return new string[0];
		}

		#endregion

		/// <summary>
		/// Batch command words "object edit"; no arguments follow them.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {
			"object",
			"edit"
		};
	}
}
