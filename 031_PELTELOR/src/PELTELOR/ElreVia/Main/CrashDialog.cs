/*
 * The form is built entirely in code with fixed coordinates. SetBugReport must be called before it
 * is shown: it fills the read-only report box and remembers the report. On OK, the description and
 * two of the check boxes are pushed into that report through SetOptions. The restart choice stays
 * on the form, and the caller reads it through Restart. Cancel and Esc leave the report untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Main
{
    /// <summary>
    /// Shown after an unhandled exception with the bug report's text. The user describes what happened and chooses whether the
    /// bug report is mailed or saved, whether it includes the open project, and whether the program
    /// starts again. OK hands the choices to the bug report.
    /// </summary>
    class CrashDialog : Form
    {
        private readonly Label _label = new Label();
        private readonly TextBox _reportTextBox = new TextBox();
        private readonly TextBox _descriptionTextBox = new TextBox();
        private readonly CheckBox _sendCheckBox = new CheckBox();
        private readonly CheckBox _includeProjectCheckBox = new CheckBox();
        private readonly CheckBox _restartCheckBox = new CheckBox();
        private readonly Button _okButton = new Button();
        private readonly Button _cancelButton = new Button();
        /// <summary>
        /// Null until SetBugReport is called; OK then closes the dialog without setting any
        /// options.
        /// </summary>
        private BugReport _bugReport;

        public CrashDialog()
        {
            Text = "Unexpected Error";
            ClientSize = new Size(420, 410);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Every control starts at x 12 with width 396, which ends at 408 and leaves a 12-pixel
            // margin in the 420-wide client area.
            _label.SetBounds(12, 8, 396, 44);
            _label.Text = "The program has met an unexpected error. The bug report holds the error below, the versions and a screenshot. Please describe what you were doing:";
            _reportTextBox.SetBounds(12, 54, 396, 114);
            _reportTextBox.Multiline = true;
            _reportTextBox.ReadOnly = true;
            // Without a tab stop, focus skips the read-only report and lands on the description
            // box.
            _reportTextBox.TabStop = false;
            _reportTextBox.ScrollBars = ScrollBars.Both;
            _descriptionTextBox.SetBounds(12, 172, 396, 120);
            _descriptionTextBox.Multiline = true;
            _sendCheckBox.SetBounds(12, 300, 396, 20);
            _sendCheckBox.Text = "Send the bug report by mail (else save it)";
            _includeProjectCheckBox.SetBounds(12, 324, 396, 20);
            _includeProjectCheckBox.Text = "Include the open project";
            _restartCheckBox.SetBounds(12, 348, 396, 20);
            _restartCheckBox.Text = "Restart the program";
            _okButton.SetBounds(252, 378, 75, 23);
            _okButton.Text = "OK";
            // The DialogResult set on the button closes a modal dialog once the click is done.
            // OnOkButtonClick still runs before ShowDialog returns.
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Click += OnOkButtonClick;
            _cancelButton.SetBounds(333, 378, 75, 23);
            _cancelButton.Text = "Cancel";
            _cancelButton.DialogResult = DialogResult.Cancel;
            // The description box does not accept Return, so Enter typed there presses OK and ends
            // the dialog.
            AcceptButton = _okButton;
            CancelButton = _cancelButton;
            Controls.AddRange(new Control[] { _label, _reportTextBox, _descriptionTextBox, _sendCheckBox, _includeProjectCheckBox, _restartCheckBox, _okButton, _cancelButton });
        }

        /// <summary>True where the user asked to start the program again.</summary>
        public bool Restart
        {
            // Reads the box directly, so it reports the user's tick even after Cancel.
            get { return _restartCheckBox.Checked; }
        }

        public void SetBugReport(BugReport bugReport)
        {
            _bugReport = bugReport;
            _reportTextBox.Text = bugReport.ExceptionText;
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            if (_bugReport != null)
            {
                _bugReport.SetOptions(_descriptionTextBox.Text, _sendCheckBox.Checked, _includeProjectCheckBox.Checked);
            }
        }
    }
}
