namespace PELTELOR.ElreVia.POUObject
{
	partial class CheckPOUWizardPage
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckPOUWizardPage));
			this._typeGroupBox = new System.Windows.Forms.GroupBox();
			this._cbCheckPointer = new System.Windows.Forms.CheckBox();
			this._cbCheckRangeUnsigned = new System.Windows.Forms.CheckBox();
			this._cbCheckRangeSigned = new System.Windows.Forms.CheckBox();
			this._cbCheckDivReal64 = new System.Windows.Forms.CheckBox();
			this._cbCheckDivReal32 = new System.Windows.Forms.CheckBox();
			this._cbCheckDivInt64 = new System.Windows.Forms.CheckBox();
			this._cbCheckDivInt32 = new System.Windows.Forms.CheckBox();
			this._cbCheckBounds = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this._typeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _typeGroupBox
			// 
			this._typeGroupBox.Controls.Add(this._cbCheckPointer);
			this._typeGroupBox.Controls.Add(this._cbCheckRangeUnsigned);
			this._typeGroupBox.Controls.Add(this._cbCheckRangeSigned);
			this._typeGroupBox.Controls.Add(this._cbCheckDivReal64);
			this._typeGroupBox.Controls.Add(this._cbCheckDivReal32);
			this._typeGroupBox.Controls.Add(this._cbCheckDivInt64);
			this._typeGroupBox.Controls.Add(this._cbCheckDivInt32);
			this._typeGroupBox.Controls.Add(this._cbCheckBounds);
			resources.ApplyResources(this._typeGroupBox, "_typeGroupBox");
			this._typeGroupBox.Name = "_typeGroupBox";
			this._typeGroupBox.TabStop = false;
			// 
			// _cbCheckPointer
			// 
			resources.ApplyResources(this._cbCheckPointer, "_cbCheckPointer");
			this._cbCheckPointer.Name = "_cbCheckPointer";
			this._cbCheckPointer.UseVisualStyleBackColor = true;
			// 
			// _cbCheckRangeUnsigned
			// 
			resources.ApplyResources(this._cbCheckRangeUnsigned, "_cbCheckRangeUnsigned");
			this._cbCheckRangeUnsigned.Name = "_cbCheckRangeUnsigned";
			this._cbCheckRangeUnsigned.UseVisualStyleBackColor = true;
			// 
			// _cbCheckRangeSigned
			// 
			resources.ApplyResources(this._cbCheckRangeSigned, "_cbCheckRangeSigned");
			this._cbCheckRangeSigned.Name = "_cbCheckRangeSigned";
			this._cbCheckRangeSigned.UseVisualStyleBackColor = true;
			// 
			// _cbCheckDivReal64
			// 
			resources.ApplyResources(this._cbCheckDivReal64, "_cbCheckDivReal64");
			this._cbCheckDivReal64.Name = "_cbCheckDivReal64";
			this._cbCheckDivReal64.UseVisualStyleBackColor = true;
			// 
			// _cbCheckDivReal32
			// 
			resources.ApplyResources(this._cbCheckDivReal32, "_cbCheckDivReal32");
			this._cbCheckDivReal32.Name = "_cbCheckDivReal32";
			this._cbCheckDivReal32.UseVisualStyleBackColor = true;
			// 
			// _cbCheckDivInt64
			// 
			resources.ApplyResources(this._cbCheckDivInt64, "_cbCheckDivInt64");
			this._cbCheckDivInt64.Name = "_cbCheckDivInt64";
			this._cbCheckDivInt64.UseVisualStyleBackColor = true;
			// 
			// _cbCheckDivInt32
			// 
			resources.ApplyResources(this._cbCheckDivInt32, "_cbCheckDivInt32");
			this._cbCheckDivInt32.Name = "_cbCheckDivInt32";
			this._cbCheckDivInt32.UseVisualStyleBackColor = true;
			// 
			// _cbCheckBounds
			// 
			resources.ApplyResources(this._cbCheckBounds, "_cbCheckBounds");
			this._cbCheckBounds.Name = "_cbCheckBounds";
			this._cbCheckBounds.UseVisualStyleBackColor = true;
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			// 
			// CheckPOUWizardPage
			// 
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this._typeGroupBox);
			resources.ApplyResources(this, "$this");
			this.Name = "CheckPOUWizardPage";
			this._typeGroupBox.ResumeLayout(false);
			this._typeGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.GroupBox _typeGroupBox;
		private System.Windows.Forms.CheckBox _cbCheckBounds;
		private System.Windows.Forms.CheckBox _cbCheckPointer;
		private System.Windows.Forms.CheckBox _cbCheckRangeUnsigned;
		private System.Windows.Forms.CheckBox _cbCheckRangeSigned;
		private System.Windows.Forms.CheckBox _cbCheckDivReal64;
		private System.Windows.Forms.CheckBox _cbCheckDivReal32;
		private System.Windows.Forms.CheckBox _cbCheckDivInt64;
		private System.Windows.Forms.CheckBox _cbCheckDivInt32;
		private System.Windows.Forms.TextBox textBox1;
	}
}
