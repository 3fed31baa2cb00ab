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
	/// Command for changing the user logged onto a project.
	/// </summary>
	[TypeGuidAttribute("{AA65559B-3BCB-40B3-A6FE-871E3BAA8191}")]
	public class ChangeUserCommand : IStandardCommand, IHasConditionalVisibility
	{
		#region BatchCommand

		/// <summary>
		/// The batch command of the change user command.
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] { "usermgmt", "changeuser" };

		/// <summary>
		/// See <see cref="IBatchCommand"/>.<see cref="IBatchCommand.CreateBatchArguments"/>.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			if (project == null)
			{
				return null;
			}

			IUser loggedOnUser = null;
			ISession session = Common.UserMgmt.GetSession(project.Handle);

			// ISession4 supplies NonPromotedLoggedOnUserId, which is preferred over
			// LoggedOnUserId. A null session leaves loggedOnUser null, and the plain login dialog
			// is shown.
			if (session is ISession4)
				loggedOnUser = Common.UserMgmt.GetUsers(project.Handle)[((ISession4)session).NonPromotedLoggedOnUserId];
			else if (session != null)
				loggedOnUser = Common.UserMgmt.GetUsers(project.Handle)[session.LoggedOnUserId];

			// Both branches return user name and password, the order ExecuteBatch expects. Only
			// the dialog differs, depending on whether someone is already logged on.
			if (loggedOnUser == null)
			{
				// user was not logged on before
				SimplePlainLoginDialog dialog = new SimplePlainLoginDialog();
				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					string[] arguments = new string[2];
					arguments[0] = dialog.UserName;
					arguments[1] = dialog.Password;
					return arguments;
				}
			}
			else
			{
				LoginLogoutDialog dialog = new LoginLogoutDialog();

				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					string[] arguments = new string[2];
					arguments[0] = dialog.UserName;
					arguments[1] = dialog.Password;
					return arguments;
				}
			}
			// Null means no primary project or a cancelled dialog.
			return null;
		}
		#endregion


		#region IEscort implementation

		public void AddedToUI()
		{
			
		}

		
		public void RemovedFromUI()
		{
			
		}
		#endregion


		#region IStandardCommand implementation
		/// <summary>
		/// Returns the UserManagementCommand category.
		/// See <see cref="IStandardCommand"/>.<see cref="IStandardCommand.Category"/>.
		/// </summary>
		public Guid Category
		{
			get { return UserManagementCommandCategory.TypeGuid; }
		}


		/// <summary>
		/// See <see cref="IUICommand"/>.<see cref="IUICommand.Name"/>.
		/// </summary>
		public string Name
		{
			get { return "Change user"; }
		}


		/// <summary>
		/// See <see cref="IUICommand"/>.<see cref="IUICommand.Description"/>.
		/// </summary>
		public string Description
		{
			get { return this.Name; }
		}


		/// <summary>
		/// See <see cref="IStandardCommand"/>.<see cref="IStandardCommand.ToolTipText"/>.
		/// </summary>
		public string ToolTipText
		{
			get { return this.Name; }
		}


		/// <summary>
		/// Returns null. See <see cref="IUICommand"/>.<see cref="IUICommand.SmallIcon"/>.
		/// </summary>
		public Icon SmallIcon
		{
			get { return null; }
		}


		/// <summary>
		/// Returns null. See <see cref="IUICommand"/>.<see cref="IUICommand.LargeIcon"/>.
		/// </summary>
		public Icon LargeIcon
		{
			get { return null; }
		}


		public bool Enabled
		{
			get
			{
				return SystemInstances.Engine.Projects.PrimaryProject != null;
			}
		}
		#endregion


		#region IHasConditionalVisibility
		#region IHasConditionalVisibility implementation

		public bool IsVisible(bool bContextMenu)
		{
			return true;
		}
		#endregion
		#endregion
		#region IBatchCommand implementation
		
		/// <summary>
		/// See <see cref="IBatchCommand"/>.<see cref="IBatchCommand.BatchCommand"/>.
		/// </summary>
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null) throw new ArgumentNullException("arguments");

			// Accepts one or two arguments: the user name and an optional password.
			if (arguments.Length < 1) throw new BatchTooFewArgumentsException(this.BatchCommand, arguments.Length, 1);
			if (arguments.Length > 2) throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 2);

			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// Without a primary project the command silently does nothing.
			if (project == null)
				return;

			ISession session = Common.UserMgmt.GetSession(project.Handle);
			// Without a session the command silently does nothing.
			if (session == null)
				return;

			String userName = arguments[0];
			// An empty or null user name logs the current user out instead of switching.
			if (String.IsNullOrEmpty(userName))
			{
				session.Logout();
				return;
			}
			// A missing or null password is sent as an empty string.
			String password = (arguments.Length > 1 ? arguments[1] : null) ?? String.Empty;
			session.Login(userName, password);
		}
		#endregion
		#region IHidable implementation
		#region IHidable implementation
		/// <summary>
		/// See <see cref="IHidable"/>.<see cref="IHidable.Hidden"/>.
		/// </summary>
		public bool Hidden
		{
			// Always hidden, even though IsVisible returns true for every menu kind.
			get { return true; }
		}
		#endregion
		#endregion
	}
}
