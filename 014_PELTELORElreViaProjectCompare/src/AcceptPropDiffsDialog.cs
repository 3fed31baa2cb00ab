/*
 * Lets the user choose which kinds of difference (folder, access rights, properties) are accepted
 * on one object. A caller first calls Initialize with the object's diff state and accept state,
 * shows the dialog modally, and then reads AcceptState, which rebuilds the flags from the three
 * check boxes. The OK click handler runs before that read and clears the access rights box, so
 * after OK the returned state has access rights not accepted.
 */
namespace PELTELOR.ElreVia.ProjectCompare
{
    using System.Windows.Forms;

    /// <summary>
    /// Represents a dialog for selecting which diffstates on a object will be accepted when executing "accept all" recursively.
    /// </summary>
    [PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.FileCommands.File.chm::/project_compare.htm")]
    public class AcceptPropDiffsDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox1;
        /// <summary>
        /// Each of the three check boxes maps to one accept flag handled through Common: folder,
        /// access rights and properties.
        /// </summary>
        private CheckBox _accessRightsCheckBox;
        private CheckBox _folderCheckBox;
        private CheckBox _propertiesCheckBox;
        private Button _cancelButton;
        private Button _okButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcceptPropDiffsDialog"/> class.
        /// </summary>
        public AcceptPropDiffsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes this dialog's controls with the given states.
        /// </summary>
        /// <param name="diffState">Diffstate of an object.</param>
        /// <param name="acceptState">Acceptstate of an object.</param>
        internal void Initialize(DiffState diffState, AcceptState acceptState)
        {
            // A box is enabled only when its aspect differs, but its checked state below comes
            // from acceptState either way, so a disabled box can still show as checked.
            this._folderCheckBox.Enabled = Common.IsFolderDifferent(diffState);
            this._accessRightsCheckBox.Enabled = Common.IsAccessRightsDifferent(diffState);
            this._propertiesCheckBox.Enabled = Common.IsPropertiesDifferent(diffState);

            this._folderCheckBox.Checked = Common.IsFolderAccepted(acceptState);
            this._accessRightsCheckBox.Checked = Common.IsAccessRightsAccepted(acceptState);
            this._propertiesCheckBox.Checked = Common.IsPropertiesAccepted(acceptState);
        }

        /// <summary>
        /// Gets acceptstate of an object given by this dialog's controls.
        /// </summary>
        internal AcceptState AcceptState
        {
            get
            {
                // Starts from no flags and sets or clears one flag per box, disabled boxes
                // included; for example, with only the folder box checked, the result has only
                // folder accepted.
                AcceptState acceptState = 0;
                acceptState = Common.SetFolderAccepted(acceptState, this._folderCheckBox.Checked);
                acceptState = Common.SetAccessRightsAccepted(acceptState, this._accessRightsCheckBox.Checked);
                acceptState = Common.SetPropertiesAccepted(acceptState, this._propertiesCheckBox.Checked);
                return acceptState;
            }
        }

        /// <summary>
        /// Called when the ok button is clicked.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        private void _okButton_Click(object sender, System.EventArgs e)
        {
            // This runs before the dialog closes with the OK result set on the button, so clearing
            // the box here changes what AcceptState returns; the user sees the resource error, and
            // the other two choices are kept.
            if (this._accessRightsCheckBox.Checked)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.ProjectCompare.Properties.Resources.AcceptingAccessRightsNotImplemented);
                this._accessRightsCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on explicit disposal, not from a finalizer.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out this dialog's controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AcceptPropDiffsDialog));
            this.groupBox1 = new GroupBox();
            this._propertiesCheckBox = new CheckBox();
            this._accessRightsCheckBox = new CheckBox();
            this._folderCheckBox = new CheckBox();
            this._cancelButton = new Button();
            this._okButton = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            // groupBox1
            this.groupBox1.Controls.Add(this._propertiesCheckBox);
            this.groupBox1.Controls.Add(this._accessRightsCheckBox);
            this.groupBox1.Controls.Add(this._folderCheckBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;

            // _propertiesCheckBox
            resources.ApplyResources(this._propertiesCheckBox, "_propertiesCheckBox");
            this._propertiesCheckBox.Name = "_propertiesCheckBox";
            this._propertiesCheckBox.UseVisualStyleBackColor = true;

            // _accessRightsCheckBox
            resources.ApplyResources(this._accessRightsCheckBox, "_accessRightsCheckBox");
            this._accessRightsCheckBox.Name = "_accessRightsCheckBox";
            this._accessRightsCheckBox.UseVisualStyleBackColor = true;

            // _folderCheckBox
            resources.ApplyResources(this._folderCheckBox, "_folderCheckBox");
            this._folderCheckBox.Name = "_folderCheckBox";
            this._folderCheckBox.UseVisualStyleBackColor = true;

            // _cancelButton
            this._cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;

            // _okButton
            this._okButton.DialogResult = DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);

            // AcceptPropDiffsDialog
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AcceptPropDiffsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
