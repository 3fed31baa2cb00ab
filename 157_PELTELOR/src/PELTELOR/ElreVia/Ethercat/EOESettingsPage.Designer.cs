namespace PELTELOR.ElreVia.Ethercat
{
    partial class EOESettingsPage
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EOESettingsPage));
            this._grpSettings = new System.Windows.Forms.GroupBox();
            this._grpIPSettings = new System.Windows.Forms.GroupBox();
            this._lblDNSName = new System.Windows.Forms.Label();
            this._lblDNSServer = new System.Windows.Forms.Label();
            this._lblDefaultGateway = new System.Windows.Forms.Label();
            this._lblSubnetMask = new System.Windows.Forms.Label();
            this._lblIPAddress = new System.Windows.Forms.Label();
            this._tbDNSName = new System.Windows.Forms.TextBox();
            this._DNSServer = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
            this._DefaultGateway = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
            this._SubnetMask = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
            this._IpAddress = new PELTELOR.ElreVia.Controls.Controls.IPAddressControl();
            this._rbIPPort = new System.Windows.Forms.RadioButton();
            this._rbSwitchPort = new System.Windows.Forms.RadioButton();
            this._tbVirtualMACId = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._ckbVirtualPort = new System.Windows.Forms.CheckBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this._grpSettings.SuspendLayout();
            this._grpIPSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // _grpSettings
            // 
            this._grpSettings.Controls.Add(this._grpIPSettings);
            this._grpSettings.Controls.Add(this._rbIPPort);
            this._grpSettings.Controls.Add(this._rbSwitchPort);
            this._grpSettings.Controls.Add(this._tbVirtualMACId);
            this._grpSettings.Controls.Add(this.label1);
            this._grpSettings.Controls.Add(this._ckbVirtualPort);
            resources.ApplyResources(this._grpSettings, "_grpSettings");
            this._grpSettings.Name = "_grpSettings";
            this._grpSettings.TabStop = false;
            // 
            // _grpIPSettings
            // 
            this._grpIPSettings.Controls.Add(this._lblDNSName);
            this._grpIPSettings.Controls.Add(this._lblDNSServer);
            this._grpIPSettings.Controls.Add(this._lblDefaultGateway);
            this._grpIPSettings.Controls.Add(this._lblSubnetMask);
            this._grpIPSettings.Controls.Add(this._lblIPAddress);
            this._grpIPSettings.Controls.Add(this._tbDNSName);
            this._grpIPSettings.Controls.Add(this._DNSServer);
            this._grpIPSettings.Controls.Add(this._DefaultGateway);
            this._grpIPSettings.Controls.Add(this._SubnetMask);
            this._grpIPSettings.Controls.Add(this._IpAddress);
            resources.ApplyResources(this._grpIPSettings, "_grpIPSettings");
            this._grpIPSettings.Name = "_grpIPSettings";
            this._grpIPSettings.TabStop = false;
            // 
            // _lblDNSName
            // 
            resources.ApplyResources(this._lblDNSName, "_lblDNSName");
            this._lblDNSName.Name = "_lblDNSName";
            // 
            // _lblDNSServer
            // 
            resources.ApplyResources(this._lblDNSServer, "_lblDNSServer");
            this._lblDNSServer.Name = "_lblDNSServer";
            // 
            // _lblDefaultGateway
            // 
            resources.ApplyResources(this._lblDefaultGateway, "_lblDefaultGateway");
            this._lblDefaultGateway.Name = "_lblDefaultGateway";
            // 
            // _lblSubnetMask
            // 
            resources.ApplyResources(this._lblSubnetMask, "_lblSubnetMask");
            this._lblSubnetMask.Name = "_lblSubnetMask";
            // 
            // _lblIPAddress
            // 
            resources.ApplyResources(this._lblIPAddress, "_lblIPAddress");
            this._lblIPAddress.Name = "_lblIPAddress";
            // 
            // _tbDNSName
            // 
            resources.ApplyResources(this._tbDNSName, "_tbDNSName");
            this._tbDNSName.Name = "_tbDNSName";
            this._tbDNSName.TextChanged += new System.EventHandler(this._tbDNSName_TextChanged);
            // 
            // _DNSServer
            // 
            this._DNSServer.AddressBytes = new byte[4];
            this._DNSServer.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._DNSServer, "_DNSServer");
            this._DNSServer.MinimumSize = new System.Drawing.Size(136, 20);
            this._DNSServer.Name = "_DNSServer";
            this._DNSServer.ReadOnly = false;
            this._DNSServer.FieldChangedEvent += new System.EventHandler<PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs>(this._DNSServer_FieldChangedEvent);
            // 
            // _DefaultGateway
            // 
            this._DefaultGateway.AddressBytes = new byte[4];
            this._DefaultGateway.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._DefaultGateway, "_DefaultGateway");
            this._DefaultGateway.MinimumSize = new System.Drawing.Size(136, 20);
            this._DefaultGateway.Name = "_DefaultGateway";
            this._DefaultGateway.ReadOnly = false;
            this._DefaultGateway.FieldChangedEvent += new System.EventHandler<PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs>(this._DefaultGateway_FieldChangedEvent);
            // 
            // _SubnetMask
            // 
            this._SubnetMask.AddressBytes = new byte[4];
            this._SubnetMask.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._SubnetMask, "_SubnetMask");
            this._SubnetMask.MinimumSize = new System.Drawing.Size(136, 20);
            this._SubnetMask.Name = "_SubnetMask";
            this._SubnetMask.ReadOnly = false;
            this._SubnetMask.FieldChangedEvent += new System.EventHandler<PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs>(this._SubnetMask_FieldChangedEvent);
            // 
            // _IpAddress
            // 
            this._IpAddress.AddressBytes = new byte[4];
            this._IpAddress.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._IpAddress, "_IpAddress");
            this._IpAddress.MinimumSize = new System.Drawing.Size(136, 20);
            this._IpAddress.Name = "_IpAddress";
            this._IpAddress.ReadOnly = false;
            this._IpAddress.FieldChangedEvent += new System.EventHandler<PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs>(this._IpAddress_FieldChangedEvent);
            // 
            // _rbIPPort
            // 
            resources.ApplyResources(this._rbIPPort, "_rbIPPort");
            this._rbIPPort.Name = "_rbIPPort";
            this._rbIPPort.UseVisualStyleBackColor = true;
            this._rbIPPort.CheckedChanged += new System.EventHandler(this._rbIPPort_CheckedChanged);
            // 
            // _rbSwitchPort
            // 
            resources.ApplyResources(this._rbSwitchPort, "_rbSwitchPort");
            this._rbSwitchPort.Checked = true;
            this._rbSwitchPort.Name = "_rbSwitchPort";
            this._rbSwitchPort.TabStop = true;
            this._rbSwitchPort.UseVisualStyleBackColor = true;
            this._rbSwitchPort.CheckedChanged += new System.EventHandler(this._rbSwitchPort_CheckedChanged);
            // 
            // _tbVirtualMACId
            // 
            resources.ApplyResources(this._tbVirtualMACId, "_tbVirtualMACId");
            this._tbVirtualMACId.Name = "_tbVirtualMACId";
            this._tbVirtualMACId.TextChanged += new System.EventHandler(this._tbVirtualMACId_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _ckbVirtualPort
            // 
            resources.ApplyResources(this._ckbVirtualPort, "_ckbVirtualPort");
            this._ckbVirtualPort.Name = "_ckbVirtualPort";
            this._ckbVirtualPort.UseVisualStyleBackColor = true;
            this._ckbVirtualPort.CheckedChanged += new System.EventHandler(this._ckbVirtualPort_CheckedChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // EOESettingsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grpSettings);
            this.Name = "EOESettingsPage";
            this._grpSettings.ResumeLayout(false);
            this._grpSettings.PerformLayout();
            this._grpIPSettings.ResumeLayout(false);
            this._grpIPSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox _grpSettings;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox _ckbVirtualPort;
        private System.Windows.Forms.TextBox _tbVirtualMACId;
        private System.Windows.Forms.RadioButton _rbIPPort;
        private System.Windows.Forms.RadioButton _rbSwitchPort;
        private PELTELOR.ElreVia.Controls.Controls.IPAddressControl _SubnetMask;
        private PELTELOR.ElreVia.Controls.Controls.IPAddressControl _IpAddress;
        private System.Windows.Forms.Label _lblDNSName;
        private System.Windows.Forms.Label _lblDNSServer;
        private System.Windows.Forms.Label _lblDefaultGateway;
        private System.Windows.Forms.Label _lblSubnetMask;
        private System.Windows.Forms.Label _lblIPAddress;
        private System.Windows.Forms.TextBox _tbDNSName;
        private PELTELOR.ElreVia.Controls.Controls.IPAddressControl _DNSServer;
        private PELTELOR.ElreVia.Controls.Controls.IPAddressControl _DefaultGateway;
        private System.Windows.Forms.GroupBox _grpIPSettings;
        private System.Windows.Forms.ErrorProvider errorProvider1;
    }
}
