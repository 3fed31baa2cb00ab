using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UserManagementUI
{
	public partial class ChangeMasterPasswordDialog : Form
	{
		System.ComponentModel.IContainer components;
		TextBox _oldMasterPasswordTextBox;
		TextBox _newMasterPasswordTextBox;
		TextBox _confirmNewMasterPasswordTextBox;
		Button _okButton;
		Button _cancelButton;
		
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeMasterPasswordDialog));
			this._oldMasterPasswordTextBox = new System.Windows.Forms.TextBox();
			this._newMasterPasswordTextBox = new System.Windows.Forms.TextBox();
			this._confirmNewMasterPasswordTextBox = new System.Windows.Forms.TextBox();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _oldMasterPasswordTextBox
			// 
			resources.ApplyResources(this._oldMasterPasswordTextBox, "_oldMasterPasswordTextBox");
			this._oldMasterPasswordTextBox.Name = "_oldMasterPasswordTextBox";
			// 
			// _newMasterPasswordTextBox
			// 
			resources.ApplyResources(this._newMasterPasswordTextBox, "_newMasterPasswordTextBox");
			this._newMasterPasswordTextBox.Name = "_newMasterPasswordTextBox";
			// 
			// _confirmNewMasterPasswordTextBox
			// 
			resources.ApplyResources(this._confirmNewMasterPasswordTextBox, "_confirmNewMasterPasswordTextBox");
			this._confirmNewMasterPasswordTextBox.Name = "_confirmNewMasterPasswordTextBox";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// ChangeMasterPasswordDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(label3);
			this.Controls.Add(label2);
			this.Controls.Add(label1);
			this.Controls.Add(this._confirmNewMasterPasswordTextBox);
			this.Controls.Add(this._newMasterPasswordTextBox);
			this.Controls.Add(this._oldMasterPasswordTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeMasterPasswordDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
