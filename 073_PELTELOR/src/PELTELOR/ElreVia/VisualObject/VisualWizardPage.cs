#region Using directives

using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

#endregion


namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Wizard page for entering the name of a new object.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.visualeditor.editor.chm::/core_visualeditor_editor_home.htm")]
    public class VisualWizardPage : UserControl, IValidateableControl
    {
        #region Member variables

        private System.Windows.Forms.Label _nameLabel;
        private System.Windows.Forms.TextBox _nameTextBox;
        private System.ComponentModel.Container components = null;
        private System.Resources.ResourceManager _resourceMgr = new System.Resources.ResourceManager(typeof(Strings));

        #endregion

        public VisualWizardPage()
        {
            // Required for Windows Form Designer support
            this.InitializeComponent();
        }

        #region Internal Properties
        /// <summary>
        /// This exposes the text box control itself, not its text. Callers read the entered name or
        /// set focus through it.
        /// </summary>
        internal Control ObjectNameControl
        {
            get
            { 
                return _nameTextBox; 
            }
        }
        #endregion        
        
        #region Overrides

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Owned components are released only on an explicit Dispose. components stays null
            // unless designer components are added.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #endregion

        #region Implementation of IValidateableControl

        /// <summary>
        /// Forces the validating of the control at user input using the validation rules of the control
        /// </summary>
        /// <param name="stMessage">validation message created by the validation rules</param>
        /// <param name="failedControl">the first control within the constrol hierarchy which has failed to valdidate</param>
        /// <returns>true if validation was successfull; false if validation has failed</returns>
        public bool Validate(ref string stMessage, ref Control failedControl)
        {
            // This always reports success and leaves stMessage and failedControl unchanged, so the
            // page never blocks the wizard.
            return true;
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support 
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualWizardPage));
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
            // 
            // VisualWizardPage
            // 
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "VisualWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
