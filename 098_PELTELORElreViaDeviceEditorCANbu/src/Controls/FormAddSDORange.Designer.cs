using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    partial class FormAddSDORange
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddSDORange));
            this._lblSDOAccessType = new System.Windows.Forms.Label();
            this._rbReadable = new System.Windows.Forms.RadioButton();
            this._rbWriteable = new System.Windows.Forms.RadioButton();
            this._lblRangeName = new System.Windows.Forms.Label();
            this._tbRangeName = new System.Windows.Forms.TextBox();
            this._lblCount = new System.Windows.Forms.Label();
            this._numCount = new System.Windows.Forms.NumericUpDown();
            this._lblDatatype = new System.Windows.Forms.Label();
            this._cbDatatype = new System.Windows.Forms.ComboBox();
            this._btOK = new System.Windows.Forms.Button();
            this._btCancel = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this._numObjectIndex = new PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.NumericalHexControl();
            this._lbODIndex = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._numCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numObjectIndex)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblSDOAccessType
            // 
            resources.ApplyResources(this._lblSDOAccessType, "_lblSDOAccessType");
            this._lblSDOAccessType.Name = "_lblSDOAccessType";
            // 
            // _rbReadable
            // 
            resources.ApplyResources(this._rbReadable, "_rbReadable");
            this._rbReadable.Name = "_rbReadable";
            this._rbReadable.TabStop = true;
            this._rbReadable.UseVisualStyleBackColor = true;
            this._rbReadable.CheckedChanged += new System.EventHandler(this._rbReadable_CheckedChanged);
            // 
            // _rbWriteable
            // 
            resources.ApplyResources(this._rbWriteable, "_rbWriteable");
            this._rbWriteable.Name = "_rbWriteable";
            this._rbWriteable.TabStop = true;
            this._rbWriteable.UseVisualStyleBackColor = true;
            this._rbWriteable.CheckedChanged += new System.EventHandler(this._rbWriteable_CheckedChanged);
            // 
            // _lblRangeName
            // 
            resources.ApplyResources(this._lblRangeName, "_lblRangeName");
            this._lblRangeName.Name = "_lblRangeName";
            // 
            // _tbRangeName
            // 
            resources.ApplyResources(this._tbRangeName, "_tbRangeName");
            this._tbRangeName.Name = "_tbRangeName";
            this._tbRangeName.TextChanged += new System.EventHandler(this._tbRangeName_TextChanged);
            // 
            // _lblCount
            // 
            resources.ApplyResources(this._lblCount, "_lblCount");
            this._lblCount.Name = "_lblCount";
            // 
            // _numCount
            // 
            resources.ApplyResources(this._numCount, "_numCount");
            this._numCount.Maximum = new decimal(new int[] {
            254,
            0,
            0,
            0});
            this._numCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numCount.Name = "_numCount";
            this._numCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _lblDatatype
            // 
            resources.ApplyResources(this._lblDatatype, "_lblDatatype");
            this._lblDatatype.Name = "_lblDatatype";
            // 
            // _cbDatatype
            // 
            this._cbDatatype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbDatatype.FormattingEnabled = true;
            resources.ApplyResources(this._cbDatatype, "_cbDatatype");
            this._cbDatatype.Name = "_cbDatatype";
            // 
            // _btOK
            // 
            resources.ApplyResources(this._btOK, "_btOK");
            this._btOK.Name = "_btOK";
            this._btOK.UseVisualStyleBackColor = true;
            this._btOK.Click += new System.EventHandler(this._btOK_Click);
            // 
            // _btCancel
            // 
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.Name = "_btCancel";
            this._btCancel.UseVisualStyleBackColor = true;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // _numObjectIndex
            // 
            this._numObjectIndex.Hexadecimal = true;
            resources.ApplyResources(this._numObjectIndex, "_numObjectIndex");
            this._numObjectIndex.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this._numObjectIndex.Minimum = new decimal(new int[] {
            8192,
            0,
            0,
            0});
            this._numObjectIndex.Name = "_numObjectIndex";
            this._numObjectIndex.Value = new decimal(new int[] {
            8192,
            0,
            0,
            0});
            this._numObjectIndex.Validating += new System.ComponentModel.CancelEventHandler(this._numODIndex_Validating);
            this._numObjectIndex.Validated += new System.EventHandler(this._numODIndex_Validated);
            // 
            // _lbODIndex
            // 
            resources.ApplyResources(this._lbODIndex, "_lbODIndex");
            this._lbODIndex.Name = "_lbODIndex";
            // 
            // FormAddSDORange
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.Controls.Add(this._lbODIndex);
            this.Controls.Add(this._numObjectIndex);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._cbDatatype);
            this.Controls.Add(this._lblDatatype);
            this.Controls.Add(this._numCount);
            this.Controls.Add(this._lblCount);
            this.Controls.Add(this._tbRangeName);
            this.Controls.Add(this._lblRangeName);
            this.Controls.Add(this._rbWriteable);
            this.Controls.Add(this._rbReadable);
            this.Controls.Add(this._lblSDOAccessType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAddSDORange";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.FormAddSDORange_Shown);
            ((System.ComponentModel.ISupportInitialize)(this._numCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numObjectIndex)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _lblSDOAccessType;
        private System.Windows.Forms.RadioButton _rbReadable;
        private System.Windows.Forms.RadioButton _rbWriteable;
        private System.Windows.Forms.Label _lblRangeName;
        private System.Windows.Forms.TextBox _tbRangeName;
        private System.Windows.Forms.Label _lblCount;
        private System.Windows.Forms.NumericUpDown _numCount;
        private System.Windows.Forms.Label _lblDatatype;
        private System.Windows.Forms.ComboBox _cbDatatype;
        private System.Windows.Forms.Button _btOK;
        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private NumericalHexControl _numObjectIndex;
        private List<SDOParameter>                                  _liSdoRange = new List<SDOParameter>();
        private System.Windows.Forms.Label _lbODIndex;
    }
}
