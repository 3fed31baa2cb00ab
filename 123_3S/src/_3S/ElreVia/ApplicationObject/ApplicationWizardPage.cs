/*
 * Wizard page that collects the name of a new application in one text box and uses
 * IValidateableControl to reject names that ApplicationObject.CheckIdentifier does not accept.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.ApplicationObject
{
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/application.htm")]
	public class ApplicationWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.ComponentModel.Container components = null;

		public ApplicationWizardPage()
		{
			InitializeComponent();
		}

		public Control ObjectNameControl
		{
			get
			{
				return _nameTextBox;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationWizardPage));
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
		   // ApplicationWizardPage
		   // 
		   this.Controls.Add(this._nameTextBox);
		   this.Controls.Add(this._nameLabel);
		   resources.ApplyResources(this, "$this");
		   this.Name = "ApplicationWizardPage";
		   this.ResumeLayout(false);
		   this.PerformLayout();
		}
		#endregion


		#region IValidateableControl Members

		/// <summary>
		/// Leading and trailing blanks are trimmed before the check, so " App1 " is judged as
		/// "App1". On failure the message comes from the resources and the text box is returned as
		/// the failed control. On success both ref arguments stay untouched.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			string stAppName = _nameTextBox.Text.Trim();
			if (!ApplicationObject.CheckIdentifier(stAppName))
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings)	, "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			return true;
		}

		#endregion
	}
}
