/*
 * Two dialogs built on EthercatDialog's labelled rows: one gathers a user, a password and a serial
 * number, the other a user and a new password typed twice. The login dialog is filled with
 * SetFormData before it is shown and read back with GetFormData afterwards. The password dialog
 * gets its user through the constructor and hands its entries out through two properties.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ethercat.Safety
{
    /// <summary>The login to the safety logic (EL6900): user, password and the serial number of the device.</summary>
    public class LoginForm : EthercatDialog
    {
        private readonly TextBox _tbUser = new TextBox();
        private readonly TextBox _tbPassword = new TextBox();
        private readonly TextBox _tbSerial = new TextBox();

        public LoginForm(string stTitle) : base(stTitle)
        {
            _tbPassword.UseSystemPasswordChar = true;
            AddRow(SafetyStrings.User, _tbUser).Name = "_tbUser";
            AddRow(SafetyStrings.Password, _tbPassword).Name = "_tbPassword";
            AddRow(SafetyStrings.SerialNumber, _tbSerial).Name = "_tbSerial";
        }

        public void SetFormData(string stUser, string stPassword, string stSerialNumber, bool bUserReadOnly)
        {
            _tbUser.Text = stUser;
            // With bUserReadOnly set, the preset user is shown but can't be edited, so only the
            // password and the serial number stay open.
            _tbUser.ReadOnly = bUserReadOnly;
            _tbPassword.Text = stPassword;
            _tbSerial.Text = stSerialNumber;
        }

        public void GetFormData(out string stUser, out string stPassword, out string stSerialNumber)
        {
            stUser = _tbUser.Text;
            stPassword = _tbPassword.Text;
            stSerialNumber = _tbSerial.Text;
        }
    }

    /// <summary>Asks for a user and the new password (twice; OK only where both agree).</summary>
    public class ChangePassword : EthercatDialog
    {
        private readonly TextBox _tbUser = new TextBox();
        private readonly TextBox _tbPassword = new TextBox();
        private readonly TextBox _tbRepeat = new TextBox();

        public ChangePassword(string stUser, bool bUserReadOnly) : base(SafetyStrings.FormChangePassword)
        {
            _tbUser.Text = stUser;
            _tbUser.ReadOnly = bUserReadOnly;
            _tbPassword.UseSystemPasswordChar = true;
            _tbRepeat.UseSystemPasswordChar = true;
            AddRow(SafetyStrings.User, _tbUser).Name = "_tbUser";
            AddRow(SafetyStrings.Password, _tbPassword).Name = "_tbPassword";
            // The repeat row reuses the Password label, so both password rows carry the same text.
            AddRow(SafetyStrings.Password, _tbRepeat).Name = "_tbRepeat";
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Only an OK close with differing entries is refused: the message shows and
                // e.Cancel keeps the dialog open, while Cancel always closes it. The != comparison
                // is ordinal and case-sensitive, so 'abc' and 'ABC' block OK.
                if (DialogResult == DialogResult.OK && _tbPassword.Text != _tbRepeat.Text)
                {
                    MessageBox.Show(this, SafetyStrings.ErrorWrongPassword);
                    e.Cancel = true;
                }
            };
        }

        public string GetUser
        {
            get { return _tbUser.Text; }
        }

        /// <summary>
        /// Returns only the first entry; once OK has closed the dialog, it equals the repeat.
        /// </summary>
        public string GetPassword
        {
            get { return _tbPassword.Text; }
        }
    }
}
