/*
 * Edits a numeric variable through a free text box and a list of predefined value items. Load
 * fills both controls from the decoded current value. After that, a change in either control
 * updates the other and stores the resulting internal value in Tag. Tag is null when the typed
 * text fits no item or when the user cancels. Each handler returns early unless its own control
 * has focus, so the text and selection changes it makes in the other control do not call back into
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// This ViewEditor allows the user to set a value directly as well as
    /// selecting a predfined value from list - if any isn't defined it is simply a textField.
    /// </summary>
    class NumericViewEditor : BaseViewEditor
    {
        /// <summary>
        /// Source of the value items, the current encoded value and the variable reference used for
        /// every string conversion.
        /// </summary>
        private VariableNode variableNode;
        private static readonly Color normalColor = Color.White;
        private static readonly Color alarmColor = Color.Pink;
        private bool _valueIsValid;
        /// <summary>
        /// Assign through this property rather than the field, because the setter also recolors the
        /// text box: white when valid, pink when not.
        /// </summary>
        private bool valueIsValid 
        { 
            get
            {
                return _valueIsValid;
            }
            set
            {
                _valueIsValid = value;
                this.textBoxValue.BackColor = value ? normalColor : alarmColor;
            }
        }


        /// <summary>
        /// Only stores the node; the controls are filled in the Load handler.
        /// </summary>
        public NumericViewEditor(VariableNode variableNode)
        {
            this.variableNode = variableNode;
            InitializeComponent();
        }


        private void IntegerEditor_Load(object sender, EventArgs e)
        {
            // The designer code leaves components null, so a container is created here; the
            // tooltip is registered in it so Dispose releases it.
            if (this.components == null)
                this.components = new Container();
            ToolTip ttPostfix = new ToolTip(this.components);
            ttPostfix.AutoPopDelay = 5000;
            ttPostfix.InitialDelay = 500;
            ttPostfix.ReshowDelay = 500;
            ttPostfix.ShowAlways = true;

            this.lblPostfix.Text = this.variableNode.UnitAbbr;
            ttPostfix.SetToolTip(this.lblPostfix, this.variableNode.UnitDescription);

            // Each item gets the variable reference before the list is bound to the items.
            foreach (ValueItem item in this.variableNode.variableInstance.ValueItems)
            {
                item.VariableRef = this.variableNode.variableRef;
            }
            this.listBoxValueItems.DataSource = this.variableNode.variableInstance.ValueItems;
            this.textBoxValue.BackColor = normalColor;

            object internalValue = ValueEncoder.decodeObject(this.variableNode.variableInstance);
            // Tag starts as the decoded current value, so OK without any edit keeps that value.
            this.Tag = internalValue;

            string stringValue = ValueConverter.getStringFromObject(internalValue, this.variableNode.variableRef, null);
                
            // Find returns the first item whose TestValue accepts the current value, or null, in
            // which case nothing is preselected.
            ValueItem selectedValueItem = this.variableNode.variableInstance.ValueItems.Find(delegate(ValueItem vi)
                {
                    return vi.TestValue(internalValue);
                }
            );
            
            if (selectedValueItem != null)
            {
                this.listBoxValueItems.SelectedItem = selectedValueItem;
                // A single-value item shows its Name (or the formatted value when Name is empty)
                // and locks the text box, because a fixed value cannot be typed over; range items
                // leave it editable.
                if (selectedValueItem.IsSingleValue)
                {
                    if (selectedValueItem.Name != "")
                        stringValue = selectedValueItem.Name;
                    textBoxValue.Enabled = false;
                }
            }
            this.textBoxValue.Text = stringValue;
        }//IntegerEditor_Load()


        private void listBoxValueRanges_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            ValueItem selectedValueItem = listBox.SelectedItem as ValueItem;
            // A double-click acts as OK only for single-value items; a range item still needs text
            // input.
            if (selectedValueItem != null && selectedValueItem.IsSingleValue)
            {
                this.btnOK_Click(null, null);
            }
        }//listBoxValues_MouseDoubleClick()


        private void btnOK_Click(object sender, EventArgs e)
        {
            // Leaves Tag as the last valid or invalid value set by the handlers.
            this.Parent.Focus();
        }//btnOK_Click()


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // A null Tag marks the edit as cancelled.
            this.Tag = null;
            this.Parent.Focus();
        }//btnCancel_Click()


        private void textBoxValue_TextChanged(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Text set from Load or from the list handler arrives while the list or form has
            // focus, so it is not re-validated here.
            if (!textBox.Focused) return;

            // The first item that accepts the typed text decides validity; with no match, Tag
            // becomes null and the box turns pink.
            ValueItem newValueItem = this.variableNode.variableInstance.ValueItems.Find(
                delegate(ValueItem i)
                {
                return i.TestValue(textBox.Text, this.variableNode.variableInstance);
            });

            if (newValueItem != null)
            {
                this.valueIsValid = true;
                // This selection change reaches listBoxValueItems_SelectedIndexChanged, which
                // returns because the text box, not the list, has focus.
                this.listBoxValueItems.SelectedItem = newValueItem;
                this.Tag = ValueConverter.getObjectFromString(
                    this.textBoxValue.Text, 
                    this.variableNode.variableRef, 
                    this.variableNode.variableInstance);
            }
            else
            {
                this.valueIsValid = false;
                this.Tag = null;
            }
        }//textBoxValue_TextChanged


        private void listBoxValueItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (!listBox.Focused) return;

            this.valueIsValid = true;
            ValueItem valueItem = listBox.SelectedItem as ValueItem;
            // For a single-value item, Tag becomes its Value1 and the text is locked; writing the
            // text does not re-run the text handler, which needs text-box focus.
            if (valueItem.IsSingleValue)
            {
                this.Tag = valueItem.Value1;
                this.textBoxValue.Text = (valueItem.Name != "") ? valueItem.Name : valueItem.ValueString;
                this.textBoxValue.Enabled = false;
            }
            else
            {
                // For a range item, text that the range already accepts is kept with its Tag;
                // otherwise both are reset to the item's Value1.
                if (!valueItem.TestValue(this.textBoxValue.Text, this.variableNode.variableInstance))
                {
                    this.Tag = valueItem.Value1;
                    this.textBoxValue.Text = ValueConverter.getStringFromObject(valueItem.Value1, this.variableNode.variableRef, null);
                }
                this.textBoxValue.Enabled = true;
            }                
        }//listBoxValueItems_SelectedIndexChanged()


        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblMaxValue;
        private System.Windows.Forms.Label lblPostfix;
        private System.Windows.Forms.TextBox textBoxValue;
        private System.Windows.Forms.ListBox listBoxValueItems;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>


        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the tooltip created in Load.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumericViewEditor));
            this.lblMaxValue = new System.Windows.Forms.Label();
            this.lblPostfix = new System.Windows.Forms.Label();
            this.textBoxValue = new System.Windows.Forms.TextBox();
            this.listBoxValueItems = new System.Windows.Forms.ListBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMaxValue
            // 
            resources.ApplyResources(this.lblMaxValue, "lblMaxValue");
            this.lblMaxValue.Name = "lblMaxValue";
            // 
            // lblPostfix
            // 
            resources.ApplyResources(this.lblPostfix, "lblPostfix");
            this.lblPostfix.Name = "lblPostfix";
            // 
            // textBoxValue
            // 
            resources.ApplyResources(this.textBoxValue, "textBoxValue");
            this.textBoxValue.Name = "textBoxValue";
            this.textBoxValue.TextChanged += new System.EventHandler(this.textBoxValue_TextChanged);
            // 
            // listBoxValueItems
            // 
            resources.ApplyResources(this.listBoxValueItems, "listBoxValueItems");
            this.listBoxValueItems.BackColor = System.Drawing.SystemColors.Info;
            this.listBoxValueItems.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBoxValueItems.FormattingEnabled = true;
            this.listBoxValueItems.Name = "listBoxValueItems";
            this.listBoxValueItems.SelectedIndexChanged += new System.EventHandler(this.listBoxValueItems_SelectedIndexChanged);
            this.listBoxValueItems.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBoxValueRanges_MouseDoubleClick);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // NumericViewEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.textBoxValue);
            this.Controls.Add(this.listBoxValueItems);
            this.Controls.Add(this.lblPostfix);
            this.Controls.Add(this.lblMaxValue);
            this.Name = "NumericViewEditor";
            this.Load += new System.EventHandler(this.IntegerEditor_Load);
            this.Controls.SetChildIndex(this.lblMaxValue, 0);
            this.Controls.SetChildIndex(this.lblPostfix, 0);
            this.Controls.SetChildIndex(this.listBoxValueItems, 0);
            this.Controls.SetChildIndex(this.textBoxValue, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }//class NumericViewEditor
}
