using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>
	/// User control that can be used as a wizard page.
	/// </summary>
	public partial class AlarmConfigurationWizardPage :
		UserControl,
		IValidateableControl
	{
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));

		/// <summary>
		/// Create a new instance of this control.
		/// </summary>
		public AlarmConfigurationWizardPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Used to set focus when wizard page is activated.
		/// The TextBox control for the object name is set as default control.
		/// </summary>
		internal Control ObjectNameControl
		{
			get	{ return this._nameTextBox; }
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

		/// <summary>
		/// Initialize user control on load
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
		}

		#region Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		private Label _nameLabel;
		private TextBox _nameTextBox;

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmConfigurationWizardPage));
			this._nameLabel = new System.Windows.Forms.Label();
			this._nameTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			//
			// _nameLabel
			//
			this._nameLabel.AccessibleDescription = null;
			this._nameLabel.AccessibleName = null;
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Font = null;
			this._nameLabel.Name = "_nameLabel";
			//
			// _nameTextBox
			//
			this._nameTextBox.AccessibleDescription = null;
			this._nameTextBox.AccessibleName = null;
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.BackgroundImage = null;
			this._nameTextBox.Font = null;
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.ReadOnly = true;
			//
			// AlarmConfigurationWizardPage
			//
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Name = "AlarmConfigurationWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		///<summary>
		///Use this method to validate the values set in the controls. If the validation fails
		///set the variable failedControl to the control that validation failed and return false.
		///The control in failedControl will be focused.
		///If the validation is successful return true.
		///You can set the variable stMessage to an error string that will be displayed in a messagebox after
		///validation has failed.
		///</summary>
		/// <returns>true for success</returns>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			return true;
		}
	}
}
