/*
 * Provides a wizard page with one label and one name text box, both laid out from localized
 * resources. ObjectNameControl exposes the text box so the owning wizard can reach the entered
 * name, and Validate accepts any input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public class AlarmConfigurationChildWizardPage : UserControl, IValidateableControl
	{
		#region Fields
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.TextBox _nameTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ResourceManager _resourceMgr = new ResourceManager(typeof(Strings));
		#endregion

		#region Ctor
		public AlarmConfigurationChildWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

		#region Properties
		internal Control ObjectNameControl
		{
			get { return this._nameTextBox; }
		}
		#endregion

		#region Clean-Up Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; base.Dispose then disposes the child
			// controls held in the Controls collection.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmConfigurationChildWizardPage));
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
			// 
			// AlarmConfigurationChildWizardPage
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._nameLabel);
			this.Name = "AlarmConfigurationChildWizardPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Returns true and leaves stMessage and failedControl unchanged, so the wizard never stops
		/// on this page.
		/// </summary>
		public bool Validate(ref string stMessage, ref Control failedControl)
		{
			return true;
		}
	}
}
