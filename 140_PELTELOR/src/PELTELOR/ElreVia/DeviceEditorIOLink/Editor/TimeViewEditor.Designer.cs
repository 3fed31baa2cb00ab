using System;

using System.Drawing;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    partial class TimeViewEditor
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeViewEditor));
            this.lblDate_n_Time = new System.Windows.Forms.Label();
            this.lblns = new System.Windows.Forms.Label();
            this.lblµs = new System.Windows.Forms.Label();
            this.lblms = new System.Windows.Forms.Label();
            this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.upDown_ms = new System.Windows.Forms.NumericUpDown();
            this.upDown_µs = new System.Windows.Forms.NumericUpDown();
            this.upDown_ns = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ms)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_µs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ns)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDate_n_Time
            // 
            resources.ApplyResources(this.lblDate_n_Time, "lblDate_n_Time");
            this.lblDate_n_Time.Name = "lblDate_n_Time";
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
            // dateTimePicker
            // 
            resources.ApplyResources(this.dateTimePicker, "dateTimePicker");
            this.dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker.Name = "dateTimePicker";
            this.dateTimePicker.ValueChanged += new System.EventHandler(this.valueChanged);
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
            // TimeViewEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.upDown_ns);
            this.Controls.Add(this.upDown_µs);
            this.Controls.Add(this.upDown_ms);
            this.Controls.Add(this.dateTimePicker);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnSetDefault);
            this.Controls.Add(this.lblDate_n_Time);
            this.Controls.Add(this.lblns);
            this.Controls.Add(this.lblµs);
            this.Controls.Add(this.lblms);
            this.Name = "TimeViewEditor";
            this.Load += new System.EventHandler(this.TimeViewEditor_Load);
            this.Controls.SetChildIndex(this.lblms, 0);
            this.Controls.SetChildIndex(this.lblµs, 0);
            this.Controls.SetChildIndex(this.lblns, 0);
            this.Controls.SetChildIndex(this.lblDate_n_Time, 0);
            this.Controls.SetChildIndex(this.btnSetDefault, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.dateTimePicker, 0);
            this.Controls.SetChildIndex(this.upDown_ms, 0);
            this.Controls.SetChildIndex(this.upDown_µs, 0);
            this.Controls.SetChildIndex(this.upDown_ns, 0);
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ms)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_µs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_ns)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblDate_n_Time;
        private Label lblns;
        private Label lblµs;
        private Label lblms;
        private DateTimePicker dateTimePicker;
        private Button btnSetDefault;
        private Button btnCancel;
        private Button btnOK;
        private NumericUpDown upDown_ms;
        private NumericUpDown upDown_µs;
        private NumericUpDown upDown_ns;

    }
}
