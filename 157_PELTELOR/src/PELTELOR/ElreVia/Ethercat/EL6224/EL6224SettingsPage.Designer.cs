namespace PELTELOR.ElreVia.Ethercat.EL6224
{
    partial class EL6224SettingsPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EL6224SettingsPage));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._numCycleTime = new System.Windows.Forms.NumericUpDown();
            this._ckbDeviceID = new System.Windows.Forms.CheckBox();
            this._ckbCheckVendor = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTime)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._numCycleTime);
            this.groupBox1.Controls.Add(this._ckbDeviceID);
            this.groupBox1.Controls.Add(this._ckbCheckVendor);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _numCycleTime
            // 
            this._numCycleTime.DecimalPlaces = 1;
            resources.ApplyResources(this._numCycleTime, "_numCycleTime");
            this._numCycleTime.Name = "_numCycleTime";
            this._numCycleTime.ValueChanged += new System.EventHandler(this._numCycleTime_ValueChanged);
            // 
            // _ckbDeviceID
            // 
            resources.ApplyResources(this._ckbDeviceID, "_ckbDeviceID");
            this._ckbDeviceID.Name = "_ckbDeviceID";
            this._ckbDeviceID.UseVisualStyleBackColor = true;
            this._ckbDeviceID.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // _ckbCheckVendor
            // 
            resources.ApplyResources(this._ckbCheckVendor, "_ckbCheckVendor");
            this._ckbCheckVendor.Name = "_ckbCheckVendor";
            this._ckbCheckVendor.UseVisualStyleBackColor = true;
            this._ckbCheckVendor.CheckedChanged += new System.EventHandler(this._ckbCheckVendor_CheckedChanged);
            // 
            // EL6224SettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "EL6224SettingsPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.EL6224SettingsPage_Paint);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTime)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown _numCycleTime;
        private System.Windows.Forms.CheckBox _ckbDeviceID;
        private System.Windows.Forms.CheckBox _ckbCheckVendor;
        private System.Windows.Forms.Label label2;
    }
}
