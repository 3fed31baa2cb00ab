/*
 * Logs a user out of one project, as an interactive or batch command. CreateBatchArguments picks
 * the project: it counts open projects whose session has a non-empty LoggedOnUserId, then shows a
 * notice, returns the one match, or asks with a LogoutDialog. ExecuteBatch requires a single
 * integer handle and calls Logout on that project's session. Argument errors are thrown, while
 * failures during logout are only shown as messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Command for logging a user out of a project.
	/// </summary>
	[TypeGuidAttribute("{70C28E64-65D9-498b-A80A-2F9CCBC09E5A}")]
	[AssociatedOnlineHelpTopic("core.UserManagementUI.UserManagement.chm::/Logoff.htm")]
	public class LogoutCommand : IStandardCommand
	{
		#region IBatchCommand implementation
		/// <summary>
		/// See <see cref="IBatchCommand.CreateBatchArguments"/>.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			int loggedInCount = 0;
			// The handle of the last logged-in project seen; it is returned only when the count is
			// 1, so the initial -1 is never returned.
			int projectHandle = -1;

			foreach (IProject project in SystemInstances.Engine.Projects.Projects)
			{
				// Assumes every open project has a session, because the result of GetSession is
				// used without a null check.
				if (Common.UserMgmt.GetSession(project.Handle).LoggedOnUserId != Guid.Empty)
				{
					loggedInCount++;
					projectHandle = project.Handle;
				}
			}

			// Example: projects with handles 3 (logged in) and 7 (not logged in) give count 1 and
			// the result {"3"}; if both were logged in, the user picks one in the dialog.
			switch (loggedInCount)
			{
				case 0:
					SystemInstances.Engine.MessageService.Information(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NotLoggedIn"));
					return null;
				case 1:
					// With a single logged-in project no dialog is shown.
					return new string[] { projectHandle.ToString() };
				default:
					LogoutDialog dialog = new LogoutDialog();
					if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
					{
						return new string[] { dialog.ProjectHandle.ToString() };
					}
					return null;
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
				return (Icon) SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LogoutLarge.ico");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Description"/>.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LogoutCommandDescription");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Name"/>.
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LogoutCommandName");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Enabled"/>.
		/// </summary>
		public bool Enabled
		{
			get
			{
				// Also requires the user management instance, which ExecuteBatch and
				// CreateBatchArguments use.
				return
					SystemInstances.Engine.Projects.PrimaryProject != null &&
					Common.UserMgmt != null;
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.ExecuteBatch"/>.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null) throw new ArgumentNullException("arguments");

			// Exactly one argument, the project handle, is accepted.
			if (arguments.Length < 1) throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, 1);
			if (arguments.Length > 1) throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 1);
			
			try
			{
				// Only validates that the handle is an integer, turning bad text into
				// BatchWrongArgumentTypeException for argument 0.
				Int32.Parse(arguments[0]);
			}
			catch
			{
				throw new BatchWrongArgumentTypeException(this.BatchCommand, 0, "int");
			}

			try
			{
				int projectHandle = Int32.Parse(arguments[0]);
				Common.UserMgmt.GetSession(projectHandle).Logout();
			}
			catch (Exception exception)
			{
				// Errors from GetSession or Logout reach the user as a message and are not
				// rethrown to the batch caller.
				SystemInstances.Engine.MessageService.Error(exception.Message);
			}
		}
		#endregion
		#region IUICommand implementation
		/// <summary>
		/// See <see cref="IUICommand.AddedToUI"/>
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
				return (Icon) SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LogoutSmall.ico");
			}
		}


		/// <summary>
		/// See <see cref="IUICommand.RemovedFromUI"/>
		/// </summary>
		public void RemovedFromUI()
		{
		}


		/// <summary>
		/// See <see cref="IUICommand.Category"/>
		/// </summary>
		public Guid Category
		{
			get
			{
				return UserManagementCommandCategory.TypeGuid;
			}
		}
		#endregion
		#region IBatchCommand implementation
		/// <summary>
		/// The batch command for the logout command.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "usermgmt", "logout" };


		/// <summary>
		/// Gets the batch arguments. See <see cref="IBatchCommand.BatchCommand"/>.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				// Every call returns the same static array instance.
				return BATCH_COMMAND;
			}
		}
		#endregion
	}
}
