namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	partial class ApplicationContentDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox _applicationNameIDETextBox;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Panel _panel;
		private System.Windows.Forms.Label _rightLabel;
		private System.Windows.Forms.Label _leftLabel;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label8;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationContentDialog));
			this._applicationNameIDETextBox = new System.Windows.Forms.TextBox();
			this._closeButton = new System.Windows.Forms.Button();
			this._panel = new System.Windows.Forms.Panel();
			this._rightLabel = new System.Windows.Forms.Label();
			this._leftLabel = new System.Windows.Forms.Label();
			label8 = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label8
			// 
			resources.ApplyResources(label8, "label8");
			label8.Name = "label8";
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			label3.Click += new System.EventHandler(this.label3_Click);
			// 
			// _applicationNameIDETextBox
			// 
			this._applicationNameIDETextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this._applicationNameIDETextBox, "_applicationNameIDETextBox");
			this._applicationNameIDETextBox.Name = "_applicationNameIDETextBox";
			this._applicationNameIDETextBox.ReadOnly = true;
			// 
			// _closeButton
			// 
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			// 
			// _panel
			// 
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Name = "_panel";
			// 
			// _rightLabel
			// 
			this._rightLabel.AutoEllipsis = true;
			this._rightLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._rightLabel, "_rightLabel");
			this._rightLabel.Name = "_rightLabel";
			// 
			// _leftLabel
			// 
			this._leftLabel.AutoEllipsis = true;
			this._leftLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._leftLabel, "_leftLabel");
			this._leftLabel.Name = "_leftLabel";
			// 
			// ApplicationContentDialog
			// 
			this.AcceptButton = this._closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._rightLabel);
			this.Controls.Add(this._leftLabel);
			this.Controls.Add(this._panel);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(label8);
			this.Controls.Add(label3);
			this.Controls.Add(this._applicationNameIDETextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ApplicationContentDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
