using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// A dialog that lets the user change the master password.
	/// </summary>
	partial class ChangeMasterPasswordDialog

	{

		/// <summary>
		/// Creates a new instance of the change master password dialog.
		/// </summary>
		public ChangeMasterPasswordDialog()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Handles the Click event of the OK button.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		void OnOkButtonClick(Object sender, EventArgs e)
		{
			// The checks run in a fixed order: old password, then a non-empty new password, then
			// matching confirmation. The first failure shows its error and stops, so nothing is
			// changed.
			if (!Common.PasswordMgr.CheckMasterPassword(_oldMasterPasswordTextBox.Text))
			{
				SystemInstances.Engine.MessageService.Error(Strings.OldPasswordMismatch);
				// The dialog stays open after an error (the OK button carries no DialogResult: Mono
				// closes a modal form as soon as a button sets it, before this handler runs).
				this.DialogResult = DialogResult.None;
				return;
			}

			if (_newMasterPasswordTextBox.Text.Length == 0)
			{
				SystemInstances.Engine.MessageService.Error(Strings.PasswordMgr_MasterPasswordRequired);
				this.DialogResult = DialogResult.None;
				return;
			}

			if (_newMasterPasswordTextBox.Text != _confirmNewMasterPasswordTextBox.Text)
			{
				SystemInstances.Engine.MessageService.Error(Strings.PasswordMismatch);
				this.DialogResult = DialogResult.None;
				return;
			}

			Common.PasswordMgr.ChangeMasterPassword(_oldMasterPasswordTextBox.Text, _newMasterPasswordTextBox.Text);

			// The dialog closes with OK only after ChangeMasterPassword has returned without
			// throwing.
			this.DialogResult = DialogResult.OK;
		}


		/// <summary>
		/// Releases the resources used by the form.
		/// </summary>
		/// <param name="disposing"><c>True</c> to release both managed and unmanaged resources;
		/// <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null) this.components.Dispose();
			base.Dispose(disposing);
		}
	}
}
