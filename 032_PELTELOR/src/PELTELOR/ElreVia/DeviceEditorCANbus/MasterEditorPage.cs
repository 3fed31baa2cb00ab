/*
 * Shows and edits the CAN manager host parameters of one connector: NMT start options, NMT error
 * behaviour, SYNC producer and consumer settings, heartbeat, the manager node id and TIME
 * production. Reload reads each parameter from the connector into its control and disables
 * controls whose parameter is missing or not writable. Each change handler writes the control's
 * value back as text and then re-derives which controls are enabled. The shared flag
 * _bReloadActive keeps the handlers from writing while Reload itself sets values. The host frame's
 * ParameterChanged event only marks the page stale, and IsHidden reloads it when it becomes
 * visible. A committed Save regenerates the SDOs of the device's sub-objects when any SYNC setting
 * changed, so ConnectorEditorFrame and ConnectorId must be set before Reload or any handler runs.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// Links the page to a topic inside a compiled help file; the class below is both the editor
	/// page and the control that page shows.
	/// </summary>
	[AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/CANopen_Manager_dialog.htm")]
	public class MasterEditorPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance, IVisibleEditor
	{
        /// <summary>
        /// Builds only the designer controls; no parameter values appear until Reload runs against
        /// a frame and connector id.
        /// </summary>
        public MasterEditorPage()
		{
			this.InitializeComponent();
		}

        #region Designer stuff

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on the managed path (disposing true), because it owns
            // the tool tip created with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
          
        #region Component Designer generated code
        
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MasterEditorPage));
			this._ckbSyncEnable = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this._numSyncPeriod = new System.Windows.Forms.NumericUpDown();
			this._grpSync = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this._ckbSyncConsumer = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this._numWindowLength = new System.Windows.Forms.NumericUpDown();
			this._numSyncCobID = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._grpHeartbeat = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this._numNodeId = new System.Windows.Forms.NumericUpDown();
			this._numHeartbeatTime = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this._ckbHeartbeatEnable = new System.Windows.Forms.CheckBox();
			this._numCANNodeId = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this._btCheckAndFix = new System.Windows.Forms.Button();
			this._grpNMT = new System.Windows.Forms.GroupBox();
			this._cmbNMTErrorBehaviour = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this._chkPolling = new System.Windows.Forms.CheckBox();
			this._chkAutoStart = new System.Windows.Forms.CheckBox();
			this._chkStartAll = new System.Windows.Forms.CheckBox();
			this._chkStartSlaves = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this._grpTIME = new System.Windows.Forms.GroupBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this._numTIMECOBID = new System.Windows.Forms.NumericUpDown();
			this._numTIMEProducerTime = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this._ckbTIMEProducing = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this._numSyncPeriod)).BeginInit();
			this._grpSync.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numWindowLength)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numSyncCobID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this._grpHeartbeat.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numNodeId)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numHeartbeatTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numCANNodeId)).BeginInit();
			this._grpNMT.SuspendLayout();
			this._grpTIME.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numTIMECOBID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numTIMEProducerTime)).BeginInit();
			this.SuspendLayout();
			// 
			// _ckbSyncEnable
			// 
			resources.ApplyResources(this._ckbSyncEnable, "_ckbSyncEnable");
			this._ckbSyncEnable.Name = "_ckbSyncEnable";
			this._ckbSyncEnable.UseVisualStyleBackColor = true;
			this._ckbSyncEnable.CheckedChanged += new System.EventHandler(this._ckbSyncEnable_CheckedChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _numSyncPeriod
			// 
			resources.ApplyResources(this._numSyncPeriod, "_numSyncPeriod");
			this._numSyncPeriod.Name = "_numSyncPeriod";
			this._numSyncPeriod.ValueChanged += new System.EventHandler(this._numSyncPeriod_ValueChanged);
			// 
			// _grpSync
			// 
			this._grpSync.Controls.Add(this.label7);
			this._grpSync.Controls.Add(this._ckbSyncConsumer);
			this._grpSync.Controls.Add(this.label8);
			this._grpSync.Controls.Add(this._numWindowLength);
			this._grpSync.Controls.Add(this._numSyncCobID);
			this._grpSync.Controls.Add(this.label1);
			this._grpSync.Controls.Add(this.label10);
			this._grpSync.Controls.Add(this._numSyncPeriod);
			this._grpSync.Controls.Add(this._ckbSyncEnable);
			resources.ApplyResources(this._grpSync, "_grpSync");
			this._grpSync.Name = "_grpSync";
			this._grpSync.TabStop = false;
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// _ckbSyncConsumer
			// 
			resources.ApplyResources(this._ckbSyncConsumer, "_ckbSyncConsumer");
			this._ckbSyncConsumer.Name = "_ckbSyncConsumer";
			this._ckbSyncConsumer.UseVisualStyleBackColor = true;
			this._ckbSyncConsumer.CheckedChanged += new System.EventHandler(this._ckbSyncConsumer_CheckedChanged);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// _numWindowLength
			// 
			resources.ApplyResources(this._numWindowLength, "_numWindowLength");
			this._numWindowLength.Name = "_numWindowLength";
			this._numWindowLength.ValueChanged += new System.EventHandler(this._numWindowLength_ValueChanged);
			// 
			// _numSyncCobID
			// 
			this._numSyncCobID.Hexadecimal = true;
			resources.ApplyResources(this._numSyncCobID, "_numSyncCobID");
			this._numSyncCobID.Maximum = new decimal(new int[] {
            2047,
            0,
            0,
            0});
			this._numSyncCobID.Name = "_numSyncCobID";
			this._numSyncCobID.ValueChanged += new System.EventHandler(this._numSyncCobID_ValueChanged);
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::PELTELOR.ElreVia.DeviceEditorCANbus.Strings.logo;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// _grpHeartbeat
			// 
			this._grpHeartbeat.Controls.Add(this.label3);
			this._grpHeartbeat.Controls.Add(this._numNodeId);
			this._grpHeartbeat.Controls.Add(this._numHeartbeatTime);
			this._grpHeartbeat.Controls.Add(this.label2);
			this._grpHeartbeat.Controls.Add(this._ckbHeartbeatEnable);
			resources.ApplyResources(this._grpHeartbeat, "_grpHeartbeat");
			this._grpHeartbeat.Name = "_grpHeartbeat";
			this._grpHeartbeat.TabStop = false;
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _numNodeId
			// 
			resources.ApplyResources(this._numNodeId, "_numNodeId");
			this._numNodeId.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
			this._numNodeId.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numNodeId.Name = "_numNodeId";
			this._numNodeId.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numNodeId.ValueChanged += new System.EventHandler(this._numNodeId_ValueChanged);
			// 
			// _numHeartbeatTime
			// 
			resources.ApplyResources(this._numHeartbeatTime, "_numHeartbeatTime");
			this._numHeartbeatTime.Name = "_numHeartbeatTime";
			this._numHeartbeatTime.ValueChanged += new System.EventHandler(this._numHeartbeatTime_ValueChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _ckbHeartbeatEnable
			// 
			resources.ApplyResources(this._ckbHeartbeatEnable, "_ckbHeartbeatEnable");
			this._ckbHeartbeatEnable.Name = "_ckbHeartbeatEnable";
			this._ckbHeartbeatEnable.UseVisualStyleBackColor = true;
			this._ckbHeartbeatEnable.CheckedChanged += new System.EventHandler(this._ckbHeartbeatEnable_CheckedChanged);
			// 
			// _numCANNodeId
			// 
			resources.ApplyResources(this._numCANNodeId, "_numCANNodeId");
			this._numCANNodeId.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
			this._numCANNodeId.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numCANNodeId.Name = "_numCANNodeId";
			this._numCANNodeId.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numCANNodeId.ValueChanged += new System.EventHandler(this._numCANNodeId_ValueChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// _btCheckAndFix
			// 
			resources.ApplyResources(this._btCheckAndFix, "_btCheckAndFix");
			this._btCheckAndFix.Name = "_btCheckAndFix";
			this._btCheckAndFix.UseVisualStyleBackColor = true;
			this._btCheckAndFix.Click += new System.EventHandler(this._btCheckAndFix_Click);
			// 
			// _grpNMT
			// 
			this._grpNMT.Controls.Add(this._cmbNMTErrorBehaviour);
			this._grpNMT.Controls.Add(this.label11);
			this._grpNMT.Controls.Add(this._chkPolling);
			this._grpNMT.Controls.Add(this._chkAutoStart);
			this._grpNMT.Controls.Add(this._btCheckAndFix);
			this._grpNMT.Controls.Add(this._chkStartAll);
			this._grpNMT.Controls.Add(this._numCANNodeId);
			this._grpNMT.Controls.Add(this._chkStartSlaves);
			this._grpNMT.Controls.Add(this.label4);
			this._grpNMT.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this._grpNMT, "_grpNMT");
			this._grpNMT.Name = "_grpNMT";
			this._grpNMT.TabStop = false;
			// 
			// _cmbNMTErrorBehaviour
			// 
			this._cmbNMTErrorBehaviour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbNMTErrorBehaviour.FormattingEnabled = true;
			resources.ApplyResources(this._cmbNMTErrorBehaviour, "_cmbNMTErrorBehaviour");
			this._cmbNMTErrorBehaviour.Name = "_cmbNMTErrorBehaviour";
			this._cmbNMTErrorBehaviour.SelectedIndexChanged += new System.EventHandler(this._cmbNMTErrorBehaviour_SelectedIndexChanged);
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// _chkPolling
			// 
			resources.ApplyResources(this._chkPolling, "_chkPolling");
			this._chkPolling.Name = "_chkPolling";
			this.toolTip1.SetToolTip(this._chkPolling, resources.GetString("_chkPolling.ToolTip"));
			this._chkPolling.UseVisualStyleBackColor = true;
			this._chkPolling.CheckedChanged += new System.EventHandler(this._chkPolling_CheckedChanged);
			// 
			// _chkAutoStart
			// 
			resources.ApplyResources(this._chkAutoStart, "_chkAutoStart");
			this._chkAutoStart.Name = "_chkAutoStart";
			this.toolTip1.SetToolTip(this._chkAutoStart, resources.GetString("_chkAutoStart.ToolTip"));
			this._chkAutoStart.UseVisualStyleBackColor = true;
			this._chkAutoStart.CheckedChanged += new System.EventHandler(this._chkAutoStart_CheckedChanged);
			// 
			// _chkStartAll
			// 
			resources.ApplyResources(this._chkStartAll, "_chkStartAll");
			this._chkStartAll.Name = "_chkStartAll";
			this.toolTip1.SetToolTip(this._chkStartAll, resources.GetString("_chkStartAll.ToolTip"));
			this._chkStartAll.UseVisualStyleBackColor = true;
			this._chkStartAll.CheckedChanged += new System.EventHandler(this._chkStartAll_CheckedChanged);
			// 
			// _chkStartSlaves
			// 
			resources.ApplyResources(this._chkStartSlaves, "_chkStartSlaves");
			this._chkStartSlaves.Name = "_chkStartSlaves";
			this.toolTip1.SetToolTip(this._chkStartSlaves, resources.GetString("_chkStartSlaves.ToolTip"));
			this._chkStartSlaves.UseVisualStyleBackColor = true;
			this._chkStartSlaves.CheckedChanged += new System.EventHandler(this._chkStartSlaves_CheckedChanged);
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 1000;
			// 
			// _grpTIME
			// 
			this._grpTIME.Controls.Add(this.label9);
			this._grpTIME.Controls.Add(this.label6);
			this._grpTIME.Controls.Add(this._numTIMECOBID);
			this._grpTIME.Controls.Add(this._numTIMEProducerTime);
			this._grpTIME.Controls.Add(this.label5);
			this._grpTIME.Controls.Add(this._ckbTIMEProducing);
			resources.ApplyResources(this._grpTIME, "_grpTIME");
			this._grpTIME.Name = "_grpTIME";
			this._grpTIME.TabStop = false;
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// _numTIMECOBID
			// 
			resources.ApplyResources(this._numTIMECOBID, "_numTIMECOBID");
			this._numTIMECOBID.Hexadecimal = true;
			this._numTIMECOBID.Maximum = new decimal(new int[] {
            2047,
            0,
            0,
            0});
			this._numTIMECOBID.Name = "_numTIMECOBID";
			this._numTIMECOBID.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
			this._numTIMECOBID.ValueChanged += new System.EventHandler(this._numTIMECOBID_ValueChanged);
			// 
			// _numTIMEProducerTime
			// 
			resources.ApplyResources(this._numTIMEProducerTime, "_numTIMEProducerTime");
			this._numTIMEProducerTime.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this._numTIMEProducerTime.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this._numTIMEProducerTime.Name = "_numTIMEProducerTime";
			this._numTIMEProducerTime.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this._numTIMEProducerTime.ValueChanged += new System.EventHandler(this._numTIMEProducerTime_ValueChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// _ckbTIMEProducing
			// 
			resources.ApplyResources(this._ckbTIMEProducing, "_ckbTIMEProducing");
			this._ckbTIMEProducing.Name = "_ckbTIMEProducing";
			this._ckbTIMEProducing.UseVisualStyleBackColor = true;
			this._ckbTIMEProducing.CheckedChanged += new System.EventHandler(this._ckbTIMEProducing_CheckedChanged);
			// 
			// MasterEditorPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._grpTIME);
			this.Controls.Add(this._grpNMT);
			this.Controls.Add(this._grpHeartbeat);
			this.Controls.Add(this._grpSync);
			this.Name = "MasterEditorPage";
			((System.ComponentModel.ISupportInitialize)(this._numSyncPeriod)).EndInit();
			this._grpSync.ResumeLayout(false);
			this._grpSync.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._numWindowLength)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numSyncCobID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this._grpHeartbeat.ResumeLayout(false);
			this._grpHeartbeat.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._numNodeId)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numHeartbeatTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numCANNodeId)).EndInit();
			this._grpNMT.ResumeLayout(false);
			this._grpNMT.PerformLayout();
			this._grpTIME.ResumeLayout(false);
			this._grpTIME.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._numTIMECOBID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numTIMEProducerTime)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Designer container; it owns toolTip1, so disposing it also releases the tool tip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox _ckbSyncEnable;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown _numSyncPeriod;
        private System.Windows.Forms.GroupBox _grpSync;
        /// <summary>
        /// Shown in hex with a designer maximum of 2047, so 7FF is the largest value it accepts;
        /// Reload later sets the minimum to 1.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _numSyncCobID;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox _grpHeartbeat;
        private System.Windows.Forms.CheckBox _ckbHeartbeatEnable;
        /// <summary>
        /// The designer gives this a minimum of 1, but Reload lowers it to 0 before any value is
        /// assigned.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _numNodeId;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown _numHeartbeatTime;
        private System.Windows.Forms.NumericUpDown _numCANNodeId;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button _btCheckAndFix;
        private System.Windows.Forms.NumericUpDown _numWindowLength;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox _ckbSyncConsumer;
        private System.Windows.Forms.GroupBox _grpNMT;
        private System.Windows.Forms.CheckBox _chkStartAll;
        private System.Windows.Forms.CheckBox _chkStartSlaves;
        /// <summary>
        /// Gives delayed hints (AutomaticDelay of 1000 ms) for the four NMT option check boxes,
        /// with texts from the resources.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox _chkAutoStart;
        private System.Windows.Forms.CheckBox _chkPolling;
        private System.Windows.Forms.GroupBox _grpTIME;
        /// <summary>
        /// Hex display with a designer maximum of 2047 and a start value of 256, shown as 100
        /// before Reload replaces it.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _numTIMECOBID;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox _ckbTIMEProducing;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown _numTIMEProducerTime;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox _cmbNMTErrorBehaviour;
		#endregion
        #region IEditorPage Members

        /// <summary>
        /// The page is its own control, so the host embeds this instance directly.
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public System.Drawing.Icon Icon
        {
            // No icon is supplied; the host gets null.
            get { return null; }
        }

        public string PageName
        {
            // Tab title comes from the localized string resources.
            get { return Strings.CANManagerEditorPageName; }
        }

        #endregion

        #region IEditorPart Members

        /// <summary>
        /// Frame that supplies the connector and device objects; every reader and handler on this
        /// page goes through it.
        /// </summary>
        private IConnectorEditorFrame _ParentFrame;
        /// <summary>
        /// Keeps _ehParameterChanged subscribed to at most one frame at a time.
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                // Setting null only unsubscribes; the field still holds the earlier frame, so the
                // getter keeps returning it.
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(this._ehParameterChanged);
                }
                else if (value != null)
                {
                    // Leaves the old frame before joining the new one, so a replaced frame stops
                    // marking this page stale.
                    if (_ParentFrame != null)
                    {
                        _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(this._ehParameterChanged);
                    }
                    _ParentFrame = value;
                    _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(this._ehParameterChanged);
                }
            }
        }

        /// <summary>
        /// Id handed to GetConnector to find the connector whose host parameters this page shows.
        /// </summary>
        private int _ConnectorId;
        /// <summary>
        /// Set when the frame reports a parameter change; IsHidden consumes it on the next show,
        /// and a committed Save clears it.
        /// </summary>
        private bool _bReload;
        /// <summary>
        /// True while Reload assigns control values; every change handler checks it so those
        /// assignments are not written back or counted as user edits.
        /// </summary>
        private bool _bReloadActive;
        /// <summary>
        /// Set by the SYNC edits only; Save(true) checks it to decide whether sub-object SDOs must
        /// be regenerated.
        /// </summary>
        private bool _bSyncChanged;
        /// <summary>
        /// The page starts hidden, so a pending reload waits until IsHidden is first set to false.
        /// </summary>
        private bool _bIsHidden = true;

        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        /// <summary>
        /// Reloading is not done here but only marked, so a hidden page does no work until it is
        /// shown again.
        /// </summary>
        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            _bReload = true;

        }

        /// <summary>
        /// Fills every control from the connector's host parameters. A missing parameter disables
        /// its control, sometimes with a fixed check state. Without write access the control is
        /// disabled and the parameter's DefaultValue is copied into Value and shown. The numeric
        /// ranges come first because a NumericUpDown throws when given a value outside
        /// Minimum..Maximum. One try block covers all groups, so an exception in an early group
        /// skips all later ones.
        /// </summary>
        public void Reload()
        {
            object lVal = null;
            TypeClass lValTypClass = default(TypeClass);
            object lSigned = null;
            TypeClass lSignTypClass = default(TypeClass);
            // IEC converter used only for the TIME parameters; their text is parsed with
            // GetInteger instead of uint.TryParse.
            IConverterFromIEC lModel = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            // Raised before the first control value changes, so every ValueChanged or
            // CheckedChanged fired below returns without writing.
            _bReloadActive = true;
            // These code ranges replace the designer ranges and must precede every Value
            // assignment further down.
            _numSyncPeriod.Minimum = 100;
            // 4294967295 is uint.MaxValue, so any uint parsed from the parameter fits the control.
            _numSyncPeriod.Maximum = 4294967295;
            _numSyncPeriod.Increment = 1000;
            _numSyncCobID.Minimum = 1;
            _numSyncCobID.Maximum = 2047;
            _numSyncCobID.Increment = 1;
            // Minimum 0 here, unlike the manager node id below, so an unparsable heartbeat node id
            // that parses to 0 still fits.
            _numNodeId.Minimum = 0;
            _numNodeId.Maximum = 127;
            _numNodeId.Increment = 1;
            _numHeartbeatTime.Minimum = 1;
            _numHeartbeatTime.Maximum = 65535;
            _numHeartbeatTime.Increment = 10;
            _numCANNodeId.Minimum = 1;
            _numCANNodeId.Maximum = 127;
            _numCANNodeId.Increment = 1;
            _numWindowLength.Minimum = 0;
            _numWindowLength.Maximum = 4294967295;
            _numWindowLength.Increment = 100;

            IParameter parameter;
            string sVal;
            // Reload passes false to GetConnector, while every change handler passes true; if no
            // connector comes back, nothing is loaded and only the flag is reset.
            IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, false) as IConnector;
            if (con != null)
            {
                // A failure anywhere below jumps to the single catch at the end, which reports one
                // generic error.
                try
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_AUTOSTART))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_AUTOSTART);
                        // SetAccessRight disables the box when Write is absent and returns the
                        // full rights; the Write bit then selects between the current value and
                        // the default.
                        if ((SetAccessRight(parameter, _chkAutoStart) & AccessRight.Write) == AccessRight.Write)
                        {
                            sVal = parameter.Value;
                            if (sVal != null && sVal != "")
                            {
                                // Only "TRUE" in any case checks the box; any other non-empty text
                                // such as "1" unchecks it, and empty text leaves the box as it
                                // was.
                                _chkAutoStart.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        else
                        {
                            sVal = parameter.DefaultValue;
                            if (sVal != null && sVal != "")
                            {
                                // Without write access the default is stored into the parameter,
                                // so the stored value matches what the disabled box shows.
                                parameter.Value = parameter.DefaultValue;
                                _chkAutoStart.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        
                    }
                    else
                    {
                        // When the parameter is absent the option is shown as on and locked.
                        _chkAutoStart.Checked = true;
                        _chkAutoStart.Enabled = false;
                        
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_START_SLAVES))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_START_SLAVES);
                        if ((SetAccessRight(parameter, _chkStartSlaves) & AccessRight.Write) == AccessRight.Write)
                        {
                            sVal = parameter.Value;
                            if (sVal != null && sVal != "")
                            {
                                _chkStartSlaves.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        else
                        {
                            sVal = parameter.DefaultValue;
                            if (sVal != null && sVal != "")
                            {
                                parameter.Value = parameter.DefaultValue;
                                _chkStartSlaves.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }

                    }
                    else
                    {
                        _chkStartSlaves.Checked = true;
                        _chkStartSlaves.Enabled = false;

                    }
                    
                    if (con.HostParameterSet.Contains(CANConstants.CAN_NMT_START_ALL))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_NMT_START_ALL);
                        if ((SetAccessRight(parameter, _chkStartAll) & AccessRight.Write) == AccessRight.Write)
                        {
                            sVal = parameter.Value;
                            if (sVal != null && sVal != "")
                            {
                                _chkStartAll.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        else
                        {
                            sVal = parameter.DefaultValue;
                            if (sVal != null && sVal != "")
                            {
                                parameter.Value = parameter.DefaultValue;
                                _chkStartAll.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }

                    }
                    else
                    {
                        // Unlike the other three NMT options, an absent start-all parameter is
                        // shown off, not on.
                        _chkStartAll.Checked = false;
                        _chkStartAll.Enabled = false;
                        
                    }
                    
                    if (con.HostParameterSet.Contains(CANConstants.CAN_OPTIONAL_SLAVE_POLLING))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_OPTIONAL_SLAVE_POLLING);
                        if ((SetAccessRight(parameter, _chkPolling) & AccessRight.Write) == AccessRight.Write)
                        {
                            sVal = parameter.Value;
                            if (sVal != null && sVal != "")
                            {
                                _chkPolling.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        else
                        {
                            sVal = parameter.DefaultValue;
                            if (sVal != null && sVal != "")
                            {
                                parameter.Value = parameter.DefaultValue;
                                _chkPolling.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }

                    }
                    else
                    {
                        _chkPolling.Checked = true;
                        _chkPolling.Enabled = false;

                    }
                    // Cleared each time so repeated reloads do not add duplicate entries.
                    _cmbNMTErrorBehaviour.Items.Clear();

                    if (con.HostParameterSet.Contains(CANConstants.CAN_NMT_ERROR_BEHAVIOUR))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_NMT_ERROR_BEHAVIOUR);
                        // Only an enumeration parameter fills the list; any other type leaves it
                        // empty.
                        IEnumerationDataElement enu = parameter as IEnumerationDataElement;
                        if (enu != null)
                        {
                            SetAccessRight(parameter, _cmbNMTErrorBehaviour);
                            foreach (IEnumerationValue enuVal in enu.EnumerationValues)
                            {
                                _cmbNMTErrorBehaviour.Items.Add(enuVal);
                            }
                            // GetValueEnumerationIndex gives the position of the current value in
                            // EnumerationValues, which matches the order of the items just added.
                            _cmbNMTErrorBehaviour.SelectedIndex = enu.GetValueEnumerationIndex();
                        }
                    }
                    // The enabled state follows the item count alone, so an empty list (parameter
                    // absent or not an enumeration) leaves the box disabled.
                    _cmbNMTErrorBehaviour.Enabled = (_cmbNMTErrorBehaviour.Items.Count > 0);
                    #region CAN_SYNCPERIOD
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCPERIOD))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);
                        SetAccessRight(parameter, _numSyncPeriod);
                        if (!String.IsNullOrEmpty(parameter.Value))
                        {
                            uint value;
                            // A failed parse leaves 0, which Math.Max lifts to the minimum: "abc"
                            // and "50" both show as 100.
                            uint.TryParse(parameter.Value, out value);
                            _numSyncPeriod.Value = Math.Max(value, _numSyncPeriod.Minimum);
                        }
                    }
                    else
                    {
                        _numSyncPeriod.Enabled = false;
                    }
                    #endregion
                    #region CAN_SYNCENABLE
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
                        if ((SetAccessRight(parameter, _ckbSyncEnable) & AccessRight.Write) == AccessRight.Write)
                        {
                            sVal = parameter.Value;
                            if (sVal != null && sVal != "")
                            {
                                _ckbSyncEnable.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                        else
                        {
                            sVal = parameter.DefaultValue;
                            if (sVal != null && sVal != "")
                            {
                                parameter.Value = parameter.DefaultValue;
                                _ckbSyncEnable.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            }
                        }
                    }
                    #endregion
                    #region CAN_SYNCCOBID
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCCOBID))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID);
                        sVal = parameter.Value;
                        SetAccessRight(parameter, _numSyncCobID);
                        // The COB-ID parameter is read whether or not it is writable; "0" or
                        // unparsable text shows as 1, the minimum.
                        if (sVal != null && sVal != "")
                        {
                            uint value;
                            uint.TryParse(sVal, out value);
                            _numSyncCobID.Value = Math.Max(value, _numSyncCobID.Minimum);
                        }
                    }
                    #endregion
                    #region CAN_SYNCWINDOWLENGTH
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCWINDOWLENGTH))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH);
                        SetAccessRight(parameter, _numWindowLength);
                        if (!String.IsNullOrEmpty(parameter.Value))
                        {
                            try
                            {
                                uint value;
                                // Unparsable text gives 0, which the minimum of 0 accepts, and any
                                // uint fits under the uint.MaxValue maximum.
                                uint.TryParse(parameter.Value, out value);
                                _numWindowLength.Value = value;
                            }
                            catch
                            {
                                _numWindowLength.Value = 0;
                                SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                            }
                        }
                    }
                    else
                    {
                        _numWindowLength.Enabled = false;
                    }
                    #endregion
                    #region CAN_SYNCENABLECONSUMER
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
                        try
                        {
                            // bool.TryParse, unlike the "TRUE" comparison above, accepts "true" or
                            // "false" in any case; anything else leaves false.
                            bool value = false;
                            if ((SetAccessRight(parameter, _ckbSyncConsumer) & AccessRight.Write) == AccessRight.Write)
                            {
                                sVal = parameter.Value;
                                if (sVal != null && sVal != "")
                                {
                                    bool.TryParse(sVal, out value);
                                }
                                _ckbSyncConsumer.Checked = value;
                            }
                            else
                            {
                                sVal = parameter.DefaultValue;
                                // Here the default is written back before the empty check, so an
                                // empty default is also stored.
                                parameter.Value = parameter.DefaultValue;
                                if (sVal != null && sVal != "")
                                {
                                    bool.TryParse(sVal, out value);
                                }
                                _ckbSyncConsumer.Checked = value;
                            } // if Access.Write not set use default value
                        }
                        catch
                        {
                            _ckbSyncConsumer.Checked = false;
                            SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                        }
                    }
                    else
                    {
                        _ckbSyncConsumer.Enabled = false;
                    }
                    #endregion
                    #region Sync. Controls enabled
                    // Runs after both SYNC check boxes are loaded, because each box's enabled
                    // state depends on the other's Checked value.
                    UpdateSyncControls(con);
                    #endregion
                    #region Heartbeat
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE);
                        SetAccessRight(parameter, _ckbHeartbeatEnable);
                        sVal = parameter.Value;
                        if (sVal != null && sVal != "")
                        {
                            _ckbHeartbeatEnable.Checked = String.Compare(sVal, "TRUE", StringComparison.OrdinalIgnoreCase) == 0 ? true : false;
                            // The time and node id fields follow the heartbeat box only when the
                            // parameter has text; otherwise they keep their current state.
                            _numHeartbeatTime.Enabled = _ckbHeartbeatEnable.Checked;
                            _numNodeId.Enabled = _ckbHeartbeatEnable.Checked;
                        }
                    }
                    else
                    {
                        _ckbHeartbeatEnable.Enabled = false;

                        _numHeartbeatTime.Enabled = false;
                        _numNodeId.Enabled = false;
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID);
                        // SetAccessRight can only disable, so it is skipped for a field the
                        // heartbeat box has already disabled.
                        if (_numNodeId.Enabled)
                        {
                            SetAccessRight(parameter, _numNodeId);
                        }
                        sVal = parameter.Value;
                        if (sVal != null && sVal != "")
                        {
                            byte value;
                            // Text that is not a byte gives 0, which the 0 minimum accepts, but a
                            // byte above 127 such as "200" makes the Value setter throw into the
                            // outer catch.
                            byte.TryParse(sVal, out value);
                            _numNodeId.Value = value;
                        }
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                        if (_numHeartbeatTime.Enabled)
                        {
                            SetAccessRight(parameter, _numHeartbeatTime);
                        }
                        sVal = parameter.Value;
                        if (sVal != null && sVal != "")
                        {
                            ushort value;
                            // The minimum is 1, so "0" or unparsable text, both giving 0, throws
                            // from the Value setter and ends the reload in the outer catch.
                            ushort.TryParse(sVal, out value);
                            _numHeartbeatTime.Value = value;
                        }
                    }
                    #endregion
                    #region Manager
                    if (con.HostParameterSet.Contains(CANConstants.CAN_CANMANAGERNODEID))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_CANMANAGERNODEID);
                        SetAccessRight(parameter, _numCANNodeId);
                        sVal = parameter.Value;
                        if (sVal != null && sVal != "")
                        {
                            byte value;
                            byte.TryParse(sVal, out value);
                            // With a minimum of 1, a stored "0" or text that does not parse throws
                            // here and skips the TIME group.
                            _numCANNodeId.Value = value;
                        }
                    }
                    else
                    {
                        _numCANNodeId.Enabled = false;
                    }
                    #endregion
                    #region TIME
                    // TIME needs both parameters; if either is absent, the whole group is shown
                    // off and locked.
                    if (!con.HostParameterSet.Contains(CANConstants.CAN_TIMEPRODUCERCOBID) || !con.HostParameterSet.Contains(CANConstants.CAN_TIMEPRODUCERINTERVALL))
                    {
                        _ckbTIMEProducing.Enabled = false;
                        _ckbTIMEProducing.Checked = false;
                        _numTIMECOBID.Enabled = false;
                        _numTIMEProducerTime.Enabled = false;
                    }
                    else
                    {
                        IParameter4 parameter4;
                        parameter4 = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERCOBID) as IParameter4;
                        // Whether TIME is produced is the Download flag of the COB-ID parameter,
                        // not a stored value.
                        _ckbTIMEProducing.Checked = parameter4.Download;
                        _numTIMECOBID.Enabled = _numTIMEProducerTime.Enabled = _ckbTIMEProducing.Checked;
                        if (!String.IsNullOrWhiteSpace(parameter4.Value))
                        {
                            // GetInteger puts the parsed number into lVal and its type into
                            // lValTypClass; values above the 2047 maximum make the Value setter
                            // throw.
                            lModel.GetInteger(parameter4.Value, ref lVal, ref lValTypClass);
                            _numTIMECOBID.Value = System.Convert.ToInt32(lVal);
                        }
                        parameter4 = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL) as IParameter4;
                        if (!String.IsNullOrWhiteSpace(parameter4.Value))
                        {
                            lModel.GetInteger(parameter4.Value, ref lSigned, ref lSignTypClass);
                            _numTIMEProducerTime.Value = System.Convert.ToInt32(lSigned);
                        }
                    }
                    #endregion
                }
                catch
                {
                    // Whichever group failed, the TIME controls end up off, and groups after the
                    // failure keep their previous state.
                    SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    _ckbTIMEProducing.Checked = false;
                    _numTIMECOBID.Enabled = false;
                    _numTIMEProducerTime.Enabled = false;
                }
            }
            	
            // Also reached after a caught error, so later user edits are written through again.
            _bReloadActive = false;
        }

        /// <summary>
        /// Does nothing unless a SYNC setting changed and bCommit is true, so an uncommitted save
        /// keeps the flag for the next commit. For each sub-object of the associated device it
        /// regenerates SDOs. A sub-object open in a device editor is regenerated through that
        /// editor, which is then saved. Any other sub-object is fetched for modification from the
        /// object manager and always handed back. An error on one sub-object is reported and the
        /// loop goes on to the next.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (_bSyncChanged)
            {
                if (bCommit)
                {
                    // Cleared before the loop, so a failure on one sub-object does not make the
                    // next commit repeat the work.
                    _bSyncChanged = false;
                    IDeviceObject master = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                    if (master != null && master.MetaObject != null)
                    {
                        // The open editors are fetched once and searched again for each sub-object
                        // GUID.
                        IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
                        foreach (Guid guid in master.MetaObject.SubObjectGuids)
                        {
                            //check for editor
                            bool editor = false;
                            IDeviceEditorFrame edFrame = null;
                            foreach (IEditor ed in editors)
                            {
                                // An editor for the GUID that is not an IDeviceEditorFrame ends
                                // the search with editor still false, sending that sub-object down
                                // the object-manager path.
                                if (ed.ObjectGuid == guid)
                                {
                                    edFrame = ed as IDeviceEditorFrame;
                                    if(edFrame == null)
                                        break;
                                    editor = true;
                                    break;
                                }
                            }
                            if (!editor)
                            {
                                IMetaObject mo = null;
                                try
                                {
                                    mo = SystemInstances.ObjectMgr.GetObjectToModify(master.MetaObject.ProjectHandle, guid);
                                    if (mo != null && mo.Object is IDeviceObject)
                                    {
                                        IDeviceObject o = mo.Object as IDeviceObject;
                                        IConnector con = CANHelper.GetRemoteDeviceConnector(o);
                                        // SDOs are generated only when the remote connector has
                                        // host parameters and among them a device node id.
                                        if (con != null && con.HostParameterSet.Count > 0 && con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                                        {
                                            SDOHelper s = new SDOHelper(o, false, new EDSFileHelper(mo));
                                            s.GenerateAndSaveSDOs();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                { 
                                    SystemInstances.Engine.MessageService.Error(ex.Message);
                                }
                                finally
                                {
                                    // Runs even after an exception, so any object obtained for
                                    // modification is always passed back through SetObject.
                                    if (mo != null && mo.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                                    }
                                }
                            }
                            else
                            {
                                // Uses the editor's own device object and then saves that editor,
                                // so its open state and the regenerated SDOs stay in step.
                                IDeviceObject i = edFrame.GetDeviceObject(true);
                                if (i != null)
                                {
                                    SDOHelper s = new SDOHelper(i, false, new EDSFileHelper(i.MetaObject));
                                    s.GenerateAndSaveSDOs();
                                    edFrame.Editor.Save(true);
                                }
                            }
                        }
                    }
                    // Inside the commit branch, so a pending reload is dropped only after a
                    // committed save that followed SYNC edits.
                    _bReload = false;
                }
            }
        }

        /// <summary>
        /// Reads the parameter's rights and disables the control when Write is missing; it never
        /// enables one. The full rights are returned, and callers test the Write bit themselves to
        /// pick their branch.
        /// </summary>
        public AccessRight SetAccessRight(IParameter param, System.Windows.Forms.Control ctrl)
        {
            AccessRight retVal;
            bool enabled = false;
            retVal = param.GetAccessRight(false);
            enabled = ((retVal & AccessRight.Write) == AccessRight.Write);
            if (enabled == false)
            {
                ctrl.Enabled = false;
            }
            return retVal;
        }

        /// <summary>
        /// Derives the enabled state of all SYNC controls. A settings check runs with baud rate,
        /// COB-ID, node-ID and timing checks off, and its SyncProducerAvailable result drives the
        /// rules. When that result is true, the consumer box is forced on and locked. Otherwise
        /// producer and consumer exclude each other, and period, COB-ID and window length are
        /// enabled when either box was checked on entry.
        /// </summary>
        public void UpdateSyncControls(IConnector con)
        {
            IParameter parameter;
            IDeviceObject o = con.GetDeviceObject();
            CheckCANbusSettings c = new CheckCANbusSettings();
            CheckCANbusSettings.CheckSpecification checkSpecification = new CheckCANbusSettings.CheckSpecification();
            checkSpecification.bBaudrateCheck = false;
            checkSpecification.bCOBIDCheck = false;
            checkSpecification.bNodeIDCheck = false;
            checkSpecification.bTimingCheck = false;
            c.CheckErrors(o, checkSpecification);
            // Taken before the consumer box may be forced on below, so it reflects the check
            // states at entry.
            bool enableSync = _ckbSyncEnable.Checked | _ckbSyncConsumer.Checked;
            #region CAN_SYNCENABLECONSUMER
            if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
                bool noWrite = ((SetAccessRight(parameter, _ckbSyncConsumer) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    if (c.SyncProducerAvailable)
                    {
                        _ckbSyncConsumer.Enabled = false;
                        // Setting Checked raises the consumer handler; outside Reload that stores
                        // TRUE and calls this method again, where the box is already checked and
                        // no further event fires.
                        _ckbSyncConsumer.Checked = true;
                    }
                    else
                    {
                        // Example: producer checked and no producer reported, so the consumer box
                        // is disabled, which stops both boxes being on together.
                        _ckbSyncConsumer.Enabled = !_ckbSyncEnable.Checked;
                    }
                }
            }
            else
            {
                _ckbSyncConsumer.Enabled = false;
            }
            #endregion
            if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
                bool noWrite = ((SetAccessRight(parameter, _ckbSyncEnable) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    // A checked producer box stays enabled while a producer is reported, so the
                    // user can still switch it off.
                    if (c.SyncProducerAvailable && _ckbSyncEnable.Checked)
                    {
                        _ckbSyncEnable.Enabled = true;
                    }
                    else
                    {
                        _ckbSyncEnable.Enabled = !_ckbSyncConsumer.Checked;
                    }
                }
            }
            else
            {
                _ckbSyncEnable.Enabled = false;
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCPERIOD))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);
                bool noWrite = ((SetAccessRight(parameter, _numSyncPeriod) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    // Only writable parameters get this rule; a read-only field has already been
                    // disabled by SetAccessRight.
                    _numSyncPeriod.Enabled = enableSync;
                }
            }
            else
            {
                _numSyncPeriod.Enabled = false;
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCCOBID))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID);
                bool noWrite = ((SetAccessRight(parameter, _numSyncCobID) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    _numSyncCobID.Enabled = enableSync;
                }
            }
            else
            {
                _numSyncCobID.Enabled = false;
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCWINDOWLENGTH))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH);
                bool noWrite = ((SetAccessRight(parameter, _numWindowLength) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    _numWindowLength.Enabled = enableSync;
                }
            }
            else
            {
                _numWindowLength.Enabled = false;
            }             
        }

        /// <summary>
        /// Re-applies access rights to the NMT boxes and ties start-all to start-slaves.
        /// SetAccessRight only disables, so apart from start-all these boxes are never re-enabled
        /// here.
        /// </summary>
        public void UpdateNMTControls(IConnector con)
        {
            IParameter parameter;
            IDeviceObject o = con.GetDeviceObject();
           
            if (con.HostParameterSet.Contains(CANConstants.CAN_START_SLAVES))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_START_SLAVES);
                SetAccessRight(parameter, _chkStartSlaves);
            }
            else
            {
                _chkStartSlaves.Enabled = false;
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_NMT_START_ALL))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_NMT_START_ALL);
                bool noWrite = ((SetAccessRight(parameter, _chkStartAll) & AccessRight.Write) != AccessRight.Write);
                if (!noWrite)
                {
                    // Start-all is available only while start-slaves is checked.
                    _chkStartAll.Enabled = _chkStartSlaves.Checked;
                }
            }
            else
            {
                _chkStartAll.Enabled = false;
            }

            if (con.HostParameterSet.Contains(CANConstants.CAN_AUTOSTART))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_AUTOSTART);
                SetAccessRight(parameter, _chkAutoStart);
            }
            else
            {
                _chkAutoStart.Enabled = false;
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_OPTIONAL_SLAVE_POLLING))
            {
                parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_OPTIONAL_SLAVE_POLLING);
                SetAccessRight(parameter, _chkPolling);
            }
            else
            {
                _chkPolling.Enabled = false;
            }                    
        }
        #endregion
        
        #region Event Control usage
        /// <summary>
        /// Marks the SYNC settings changed, stores the producer state, re-derives the SYNC controls
        /// and runs the settings check.
        /// </summary>
        private void _ckbSyncEnable_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bSyncChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    IParameter parameter = null;
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
                        // The access test for the producer parameter is given _ckbSyncConsumer, so
                        // it is that box that becomes disabled when the parameter is read-only.
                        bool noWrite = ((SetAccessRight(parameter, _ckbSyncConsumer) & AccessRight.Write) != AccessRight.Write);
                        if (!noWrite)
                        {
                            // bool.ToString gives "True" or "False", and ToUpperInvariant turns it
                            // into "TRUE" or "FALSE", the form Reload compares against.
                            parameter.Value = _ckbSyncEnable.Checked.ToString().ToUpperInvariant();
                        }
                    }
                    UpdateSyncControls(con);
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    // A new checker runs CheckData after the edit; this page does not read any
                    // result from it.
                    c.CheckData();
                }
            }
        }

        private void _numSyncPeriod_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bSyncChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCPERIOD))
                    {
                        // The decimal is written as plain text, so a period of 1000 is stored as
                        // "1000" and read back with uint.TryParse.
                        con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD).Value = _numSyncPeriod.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        /// <summary>
        /// Stores the heartbeat flag, enables the time and node id fields to match, and re-checks
        /// access only on the fields just enabled.
        /// </summary>
        private void _ckbHeartbeatEnable_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IParameter parameter;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null && con.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                {
                    con.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE).Value = _ckbHeartbeatEnable.Checked.ToString().ToUpperInvariant();
                }
                // Runs even when no connector is found, so the fields follow the box regardless.
                _numHeartbeatTime.Enabled = _ckbHeartbeatEnable.Checked;
                _numNodeId.Enabled = _ckbHeartbeatEnable.Checked;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                        if (_numHeartbeatTime.Enabled)
                        {
                            SetAccessRight(parameter, _numHeartbeatTime);
                        }
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID);
                        if (_numNodeId.Enabled)
                        {
                            SetAccessRight(parameter, _numNodeId);
                        }
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        private void _numNodeId_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID).Value = _numNodeId.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        private void _numHeartbeatTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME).Value = _numHeartbeatTime.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        /// <summary>
        /// Marks SYNC changed for Save but, unlike the other SYNC handlers, does no control update
        /// or settings check.
        /// </summary>
        private void _numSyncCobID_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bSyncChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCCOBID))
                    {
                        // Stored in decimal although the control shows hex: 80 on screen is stored
                        // as "128", which Reload parses back the same way.
                        con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID).Value = _numSyncCobID.Value.ToString();
                    }
                }
            }
        }

        private void _numCANNodeId_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_CANMANAGERNODEID))
                    {
                        con.HostParameterSet.GetParameter(CANConstants.CAN_CANMANAGERNODEID).Value = _numCANNodeId.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        /// <summary>
        /// Commits the editor first so the dialog works on the saved device object; any exception
        /// from the save or the dialog is swallowed. TrySelect also calls this with a null
        /// EventArgs.
        /// </summary>
        private void _btCheckAndFix_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectorEditorFrame.Editor.Save(true);
                using (PELTELOR.ElreVia.DeviceEditorCANbus.Controls.CheckAndFix cf = new Controls.CheckAndFix(ConnectorEditorFrame.GetAssociatedDeviceObject(false)))
                {
                    cf.ShowDialog();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks SYNC changed and stores the window length; no settings check follows.
        /// </summary>
        private void _numWindowLength_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bSyncChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCWINDOWLENGTH))
                    {
                        con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH).Value = _numWindowLength.Value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the consumer state and then re-derives the SYNC controls, because the producer
        /// box and the SYNC fields depend on this box.
        /// </summary>
        private void _ckbSyncConsumer_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bSyncChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                    {
                        IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
                        bool noWrite = ((SetAccessRight(parameter, _ckbSyncConsumer) & AccessRight.Write) != AccessRight.Write);
                        if (!noWrite)
                        {
                            parameter.Value = _ckbSyncConsumer.Checked.ToString().ToUpperInvariant();
                        }
                    }
                    UpdateSyncControls(con);
                }
            }
        }

        /// <summary>
        /// Stores the start-slaves option; unchecking it also unchecks start-all, whose own handler
        /// then stores FALSE before UpdateNMTControls disables it.
        /// </summary>
        private void _chkStartSlaves_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_START_SLAVES))
                    {
                        IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_START_SLAVES);
                        bool noWrite = ((SetAccessRight(parameter, _chkStartSlaves) & AccessRight.Write) != AccessRight.Write);
                        if (!noWrite)
                        {
                            parameter.Value = _chkStartSlaves.Checked.ToString().ToUpperInvariant();
                            if (!_chkStartSlaves.Checked)
                            {
                                _chkStartAll.Checked = false;
                            }
                        }
                    }
                    UpdateNMTControls(con);
                }
            }
        }

        /// <summary>
        /// Stores the start-all option and re-applies the NMT enabling rules.
        /// </summary>
        private void _chkStartAll_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_NMT_START_ALL))
                    {
                        IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_NMT_START_ALL);
                        bool noWrite = ((SetAccessRight(parameter, _chkStartAll) & AccessRight.Write) != AccessRight.Write);
                        if(!noWrite)
                        {
                            parameter.Value = _chkStartAll.Checked.ToString().ToUpperInvariant();
                        }
                    }
                    UpdateNMTControls(con);
                }
            }
        }

        /// <summary>
        /// Stores the auto-start option and re-applies the NMT enabling rules.
        /// </summary>
        private void _chkAutoStart_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_AUTOSTART))
                    {
                        IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_AUTOSTART);
                        bool noWrite = ((SetAccessRight(parameter, _chkAutoStart) & AccessRight.Write) != AccessRight.Write);
                        if (!noWrite)
                        {
                            parameter.Value = _chkAutoStart.Checked.ToString().ToUpperInvariant();
                        }
                    }
                    UpdateNMTControls(con);
                }
            }
        }

        /// <summary>
        /// Stores the slave polling option and re-applies the NMT enabling rules.
        /// </summary>
        private void _chkPolling_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_OPTIONAL_SLAVE_POLLING))
                    {
                        IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_OPTIONAL_SLAVE_POLLING);
                        bool noWrite = ((SetAccessRight(parameter, _chkPolling) & AccessRight.Write) != AccessRight.Write);
                        if (!noWrite)
                        {
                            parameter.Value = _chkPolling.Checked.ToString().ToUpperInvariant();
                        }
                    }
                    UpdateNMTControls(con);
                }
            }
        }
        #endregion
      

    
        #region IEditorPage Members

        /// <summary>
        /// Fixed key that identifies this page among the editor's pages.
        /// </summary>
        public string PageIdentifier
        {
            get
            {
                return "CANManagerPage";
            }
        }

        #endregion

        /// <summary>
        /// Turning TIME production on or off changes the Download flag of both TIME parameters and
        /// leaves their values as they are. Access rights are re-applied only to the fields this
        /// enables.
        /// </summary>
        private void _ckbTIMEProducing_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IParameter4 parameter;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;

                // The fields follow the box even when no connector is found.
                _numTIMECOBID.Enabled = _numTIMEProducerTime.Enabled = _ckbTIMEProducing.Checked;

                if (con != null)
                {
                    parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERCOBID) as IParameter4;
                    if (parameter != null)
                    {
                        parameter.SetDownload(_ckbTIMEProducing.Checked);
                        if (_numTIMECOBID.Enabled)
                        {
                            SetAccessRight(parameter, _numTIMECOBID);
                        }
                    }

                    parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL) as IParameter4;
                    if (parameter != null)
                    {
                        parameter.SetDownload(_ckbTIMEProducing.Checked);
                        if (_numTIMEProducerTime.Enabled)
                        {
                            SetAccessRight(parameter, _numTIMEProducerTime);
                        }
                    }

                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        private void _numTIMECOBID_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERCOBID) as IParameter;
                    if (parameter != null)
                    {
                        // Stored in decimal while shown in hex: the default 100 on screen is
                        // stored as "256".
                        parameter.Value = _numTIMECOBID.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        private void _numTIMEProducerTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL) as IParameter;
                    if (parameter != null)
                    {
                        // The control steps by 10 up to 65535; the value is stored as plain
                        // decimal text, for example "1000".
                        parameter.Value = _numTIMEProducerTime.Value.ToString();
                    }
                    IDeviceObject o = con.GetDeviceObject();
                    CheckCANbusSettings c = new CheckCANbusSettings();
                    c.CheckData();
                }
            }
        }

        #region IVisibleEditor Members

        /// <summary>
        /// The getter just reports the flag.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _bIsHidden;
            }
            set
            {
                // Hiding only records the state; showing reloads once if a parameter change
                // arrived while the page was stale, then clears the pending flag.
                _bIsHidden = value;
                if (!_bIsHidden && this._bReload)
                {
                    this.Reload();
                    _bReload = false;
                }
            }
        }

        #endregion

        #region ISearchableEditorPage Members

        /// <summary>
        /// Both positions are just past the 32-bit range (2^32 + 1 and 2^32), so TrySelect can tell
        /// them apart from ordinary positions.
        /// </summary>
        private const long ConflictMessagePosition = 4294967297L;
        private const long CheckAndFixPosition = 4294967296L;

        /// <summary>
        /// Treats the two reserved positions as requests to open the conflict dialog or run Check
        /// and Fix; nLength is ignored. Any other position returns false and changes nothing.
        /// </summary>
        public bool TrySelect(long nPosition, int nLength)
        {
            bool ret = false;

            if (nPosition == ConflictMessagePosition)
            {
                using (COBIDConflictsForm form = new COBIDConflictsForm(ConnectorEditorFrame.GetAssociatedDeviceObject(false)))
                {
                    form.ShowDialog();
                }
                ret = true;
            }
            else if (nPosition == CheckAndFixPosition)
            {
                _btCheckAndFix_Click(this, null);
                ret = true;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Converts the chosen enumeration entry back into its parameter value text; a null
        /// selection or a parameter that is not an enumeration is ignored.
        /// </summary>
        private void _cmbNMTErrorBehaviour_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true) as IConnector;
                if (con != null)
                {
                    IParameter parameter = con.HostParameterSet.GetParameter(CANConstants.CAN_NMT_ERROR_BEHAVIOUR);
                    if (parameter != null && parameter is IEnumerationDataElement && _cmbNMTErrorBehaviour.SelectedItem != null)
                    {
                        IEnumerationDataElement enu = parameter as IEnumerationDataElement;
                        parameter.Value = enu.GetValueForEnumeration(_cmbNMTErrorBehaviour.SelectedItem as IEnumerationValue);
                    }
                }
            }
        }
    }
}
