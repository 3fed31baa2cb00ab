using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.LibManObject
{
    [AssociatedOnlineHelpTopicAttribute("core.libmaneditor.editor.chm::/core_libmaneditor_editor_home.htm")]
    public class LibManWizardPage : UserControl, IValidateableControl
    {
        private System.Windows.Forms.TextBox _nameTextBox;
        private System.Windows.Forms.Label _nameLabel;
        private System.ComponentModel.Container components = null;

        public LibManWizardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the text box itself, not a copy of its text, so callers read and set its content
        /// directly.
        /// </summary>
        public System.Windows.Forms.Control ObjectNameControl
        {
            get { return _nameTextBox; }
        }
        #region IValidateableControl Members

        /// <summary>
        /// Always succeeds, and leaves both ref arguments untouched.
        /// </summary>
        public bool Validate(ref string stMessage, ref System.Windows.Forms.Control failedControl)
        {
            return true;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibManWizardPage));
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._nameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.ReadOnly = true;
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // LibManWizardPage
            // 
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            this.Name = "LibManWizardPage";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
