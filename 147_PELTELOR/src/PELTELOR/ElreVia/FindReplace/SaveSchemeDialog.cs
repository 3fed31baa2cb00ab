/*
 * Asks the user for a name under which to save a search scheme. The caller shows it modally, reads
 * SchemeName after an OK result and then disposes it. The OK and Cancel buttons close the form
 * with their dialog results, and they are also its accept and cancel buttons for Enter and Escape.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

using PELTELOR.ElreVia.Utilities;
namespace PELTELOR.ElreVia.FindReplace
{
    /// <summary>
    /// Represents the dialog that allows to save a search scheme.
    /// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Find_command.htm")]
	public class SaveSchemeDialog : Form
	{
        private Label _label;
		private TextBox _textBox;
		private Button _okButton;
		private Button _cancelButton;
        private System.ComponentModel.Container components = null;

        public SaveSchemeDialog()
        {
            InitializeComponent();
        }

        public string SchemeName
        {
            get
            {
                // Returns the text as typed, so leading or trailing spaces are kept in the name.
                return _textBox.Text;
            }
            set
            {
                _textBox.Text = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveSchemeDialog));
            this._label = new System.Windows.Forms.Label();
            this._textBox = new System.Windows.Forms.TextBox();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _label
            // 
            this._label.AccessibleDescription = null;
            this._label.AccessibleName = null;
            resources.ApplyResources(this._label, "_label");
            this._label.Font = null;
            this._label.Name = "_label";
            // 
            // _textBox
            // 
            this._textBox.AccessibleDescription = null;
            this._textBox.AccessibleName = null;
            resources.ApplyResources(this._textBox, "_textBox");
            this._textBox.BackgroundImage = null;
            this._textBox.Font = null;
            this._textBox.Name = "_textBox";
            this._textBox.TextChanged += new System.EventHandler(this.OnTextBoxTextChanged);
            // 
            // _okButton
            // 
            this._okButton.AccessibleDescription = null;
            this._okButton.AccessibleName = null;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.BackgroundImage = null;
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Font = null;
            this._okButton.Name = "_okButton";
            // 
            // _cancelButton
            // 
            this._cancelButton.AccessibleDescription = null;
            this._cancelButton.AccessibleName = null;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.BackgroundImage = null;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Font = null;
            this._cancelButton.Name = "_cancelButton";
            // 
            // SaveSchemeDialog
            // 
            this.AcceptButton = this._okButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._textBox);
            this.Controls.Add(this._label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveSchemeDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private void OnTextBoxTextChanged(object sender, System.EventArgs e)
        {
            // OK is enabled only while the text holds something besides whitespace, so a name of
            // three spaces cannot be confirmed. This check runs only when the text changes.
            _okButton.Enabled = _textBox.Text.Trim().Length > 0;
        }
	}
}
