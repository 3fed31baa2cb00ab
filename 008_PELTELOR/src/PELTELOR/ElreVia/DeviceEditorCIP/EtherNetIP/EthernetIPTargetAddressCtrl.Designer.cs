namespace PELTELOR.ElreVia.DeviceEditorCIP.EthernetIP
{
    partial class EthernetIPTargetAddressCtrl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetIPTargetAddressCtrl));
            this._grbGeneral = new System.Windows.Forms.GroupBox();
            this._lblIPAddress = new System.Windows.Forms.Label();
            this._ipAddressCtrl = new IPAddressControlLib.IPAddressControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._grbGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _grbGeneral
            // 
            this._grbGeneral.Controls.Add(this._lblIPAddress);
            this._grbGeneral.Controls.Add(this._ipAddressCtrl);
            resources.ApplyResources(this._grbGeneral, "_grbGeneral");
            this._grbGeneral.Name = "_grbGeneral";
            this._grbGeneral.TabStop = false;
            // 
            // _lblIPAddress
            // 
            resources.ApplyResources(this._lblIPAddress, "_lblIPAddress");
            this._lblIPAddress.Name = "_lblIPAddress";
            // 
            // _ipAddressCtrl
            // 
            this._ipAddressCtrl.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._ipAddressCtrl, "_ipAddressCtrl");
            this._ipAddressCtrl.MinimumSize = new System.Drawing.Size(139, 21);
            this._ipAddressCtrl.Name = "_ipAddressCtrl";
            this._ipAddressCtrl.ReadOnly = false;
            this._ipAddressCtrl.FieldChangedEvent += new System.EventHandler<IPAddressControlLib.FieldChangedEventArgs>(this._ipAddressCtrl_FieldChangedEvent);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = Strings.enetlogo;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // EthernetIPTargetAddressCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grbGeneral);
            this.Controls.Add(this.pictureBox1);
            this.Name = "EthernetIPTargetAddressCtrl";
            this._grbGeneral.ResumeLayout(false);
            this._grbGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label _lblIPAddress;
        private System.Windows.Forms.GroupBox _grbGeneral;
    }
}
