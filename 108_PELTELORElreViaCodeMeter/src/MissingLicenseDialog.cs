/*
 * Shows the missing licenses in a read-only table and records which of its three buttons the user
 * pressed. Call Initialize before showing the dialog to fill the table, because the designer
 * leaves the model null. Every button closes the dialog with DialogResult.OK, so callers must read
 * Result. Result stays Exit when the form is closed without a button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;



namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Dialog to display missing license information.
    /// </summary>
    public partial class MissingLicenseDialog : Form
    {
        public MissingLicenseDialog()
        {
            InitializeComponent();
        }
        public void Initialize(IEnumerable<RequiredLicenseInfo> missingLicenses)
        {
            _requiredLicenseView.Model = new MissingLicenseTreeTableModel(missingLicenses);
        }

        /// <summary>
        /// center on screen
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.CenterToScreen();
        }

        public MissingLicenseDialogResult Result
        {
            get { return _result; }
        }
        private void _retryButton_Click(object sender, EventArgs e)
        {
            this._result = MissingLicenseDialogResult.Retry;
        }
        private void _continueButton_Click(object sender, EventArgs e)
        {
            this._result = MissingLicenseDialogResult.Continue;
        }
        /// <summary>
        /// Escape also runs this handler, because the exit button is the form's CancelButton.
        /// </summary>
        private void _exitButton_Click(object sender, EventArgs e)
        {
            this._result = MissingLicenseDialogResult.Exit;
        }

        private MissingLicenseDialogResult _result = MissingLicenseDialogResult.Exit;
    }
}
