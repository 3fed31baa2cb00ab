/*
 * Command that makes the single selected application object the primary project's active
 * application. Enabled checks the selection and the object's type, and IsVisible reuses it to hide
 * the command from context menus when it cannot apply. ExecuteBatch takes no arguments and sets
 * ActiveApplication to the selected node's GUID.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;
namespace PELTELOR.ElreVia.ObjectCommands
{
	[TypeGuid("{7E8C3A96-BBF1-441a-B6A2-AA0A08954A76}")]
    [AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/set_active_application.htm")]
    public class SetActiveApplicationCommand : IStandardCommand
	{
		#region Implemenation of ICommand

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		private readonly static string[] BATCH_COMMAND = { "project", "setactiveappl" };

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#region ICommand Members

		public Guid Category
		{
			get { return ObjectCommandCategory.Guid; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetActiveApplicationDescription"); }
		}

		public bool Enabled
		{
			get
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				// Exactly one node must be selected; no selection or several selected nodes
				// disable the command.
				if (project != null && project.SelectedSVNodes != null && project.SelectedSVNodes.Length == 1)
				{
					ISVNode svNode = project.SelectedSVNodes[0];
					IMetaObjectStub object_ = SystemInstances.ObjectMgr.GetMetaObjectStub(svNode.ProjectHandle, svNode.ObjectGuid);
					Debug.Assert(object_ != null);
					Type objType = object_.ObjectType;
					Debug.Assert(objType != null);
					// Enabled only for an object whose type implements IApplicationObject and that
					// is not already active, so selecting the current active application disables
					// the command.
					return typeof(IApplicationObject).IsAssignableFrom(objType)
						&& project.ActiveApplication != svNode.ObjectGuid;
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// Any argument is rejected, because the target comes from the selection.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			Debug.Assert(project != null);
			// The selection is only asserted here; the assignment relies on the conditions Enabled
			// checks, and these are not tested again in release builds.
			Debug.Assert(project.SelectedSVNodes != null && project.SelectedSVNodes.Length == 1);
			project.ActiveApplication = project.SelectedSVNodes[0].ObjectGuid;
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SetActiveApplicationName"); }
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// In the context menu the entry appears only when it can run; elsewhere it is always
			// shown, and Enabled decides whether it can run.
			if (bContextMenu)
				return Enabled;
			else
				return true;
		}

		#endregion

		#endregion

		/// <summary>
		/// Creates an <see cref="T:System.Array"/> of batch arguments which can be specified on the commandline
		/// and could execute this command.
		/// </summary>
		/// <returns>Always an empty array, because this command has no arguments.</returns>
		/// <remarks>This command has no arguments. This means that the returned array is always empty.</remarks>
		public string[] CreateBatchArguments()
		{
			return new string[0];
		}
	}	// class SetActiveApplicationCommand
}// namespace PELTELOR.ElreVia.ObjectCommands
