using System;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The login dialog of Change User while a user is logged on: the caption names the user who is
	/// logged out when another logs in.
	/// </summary>
	public class LoginLogoutDialog : SimplePlainLoginDialog
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = String.Format("{0} - {1}", Text, new CurrentUserStatusField().Text);
		}
	}
}
