/*
 * Gives password-manager logic access to a host dialog's button, user name and password boxes, and
 * a subject string.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UserManagementUI
{
	internal interface IPasswordManagerHost
	{
		#region Interface

		Form Dialog
		{
			get;
		}

		Button PasswordManagerButton
		{
			get;
		}

		TextBox UserNameTextBox
		{
			get;
		}

		TextBox PasswordTextBox
		{
			get;
		}

		string Subject
		{
			get;
		}

		#endregion
	}
}
