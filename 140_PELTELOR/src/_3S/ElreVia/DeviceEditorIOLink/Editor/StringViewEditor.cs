/*
 * Edits a string or octet-string variable in a single text box. The constructor reads the fixed
 * length from the datatype, shows it in the label and writes the decoded current value into the
 * box. Each text change checks the text against that length and stores the accepted value in Tag,
 * or null with a pink box. OK and Cancel move focus to the parent, and Cancel clears Tag first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    class StringViewEditor : BaseViewEditor
    {
        private VariableNode varNode;
        /// <summary>
        /// Stays 0 when the datatype is neither StringT nor OctetStringT.
        /// </summary>
        private int fixedLength;
        private static readonly Color normalColor = Color.White;
        private static readonly Color alarmColor = Color.Pink;


        public StringViewEditor(VariableNode variableNode)
        {
            this.varNode = variableNode;
            InitializeComponent();
            if (this.varNode.variableInstance.Datatype is IODD_generic.StringT)
            {
                this.fixedLength = (this.varNode.variableInstance.Datatype as IODD_generic.StringT).FixedLength;
            }
            if (this.varNode.variableInstance.Datatype is IODD_generic.OctetStringT)
            {
                this.fixedLength = (this.varNode.variableInstance.Datatype as IODD_generic.OctetStringT).FixedLength;
            }
            // The label shows Strings.maxLength followed by the number, for example the resource
            // text and then "8".
            this.label1.Text = Strings.maxLength + fixedLength.ToString();
            object internalValue = ValueEncoder.decodeObject(this.varNode.variableInstance);
            // The TextChanged handler is attached in InitializeComponent, so this assignment
            // already runs txtValue_TextChanged and sets Tag; if the text stays empty, no change
            // event fires.
            this.txtValue.Text = ValueConverter.getStringFromObject(internalValue, this.varNode.variableRef, null);
        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Parent.Focus();
        }//btnOK_Click()


        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Tag = null;
            this.Parent.Focus();
        }//btnCancel_Click()


        private void txtValue_TextChanged(object sender, EventArgs e)
        {
            object internalValue = null;

            if (this.varNode.variableInstance.Datatype is IODD_generic.StringT)
            {
                // Text up to the fixed length is accepted: with a length of 8, "ABCDEFGH" is valid
                // and nine characters are not.
                if (this.txtValue.Text.Length <= this.fixedLength)
                {
                    internalValue = this.txtValue.Text;
                }
            }

            if (this.varNode.variableInstance.Datatype is IODD_generic.OctetStringT)
            {
                try
                {
                    // An octet string must convert to exactly fixedLength bytes; any exception in
                    // the conversion or the cast leaves internalValue null, so the text counts as
                    // invalid.
                    byte[] data = (byte[])ValueConverter.getObjectFromString(this.txtValue.Text, this.varNode.variableRef, this.varNode.variableInstance);
                    if (data.Length == fixedLength)
                    {
                        internalValue = data;
                    }
                }
                catch  //most of the exceptions are covered befor, probably still a few missing
                {
                }
            }
            
            // A null internalValue means invalid input, shown pink and stored as a null Tag, the
            // same value Cancel leaves.
            this.txtValue.BackColor = (internalValue != null) ? normalColor : alarmColor;
            this.Tag = internalValue;
        }//textBoxValue_TextChanged

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Label label1;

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StringViewEditor));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            // txtValue
            // 
            resources.ApplyResources(this.txtValue, "txtValue");
            this.txtValue.Name = "txtValue";
            this.txtValue.TextChanged += new System.EventHandler(this.txtValue_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // StringViewEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "StringViewEditor";
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.txtValue, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }//class StringViewEditor
}
