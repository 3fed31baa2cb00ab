using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Command for changing user-specific or group-specific permissions.
	/// </summary>
	[TypeGuidAttribute("{7A979090-1138-4b26-AABC-9A10983D6B4D}")]
	[AssociatedOnlineHelpTopic("core.UserManagementUI.UserManagement.chm::/Permissions....htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/Permissions.htm")]
	public class PermissionsCommand : IStandardCommand
	{
		/// <summary>
		/// The batch command of the permissions command.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "usermgmt", "permissions" };

		#region IBatchCommand implementation
		/// <summary>
		/// See <see cref="IBatchCommand.CreateBatchArguments"/>.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			// Returns an empty array rather than null, which matches the zero arguments
			// ExecuteBatch accepts.
			return new string[0];
		}
		#endregion


		#region IUICommand implementation
		/// <summary>
		/// See <see cref="IUICommand.AddedToUI"/>.
		/// </summary>
		public void AddedToUI()
		{
		}


		/// <summary>
		/// See <see cref="IUICommand.SmallIcon"/>.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				//not yet supported
				return null;
			}
		}


		/// <summary>
		/// See <see cref="IUICommand.RemovedFromUI"/>.
		/// </summary>
		public void RemovedFromUI()
		{
		}


		/// <summary>
		/// See <see cref="IUICommand.Category"/>.
		/// </summary>
		public Guid Category
		{
			get
			{
				return UserManagementCommandCategory.TypeGuid;
			}
		}
		#endregion


		#region ICommand implementation
		/// <summary>
		/// See <see cref="ICommand.ToolTipText"/>.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}


		/// <summary>
		/// See <see cref="ICommand.IsVisible"/>.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}
		#endregion


		#region IStandardCommand implementation
		/// <summary>
		/// See <see cref="IStandardCommand.LargeIcon"/>.
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				// Shares the small icon, so both icons are null.
				return this.SmallIcon;
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Description"/>.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PermissionsCommandDescription");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Name"/>.
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PermissionsCommandName");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Enabled"/>.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return SystemInstances.Engine.Projects.PrimaryProject != null;
			}
		}


		/// <summary>
		/// See <see cref="IBatchCommand.ExecuteBatch"/>.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null) throw new ArgumentNullException("arguments");
			// The command takes no arguments, so any argument count above zero is rejected.
			if (arguments.Length > 0) throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			// Permissions can only be edited in the dialog. Without a frame, a batch run fails
			// with BatchInteractiveException instead of trying to show it.
			if (SystemInstances.Engine.Frame == null) throw new BatchInteractiveException(this.BatchCommand);
			
			PermissionsDialog dialog = new PermissionsDialog();
			dialog.ShowDialog(SystemInstances.FrameForm);
		}
		#endregion
		#region IBatchCommand implementation
		/// <summary>
		/// See <see cref="IBatchCommand.BatchCommand"/>.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion		
	}
}
