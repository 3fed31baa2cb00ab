using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Windows.Forms;
namespace PELTELOR.ElreVia.ProjectCompare
{
	partial class ProjectCompareDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.GroupBox groupBox1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectCompareDialog));
			this._locationButton = new System.Windows.Forms.Button();
			this._locationLabel = new System.Windows.Forms.Label();
			this._portLabel = new System.Windows.Forms.Label();
			this._hostLabel = new System.Windows.Forms.Label();
			this._locationTextBox = new System.Windows.Forms.TextBox();
			this._portTextBox = new System.Windows.Forms.TextBox();
			this._hostTextBox = new System.Windows.Forms.TextBox();
			this._projectInSourceControlRadioButton = new System.Windows.Forms.RadioButton();
			this._projectOnDiskButton = new System.Windows.Forms.Button();
			this._projectOnDiskTextBox = new System.Windows.Forms.TextBox();
			this._projectOnDiskRadioButton = new System.Windows.Forms.RadioButton();
			this._ignorePropertiesCheckBox = new System.Windows.Forms.CheckBox();
			this._ignoreCommentsCheckBox = new System.Windows.Forms.CheckBox();
			this._ignoreWhitespaceCheckBox = new System.Windows.Forms.CheckBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._selectProjectOnDiskDialog = new System.Windows.Forms.OpenFileDialog();
			groupBox1 = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.GroupBox groupBox2 = new System.Windows.Forms.GroupBox();
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(this._locationButton);
			groupBox1.Controls.Add(this._locationLabel);
			groupBox1.Controls.Add(this._portLabel);
			groupBox1.Controls.Add(this._hostLabel);
			groupBox1.Controls.Add(this._locationTextBox);
			groupBox1.Controls.Add(this._portTextBox);
			groupBox1.Controls.Add(this._hostTextBox);
			groupBox1.Controls.Add(this._projectInSourceControlRadioButton);
			groupBox1.Controls.Add(this._projectOnDiskButton);
			groupBox1.Controls.Add(this._projectOnDiskTextBox);
			groupBox1.Controls.Add(this._projectOnDiskRadioButton);
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// _locationButton
			// 
			resources.ApplyResources(this._locationButton, "_locationButton");
			this._locationButton.Name = "_locationButton";
			this._locationButton.UseVisualStyleBackColor = true;
			this._locationButton.Click += new System.EventHandler(this._locationButton_Click);
			// 
			// _locationLabel
			// 
			resources.ApplyResources(this._locationLabel, "_locationLabel");
			this._locationLabel.Name = "_locationLabel";
			// 
			// _portLabel
			// 
			resources.ApplyResources(this._portLabel, "_portLabel");
			this._portLabel.Name = "_portLabel";
			// 
			// _hostLabel
			// 
			resources.ApplyResources(this._hostLabel, "_hostLabel");
			this._hostLabel.Name = "_hostLabel";
			// 
			// _locationTextBox
			// 
			resources.ApplyResources(this._locationTextBox, "_locationTextBox");
			this._locationTextBox.Name = "_locationTextBox";
			// 
			// _portTextBox
			// 
			resources.ApplyResources(this._portTextBox, "_portTextBox");
			this._portTextBox.Name = "_portTextBox";
			// 
			// _hostTextBox
			// 
			resources.ApplyResources(this._hostTextBox, "_hostTextBox");
			this._hostTextBox.Name = "_hostTextBox";
			// 
			// _projectInSourceControlRadioButton
			// 
			resources.ApplyResources(this._projectInSourceControlRadioButton, "_projectInSourceControlRadioButton");
			this._projectInSourceControlRadioButton.Name = "_projectInSourceControlRadioButton";
			this._projectInSourceControlRadioButton.TabStop = true;
			this._projectInSourceControlRadioButton.UseVisualStyleBackColor = true;
			this._projectInSourceControlRadioButton.CheckedChanged += new System.EventHandler(this._projectInSourceControlRadioButton_CheckedChanged);
			// 
			// _projectOnDiskButton
			// 
			resources.ApplyResources(this._projectOnDiskButton, "_projectOnDiskButton");
			this._projectOnDiskButton.Name = "_projectOnDiskButton";
			this._projectOnDiskButton.UseVisualStyleBackColor = true;
			this._projectOnDiskButton.Click += new System.EventHandler(this._projectOnDiskButton_Click);
			// 
			// _projectOnDiskTextBox
			// 
			resources.ApplyResources(this._projectOnDiskTextBox, "_projectOnDiskTextBox");
			this._projectOnDiskTextBox.Name = "_projectOnDiskTextBox";
			// 
			// _projectOnDiskRadioButton
			// 
			resources.ApplyResources(this._projectOnDiskRadioButton, "_projectOnDiskRadioButton");
			this._projectOnDiskRadioButton.Name = "_projectOnDiskRadioButton";
			this._projectOnDiskRadioButton.TabStop = true;
			this._projectOnDiskRadioButton.UseVisualStyleBackColor = true;
			this._projectOnDiskRadioButton.CheckedChanged += new System.EventHandler(this._projectOnDiskRadioButton_CheckedChanged);
			// 
			// groupBox2
			// 
			resources.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Controls.Add(this._ignorePropertiesCheckBox);
			groupBox2.Controls.Add(this._ignoreCommentsCheckBox);
			groupBox2.Controls.Add(this._ignoreWhitespaceCheckBox);
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			// 
			// _ignorePropertiesCheckBox
			// 
			resources.ApplyResources(this._ignorePropertiesCheckBox, "_ignorePropertiesCheckBox");
			this._ignorePropertiesCheckBox.Name = "_ignorePropertiesCheckBox";
			this._ignorePropertiesCheckBox.UseVisualStyleBackColor = true;
			// 
			// _ignoreCommentsCheckBox
			// 
			resources.ApplyResources(this._ignoreCommentsCheckBox, "_ignoreCommentsCheckBox");
			this._ignoreCommentsCheckBox.Name = "_ignoreCommentsCheckBox";
			this._ignoreCommentsCheckBox.UseVisualStyleBackColor = true;
			// 
			// _ignoreWhitespaceCheckBox
			// 
			resources.ApplyResources(this._ignoreWhitespaceCheckBox, "_ignoreWhitespaceCheckBox");
			this._ignoreWhitespaceCheckBox.Name = "_ignoreWhitespaceCheckBox";
			this._ignoreWhitespaceCheckBox.UseVisualStyleBackColor = true;
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _selectProjectOnDiskDialog
			// 
			this._selectProjectOnDiskDialog.DefaultExt = "project";
			resources.ApplyResources(this._selectProjectOnDiskDialog, "_selectProjectOnDiskDialog");
			// 
			// ProjectCompareDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(groupBox2);
			this.Controls.Add(groupBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProjectCompareDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button _projectOnDiskButton;
		private System.Windows.Forms.TextBox _projectOnDiskTextBox;
		private System.Windows.Forms.RadioButton _projectOnDiskRadioButton;
		private System.Windows.Forms.RadioButton _projectInSourceControlRadioButton;
		private System.Windows.Forms.Button _locationButton;
		private System.Windows.Forms.Label _locationLabel;
		private System.Windows.Forms.Label _portLabel;
		private System.Windows.Forms.Label _hostLabel;
		private System.Windows.Forms.TextBox _locationTextBox;
		private System.Windows.Forms.TextBox _portTextBox;
		private System.Windows.Forms.TextBox _hostTextBox;
		private System.Windows.Forms.CheckBox _ignoreCommentsCheckBox;
		private System.Windows.Forms.CheckBox _ignoreWhitespaceCheckBox;
		private System.Windows.Forms.CheckBox _ignorePropertiesCheckBox;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.OpenFileDialog _selectProjectOnDiskDialog;
	}
}
