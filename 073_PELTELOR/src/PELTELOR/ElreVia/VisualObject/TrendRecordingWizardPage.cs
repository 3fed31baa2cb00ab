/*
 * Wizard page shown when a trend recording object is created. It holds a label and a read-only
 * name box, and both get their text and layout from the form's resources. The factory passes the
 * name box on as its ObjectNameControl.
 */
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.ObjectManagerUtilities;

using System.Resources;

namespace PELTELOR.ElreVia.VisualObject
{
    public class TrendRecordingWizardPage : UserControl, IValidateableControl
    {
        private Label _nameLabel;
        private TextBox _nameTextBox;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

        public TrendRecordingWizardPage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        /// <summary>
        /// The box is made read-only in InitializeComponent, so the user cannot edit the name here.
        /// </summary>
        internal Control ObjectNameControl { get { return _nameTextBox; } }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != components)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        
        /// <summary>
        /// Adds nothing to the base loading behaviour.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrendRecordingWizardPage));
            this._nameLabel = new System.Windows.Forms.Label();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.ReadOnly = true;
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "TrendRecordingWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region IValidateableControl Members

        /// <summary>
        /// Validation always succeeds and leaves stMessage and failedControl unchanged, because the
        /// page has no editable input.
        /// </summary>
        public bool Validate(ref string stMessage, ref Control failedControl)
        {
            return true;
        }

        #endregion
    }
}
