namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	partial class AddProcessDataDialog
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöst werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddProcessDataDialog));
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblDatatype = new System.Windows.Forms.Label();
            this.lblBitLength = new System.Windows.Forms.Label();
            this.comboBoxDatatype = new System.Windows.Forms.ComboBox();
            this.lblFixedLength = new System.Windows.Forms.Label();
            this.lblEncoding = new System.Windows.Forms.Label();
            this.rbUTF8 = new System.Windows.Forms.RadioButton();
            this.rbUSASCII = new System.Windows.Forms.RadioButton();
            this.numBitLength = new System.Windows.Forms.NumericUpDown();
            this.numFixedLength = new System.Windows.Forms.NumericUpDown();
            this.lblBitOffset = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.rbInput = new System.Windows.Forms.RadioButton();
            this.rbOutput = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.numBitOffset = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numBitLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFixedLength)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBitOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // lblDatatype
            // 
            resources.ApplyResources(this.lblDatatype, "lblDatatype");
            this.lblDatatype.Name = "lblDatatype";
            // 
            // lblBitLength
            // 
            resources.ApplyResources(this.lblBitLength, "lblBitLength");
            this.lblBitLength.Name = "lblBitLength";
            // 
            // comboBoxDatatype
            // 
            this.comboBoxDatatype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDatatype.FormattingEnabled = true;
            this.comboBoxDatatype.Items.AddRange(new object[] {
            resources.GetString("comboBoxDatatype.Items"),
            resources.GetString("comboBoxDatatype.Items1"),
            resources.GetString("comboBoxDatatype.Items2"),
            resources.GetString("comboBoxDatatype.Items3"),
            resources.GetString("comboBoxDatatype.Items4"),
            resources.GetString("comboBoxDatatype.Items5"),
            resources.GetString("comboBoxDatatype.Items6"),
            resources.GetString("comboBoxDatatype.Items7")});
            resources.ApplyResources(this.comboBoxDatatype, "comboBoxDatatype");
            this.comboBoxDatatype.Name = "comboBoxDatatype";
            this.comboBoxDatatype.SelectedIndexChanged += new System.EventHandler(this.comboBoxDatatype_SelectedIndexChanged);
            // 
            // lblFixedLength
            // 
            resources.ApplyResources(this.lblFixedLength, "lblFixedLength");
            this.lblFixedLength.Name = "lblFixedLength";
            // 
            // lblEncoding
            // 
            resources.ApplyResources(this.lblEncoding, "lblEncoding");
            this.lblEncoding.Name = "lblEncoding";
            // 
            // rbUTF8
            // 
            resources.ApplyResources(this.rbUTF8, "rbUTF8");
            this.rbUTF8.Name = "rbUTF8";
            this.rbUTF8.UseVisualStyleBackColor = true;
            // 
            // rbUSASCII
            // 
            resources.ApplyResources(this.rbUSASCII, "rbUSASCII");
            this.rbUSASCII.Checked = true;
            this.rbUSASCII.Name = "rbUSASCII";
            this.rbUSASCII.TabStop = true;
            this.rbUSASCII.UseVisualStyleBackColor = true;
            // 
            // numBitLength
            // 
            resources.ApplyResources(this.numBitLength, "numBitLength");
            this.numBitLength.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this.numBitLength.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numBitLength.Name = "numBitLength";
            this.numBitLength.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // numFixedLength
            // 
            resources.ApplyResources(this.numFixedLength, "numFixedLength");
            this.numFixedLength.Maximum = new decimal(new int[] {
            32,
            0,
            0,
            0});
            this.numFixedLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numFixedLength.Name = "numFixedLength";
            this.numFixedLength.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblBitOffset
            // 
            resources.ApplyResources(this.lblBitOffset, "lblBitOffset");
            this.lblBitOffset.Name = "lblBitOffset";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // rbInput
            // 
            resources.ApplyResources(this.rbInput, "rbInput");
            this.rbInput.Checked = true;
            this.rbInput.Name = "rbInput";
            this.rbInput.TabStop = true;
            this.rbInput.UseVisualStyleBackColor = true;
            // 
            // rbOutput
            // 
            resources.ApplyResources(this.rbOutput, "rbOutput");
            this.rbOutput.Name = "rbOutput";
            this.rbOutput.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbOutput);
            this.panel1.Controls.Add(this.rbInput);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbUSASCII);
            this.panel2.Controls.Add(this.rbUTF8);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // numBitOffset
            // 
            resources.ApplyResources(this.numBitOffset, "numBitOffset");
            this.numBitOffset.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numBitOffset.Name = "numBitOffset";
            // 
            // AddProcessDataDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.numBitOffset);
            this.Controls.Add(this.lblBitOffset);
            this.Controls.Add(this.numFixedLength);
            this.Controls.Add(this.numBitLength);
            this.Controls.Add(this.lblEncoding);
            this.Controls.Add(this.lblFixedLength);
            this.Controls.Add(this.comboBoxDatatype);
            this.Controls.Add(this.lblBitLength);
            this.Controls.Add(this.lblDatatype);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddProcessDataDialog";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.numBitLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFixedLength)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBitOffset)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblDatatype;
        private System.Windows.Forms.Label lblBitLength;
        private System.Windows.Forms.ComboBox comboBoxDatatype;
        private System.Windows.Forms.Label lblFixedLength;
        private System.Windows.Forms.Label lblEncoding;
        private System.Windows.Forms.RadioButton rbUTF8;
        private System.Windows.Forms.RadioButton rbUSASCII;
        private System.Windows.Forms.NumericUpDown numBitLength;
        private System.Windows.Forms.NumericUpDown numFixedLength;
        private System.Windows.Forms.Label lblBitOffset;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.RadioButton rbInput;
        private System.Windows.Forms.RadioButton rbOutput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.NumericUpDown numBitOffset;
	}
}
