using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Joins a login dialog to the password manager: the dialog's password manager button is offered
	/// only where a password manager component exists.
	/// </summary>
	internal class PasswordManagerUIHelper
	{
		private IPasswordManagerHost _host;

		public PasswordManagerUIHelper(IPasswordManagerHost host)
		{
			_host = host;
			IPasswordManager passwordMgr = Common.PasswordMgr;
			if (_host.PasswordManagerButton != null)
				_host.PasswordManagerButton.Visible = passwordMgr != null;
		}
	}
}
