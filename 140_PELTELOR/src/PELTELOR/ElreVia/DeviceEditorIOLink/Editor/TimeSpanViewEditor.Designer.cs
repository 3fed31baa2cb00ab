using System;

using System.Drawing;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    partial class TimeSpanViewEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeSpanViewEditor));
            this.lblDays = new System.Windows.Forms.Label();
            this.lblns = new System.Windows.Forms.Label();
            this.lblµs = new System.Windows.Forms.Label();
            this.lblms = new System.Windows.Forms.Label();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.upDown_ms = new System.Windows.Forms.NumericUpDown();
            this.upDown_µs = new System.Windows.Forms.NumericUpDown();
            this.upDown_ns = new System.Windows.Forms.NumericUpDown();
            this.upDown_sec = new System.Windows.Forms.NumericUpDown();
            this.upDown_days = new System.Windows.Forms.NumericUpDown();
            this.upDown_min = new System.Windows.Forms.NumericUpDown();
            this.upDown_h = new System.Windows.Forms.NumericUpDown();
            this.labelHours = new System.Windows.Forms.Label();
            this.labelMin = new System.Windows.Forms.Label();
            this.labelSec = new System.Windows.Forms.Label();
            this.btnSign = new System.Windows.Forms.Button();
            this.lblSign = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ms)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_µs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_sec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_days)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_min)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_h)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDays
            // 
            resources.ApplyResources(this.lblDays, "lblDays");
            this.lblDays.Name = "lblDays";
            // 
            // lblns
            // 
            resources.ApplyResources(this.lblns, "lblns");
            this.lblns.Name = "lblns";
            // 
            // lblµs
            // 
            resources.ApplyResources(this.lblµs, "lblµs");
            this.lblµs.Name = "lblµs";
            // 
            // lblms
            // 
            resources.ApplyResources(this.lblms, "lblms");
            this.lblms.Name = "lblms";
            // 
            // btnSetDefault
            // 
            resources.ApplyResources(this.btnSetDefault, "btnSetDefault");
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.UseVisualStyleBackColor = true;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);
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
            // upDown_ms
            // 
            resources.ApplyResources(this.upDown_ms, "upDown_ms");
            this.upDown_ms.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.upDown_ms.Name = "upDown_ms";
            this.upDown_ms.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_ms.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // upDown_µs
            // 
            resources.ApplyResources(this.upDown_µs, "upDown_µs");
            this.upDown_µs.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.upDown_µs.Name = "upDown_µs";
            this.upDown_µs.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_µs.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // upDown_ns
            // 
            this.upDown_ns.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            resources.ApplyResources(this.upDown_ns, "upDown_ns");
            this.upDown_ns.Maximum = new decimal(new int[] {
            900,
            0,
            0,
            0});
            this.upDown_ns.Name = "upDown_ns";
            this.upDown_ns.ReadOnly = true;
            this.upDown_ns.ValueChanged += new System.EventHandler(this.valueChanged);
            // 
            // upDown_sec
            // 
            resources.ApplyResources(this.upDown_sec, "upDown_sec");
            this.upDown_sec.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.upDown_sec.Name = "upDown_sec";
            this.upDown_sec.Value = new decimal(new int[] {
            55,
            0,
            0,
            0});
            this.upDown_sec.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_sec.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // upDown_days
            // 
            resources.ApplyResources(this.upDown_days, "upDown_days");
            this.upDown_days.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.upDown_days.Name = "upDown_days";
            this.upDown_days.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_days.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // upDown_min
            // 
            resources.ApplyResources(this.upDown_min, "upDown_min");
            this.upDown_min.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.upDown_min.Name = "upDown_min";
            this.upDown_min.Value = new decimal(new int[] {
            55,
            0,
            0,
            0});
            this.upDown_min.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_min.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // upDown_h
            // 
            resources.ApplyResources(this.upDown_h, "upDown_h");
            this.upDown_h.Maximum = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.upDown_h.Name = "upDown_h";
            this.upDown_h.Value = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.upDown_h.ValueChanged += new System.EventHandler(this.valueChanged);
            this.upDown_h.KeyUp += new System.Windows.Forms.KeyEventHandler(this.upDown_KeyUp);
            // 
            // labelHours
            // 
            resources.ApplyResources(this.labelHours, "labelHours");
            this.labelHours.Name = "labelHours";
            // 
            // labelMin
            // 
            resources.ApplyResources(this.labelMin, "labelMin");
            this.labelMin.Name = "labelMin";
            // 
            // labelSec
            // 
            resources.ApplyResources(this.labelSec, "labelSec");
            this.labelSec.Name = "labelSec";
            // 
            // btnSign
            // 
            resources.ApplyResources(this.btnSign, "btnSign");
            this.btnSign.Name = "btnSign";
            this.btnSign.UseVisualStyleBackColor = true;
            this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
            // 
            // lblSign
            // 
            resources.ApplyResources(this.lblSign, "lblSign");
            this.lblSign.Name = "lblSign";
            // 
            // TimeSpanViewEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.upDown_h);
            this.Controls.Add(this.upDown_min);
            this.Controls.Add(this.upDown_days);
            this.Controls.Add(this.upDown_sec);
            this.Controls.Add(this.upDown_µs);
            this.Controls.Add(this.upDown_ms);
            this.Controls.Add(this.lblSign);
            this.Controls.Add(this.btnSign);
            this.Controls.Add(this.labelSec);
            this.Controls.Add(this.labelMin);
            this.Controls.Add(this.labelHours);
            this.Controls.Add(this.upDown_ns);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnSetDefault);
            this.Controls.Add(this.lblDays);
            this.Controls.Add(this.lblns);
            this.Controls.Add(this.lblµs);
            this.Controls.Add(this.lblms);
            this.Name = "TimeSpanViewEditor";
            this.Load += new System.EventHandler(this.TimeViewEditor_Load);
            this.Controls.SetChildIndex(this.lblms, 0);
            this.Controls.SetChildIndex(this.lblµs, 0);
            this.Controls.SetChildIndex(this.lblns, 0);
            this.Controls.SetChildIndex(this.lblDays, 0);
            this.Controls.SetChildIndex(this.btnSetDefault, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.upDown_ns, 0);
            this.Controls.SetChildIndex(this.labelHours, 0);
            this.Controls.SetChildIndex(this.labelMin, 0);
            this.Controls.SetChildIndex(this.labelSec, 0);
            this.Controls.SetChildIndex(this.btnSign, 0);
            this.Controls.SetChildIndex(this.lblSign, 0);
            this.Controls.SetChildIndex(this.upDown_ms, 0);
            this.Controls.SetChildIndex(this.upDown_µs, 0);
            this.Controls.SetChildIndex(this.upDown_sec, 0);
            this.Controls.SetChildIndex(this.upDown_days, 0);
            this.Controls.SetChildIndex(this.upDown_min, 0);
            this.Controls.SetChildIndex(this.upDown_h, 0);
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ms)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_µs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ns)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_sec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_days)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_min)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_h)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblDays;
        private Label lblns;
        private Label lblµs;
        private Label lblms;
        private Button btnSetDefault;
        private Button btnCancel;
        private Button btnOK;
        private NumericUpDown upDown_ms;
        private NumericUpDown upDown_µs;
        private NumericUpDown upDown_ns;
        private NumericUpDown upDown_sec;
        private NumericUpDown upDown_days;
        private NumericUpDown upDown_min;
        private NumericUpDown upDown_h;
        private Label labelHours;
        private Label labelMin;
        private Label labelSec;
        private Button btnSign;
        private Label lblSign;

    }
}
