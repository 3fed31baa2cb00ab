namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	partial class DeviceScanForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( DeviceScanForm ) );
			this._btCopyAllProject = new System.Windows.Forms.Button();
			this._btScan = new System.Windows.Forms.Button();
			this._btClose = new System.Windows.Forms.Button();
			this.ReAddressButton = new System.Windows.Forms.Button();
			this.scanControl = new ScanControl();
			this._copyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _btCopyAllProject
			// 
			resources.ApplyResources( this._btCopyAllProject, "_btCopyAllProject" );
			this._btCopyAllProject.DialogResult = System.Windows.Forms.DialogResult.None;
			this._btCopyAllProject.Name = "_btCopyAllProject";
			this._btCopyAllProject.UseVisualStyleBackColor = true;
			this._btCopyAllProject.Click += new System.EventHandler( this._btCopyAllProject_Click );
			// 
			// _btScan
			// 
			resources.ApplyResources( this._btScan, "_btScan" );
			this._btScan.Name = "_btScan";
			this._btScan.UseVisualStyleBackColor = true;
			this._btScan.Click += new System.EventHandler( this._btScan_Click );
			// 
			// _btClose
			// 
			resources.ApplyResources( this._btClose, "_btClose" );
			this._btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btClose.Name = "_btClose";
			this._btClose.UseVisualStyleBackColor = true;
			this._btClose.Click += new System.EventHandler( this._btClose_Click );
			// 
			// ReAddressButton
			// 
			resources.ApplyResources( this.ReAddressButton, "ReAddressButton" );
			this.ReAddressButton.Name = "ReAddressButton";
			this.ReAddressButton.UseVisualStyleBackColor = true;
			this.ReAddressButton.Click += new System.EventHandler( this.ReAddressButton_Click );
			// 
			// scanControl
			// 
			resources.ApplyResources( this.scanControl, "scanControl" );
			this.scanControl.Name = "scanControl";
			// 
			// CopyButton
			// 
			resources.ApplyResources( this._copyButton, "CopyButton" );
			this._copyButton.Name = "CopyButton";
			this._copyButton.UseVisualStyleBackColor = true;
			this._copyButton.Click += new System.EventHandler( this.CopyButton_Click );
			// 
			// DeviceScanForm
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this._copyButton );
			this.Controls.Add( this.ReAddressButton );
			this.Controls.Add( this._btClose );
			this.Controls.Add( this.scanControl );
			this.Controls.Add( this._btScan );
			this.Controls.Add( this._btCopyAllProject );
			this.Name = "DeviceScanForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler( this.DeviceScanForm_Load );
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.DeviceScanForm_FormClosed );
			this.ResumeLayout( false );

		}

		#endregion

		private System.Windows.Forms.Button _btCopyAllProject;
		private System.Windows.Forms.Button _btScan;
		private System.Windows.Forms.Button _btClose;
		private ScanControl scanControl;
		private System.Windows.Forms.Button ReAddressButton;
		private System.Windows.Forms.Button _copyButton;
	}
}
