/*
 * Wizard page with a single name box. It hands that box to the host through ObjectNameControl, and
 * Validate accepts the page only when the trimmed text is a valid identifier according to
 * ResourceObject.CheckIdentifier.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ResourceObject
{
	public class ResourceWizardPage : System.Windows.Forms.UserControl, IValidateableControl
	{
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ResourceWizardPage()
		{
			InitializeComponent();
		}

		public System.Windows.Forms.Control ObjectNameControl
		{
			get
			{
				return _nameTextBox;
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourceWizardPage));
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
            // ResourceWizardPage
            // 
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "ResourceWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region IValidatePage Members

		public bool Validate( ref string stMessage, ref Control failedControl)
		{
			// Leading and trailing whitespace is ignored for the check, but the text box itself is
			// left unchanged.
			string stName = _nameTextBox.Text.Trim();

			if( !ResourceObject.CheckIdentifier(stName) )
			{
				// The localized message is looked up using Strings as the type key; failedControl
				// points the host at the name box.
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NameMustBeIdentifier");
				failedControl = _nameTextBox;
				return false;
			}
			return true;
		}
		#endregion

	}
}
