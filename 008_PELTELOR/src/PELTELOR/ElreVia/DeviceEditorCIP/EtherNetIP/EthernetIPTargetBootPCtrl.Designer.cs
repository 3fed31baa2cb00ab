namespace PELTELOR.ElreVia.DeviceEditorCIP.EthernetIP
{
	partial class EthernetIPTargetBootPCtrl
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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthernetIPTargetBootPCtrl));
            this._grbBootP = new System.Windows.Forms.GroupBox();
            this._pnBootP = new System.Windows.Forms.Panel();
            this._ckStoreIP = new System.Windows.Forms.CheckBox();
            this._lblMACAdress = new System.Windows.Forms.Label();
            this._macAddressCtrl = new MACAddressControlLib.MACAddressControl();
            this._ckBootP = new System.Windows.Forms.CheckBox();
            this._grbBootP.SuspendLayout();
            this._pnBootP.SuspendLayout();
            this.SuspendLayout();
            // 
            // _grbBootP
            // 
            this._grbBootP.Controls.Add(this._pnBootP);
            this._grbBootP.Controls.Add(this._ckBootP);
            resources.ApplyResources(this._grbBootP, "_grbBootP");
            this._grbBootP.Name = "_grbBootP";
            this._grbBootP.TabStop = false;
            // 
            // _pnBootP
            // 
            this._pnBootP.Controls.Add(this._ckStoreIP);
            this._pnBootP.Controls.Add(this._lblMACAdress);
            this._pnBootP.Controls.Add(this._macAddressCtrl);
            resources.ApplyResources(this._pnBootP, "_pnBootP");
            this._pnBootP.Name = "_pnBootP";
            // 
            // _ckStoreIP
            // 
            resources.ApplyResources(this._ckStoreIP, "_ckStoreIP");
            this._ckStoreIP.Name = "_ckStoreIP";
            this._ckStoreIP.UseVisualStyleBackColor = true;
            this._ckStoreIP.CheckedChanged += new System.EventHandler(this._ckStoreIP_CheckedChanged);
            // 
            // _lblMACAdress
            // 
            resources.ApplyResources(this._lblMACAdress, "_lblMACAdress");
            this._lblMACAdress.Name = "_lblMACAdress";
            // 
            // _macAddressCtrl
            // 
            this._macAddressCtrl.AllowInternalTab = false;
            this._macAddressCtrl.AutoHeight = true;
            this._macAddressCtrl.BackColor = System.Drawing.SystemColors.Window;
            this._macAddressCtrl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._macAddressCtrl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._macAddressCtrl.FieldCount = 6;
            resources.ApplyResources(this._macAddressCtrl, "_macAddressCtrl");
            this._macAddressCtrl.Name = "_macAddressCtrl";
            this._macAddressCtrl.ReadOnly = false;
            this._macAddressCtrl.FieldChangedEvent += new System.EventHandler<FlexFieldControlLib.FieldChangedEventArgs>(this._macAddressCtrl_FieldChangedEvent);
            // 
            // _ckBootP
            // 
            resources.ApplyResources(this._ckBootP, "_ckBootP");
            this._ckBootP.Name = "_ckBootP";
            this._ckBootP.UseVisualStyleBackColor = true;
            this._ckBootP.CheckedChanged += new System.EventHandler(this._ckBootP_CheckedChanged);
            // 
            // EthernetIPTargetBootPCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grbBootP);
            this.Name = "EthernetIPTargetBootPCtrl";
            this._grbBootP.ResumeLayout(false);
            this._grbBootP.PerformLayout();
            this._pnBootP.ResumeLayout(false);
            this._pnBootP.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private bool _bReloadActive = false;

        private System.Windows.Forms.GroupBox _grbBootP;
        private System.Windows.Forms.Panel _pnBootP;
        private System.Windows.Forms.CheckBox _ckStoreIP;
        private System.Windows.Forms.Label _lblMACAdress;
        public MACAddressControlLib.MACAddressControl _macAddressCtrl;
        private System.Windows.Forms.CheckBox _ckBootP;
        
	}
}
