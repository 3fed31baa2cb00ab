/*
 * Logs a user onto a project in two ways: as an interactive or batch command, and as the handler
 * that answers authorization requests from the user management engine. CreateBatchArguments asks
 * for the project, user name and password with a PlainLoginDialog. ExecuteBatch checks those three
 * strings, parses the project handle and calls Login on that project's session. AddedToUI
 * subscribes OnRequestAuthorization to the engine's RequestAuthorization event, and RemovedFromUI
 * unsubscribes it. When a login fails, both ExecuteBatch and OnRequestAuthorization show the error
 * and ask again by calling themselves, until a login succeeds or the user cancels.
 */
using System;
using System.Collections;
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
	/// Command for logging a user onto a project.
	/// </summary>
	[TypeGuidAttribute("{C0130D68-F78B-4e12-9C50-AC27371EEA79}")]
	[AssociatedOnlineHelpTopic("core.UserManagementUI.UserManagement.chm::/Logon.htm")]
	public class LoginCommand : IStandardCommand
	{
		/// <summary>
		/// The batch command of the login command.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "usermgmt", "login" };

		#region IBatchCommand implementation
		/// <summary>
		/// See <see cref="IBatchCommand.CreateBatchArguments"/>.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			// The result is ordered handle, user name, password, which is the layout ExecuteBatch
			// reads; a dialog closed without OK yields null.
			PlainLoginDialog dialog = new PlainLoginDialog();
			if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
			{
				string[] arguments = new string[3];
				arguments[0] = dialog.ProjectHandle.ToString();
				arguments[1] = dialog.UserName;
				arguments[2] = dialog.Password;
				return arguments;
			}
			return null;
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
				return (Icon)SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LoginLarge.ico");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Description"/>.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoginCommandDescription");
			}
		}


		/// <summary>
		/// See <see cref="IStandardCommand.Name"/>.
		/// </summary>
		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LoginCommandName");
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
		/// See <see cref="IStandardCommand.ExecuteBatch"/>.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null) throw new ArgumentNullException("arguments");
			
			// Exactly three arguments are accepted, so any count other than 3 is rejected here
			// before anything is parsed.
			if (arguments.Length < 3) throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, 3);
			if (arguments.Length > 3) throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 3);

			try
			{
				// This parse only validates the handle: text such as "abc" becomes a
				// BatchWrongArgumentTypeException for argument 0 instead of falling into the
				// error-and-retry path below.
				Int32.Parse(arguments[0]);
			}
			catch (Exception)
			{
				throw new BatchWrongArgumentTypeException(this.BatchCommand, 0, "int");
			}

			try
			{
				Int32 projectHandle = Int32.Parse(arguments[0]);
				String userName = arguments[1];
				// A null password is sent as an empty string.
				String password = arguments[2] ?? String.Empty;

				Common.UserMgmt.GetSession(projectHandle).Login(userName, password);
			}
			catch (Exception exc)
			{
				SystemInstances.Engine.MessageService.Error(exc.Message);
				string[] loginArguments = CreateBatchArguments();
				if (loginArguments != null)
					ExecuteBatch(loginArguments);
			}
		}
		#endregion


		#region IUICommand implementation
		/// <summary>
		/// See <see cref="IUICommand.AddedToUI"/>
		/// </summary>
		public void AddedToUI()
		{
			// Subscription lasts while the command is in the UI; without it no login prompt
			// appears when a permission is requested.
			Common.UserMgmt.RequestAuthorization += new RequestAuthorizationEventHandler(OnRequestAuthorization);
		}


		/// <summary>
		/// See <see cref="IUICommand.SmallIcon"/>.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return (Icon) SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UserManagementUI.Resources.LoginSmall.ico");
			}
		}


		/// <summary>
		/// See <see cref="IUICommand.RemovedFromUI"/>
		/// </summary>
		public void RemovedFromUI()
		{
			// A new delegate for the same instance and method compares equal to the subscribed
			// one, so this removes the handler added in AddedToUI.
			Common.UserMgmt.RequestAuthorization -= new RequestAuthorizationEventHandler(OnRequestAuthorization);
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


		/// <summary>
		/// Gets the batch command as string array. See <see cref="IBatchCommand.BatchCommand"/>.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion


		/// <summary>
		/// Handles the RequestAuthorization event of the user management engine instance.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		void OnRequestAuthorization(Object sender, RequestAuthorizationEventArgs e)
		{
			// Without a frame no dialog can be shown, so the request is left as it is and e.Cancel
			// is not set.
			if (SystemInstances.Engine.Frame == null)
				return;

			// With a permission checker, the dialog lists only groups whose permission check
			// passes for e.PermissionId; for example, a project with groups Admin and Guest where
			// only Admin passes gets the list {"Admin"}.
			if (e.PermissionChecker != null)
			{
				String[] groupNames;
				ArrayList groupNamesArray = new ArrayList();
				foreach (IGroup group in Common.UserMgmt.GetGroups(e.ProjectHandle))
				{
					if (Common.UserMgmt.CheckPermissionForGroup(e.ProjectHandle, e.PermissionChecker, e.PermissionId, group.Id))
						groupNamesArray.Add(group.Name);
				}
				groupNames = new String[groupNamesArray.Count];
				groupNamesArray.CopyTo(groupNames);

				DecoratedLoginDialog dialog = new DecoratedLoginDialog();
				dialog.Initialize(e.ProjectHandle, groupNames);
				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					try
					{
						// Logs in on the project named by the event rather than the primary
						// project.
						Common.UserMgmt.GetSession(e.ProjectHandle).Login(dialog.UserName, dialog.Password);
					}
					catch (Exception exc)
					{
						SystemInstances.Engine.MessageService.Error(exc.Message);
						// A failed login re-runs the whole handler with the same event, rebuilding
						// the group list and reopening the dialog; cancelling in a nested call
						// sets e.Cancel on this same event.
						OnRequestAuthorization(sender, e);
					}
				}
				else
				{
					// Cancel tells the raiser of the event that no login was made.
					e.Cancel = true;
					return;
				}
			}
			else
			{
				PlainLoginDialog dialog = new PlainLoginDialog();
				// Without a permission checker, the plain dialog is restricted to the requesting
				// project.
				dialog.SetProjectFilter(e.ProjectHandle);
				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					try
					{
						Common.UserMgmt.GetSession(e.ProjectHandle).Login(dialog.UserName, dialog.Password);
					}
					catch (Exception exc)
					{
						SystemInstances.Engine.MessageService.Error(exc.Message);
						OnRequestAuthorization(sender, e);
					}
				}
				else
				{
					e.Cancel = true;
				}
			}
		}
	}
}
