/*
 * Collects the definition of a new parameter: name, index, subindex, access rights, datatype and,
 * depending on the datatype, a bit length or a fixed length with an encoding. The caller reads the
 * public properties after the form closes and uses DialogResult to tell OK from Cancel. Choosing a
 * datatype switches which length and encoding controls are enabled, and the name text box decides
 * whether OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class AddParameterDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox txtName;
        private Label lblName;
        private Label lblDatatype;
        private Label lblBitLength;
        private ComboBox comboBoxDatatype;
        private Label lblFixedLength;
        private Label lblEncoding;
        private RadioButton rbUTF8;
        private RadioButton rbUSASCII;
        private NumericUpDown numBitLength;
        private NumericUpDown numFixedLength;
        private NumericUpDown numIndex;
        private Label label5;
        private NumericUpDown numSubindex;
        private Label label6;
        private Button btnCancel;
        private Button btnOK;
        private RadioButton rbRW;
        private RadioButton rbRO;
        private RadioButton rbWO;
        private Label label1;
        private Panel panel1;
        private Panel panel2;

        public string VarName
        { get { return this.txtName.Text; } }
        /// <summary>
        /// The cast cannot lose data because numIndex is limited to 64..65535 in
        /// InitializeComponent; subindex (0..255) and fixed length (1..232) likewise fit their byte
        /// casts.
        /// </summary>
        public UInt16 Index
        { get { return (UInt16)this.numIndex.Value; } }
        public byte Subindex
        { get { return (byte)this.numSubindex.Value; } }
        public string AccessRights
        {
            // Falls back to "ro" when neither rbRW nor rbWO is checked; rbRW starts checked, so an
            // untouched dialog yields "rw".
            get
            {
                if (this.rbRW.Checked)
                    return "rw";
                else if (this.rbWO.Checked)
                    return "wo";
                else
                    return "ro";
            }
        }
        public string Datatype
        { get { return this.comboBoxDatatype.SelectedItem.ToString(); } }
        public UInt16 BitLength
        { get { return (UInt16)this.numBitLength.Value; } }
        // OctetStringT, StringT
        public byte FixedLength
        { get { return (byte)this.numFixedLength.Value; } }
        /// <summary>
        /// Any state other than rbUTF8 checked gives "USASCII", which is also the button checked at
        /// start.
        /// </summary>
        public string Encoding
        {
            get
            {
                if (this.rbUTF8.Checked)
                    return "UTF8";
                else
                    return "USASCII";
            }
        }
        public AddParameterDialog()
        {
            this.InitializeComponent();

            // Setting the index raises SelectedIndexChanged, so the length and encoding controls
            // get the enabled state of the first datatype, and Datatype has a selected item to
            // read.
            this.comboBoxDatatype.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void comboBoxDatatype_SelectedIndexChanged(object sender, EventArgs e)
        {
            // All optional controls are disabled first so each case only enables its own;
            // datatypes not matched below leave all of them disabled. Values are not reset, so
            // BitLength, FixedLength and Encoding still return whatever was last set.
            this.lblBitLength.Enabled = false;
            this.numBitLength.Enabled = false;
            this.lblFixedLength.Enabled = false;
            this.numFixedLength.Enabled = false;
            this.lblEncoding.Enabled = false;
            this.rbUSASCII.Enabled = false;
            this.rbUTF8.Enabled = false;

            switch (this.comboBoxDatatype.SelectedItem.ToString())
            {
                case "IntegerT":
                    this.lblBitLength.Enabled = true;
                    this.numBitLength.Enabled = true;
                    break;
                case "UIntegerT":
                    this.lblBitLength.Enabled = true;
                    this.numBitLength.Enabled = true;
                    break;
                case "OctetStringT":
                    this.lblFixedLength.Enabled = true;
                    this.numFixedLength.Enabled = true;
                    break;
                case "StringT":
                    this.lblFixedLength.Enabled = true;
                    this.numFixedLength.Enabled = true;
                    this.lblEncoding.Enabled = true;
                    this.rbUSASCII.Enabled = true;
                    this.rbUTF8.Enabled = true;
                    break;
            }
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Requires at least two characters: "A" keeps OK disabled, "AB" enables it.
            this.btnOK.Enabled = this.txtName.Text.Length > 1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box items, texts and layout come from the form's resources, while the numeric
        /// ranges set here bound what the properties can return, e.g. bit length 2..64.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddParameterDialog));
            this.txtName = new TextBox();
            this.lblName = new Label();
            this.lblDatatype = new Label();
            this.lblBitLength = new Label();
            this.comboBoxDatatype = new ComboBox();
            this.lblFixedLength = new Label();
            this.lblEncoding = new Label();
            this.rbUTF8 = new RadioButton();
            this.rbUSASCII = new RadioButton();
            this.numBitLength = new NumericUpDown();
            this.numFixedLength = new NumericUpDown();
            this.numIndex = new NumericUpDown();
            this.label5 = new Label();
            this.numSubindex = new NumericUpDown();
            this.label6 = new Label();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.rbRW = new RadioButton();
            this.rbRO = new RadioButton();
            this.rbWO = new RadioButton();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.numBitLength.BeginInit();
            this.numFixedLength.BeginInit();
            this.numIndex.BeginInit();
            this.numSubindex.BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.Name = "txtName";
            this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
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
            this.comboBoxDatatype.DropDownStyle = ComboBoxStyle.DropDownList;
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
            this.comboBoxDatatype.SelectedIndexChanged += new EventHandler(this.comboBoxDatatype_SelectedIndexChanged);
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
            this.numBitLength.Maximum = new decimal(new int[] { 64, 0, 0, 0 });
            this.numBitLength.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            this.numBitLength.Name = "numBitLength";
            this.numBitLength.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // numFixedLength
            // 
            resources.ApplyResources(this.numFixedLength, "numFixedLength");
            this.numFixedLength.Maximum = new decimal(new int[] { 232, 0, 0, 0 });
            this.numFixedLength.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numFixedLength.Name = "numFixedLength";
            this.numFixedLength.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // numIndex
            // 
            resources.ApplyResources(this.numIndex, "numIndex");
            this.numIndex.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numIndex.Minimum = new decimal(new int[] { 64, 0, 0, 0 });
            this.numIndex.Name = "numIndex";
            this.numIndex.Value = new decimal(new int[] { 64, 0, 0, 0 });
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // numSubindex
            // 
            resources.ApplyResources(this.numSubindex, "numSubindex");
            this.numSubindex.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numSubindex.Name = "numSubindex";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // rbRW
            // 
            resources.ApplyResources(this.rbRW, "rbRW");
            this.rbRW.Checked = true;
            this.rbRW.Name = "rbRW";
            this.rbRW.TabStop = true;
            this.rbRW.UseVisualStyleBackColor = true;
            // 
            // rbRO
            // 
            resources.ApplyResources(this.rbRO, "rbRO");
            this.rbRO.Name = "rbRO";
            this.rbRO.UseVisualStyleBackColor = true;
            // 
            // rbWO
            // 
            resources.ApplyResources(this.rbWO, "rbWO");
            this.rbWO.Name = "rbWO";
            this.rbWO.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbWO);
            this.panel1.Controls.Add(this.rbRW);
            this.panel1.Controls.Add(this.rbRO);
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
            // AddParameterDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.numSubindex);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numIndex);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.numFixedLength);
            this.Controls.Add(this.numBitLength);
            this.Controls.Add(this.lblEncoding);
            this.Controls.Add(this.lblFixedLength);
            this.Controls.Add(this.comboBoxDatatype);
            this.Controls.Add(this.lblBitLength);
            this.Controls.Add(this.lblDatatype);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddParameterDialog";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.numBitLength.EndInit();
            this.numFixedLength.EndInit();
            this.numIndex.EndInit();
            this.numSubindex.EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
