using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.VisualObject
{
    [AssociatedOnlineHelpTopicAttribute ("core.visualmanagereditor.editor.chm::/core_visualmanagereditor_editor_home.htm")]
	public class VisualManagerWizardPage : UserControl, IValidateableControl
    {	
		#region Members

		/// <summary>
		/// The name box is read-only for the user, so the page collects no input.
		/// </summary>
		private Label _nameLabel;
        private System.Windows.Forms.TextBox _nameTextBox;
		private System.ComponentModel.Container components = null;
		private System.Resources.ResourceManager _resourceMgr = new System.Resources.ResourceManager(typeof (Strings));

		#endregion

		#region Constructor

		public VisualManagerWizardPage()
		{
            // This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #endregion
		#region Internal Properties

        /// <summary>
        /// Exposes the name box so the hosting wizard can set or read the name. ReadOnly blocks
        /// only user edits, not assignments from code.
        /// </summary>
        internal Control ObjectNameControl
		{
			get { return _nameTextBox;}
		}

        #endregion
		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Stays null unless designer-created components are added.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Adds nothing beyond the base handler.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualManagerWizardPage));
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
            // 
            // VisualManagerWizardPage
            // 
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "VisualManagerWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        #region IValidateableControl Members

        /// <summary>
        /// The page holds no user input to check, so it is always valid.
        /// </summary>
        /// <param name="stMessage">error message which would be shown.</param>
        /// <param name="failedControl">control which would get the focus.</param>
        /// <returns>always true</returns>
        public bool Validate(ref string stMessage, ref Control failedControl)
        {
            // The only field is read-only, so there is nothing to reject here.
            return true;
		}

        #endregion
	}
}
