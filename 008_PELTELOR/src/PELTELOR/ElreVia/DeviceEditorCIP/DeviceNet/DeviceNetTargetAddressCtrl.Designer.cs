namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    partial class DeviceNetTargetAddressCtrl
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceNetTargetAddressCtrl));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._grpAdressSettings = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this._numFragTimeout = new System.Windows.Forms.NumericUpDown();
            this._cmbMessageGroup = new System.Windows.Forms.ComboBox();
            this._chkUCMM = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this._numNodeID = new System.Windows.Forms.NumericUpDown();
            this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this._grpAdressSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numFragTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeID)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.Image = Strings.devicenetlogo;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // _grpAdressSettings
            // 
            this._grpAdressSettings.Controls.Add(this.label5);
            this._grpAdressSettings.Controls.Add(this._numFragTimeout);
            this._grpAdressSettings.Controls.Add(this._cmbMessageGroup);
            this._grpAdressSettings.Controls.Add(this._chkUCMM);
            this._grpAdressSettings.Controls.Add(this.label1);
            this._grpAdressSettings.Controls.Add(this._numNodeID);
            resources.ApplyResources(this._grpAdressSettings, "_grpAdressSettings");
            this._grpAdressSettings.Name = "_grpAdressSettings";
            this._grpAdressSettings.TabStop = false;
            this._grpAdressSettings.Tag = "";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _numFragTimeout
            // 
            resources.ApplyResources(this._numFragTimeout, "_numFragTimeout");
            this._numFragTimeout.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._numFragTimeout.Name = "_numFragTimeout";
            this._numFragTimeout.Value = new decimal(new int[] {
            1600,
            0,
            0,
            0});
            this._numFragTimeout.ValueChanged += new System.EventHandler(this._numFragTimeout_ValueChanged);
            // 
            // _cmbMessageGroup
            // 
            this._cmbMessageGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbMessageGroup, "_cmbMessageGroup");
            this._cmbMessageGroup.FormattingEnabled = true;
            this._cmbMessageGroup.Items.AddRange(new object[] {
            resources.GetString("_cmbMessageGroup.Items"),
            resources.GetString("_cmbMessageGroup.Items1"),
            resources.GetString("_cmbMessageGroup.Items2")});
            this._cmbMessageGroup.Name = "_cmbMessageGroup";
            this._cmbMessageGroup.SelectedIndexChanged += new System.EventHandler(this._cmbMessageGroup_SelectedIndexChanged);
            // 
            // _chkUCMM
            // 
            resources.ApplyResources(this._chkUCMM, "_chkUCMM");
            this._chkUCMM.Name = "_chkUCMM";
            this._ToolTip.SetToolTip(this._chkUCMM, resources.GetString("_chkUCMM.ToolTip"));
            this._chkUCMM.UseVisualStyleBackColor = true;
            this._chkUCMM.CheckedChanged += new System.EventHandler(this._chkUCMM_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _numNodeID
            // 
            resources.ApplyResources(this._numNodeID, "_numNodeID");
            this._numNodeID.Maximum = new decimal(new int[] {
            63,
            0,
            0,
            0});
            this._numNodeID.Name = "_numNodeID";
            this._numNodeID.ValueChanged += new System.EventHandler(this._numNodeAddress_ValueChanged);
            // 
            // DeviceNetTargetAddressCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._grpAdressSettings);
            this.Controls.Add(this.pictureBox1);
            this.Name = "DeviceNetTargetAddressCtrl";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this._grpAdressSettings.ResumeLayout(false);
            this._grpAdressSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numFragTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeID)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox _grpAdressSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown _numNodeID;
        private System.Windows.Forms.ComboBox _cmbMessageGroup;
        private System.Windows.Forms.CheckBox _chkUCMM;
        private System.Windows.Forms.ToolTip _ToolTip;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown _numFragTimeout;
    }
}
