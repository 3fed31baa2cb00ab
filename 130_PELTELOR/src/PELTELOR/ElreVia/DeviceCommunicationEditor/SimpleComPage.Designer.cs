namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    partial class SimpleComPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimpleComPage));
            this._lbGateway = new System.Windows.Forms.Label();
            this._toolStrip = new System.Windows.Forms.ToolStrip();
            this._btnScanNetwork = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripDropDownGw = new System.Windows.Forms.ToolStripDropDownButton();
            this._btnAddGateway = new System.Windows.Forms.ToolStripMenuItem();
            this._btnManageGateways = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._btnConnectToLocalGateway = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._toolstripDropDownPlc = new System.Windows.Forms.ToolStripDropDownButton();
            this._btnAddToFavorites = new System.Windows.Forms.ToolStripMenuItem();
            this._btnManagePlcs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this._btnRenameCurrentDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this._btnStoreCommunicationSettingInProject = new System.Windows.Forms.ToolStripMenuItem();
            this._btnConfirmedOnlineMode = new System.Windows.Forms.ToolStripMenuItem();
            this._btnFilterNetworkScans = new System.Windows.Forms.ToolStripMenuItem();
            this._imageOverlayPlc = new System.Windows.Forms.PictureBox();
            this._pbLaptop = new System.Windows.Forms.PictureBox();
            this._pbGateway = new System.Windows.Forms.PictureBox();
            this._pbPlc = new System.Windows.Forms.PictureBox();
            this._imageConnection = new System.Windows.Forms.PictureBox();
            this._imageOverlayGateway = new System.Windows.Forms.PictureBox();
            this._imageUnderlayPlc = new System.Windows.Forms.PictureBox();
            this._imageUnderlayGateway = new System.Windows.Forms.PictureBox();
            this._updateTimer = new System.Windows.Forms.Timer(this.components);
            this._lbPlcInfo = new System.Windows.Forms.Label();
            this._lbGwInfo = new System.Windows.Forms.Label();
            this._lbScanning = new System.Windows.Forms.Label();
            this._comboGateway = new CueComboBox();
            this._comboPlcs = new CueComboBox();
            this._toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imageOverlayPlc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbLaptop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbGateway)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbPlc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageOverlayGateway)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageUnderlayPlc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageUnderlayGateway)).BeginInit();
            this.SuspendLayout();
            // 
            // _lbGateway
            // 
            resources.ApplyResources(this._lbGateway, "_lbGateway");
            this._lbGateway.BackColor = System.Drawing.Color.White;
            this._lbGateway.Name = "_lbGateway";
            // 
            // _toolStrip
            // 
            resources.ApplyResources(this._toolStrip, "_toolStrip");
            this._toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnScanNetwork,
            this.toolStripSeparator2,
            this._toolstripDropDownGw,
            this.toolStripSeparator1,
            this._toolstripDropDownPlc});
            this._toolStrip.Name = "_toolStrip";
            // 
            // _btnScanNetwork
            // 
            this._btnScanNetwork.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._btnScanNetwork, "_btnScanNetwork");
            this._btnScanNetwork.Name = "_btnScanNetwork";
            this._btnScanNetwork.Click += new System.EventHandler(this._btnScanNetwork_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // _toolstripDropDownGw
            // 
            this._toolstripDropDownGw.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._toolstripDropDownGw.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnAddGateway,
            this._btnManageGateways,
            this.toolStripSeparator3,
            this._btnConnectToLocalGateway});
            resources.ApplyResources(this._toolstripDropDownGw, "_toolstripDropDownGw");
            this._toolstripDropDownGw.Name = "_toolstripDropDownGw";
            this._toolstripDropDownGw.Click += new System.EventHandler(this._toolstripDropDownGw_Click);
            // 
            // _btnAddGateway
            // 
            this._btnAddGateway.Name = "_btnAddGateway";
            resources.ApplyResources(this._btnAddGateway, "_btnAddGateway");
            this._btnAddGateway.Click += new System.EventHandler(this._btnAddGateway_Click);
            // 
            // _btnManageGateways
            // 
            this._btnManageGateways.Name = "_btnManageGateways";
            resources.ApplyResources(this._btnManageGateways, "_btnManageGateways");
            this._btnManageGateways.Click += new System.EventHandler(this._btnManageGateways_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // _btnConnectToLocalGateway
            // 
            this._btnConnectToLocalGateway.Name = "_btnConnectToLocalGateway";
            resources.ApplyResources(this._btnConnectToLocalGateway, "_btnConnectToLocalGateway");
            this._btnConnectToLocalGateway.Click += new System.EventHandler(this._btnConnectToLocalGateway_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // _toolstripDropDownPlc
            // 
            this._toolstripDropDownPlc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._toolstripDropDownPlc.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnAddToFavorites,
            this._btnManagePlcs,
            this.toolStripSeparator5,
            this._btnRenameCurrentDevice,
            this.toolStripSeparator4,
            this._btnStoreCommunicationSettingInProject,
            this._btnConfirmedOnlineMode,
            this._btnFilterNetworkScans});
            resources.ApplyResources(this._toolstripDropDownPlc, "_toolstripDropDownPlc");
            this._toolstripDropDownPlc.Name = "_toolstripDropDownPlc";
            this._toolstripDropDownPlc.Click += new System.EventHandler(this._toolstripDropDownPlc_Click);
            // 
            // _btnAddToFavorites
            // 
            this._btnAddToFavorites.Name = "_btnAddToFavorites";
            resources.ApplyResources(this._btnAddToFavorites, "_btnAddToFavorites");
            this._btnAddToFavorites.Click += new System.EventHandler(this._btnAddToFavorites_Click);
            // 
            // _btnManagePlcs
            // 
            this._btnManagePlcs.Name = "_btnManagePlcs";
            resources.ApplyResources(this._btnManagePlcs, "_btnManagePlcs");
            this._btnManagePlcs.Click += new System.EventHandler(this._btnManagePlcs_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // _btnRenameCurrentDevice
            // 
            this._btnRenameCurrentDevice.Name = "_btnRenameCurrentDevice";
            resources.ApplyResources(this._btnRenameCurrentDevice, "_btnRenameCurrentDevice");
            this._btnRenameCurrentDevice.Click += new System.EventHandler(this._btnRenameCurrentDevice_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // _btnStoreCommunicationSettingInProject
            // 
            this._btnStoreCommunicationSettingInProject.CheckOnClick = true;
            this._btnStoreCommunicationSettingInProject.Name = "_btnStoreCommunicationSettingInProject";
            resources.ApplyResources(this._btnStoreCommunicationSettingInProject, "_btnStoreCommunicationSettingInProject");
            this._btnStoreCommunicationSettingInProject.Click += new System.EventHandler(this._btnStoreCommunicationSettingInProject_Click);
            // 
            // _btnConfirmedOnlineMode
            // 
            this._btnConfirmedOnlineMode.CheckOnClick = true;
            resources.ApplyResources(this._btnConfirmedOnlineMode, "_btnConfirmedOnlineMode");
            this._btnConfirmedOnlineMode.Name = "_btnConfirmedOnlineMode";
            this._btnConfirmedOnlineMode.Click += new System.EventHandler(this._btnConfirmedOnlineMode_Click);
            // 
            // _btnFilterNetworkScans
            // 
            this._btnFilterNetworkScans.Checked = true;
            this._btnFilterNetworkScans.CheckOnClick = true;
            this._btnFilterNetworkScans.CheckState = System.Windows.Forms.CheckState.Checked;
            this._btnFilterNetworkScans.Name = "_btnFilterNetworkScans";
            resources.ApplyResources(this._btnFilterNetworkScans, "_btnFilterNetworkScans");
            this._btnFilterNetworkScans.Click += new System.EventHandler(this._btnfilterNetworkScans_Click);
            // 
            // _imageOverlayPlc
            // 
            this._imageOverlayPlc.BackColor = System.Drawing.Color.Transparent;
            this._imageOverlayPlc.Image = Properties.Resources.ImageOverlayUnknown;
            resources.ApplyResources(this._imageOverlayPlc, "_imageOverlayPlc");
            this._imageOverlayPlc.InitialImage = Properties.Resources.ImageOverlayUnknown;
            this._imageOverlayPlc.Name = "_imageOverlayPlc";
            this._imageOverlayPlc.TabStop = false;
            this._imageOverlayPlc.Click += new System.EventHandler(this._imageOverlayPlc_Click);
            this._imageOverlayPlc.MouseLeave += new System.EventHandler(this._imageOverlayPlc_MouseLeave);
            this._imageOverlayPlc.MouseHover += new System.EventHandler(this._imageOverlayPlc_MouseHover);
            // 
            // _pbLaptop
            // 
            this._pbLaptop.BackColor = System.Drawing.Color.Transparent;
            this._pbLaptop.Image = Strings.ImageLaptop;
            resources.ApplyResources(this._pbLaptop, "_pbLaptop");
            this._pbLaptop.Name = "_pbLaptop";
            this._pbLaptop.TabStop = false;
            // 
            // _pbGateway
            // 
            this._pbGateway.BackColor = System.Drawing.Color.Transparent;
            this._pbGateway.Image = Strings.ImageGatewayKoscher;
            resources.ApplyResources(this._pbGateway, "_pbGateway");
            this._pbGateway.Name = "_pbGateway";
            this._pbGateway.TabStop = false;
            // 
            // _pbPlc
            // 
            this._pbPlc.BackColor = System.Drawing.Color.Transparent;
            this._pbPlc.Image = Strings.ImagePlc;
            resources.ApplyResources(this._pbPlc, "_pbPlc");
            this._pbPlc.Name = "_pbPlc";
            this._pbPlc.TabStop = false;
            // 
            // _imageConnection
            // 
            resources.ApplyResources(this._imageConnection, "_imageConnection");
            this._imageConnection.Image = Properties.Resources.ImageBackground;
            this._imageConnection.InitialImage = Properties.Resources.ImageBackground;
            this._imageConnection.Name = "_imageConnection";
            this._imageConnection.TabStop = false;
            // 
            // _imageOverlayGateway
            // 
            this._imageOverlayGateway.BackColor = System.Drawing.Color.Transparent;
            this._imageOverlayGateway.Image = Properties.Resources.ImageOverlayUnknown;
            resources.ApplyResources(this._imageOverlayGateway, "_imageOverlayGateway");
            this._imageOverlayGateway.InitialImage = Properties.Resources.ImageOverlayUnknown;
            this._imageOverlayGateway.Name = "_imageOverlayGateway";
            this._imageOverlayGateway.TabStop = false;
            // 
            // _imageUnderlayPlc
            // 
            this._imageUnderlayPlc.BackColor = System.Drawing.Color.Transparent;
            this._imageUnderlayPlc.Image = Properties.Resources.ImageOverlayUnknown;
            resources.ApplyResources(this._imageUnderlayPlc, "_imageUnderlayPlc");
            this._imageUnderlayPlc.InitialImage = Properties.Resources.ImageOverlayUnknown;
            this._imageUnderlayPlc.Name = "_imageUnderlayPlc";
            this._imageUnderlayPlc.TabStop = false;
            this._imageUnderlayPlc.Click += new System.EventHandler(this._imageUnderlayPlc_Click);
            this._imageUnderlayPlc.MouseLeave += new System.EventHandler(this._imageUnderlayPlc_MouseLeave);
            this._imageUnderlayPlc.MouseHover += new System.EventHandler(this._imageUnderlayPlc_MouseHover);
            // 
            // _imageUnderlayGateway
            // 
            this._imageUnderlayGateway.BackColor = System.Drawing.Color.Transparent;
            this._imageUnderlayGateway.Image = Properties.Resources.ImageOverlayUnknown;
            resources.ApplyResources(this._imageUnderlayGateway, "_imageUnderlayGateway");
            this._imageUnderlayGateway.InitialImage = Properties.Resources.ImageOverlayUnknown;
            this._imageUnderlayGateway.Name = "_imageUnderlayGateway";
            this._imageUnderlayGateway.TabStop = false;
            // 
            // _updateTimer
            // 
            this._updateTimer.Enabled = true;
            this._updateTimer.Interval = 200;
            // 
            // _lbPlcInfo
            // 
            resources.ApplyResources(this._lbPlcInfo, "_lbPlcInfo");
            this._lbPlcInfo.Name = "_lbPlcInfo";
            // 
            // _lbGwInfo
            // 
            resources.ApplyResources(this._lbGwInfo, "_lbGwInfo");
            this._lbGwInfo.Name = "_lbGwInfo";
            // 
            // _lbScanning
            // 
            resources.ApplyResources(this._lbScanning, "_lbScanning");
            this._lbScanning.BackColor = System.Drawing.Color.White;
            this._lbScanning.Name = "_lbScanning";
            // 
            // _comboGateway
            // 
            this._comboGateway.Cue = null;
            this._comboGateway.FormattingEnabled = true;
            resources.ApplyResources(this._comboGateway, "_comboGateway");
            this._comboGateway.Name = "_comboGateway";
            this._comboGateway.SelectedIndexChanged += new System.EventHandler(this._comboGateway_SelectedIndexChanged);
            this._comboGateway.KeyDown += new System.Windows.Forms.KeyEventHandler(this._comboGws_KeyDown);
            // 
            // _comboPlcs
            // 
            this._comboPlcs.Cue = null;
            resources.ApplyResources(this._comboPlcs, "_comboPlcs");
            this._comboPlcs.FormattingEnabled = true;
            this._comboPlcs.Name = "_comboPlcs";
            this._comboPlcs.SelectedIndexChanged += new System.EventHandler(this._comboPlcs_SelectedIndexChanged);
            this._comboPlcs.KeyDown += new System.Windows.Forms.KeyEventHandler(this._comboPlcs_KeyDown);
            // 
            // SimpleComPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this._comboGateway);
            this.Controls.Add(this._comboPlcs);
            this.Controls.Add(this._lbScanning);
            this.Controls.Add(this._lbGwInfo);
            this.Controls.Add(this._lbPlcInfo);
            this.Controls.Add(this._imageOverlayGateway);
            this.Controls.Add(this._imageOverlayPlc);
            this.Controls.Add(this._pbLaptop);
            this.Controls.Add(this._pbGateway);
            this.Controls.Add(this._pbPlc);
            this.Controls.Add(this._toolStrip);
            this.Controls.Add(this._lbGateway);
            this.Controls.Add(this._imageUnderlayPlc);
            this.Controls.Add(this._imageUnderlayGateway);
            this.Controls.Add(this._imageConnection);
            this.Name = "SimpleComPage";
            this._toolStrip.ResumeLayout(false);
            this._toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imageOverlayPlc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbLaptop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbGateway)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbPlc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageConnection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageOverlayGateway)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageUnderlayPlc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imageUnderlayGateway)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _lbGateway;
        private System.Windows.Forms.ToolStrip _toolStrip;
        private System.Windows.Forms.ToolStripDropDownButton _toolstripDropDownGw;
        private System.Windows.Forms.ToolStripMenuItem _btnAddGateway;
        private System.Windows.Forms.ToolStripMenuItem _btnManageGateways;
        private System.Windows.Forms.ToolStripButton _btnScanNetwork;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton _toolstripDropDownPlc;
        private System.Windows.Forms.ToolStripMenuItem _btnAddToFavorites;
        private System.Windows.Forms.ToolStripMenuItem _btnManagePlcs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem _btnConnectToLocalGateway;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem _btnConfirmedOnlineMode;
        private System.Windows.Forms.PictureBox _imageConnection;
        private System.Windows.Forms.ToolStripMenuItem _btnStoreCommunicationSettingInProject;
        private System.Windows.Forms.ToolStripMenuItem _btnRenameCurrentDevice;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.PictureBox _pbPlc;
        private System.Windows.Forms.PictureBox _pbGateway;
        private System.Windows.Forms.PictureBox _pbLaptop;
        private System.Windows.Forms.PictureBox _imageOverlayPlc;
        private System.Windows.Forms.PictureBox _imageOverlayGateway;
        private System.Windows.Forms.PictureBox _imageUnderlayPlc;
        private System.Windows.Forms.PictureBox _imageUnderlayGateway;
        private System.Windows.Forms.Timer _updateTimer;
        private System.Windows.Forms.Label _lbPlcInfo;
        private System.Windows.Forms.Label _lbGwInfo;
        private System.Windows.Forms.Label _lbScanning;
        private CueComboBox _comboPlcs;
        private CueComboBox _comboGateway;
        private System.Windows.Forms.ToolStripMenuItem _btnFilterNetworkScans;
    }
}
