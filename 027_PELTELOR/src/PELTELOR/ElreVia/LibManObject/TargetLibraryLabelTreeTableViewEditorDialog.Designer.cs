namespace PELTELOR.ElreVia.LibManObject
{
	partial class TargetLibraryLabelTreeTableViewEditorDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _browseButton;
		private System.Windows.Forms.Button _ignoreButton;
		private System.Windows.Forms.Button _cancelButton;

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TargetLibraryLabelTreeTableViewEditorDialog));
			this._browseButton = new System.Windows.Forms.Button();
			this._ignoreButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _browseButton
			// 
			this._browseButton.AccessibleDescription = null;
			this._browseButton.AccessibleName = null;
			resources.ApplyResources(this._browseButton, "_browseButton");
			this._browseButton.BackgroundImage = null;
			this._browseButton.Font = null;
			this._browseButton.Name = "_browseButton";
			this._browseButton.UseVisualStyleBackColor = true;
			this._browseButton.Click += new System.EventHandler(this._browseButton_Click);
			// 
			// _ignoreButton
			// 
			this._ignoreButton.AccessibleDescription = null;
			this._ignoreButton.AccessibleName = null;
			resources.ApplyResources(this._ignoreButton, "_ignoreButton");
			this._ignoreButton.BackgroundImage = null;
			this._ignoreButton.Font = null;
			this._ignoreButton.Name = "_ignoreButton";
			this._ignoreButton.UseVisualStyleBackColor = true;
			this._ignoreButton.Click += new System.EventHandler(this._ignoreButton_Click);
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// TargetLibraryLabelTreeTableViewEditorDialog
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._ignoreButton);
			this.Controls.Add(this._browseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TargetLibraryLabelTreeTableViewEditorDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
