/*
 * Shows and edits the host parameters of one EtherCAT master connector in a Windows Forms page.
 * These cover the primary and redundant adapter MAC addresses, the process image addresses, the
 * autoconfig bit, the cycle time, the sync offset, sync window monitoring and several option
 * flags. Reload copies each parameter from the connector into the controls while _bReloadActive is
 * set, so the control handlers return early instead of writing back. Outside Reload, each handler
 * writes the user's edit straight into the connector it fetches for modification. A cycle time
 * change is held back until Save, which pushes it to every slave below the master in one undoable
 * step. While online, watches on two driver variables fill the diagnosis panel with the last
 * message and the bus load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Ethercat.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;
using VarRefState = PELTELOR.ElreVia.Core.Online.VarRefState;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Page for a single connector: ConnectorEditorFrame, ConnectorId and Editor must all be set
	/// before Reload runs, because Reload and every handler reach the connector and editor through
	/// them.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core_EtherCAT_Configuration_Editor.chm::/Master.htm")]
	public class EthercatMasterEditorPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		#region Private Fields

		/// <summary>
		/// Frame that hands out the connector; the page also subscribes to its ParameterChanged
		/// event through the ConnectorEditorFrame setter.
		/// </summary>
		private IConnectorEditorFrame _ParentFrame = null;
		/// <summary>
		/// Mirrors bit 0 of the ETC_AUTOCONFIG parameter; while true, updateAutoconfig hides and
		/// disables the process image address controls.
		/// </summary>
		private bool bAutoconfig = false;
		/// <summary>
		/// Id passed to every GetConnector call; it is the only link between the page and its
		/// connector.
		/// </summary>
		private int _ConnectorId = 0;
		private System.Windows.Forms.TextBox _DeviceDest;
		private System.Windows.Forms.TextBox _DeviceSource;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox _checkBroadcast;
		private System.Windows.Forms.Button _btnBrowse;
		private PELTELOR.ElreVia.Ethercat.Controls.NumericalHexControl _OutAdress;
		private System.Windows.Forms.Label label6;
		private PELTELOR.ElreVia.Ethercat.Controls.NumericalHexControl _InAdress;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox _checkAutoconfig;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.TextBox _tbLastMessage;
		private System.Windows.Forms.Label label11;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox _grpOptions;
		private System.Windows.Forms.CheckBox _ckbUseLRW;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.RadioButton _rbSelectByName;
		private System.Windows.Forms.RadioButton _rbSelectByMac;
		private System.Windows.Forms.TextBox _tbNetworkName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox _ckbTaskMessage;
		private System.Windows.Forms.CheckBox _ckbAutoRestart;
		private System.Windows.Forms.Label _lblPercent;
		private System.Windows.Forms.Label _lblSyncOffset;
		private System.Windows.Forms.NumericUpDown _numSyncOffset;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.RadioButton _rbRedundancySelectByName;
		private System.Windows.Forms.RadioButton _rbRedundancySelectByMac;
		private System.Windows.Forms.TextBox _tbRedundancyNetworkName;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button _btnRedundancyBrowse;
		private System.Windows.Forms.CheckBox _RedundancycheckBroadcast;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox _RedundancyDeviceSource;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.TextBox _RedundancyDeviceDest;
		private System.Windows.Forms.CheckBox _ckbEnableRedundancy;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel _panelAddresses;
		private System.Windows.Forms.Panel _panelDiagnosis;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.Panel _panelRedundancy;
		private System.Windows.Forms.Panel _panelMacAddress;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label _lblSyncMonitoring;
		private System.Windows.Forms.Label _lblSyncMonitoringus;
		private System.Windows.Forms.NumericUpDown _numSyncMonitoring;
		private System.Windows.Forms.CheckBox _ckbSyncMonitoring;
		private VerticalProgressBar _progressBusLoad;
		private System.Windows.Forms.Label _lblBusLoad;
		private System.Windows.Forms.Label _lblPercentage;
		private System.Windows.Forms.TextBox _tbBusLoad;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Owning editor; Reload reads its IsOnline and CreateWatchParameter calls its GetHost, so
		/// it must be set before either runs.
		/// </summary>
		private EthercatMasterConnectorEditor _editor;
		/// <summary>
		/// Re-entrancy guard: while true, handlers skip writing to the connector, so values set by
		/// code are not stored back as user edits.
		/// </summary>
		private bool _bReloadActive = false;
		/// <summary>
		/// One online watch per _varname entry, indexed the same way; slot 0 stays null because
		/// every fill loop starts at index 1.
		/// </summary>
		private IOnlineVarRef[] _ovr = null;
		/// <summary>
		/// Becomes _varname.Length in PrepareWatchParameter; until then it is 0, and OnOvrChanged
		/// matches nothing.
		/// </summary>
		private int _numVars = 0;
		/// <summary>
		/// Set by the address and LRW handlers; Save clears it and recalculates the manual
		/// configuration only while autoconfig is off, so it stays set otherwise.
		/// </summary>
		private bool _bAddressChange = false;
		/// <summary>
		/// Set by the frame's ParameterChanged event and consumed by the Paint handler, which turns
		/// outside changes into one deferred Reload.
		/// </summary>
		private bool _bReload = false;
		/// <summary>
		/// Marks an edited cycle time; UpdateSlaveData checks and clears it so slaves are updated
		/// only once per change.
		/// </summary>
		private bool _bCycleTimeChange = false;
		/// <summary>
		/// Found by ETCHelper during Reload; when false, the cycle time is kept to whole
		/// milliseconds (multiples of 1000 microseconds).
		/// </summary>
		private bool _bSupportsMicroSecond = true;
		/// <summary>
		/// Suffixes joined to the driver root path: index 1 yields a string shown as last message,
		/// index 2 an int turned into bus load; index 0 is never watched.
		/// </summary>
		private string[] _varname = new string[] { "", "m_sLastMessage", "m_diBytesSent" };

		#endregion Private Fields

		/// <summary>
		/// Reads or writes the autoconfig flag only; setting it does not update the checkbox or the
		/// address panel.
		/// </summary>
		public bool bExpertstate
		{
			get { return bAutoconfig; }
			set { bAutoconfig = value; }
		}

		#region Constructor

		public EthercatMasterEditorPage()
		{
			InitializeComponent();
		}

		#endregion Constructor

		#region IEditorPage Members

		public Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion IEditorPage Members

		#region Windows Form Designer Code

		/// <summary>
		/// Designer layout: the MAC radio buttons for both adapters start checked, and both address
		/// controls start in hexadecimal display; positions and texts come from the resource file.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthercatMasterEditorPage));
			this._DeviceDest = new System.Windows.Forms.TextBox();
			this._DeviceSource = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this._checkBroadcast = new System.Windows.Forms.CheckBox();
			this._btnBrowse = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this._checkAutoconfig = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._ckbEnableRedundancy = new System.Windows.Forms.CheckBox();
			this._rbSelectByName = new System.Windows.Forms.RadioButton();
			this._rbSelectByMac = new System.Windows.Forms.RadioButton();
			this._tbNetworkName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this._OutAdress = new PELTELOR.ElreVia.Ethercat.Controls.NumericalHexControl();
			this._InAdress = new PELTELOR.ElreVia.Ethercat.Controls.NumericalHexControl();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this._tbLastMessage = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this._ckbSyncMonitoring = new System.Windows.Forms.CheckBox();
			this._lblSyncMonitoring = new System.Windows.Forms.Label();
			this._lblSyncMonitoringus = new System.Windows.Forms.Label();
			this._numSyncMonitoring = new System.Windows.Forms.NumericUpDown();
			this._lblPercent = new System.Windows.Forms.Label();
			this._lblSyncOffset = new System.Windows.Forms.Label();
			this._numSyncOffset = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this._grpOptions = new System.Windows.Forms.GroupBox();
			this._ckbAutoRestart = new System.Windows.Forms.CheckBox();
			this._ckbTaskMessage = new System.Windows.Forms.CheckBox();
			this._ckbUseLRW = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this._rbRedundancySelectByName = new System.Windows.Forms.RadioButton();
			this._rbRedundancySelectByMac = new System.Windows.Forms.RadioButton();
			this._tbRedundancyNetworkName = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this._btnRedundancyBrowse = new System.Windows.Forms.Button();
			this._RedundancycheckBroadcast = new System.Windows.Forms.CheckBox();
			this.label9 = new System.Windows.Forms.Label();
			this._RedundancyDeviceSource = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this._RedundancyDeviceDest = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this._panelAddresses = new System.Windows.Forms.Panel();
			this._panelDiagnosis = new System.Windows.Forms.Panel();
			this._lblPercentage = new System.Windows.Forms.Label();
			this._tbBusLoad = new System.Windows.Forms.TextBox();
			this._progressBusLoad = new PELTELOR.ElreVia.Ethercat.VerticalProgressBar();
			this._lblBusLoad = new System.Windows.Forms.Label();
			this.panel7 = new System.Windows.Forms.Panel();
			this._panelRedundancy = new System.Windows.Forms.Panel();
			this._panelMacAddress = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._OutAdress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._InAdress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._numSyncMonitoring)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numSyncOffset)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this._grpOptions.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.panel1.SuspendLayout();
			this._panelAddresses.SuspendLayout();
			this._panelDiagnosis.SuspendLayout();
			this.panel7.SuspendLayout();
			this._panelRedundancy.SuspendLayout();
			this._panelMacAddress.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// _DeviceDest
			// 
			resources.ApplyResources(this._DeviceDest, "_DeviceDest");
			this._DeviceDest.Name = "_DeviceDest";
			this._DeviceDest.TextChanged += new System.EventHandler(this._DeviceDest_TextChanged);
			// 
			// _DeviceSource
			// 
			resources.ApplyResources(this._DeviceSource, "_DeviceSource");
			this._DeviceSource.Name = "_DeviceSource";
			this._DeviceSource.TextChanged += new System.EventHandler(this._DeviceSource_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _checkBroadcast
			// 
			resources.ApplyResources(this._checkBroadcast, "_checkBroadcast");
			this._checkBroadcast.Name = "_checkBroadcast";
			this._checkBroadcast.CheckedChanged += new System.EventHandler(this._checkBroadcast_CheckedChanged);
			// 
			// _btnBrowse
			// 
			resources.ApplyResources(this._btnBrowse, "_btnBrowse");
			this._btnBrowse.Name = "_btnBrowse";
			this._btnBrowse.Click += new System.EventHandler(this._btnBrowse_Click);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// _checkAutoconfig
			// 
			resources.ApplyResources(this._checkAutoconfig, "_checkAutoconfig");
			this._checkAutoconfig.Name = "_checkAutoconfig";
			this._checkAutoconfig.CheckedChanged += new System.EventHandler(this._checkAutoconfig_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._ckbEnableRedundancy);
			this.groupBox1.Controls.Add(this._rbSelectByName);
			this.groupBox1.Controls.Add(this._rbSelectByMac);
			this.groupBox1.Controls.Add(this._tbNetworkName);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this._btnBrowse);
			this.groupBox1.Controls.Add(this._checkBroadcast);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this._DeviceSource);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this._DeviceDest);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _ckbEnableRedundancy
			// 
			resources.ApplyResources(this._ckbEnableRedundancy, "_ckbEnableRedundancy");
			this._ckbEnableRedundancy.Name = "_ckbEnableRedundancy";
			this._ckbEnableRedundancy.UseVisualStyleBackColor = true;
			this._ckbEnableRedundancy.CheckedChanged += new System.EventHandler(this._ckbEnableRedundancy_CheckedChanged);
			// 
			// _rbSelectByName
			// 
			resources.ApplyResources(this._rbSelectByName, "_rbSelectByName");
			this._rbSelectByName.Name = "_rbSelectByName";
			this._rbSelectByName.UseVisualStyleBackColor = true;
			this._rbSelectByName.CheckedChanged += new System.EventHandler(this._rbSelectByName_CheckedChanged);
			// 
			// _rbSelectByMac
			// 
			resources.ApplyResources(this._rbSelectByMac, "_rbSelectByMac");
			this._rbSelectByMac.Checked = true;
			this._rbSelectByMac.Name = "_rbSelectByMac";
			this._rbSelectByMac.TabStop = true;
			this._rbSelectByMac.UseVisualStyleBackColor = true;
			this._rbSelectByMac.CheckedChanged += new System.EventHandler(this._rbSelectByMac_CheckedChanged);
			// 
			// _tbNetworkName
			// 
			resources.ApplyResources(this._tbNetworkName, "_tbNetworkName");
			this._tbNetworkName.Name = "_tbNetworkName";
			this._tbNetworkName.TextChanged += new System.EventHandler(this._tbNetworkName_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this._OutAdress);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this._InAdress);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// _OutAdress
			// 
			this._OutAdress.Hexadecimal = true;
			resources.ApplyResources(this._OutAdress, "_OutAdress");
			this._OutAdress.Name = "_OutAdress";
			this._OutAdress.TextChanged += new System.EventHandler(this._OutAdress_TextChanged);
			// 
			// _InAdress
			// 
			this._InAdress.Hexadecimal = true;
			resources.ApplyResources(this._InAdress, "_InAdress");
			this._InAdress.Name = "_InAdress";
			this._InAdress.TextChanged += new System.EventHandler(this._InAdress_TextChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// _tbLastMessage
			// 
			resources.ApplyResources(this._tbLastMessage, "_tbLastMessage");
			this._tbLastMessage.Name = "_tbLastMessage";
			this._tbLastMessage.ReadOnly = true;
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::PELTELOR.ElreVia.Ethercat.Strings.logo;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this._ckbSyncMonitoring);
			this.groupBox3.Controls.Add(this._lblSyncMonitoring);
			this.groupBox3.Controls.Add(this._lblSyncMonitoringus);
			this.groupBox3.Controls.Add(this._numSyncMonitoring);
			this.groupBox3.Controls.Add(this._lblPercent);
			this.groupBox3.Controls.Add(this._lblSyncOffset);
			this.groupBox3.Controls.Add(this._numSyncOffset);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.numericUpDown1);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// _ckbSyncMonitoring
			// 
			resources.ApplyResources(this._ckbSyncMonitoring, "_ckbSyncMonitoring");
			this._ckbSyncMonitoring.Name = "_ckbSyncMonitoring";
			this._ckbSyncMonitoring.UseVisualStyleBackColor = true;
			this._ckbSyncMonitoring.CheckedChanged += new System.EventHandler(this._ckbSyncMonitoring_CheckedChanged);
			// 
			// _lblSyncMonitoring
			// 
			resources.ApplyResources(this._lblSyncMonitoring, "_lblSyncMonitoring");
			this._lblSyncMonitoring.Name = "_lblSyncMonitoring";
			// 
			// _lblSyncMonitoringus
			// 
			resources.ApplyResources(this._lblSyncMonitoringus, "_lblSyncMonitoringus");
			this._lblSyncMonitoringus.Name = "_lblSyncMonitoringus";
			// 
			// _numSyncMonitoring
			// 
			resources.ApplyResources(this._numSyncMonitoring, "_numSyncMonitoring");
			this._numSyncMonitoring.Name = "_numSyncMonitoring";
			this._numSyncMonitoring.ValueChanged += new System.EventHandler(this._numSyncMonitoring_ValueChanged);
			// 
			// _lblPercent
			// 
			resources.ApplyResources(this._lblPercent, "_lblPercent");
			this._lblPercent.Name = "_lblPercent";
			// 
			// _lblSyncOffset
			// 
			resources.ApplyResources(this._lblSyncOffset, "_lblSyncOffset");
			this._lblSyncOffset.Name = "_lblSyncOffset";
			// 
			// _numSyncOffset
			// 
			resources.ApplyResources(this._numSyncOffset, "_numSyncOffset");
			this._numSyncOffset.Name = "_numSyncOffset";
			this._numSyncOffset.ValueChanged += new System.EventHandler(this._numSyncOffset_ValueChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// numericUpDown1
			// 
			resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);
			// 
			// _grpOptions
			// 
			this._grpOptions.Controls.Add(this._ckbAutoRestart);
			this._grpOptions.Controls.Add(this._ckbTaskMessage);
			this._grpOptions.Controls.Add(this._ckbUseLRW);
			resources.ApplyResources(this._grpOptions, "_grpOptions");
			this._grpOptions.Name = "_grpOptions";
			this._grpOptions.TabStop = false;
			// 
			// _ckbAutoRestart
			// 
			resources.ApplyResources(this._ckbAutoRestart, "_ckbAutoRestart");
			this._ckbAutoRestart.Name = "_ckbAutoRestart";
			this._ckbAutoRestart.UseVisualStyleBackColor = true;
			this._ckbAutoRestart.CheckedChanged += new System.EventHandler(this._ckbAutoRestart_CheckedChanged);
			// 
			// _ckbTaskMessage
			// 
			resources.ApplyResources(this._ckbTaskMessage, "_ckbTaskMessage");
			this._ckbTaskMessage.Name = "_ckbTaskMessage";
			this._ckbTaskMessage.UseVisualStyleBackColor = true;
			this._ckbTaskMessage.CheckedChanged += new System.EventHandler(this._ckbTaskMessage_CheckedChanged);
			// 
			// _ckbUseLRW
			// 
			resources.ApplyResources(this._ckbUseLRW, "_ckbUseLRW");
			this._ckbUseLRW.Name = "_ckbUseLRW";
			this._ckbUseLRW.UseVisualStyleBackColor = true;
			this._ckbUseLRW.CheckedChanged += new System.EventHandler(this._ckbUseLRW_CheckedChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this._rbRedundancySelectByName);
			this.groupBox4.Controls.Add(this._rbRedundancySelectByMac);
			this.groupBox4.Controls.Add(this._tbRedundancyNetworkName);
			this.groupBox4.Controls.Add(this.label8);
			this.groupBox4.Controls.Add(this._btnRedundancyBrowse);
			this.groupBox4.Controls.Add(this._RedundancycheckBroadcast);
			this.groupBox4.Controls.Add(this.label9);
			this.groupBox4.Controls.Add(this._RedundancyDeviceSource);
			this.groupBox4.Controls.Add(this.label10);
			this.groupBox4.Controls.Add(this._RedundancyDeviceDest);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// _rbRedundancySelectByName
			// 
			resources.ApplyResources(this._rbRedundancySelectByName, "_rbRedundancySelectByName");
			this._rbRedundancySelectByName.Name = "_rbRedundancySelectByName";
			this._rbRedundancySelectByName.UseVisualStyleBackColor = true;
			this._rbRedundancySelectByName.CheckedChanged += new System.EventHandler(this._rbRedundancySelectByName_CheckedChanged);
			// 
			// _rbRedundancySelectByMac
			// 
			resources.ApplyResources(this._rbRedundancySelectByMac, "_rbRedundancySelectByMac");
			this._rbRedundancySelectByMac.Checked = true;
			this._rbRedundancySelectByMac.Name = "_rbRedundancySelectByMac";
			this._rbRedundancySelectByMac.TabStop = true;
			this._rbRedundancySelectByMac.UseVisualStyleBackColor = true;
			this._rbRedundancySelectByMac.CheckedChanged += new System.EventHandler(this._rbRedundancySelectByMac_CheckedChanged);
			// 
			// _tbRedundancyNetworkName
			// 
			resources.ApplyResources(this._tbRedundancyNetworkName, "_tbRedundancyNetworkName");
			this._tbRedundancyNetworkName.Name = "_tbRedundancyNetworkName";
			this._tbRedundancyNetworkName.TextChanged += new System.EventHandler(this._tbRedundancyNetworkName_TextChanged);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// _btnRedundancyBrowse
			// 
			resources.ApplyResources(this._btnRedundancyBrowse, "_btnRedundancyBrowse");
			this._btnRedundancyBrowse.Name = "_btnRedundancyBrowse";
			this._btnRedundancyBrowse.Click += new System.EventHandler(this._btnRedundancyBrowse_Click);
			// 
			// _RedundancycheckBroadcast
			// 
			resources.ApplyResources(this._RedundancycheckBroadcast, "_RedundancycheckBroadcast");
			this._RedundancycheckBroadcast.Name = "_RedundancycheckBroadcast";
			this._RedundancycheckBroadcast.CheckedChanged += new System.EventHandler(this._RedundancycheckBroadcast_CheckedChanged);
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// _RedundancyDeviceSource
			// 
			resources.ApplyResources(this._RedundancyDeviceSource, "_RedundancyDeviceSource");
			this._RedundancyDeviceSource.Name = "_RedundancyDeviceSource";
			this._RedundancyDeviceSource.TextChanged += new System.EventHandler(this._RedundancyDeviceSource_TextChanged);
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// _RedundancyDeviceDest
			// 
			resources.ApplyResources(this._RedundancyDeviceDest, "_RedundancyDeviceDest");
			this._RedundancyDeviceDest.Name = "_RedundancyDeviceDest";
			this._RedundancyDeviceDest.TextChanged += new System.EventHandler(this._RedundancyDeviceDest_TextChanged);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this._panelAddresses);
			this.panel1.Controls.Add(this._panelDiagnosis);
			this.panel1.Controls.Add(this.panel7);
			this.panel1.Controls.Add(this._panelRedundancy);
			this.panel1.Controls.Add(this._panelMacAddress);
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Name = "panel1";
			// 
			// _panelAddresses
			// 
			this._panelAddresses.Controls.Add(this.groupBox2);
			resources.ApplyResources(this._panelAddresses, "_panelAddresses");
			this._panelAddresses.Name = "_panelAddresses";
			// 
			// _panelDiagnosis
			// 
			this._panelDiagnosis.Controls.Add(this._lblPercentage);
			this._panelDiagnosis.Controls.Add(this._tbBusLoad);
			this._panelDiagnosis.Controls.Add(this._progressBusLoad);
			this._panelDiagnosis.Controls.Add(this._lblBusLoad);
			this._panelDiagnosis.Controls.Add(this._tbLastMessage);
			this._panelDiagnosis.Controls.Add(this.label11);
			resources.ApplyResources(this._panelDiagnosis, "_panelDiagnosis");
			this._panelDiagnosis.Name = "_panelDiagnosis";
			// 
			// _lblPercentage
			// 
			resources.ApplyResources(this._lblPercentage, "_lblPercentage");
			this._lblPercentage.Name = "_lblPercentage";
			// 
			// _tbBusLoad
			// 
			resources.ApplyResources(this._tbBusLoad, "_tbBusLoad");
			this._tbBusLoad.Name = "_tbBusLoad";
			this._tbBusLoad.ReadOnly = true;
			// 
			// _progressBusLoad
			// 
			resources.ApplyResources(this._progressBusLoad, "_progressBusLoad");
			this._progressBusLoad.Name = "_progressBusLoad";
			this._progressBusLoad.Step = 1;
			this._progressBusLoad.Style = ProgressBarStyle.Continuous;
			// 
			// _lblBusLoad
			// 
			resources.ApplyResources(this._lblBusLoad, "_lblBusLoad");
			this._lblBusLoad.Name = "_lblBusLoad";
			// 
			// panel7
			// 
			this.panel7.Controls.Add(this._grpOptions);
			this.panel7.Controls.Add(this.groupBox3);
			resources.ApplyResources(this.panel7, "panel7");
			this.panel7.Name = "panel7";
			// 
			// _panelRedundancy
			// 
			this._panelRedundancy.Controls.Add(this.groupBox4);
			resources.ApplyResources(this._panelRedundancy, "_panelRedundancy");
			this._panelRedundancy.Name = "_panelRedundancy";
			// 
			// _panelMacAddress
			// 
			this._panelMacAddress.Controls.Add(this.groupBox1);
			resources.ApplyResources(this._panelMacAddress, "_panelMacAddress");
			this._panelMacAddress.Name = "_panelMacAddress";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this._checkAutoconfig);
			this.panel3.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// EthercatMasterEditorPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Name = "EthercatMasterEditorPage";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.EthercatMasterEditorPage_Paint);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._OutAdress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._InAdress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._numSyncMonitoring)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numSyncOffset)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this._grpOptions.ResumeLayout(false);
			this._grpOptions.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.panel1.ResumeLayout(false);
			this._panelAddresses.ResumeLayout(false);
			this._panelDiagnosis.ResumeLayout(false);
			this._panelDiagnosis.PerformLayout();
			this.panel7.ResumeLayout(false);
			this._panelRedundancy.ResumeLayout(false);
			this._panelMacAddress.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region IEditorPageAppearance Members

		/// <summary>
		/// No icon is supplied for this page.
		/// </summary>
		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.EtherCATMasterPageName; }
		}

		#endregion IEditorPageAppearance Members

		/// <summary>
		/// Set by the owner before Reload; see _editor for what depends on it.
		/// </summary>
		internal EthercatMasterConnectorEditor Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		/// <summary>
		/// Fills every control from the connector's host parameters. Parameters that are missing
		/// disable or hide their controls, so parameter sets without them still load. Reload ends
		/// by rebuilding the online watches and setting panel visibility. It does not commit
		/// anything itself.
		/// </summary>
		public void Reload()
		{
			// Ranges are set before any Value is assigned; 4294967295 is the largest uint, so
			// stored addresses up to that load without an out-of-range exception.
			this._InAdress.Minimum = 0;
			this._InAdress.Maximum = 4294967295L;
			this._OutAdress.Minimum = 0;
			this._OutAdress.Maximum = 4294967295L;
			// From here until the guard is cleared, handlers fired by assigning control values
			// skip their write-back to the connector.
			this._bReloadActive = true;
			SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
			SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);
			// Converter that turns the stored process image address text into an integer.
			IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			SuspendLayout();
			// Read before the cycle time range is set further down, since that range depends on
			// it.
			this._bSupportsMicroSecond = ETCHelper.SupportsMicroSeconds(_ParentFrame.GetAssociatedDeviceObject(false));

			TypeClass retTypeClass = default(TypeClass);
			object retObject = null;
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, false);
			// Without a connector, layout resumes and the guard is cleared so the page stays
			// usable; all controls keep their current values.
			if (conn == null)
			{
				ResumeLayout();
				this._bReloadActive = false;
				return;
			}
			// Always enabled here; only the destination text box is locked when broadcast is
			// stored.
			_checkBroadcast.Enabled = true;

			try
			{
				// All four MAC parameters must be present, or the whole MAC panel is hidden; any
				// exception in this block is swallowed and loading continues with the next
				// parameter.
				if (conn.HostParameterSet.Contains(ETCConstants.ETC_MACADR1) && conn.HostParameterSet.Contains(ETCConstants.ETC_MACADR2) && conn.HostParameterSet.Contains(ETCConstants.ETC_MACADRDEST1) && conn.HostParameterSet.Contains(ETCConstants.ETC_MACADRDEST2))
				{
					MacAddress _AdPcMa = new MacAddress();
					MacAddress _AdSlMa = new MacAddress();
					// Each parameter holds one half of a MAC as a decimal uint; text that does not
					// parse yields 0 for that half.
					string s = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR1)).Value;
					if (s.Length != 0)
					{
						uint ui;
						uint.TryParse(s, out ui);
						_AdPcMa.FirstDWord = ui;
					}
					s = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR2)).Value;
					if (s.Length != 0)
					{
						uint ui;
						uint.TryParse(s, out ui);
						_AdPcMa.SecondDWord = ui;
					}

					s = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST1)).Value;
					if (s.Length != 0)
					{
						uint ui;
						uint.TryParse(s, out ui);
						_AdSlMa.FirstDWord = ui;
					}
					s = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST2)).Value;
					if (s.Length != 0)
					{
						uint ui;
						uint.TryParse(s, out ui);
						_AdSlMa.SecondDWord = ui;
					}
					// Only valid addresses are shown; an invalid one leaves the text box as it
					// was.
					if (_AdPcMa.IsValid)
					{
						_DeviceSource.Text = _AdPcMa.GetDashedMacAddress();
					}
					if (_AdSlMa.IsValid)
					{
						_DeviceDest.Text = _AdSlMa.GetDashedMacAddress();
						// A destination of all FF bytes is treated as broadcast: the box is
						// checked and the text locked. The broadcast handler returns early here
						// because of the guard.
						if (_AdSlMa.GetMacAddress().CompareTo("FFFFFFFFFFFF") == 0)
						{
							_checkBroadcast.Checked = true;
							_DeviceDest.Enabled = false;
						}
						else
						{
							_DeviceDest.Enabled = true;
						}
					}
				}
				else
				{
					_panelMacAddress.Visible = false;
				}
			}
			catch
			{
			}

			// The LRW box follows the stored value.
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USELRW))
			{
				// The value is stored as "True" or "False" by the LRW handler; text that does not
				// parse reads as false.
				_ckbUseLRW.Enabled = true;
				String value = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USELRW)).Value;
				bool val;
				bool.TryParse(value, out val);
				_ckbUseLRW.Checked = val;
			}
			else
			{
				_ckbUseLRW.Enabled = false; // disable for old versions
			}
			// Read without a Contains check; the IEC converter parses the text into retObject.
			string st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEINADR)).Value;
			if (st.Length != 0)
			{
				try
				{
					converterFromIEC.GetInteger(st, ref retObject, ref retTypeClass);
					// A value that is no unsigned number throws here. The catch then leaves the
					// control at its previous value, as it does for values outside Minimum..Maximum.
					ulong lVal = Convert.ToUInt64(retObject);
					this._InAdress.Value = lVal;
				}
				catch
				{
				}
			}
			// Same parsing as the input address; a failure leaves the output control at its
			// previous value.
			st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEOUTADR)).Value;
			if (st.Length != 0)
			{
				try
				{
					converterFromIEC.GetInteger(st, ref retObject, ref retTypeClass);
					ulong lVal = Convert.ToUInt64(retObject);
					this._OutAdress.Value = lVal;
				}
				catch { }
			}
			st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG)).Value;
			if (st.Length != 0)
			{
				_checkAutoconfig.Checked = true;
			}
			// This overrides the checkbox state set just above: only bit 0 counts, so "3" checks
			// the box, "2" leaves it unchecked, and a non-number parses as 0 and unchecks it.
			int val2;
			Int32.TryParse(st, out val2);
			this._checkAutoconfig.Checked = this.bAutoconfig = ((val2 & 1) != 0);
			// Hides the address panel now if autoconfig is on, before the later steps change
			// layout.
			updateAutoconfig();

			// Range is 0 to 1,000,000 microseconds; the minimum and step are then raised to 100 or
			// to 1000 depending on microsecond support.
			this.numericUpDown1.Minimum = 0;
			this.numericUpDown1.Maximum = 1000000; //microseconds
			if (_bSupportsMicroSecond)
			{
				this.numericUpDown1.Minimum = 100; //microseconds
				this.numericUpDown1.Increment = 100;
			}
			else
			{
				this.numericUpDown1.Minimum = 1000; //microseconds
				this.numericUpDown1.Increment = 1000;
			}
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_CYCLETIME))
			{
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME)).Value;
				if (st.Length != 0)
				{
					long val;
					Int64.TryParse(st, out val);
					if (!_bSupportsMicroSecond)
					{
						// Without microsecond support the stored value is truncated to whole
						// milliseconds, so 2500 becomes 2000.
						val = (val / 1000) * 1000;
					}
					try
					{
						// An assignment outside Minimum..Maximum throws and is ignored. For
						// example, 50 with microsecond support is below 100, so the control keeps
						// its previous value.
						numericUpDown1.Value = (decimal) val;
					}
					catch { }
				}
			}
			// "True" selects by name, and anything else, including text that does not parse,
			// selects by MAC. A missing parameter disables both radios and the name box.
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME))
			{
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					bool val;
					Boolean.TryParse(st, out val);
					_rbSelectByMac.Checked = !val;
					_rbSelectByName.Checked = val;
				}
			}
			else
			{
				_tbNetworkName.Enabled = false;
				_rbSelectByMac.Enabled = false;
				_rbSelectByName.Enabled = false;
			}
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_NETWORKNAME))
			{
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_NETWORKNAME)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					// The name is stored wrapped in single quotes by the name handler; all quotes
					// are stripped for display.
					_tbNetworkName.Text = st.Replace("'", "");
				}
			}
			// A missing parameter only disables the checkbox; its visibility is set at the end
			// from EtherCATAdaption.
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE))
			{
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					bool val;
					Boolean.TryParse(st, out val);
					_ckbTaskMessage.Checked = val;
				}
			}
			else
			{
				_ckbTaskMessage.Enabled = false;
			}
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SLAVEAUTORESTART))
			{
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SLAVEAUTORESTART)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					bool val;
					Boolean.TryParse(st, out val);
					_ckbAutoRestart.Checked = val;
				}
			}
			else
			{
				_ckbAutoRestart.Enabled = false;
			}
			// Offset range is -50 to 50 in steps of 10; a missing parameter hides the control and
			// both labels.
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SYNCOFFSET))
			{
				_numSyncOffset.Minimum = -50;
				_numSyncOffset.Maximum = 50;
				_numSyncOffset.Increment = 10;
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCOFFSET)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					sbyte val;
					SByte.TryParse(st, out val);
					// Values outside -50..50 keep the previous control value. Text that fails the
					// sbyte parse becomes 0 and is shown as 0, so "200" displays 0 while "70" is
					// skipped.
					if ((val >= -50) && (val <= 50))
					{
						_numSyncOffset.Value = val;
					}
				}
			}
			else
			{
				_numSyncOffset.Visible = false;
				_lblPercent.Visible = false;
				_lblSyncOffset.Visible = false;
			}
			// The redundancy checkbox exists only if the parameter exists, and the panel first
			// follows its checked state; the steps below may still hide the panel.
			_ckbEnableRedundancy.Visible = conn.HostParameterSet.Contains(ETCConstants.ETC_ENABLESECONDADAPTER);
			if (_ckbEnableRedundancy.Visible)
			{
				bool bEnable = false;
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLESECONDADAPTER)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					bool.TryParse(st, out bEnable);
				}
				_ckbEnableRedundancy.Checked = bEnable;
				_panelRedundancy.Visible = _ckbEnableRedundancy.Checked;

				try
				{
					// Unlike the primary adapter, the second adapter's MACs are stored as 6-byte
					// array strings converted by PrmDataUtil.
					if (conn.HostParameterSet.Contains(ETCConstants.ETC_SECONDMACADR) && conn.HostParameterSet.Contains(ETCConstants.ETC_SECONDMACADRDEST))
					{
						MacAddress _AdPcMa = new MacAddress();
						MacAddress _AdSlMa = new MacAddress();
						st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_SECONDMACADR)).Value;
						if (!String.IsNullOrEmpty(st))
						{
							_AdPcMa.SetMacAddress(PrmDataUtil.ConvertStringToArray(st, 6u));
						}
						st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_SECONDMACADRDEST)).Value;
						if (!String.IsNullOrEmpty(st))
						{
							_AdSlMa.SetMacAddress(PrmDataUtil.ConvertStringToArray(st, 6u));
						}
						if (_AdPcMa.IsValid)
						{
							_RedundancyDeviceSource.Text = _AdPcMa.GetDashedMacAddress();
						}
						if (_AdSlMa.IsValid)
						{
							_RedundancyDeviceDest.Text = _AdSlMa.GetDashedMacAddress();
							if (_AdSlMa.GetMacAddress().CompareTo("FFFFFFFFFFFF") == 0)
							{
								_RedundancycheckBroadcast.Checked = true;
								_RedundancyDeviceDest.Enabled = false;
							}
							else
							{
								_RedundancyDeviceDest.Enabled = true;
							}
						}
					}
					else
					{
						// Without both second-adapter MAC parameters, the panel is hidden even
						// when redundancy is checked.
						_panelRedundancy.Visible = false;
					}
				}
				catch
				{
				}

				// Second-adapter selection mode is handled like the primary one, with quotes
				// stripped from the name the same way.
				if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME))
				{
					st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME)).Value;
					if (!String.IsNullOrEmpty(st))
					{
						bool val;
						Boolean.TryParse(st, out val);
						_rbRedundancySelectByMac.Checked = !val;
						_rbRedundancySelectByName.Checked = val;
					}
				}
				else
				{
					_tbRedundancyNetworkName.Enabled = false;
					_rbRedundancySelectByMac.Enabled = false;
					_rbRedundancySelectByName.Enabled = false;
				}
				if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SECONDNETWORKNAME))
				{
					st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SECONDNETWORKNAME)).Value;
					if (!String.IsNullOrEmpty(st))
					{
						_tbRedundancyNetworkName.Text = st.Replace("'", "");
					}
				}
			}
			else
			{
				_panelRedundancy.Visible = false;
			}
			if (conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING))
			{
				this._numSyncMonitoring.Minimum = 1;
				this._numSyncMonitoring.Maximum = 32768;
				this._numSyncMonitoring.Increment = 10;
				st = ((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING)).Value;
				if (!String.IsNullOrEmpty(st))
				{
					uint val;
					UInt32.TryParse(st, out val);
					if (val > 0)
					{
						// The stored value is in microseconds. The shown value is val / 1000 in
						// integer division, so 1000 shows 1 and 2500 shows 2.
						// It is then clamped to 1..32768. Checked is set before Value because the
						// checkbox handler resets Value to Minimum when Checked changes.
						_ckbSyncMonitoring.Checked = true;
						// us -> ms
						val = (val / 1000);
						if (val > _numSyncMonitoring.Maximum)
						{
							_numSyncMonitoring.Value = _numSyncMonitoring.Maximum;
						}
						else if (val < _numSyncMonitoring.Minimum)
						{
							_numSyncMonitoring.Value = _numSyncMonitoring.Minimum;
						}
						else
						{
							_numSyncMonitoring.Value = val;
						}
					}
					else
					{
						// A stored 0, or text that does not parse, unchecks monitoring. The
						// checkbox handler still runs past its guard and blanks the text, then the
						// control is disabled and reset to Minimum.
						_ckbSyncMonitoring.Checked = false;
						_numSyncMonitoring.Enabled = false;
						_numSyncMonitoring.Value = _numSyncMonitoring.Minimum;
					}
				}
			}
			else
			{
				// Without the parameter, the monitoring checkbox, both labels and the numeric
				// field are all hidden.
				_ckbSyncMonitoring.Visible = false;
				_lblSyncMonitoring.Visible = false;
				_lblSyncMonitoringus.Visible = false;
				_numSyncMonitoring.Visible = false;
			}
			// The guard is cleared before the watches are prepared, so changes after this point
			// behave like user edits.
			ResumeLayout();
			this._bReloadActive = false;

			// Rebuilt on every reload so the watches follow the current driver instance path.
			PrepareWatchParameter();

			// Starts from the editor's online state; login and logout events switch the panel
			// later.
			_panelDiagnosis.Visible = _editor.IsOnline;

			// Visibility comes from EtherCATAdaption, independent of whether the parameter exists,
			// which only decides whether the box is enabled.
			_ckbAutoRestart.Visible = EtherCATAdaption.AutoRestartSlavesVisible;
			_ckbTaskMessage.Visible = EtherCATAdaption.MessagePerTaskVisible;
		}

		#region IEditorPage implementations

		/// <summary>
		/// Attaching a frame subscribes _ehParameterChanged; the frame must implement
		/// IParameterSetEditorFrame or the cast throws.
		/// </summary>
		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get
			{
				return _ParentFrame;
			}
			set
			{
				// Assigning null unsubscribes from the current frame and returns, so _ParentFrame
				// still refers to that frame afterwards.
				if (value == null && _ParentFrame != null)
				{
					((IParameterSetEditorFrame)_ParentFrame).ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
					return;
				}
				_ParentFrame = value;
				((IParameterSetEditorFrame)this._ParentFrame).ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);

			}
		}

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
		/// Builds the root path from the variable of an FB instance named iodrvethercat (any case)
		/// in any connector's required libraries. When several match, the last one found wins. If
		/// none matches, the device object's name is used. Each watched variable is the root path
		/// plus its _varname suffix, so an instance variable "X" gives "X.m_sLastMessage".
		/// </summary>
		public void PrepareWatchParameter()
		{
			string rootPath = string.Empty;

			_numVars = _varname.Length;
			// The array is reallocated only when its size differs, so existing watches stay in
			// their slots and are released by CreateWatchParameter before being replaced.
			if (_ovr == null || _ovr.Length != _numVars)
			{
				_ovr = new IOnlineVarRef[_numVars];
			}

			IDeviceObject rootDevice = this.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
			if (rootDevice != null)
			{
				foreach (IConnector2 connector in rootDevice.Connectors)
				{
					foreach (IRequiredLib rLib in connector.DriverInfo.RequiredLibs)
					{
						foreach (IFbInstance fbInstance in rLib.FbInstances)
						{
							if (fbInstance.FbName.ToLowerInvariant() == "iodrvethercat")		//You are looking for the FBName "IODrvEtherCAT" of the IOD Library
							{
								rootPath = fbInstance.Instance.Variable + ".";
							}
						}
					}
				}
				// application instance missing; suppose standard name
				if (string.IsNullOrEmpty(rootPath))
				{
					rootPath = rootDevice.MetaObject.Name + ".";
				}
			}
			{
				if (rootPath != string.Empty)
				{
					for (int i = 1; i < _numVars; i++)
					{
						bool isOk = CreateWatchParameter(rootPath, i);
						// Only the bus load watch affects visibility: its four controls are shown
						// when it was created, and the last-message result is not used.
						switch( i )
						{
						case 2:
							_progressBusLoad.Visible = isOk;
							_lblBusLoad.Visible = isOk;
							_tbBusLoad.Visible = isOk;
							_lblPercentage.Visible = isOk;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the IO application guid from the host device's driver info. It returns true
		/// without creating a watch when that guid is empty or the application has no compile
		/// context. It returns false when the variable has no address or any step throws. On
		/// success it subscribes to Changed and calls OnOvrChanged once to show the current value
		/// at once.
		/// </summary>
		private bool CreateWatchParameter(string stFBName, int nIndex)
		{
			Guid appGuid = Guid.Empty;
			IMetaObject hostObject = _editor.GetHost();
			if (hostObject != null)
			{
				IDeviceObject2 dev = hostObject.Object as IDeviceObject2;
				if (dev != null)
				{
					appGuid = (dev.DriverInfo as IDriverInfo2).IoApplication;
				}
			}
			if (appGuid != Guid.Empty)
			{
				// An earlier watch in this slot is unsubscribed and released first, so each slot
				// holds at most one live watch.
				if (_ovr[nIndex] != null)
				{
					_ovr[nIndex].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
					_ovr[nIndex].Release();
					_ovr[nIndex] = null;
				}
				IVarRef varRef = null;
				try
				{
					if (SystemInstances.LanguageModelMgr.GetCompileContext(appGuid) != null)
					{
						varRef = SystemInstances.LanguageModelMgr.GetVarReference(appGuid, stFBName + _varname[nIndex]);
						if (varRef.AddressInfo != null)
						{
							_ovr[nIndex] = SystemInstances.OnlineMgr.CreateWatch(varRef);
							_ovr[nIndex].Changed += new OnlineVarRefEventHandler(OnOvrChanged);
							OnOvrChanged(_ovr[nIndex]);
						}
						else
						{
							return false;
						}
					}
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Finds the slot that raised the change. A non-Ok state writes "&lt; State &gt;" into the
		/// message box for slot 1, or disables the bus load controls for slot 2. An Ok value is
		/// routed by its runtime type rather than by slot.
		/// </summary>
		private void OnOvrChanged(IOnlineVarRef varRef)
		{
			for (int i = 1; i < _numVars; i++)
			{
				if (varRef == _ovr[i])
				{
					if (varRef.State != VarRefState.Ok)
					{
						switch (i)
						{
						case 1:
							this._tbLastMessage.Text = "< " + varRef.State.ToString() + " >";
							break;
						case 2:
							_progressBusLoad.Enabled = false;
							_tbBusLoad.Enabled = false;
							break;
						}
						continue;
					}

					// A string value always goes to the last-message box, whichever slot delivered
					// it.
					if (varRef.Value.GetType() == typeof(string))
					{
						string st = (string)varRef.Value;
						this._tbLastMessage.Text = st;
					}
					if (varRef.Value.GetType() == typeof(int))
					{
						int i0 = (int)varRef.Value;
						// Integer division by 125000, capped at 100: 6,250,000 gives 50 and
						// 20,000,000 gives 100, which matches the progress bar's percent scale.
						int iBitstoPerc = Math.Min((i0 / 125000), 100);
						_progressBusLoad.Value = iBitstoPerc;
						_tbBusLoad.Text = iBitstoPerc.ToString();
						_progressBusLoad.Enabled = true;
						_tbBusLoad.Enabled = true;
					}
				}
			}
		}

		/// <summary>
		/// A change of operating state rebuilds all watches with a fresh root path.
		/// </summary>
		private void OnOperatingChange(object sender, OnlineEventArgs e)
		{
			PrepareWatchParameter();
		}

		/// <summary>
		/// Clears the last message when the application reports state none; events for unknown
		/// applications are ignored.
		/// </summary>
		private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
		{
			IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);
			if (app == null)
				return;
			if (app.ApplicationState == ApplicationState.none)
			{
				_tbLastMessage.Text = String.Empty;
			}
		}

		/// <summary>
		/// Diagnosis controls are shown only while logged in; this pairs with the logout handler
		/// below.
		/// </summary>
		private void OnlineMgr_AfterDeviceLogin(object sender, OnlineEventArgs e)
		{
			_panelDiagnosis.Visible = true;
		}

		private void OnlineMgr_AfterDeviceLogout(object sender, OnlineEventArgs e)
		{
			_panelDiagnosis.Visible = false;
		}

		/// <summary>
		/// Each online manager subscription made here has a matching removal in OnHandleDestroyed,
		/// so a recreated handle does not add duplicate handlers.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			SystemInstances.OnlineMgr.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
			SystemInstances.OnlineMgr.OperatingStateChanged += new OperatingStateChangedEventHandler(OnOperatingChange);
			SystemInstances.OnlineMgr.AfterDeviceLogin += new AfterDeviceLoginEventHandler(OnlineMgr_AfterDeviceLogin);
			SystemInstances.OnlineMgr.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);
			base.OnHandleCreated(e);
		}

		/// <summary>
		/// Besides unsubscribing, it releases every watch and clears its slot, so no Changed event
		/// reaches the page after its handle is gone.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			SystemInstances.OnlineMgr.ApplicationStateChanged -= new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
			SystemInstances.OnlineMgr.OperatingStateChanged -= new OperatingStateChangedEventHandler(OnOperatingChange);
			SystemInstances.OnlineMgr.AfterDeviceLogin -= new AfterDeviceLoginEventHandler(OnlineMgr_AfterDeviceLogin);
			SystemInstances.OnlineMgr.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);
			if (_ovr != null)
			{
				for (int i = 0; i < _ovr.Length; i++)
				{
					if (_ovr[i] != null)
					{
						_ovr[i].Changed -= new OnlineVarRefEventHandler(OnOvrChanged);
						_ovr[i].Release();
						_ovr[i] = null;
					}
				}
			}
		}

		/// <summary>
		/// Relies on Reload having run PrepareWatchParameter first, since it iterates _ovr; only
		/// existing watches are resumed.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (_editor != null)
			{
				if (_editor.IsOnline)
				{
					foreach (IOnlineVarRef ovr in _ovr)
					{
						if (ovr != null)
							ovr.ResumeMonitoring();
					}
				}
			}
		}

		/// <summary>
		/// Only marks the page stale; the next Paint performs the Reload, so several changes in a
		/// row cause one reload.
		/// </summary>
		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			this._bReload = true;
		}

		#endregion // IEditorPage implementations

		/// <summary>
		/// Checking writes all FF bytes to both destination halves and locks the text box.
		/// Unchecking only unlocks it, keeping the stored broadcast address until the user types
		/// another.
		/// </summary>
		private void _checkBroadcast_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			if (_checkBroadcast.Checked)
			{
				MacAddress _AdPcMa = new MacAddress("FF-FF-FF-FF-FF-FF");
				_DeviceDest.Text = _AdPcMa.GetDashedMacAddress();
				_DeviceDest.Enabled = false;
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null)
				{
					((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST1)).Value = _AdPcMa.FirstDWord.ToString();
					((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST2)).Value = _AdPcMa.SecondDWord.ToString();
				}
			}
			else
			{
				_DeviceDest.Enabled = true;
			}
		}

		/// <summary>
		/// Invalid text shows an error icon and stores nothing. A valid address is stored as two
		/// decimal uint halves, and the error is cleared.
		/// </summary>
		private void _DeviceDest_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			MacAddress _machAd = new MacAddress(_DeviceDest.Text);
			if (!_machAd.IsValid)
			{
				errorProvider1.SetError(_DeviceDest, Strings.Wrong_MACAddress);
				return;
			}
			errorProvider1.SetError(_DeviceDest, null);
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null)
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST1)).Value = _machAd.FirstDWord.ToString();
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADRDEST2)).Value = _machAd.SecondDWord.ToString();
			}
			// The text is rewritten in dashed form; if that differs from what was typed, this
			// handler runs again and stores the same address.
			_DeviceDest.Text = _machAd.GetDashedMacAddress();
		}

		/// <summary>
		/// Same flow as the destination handler, writing the source MAC halves.
		/// </summary>
		private void _DeviceSource_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			MacAddress _machAd = new MacAddress(_DeviceSource.Text);
			if (!_machAd.IsValid)
			{
				errorProvider1.SetError(_DeviceSource, Strings.Wrong_MACAddress);
				return;
			}
			errorProvider1.SetError(_DeviceSource, null);
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null)
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR1)).Value = _machAd.FirstDWord.ToString();
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MACADR2)).Value = _machAd.SecondDWord.ToString();
			}
			_DeviceSource.Text = _machAd.GetDashedMacAddress();
		}

		/// <summary>
		/// Stores the control's Value as decimal text and marks an address change for Save.
		/// </summary>
		private void _InAdress_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null)
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEINADR)).Value = this._InAdress.Value.ToString();
			}
			this._bAddressChange = true;
		}

		private void _OutAdress_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null)
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_PIMAGEOUTADR)).Value = this._OutAdress.Value.ToString();
			}
			this._bAddressChange = true;
		}

		/// <summary>
		/// Walks up the parent chain to the first device that allows direct communication. It
		/// throws when it reaches an object with no parent, and returns null when a parent lookup
		/// yields no object. Parents that are not devices fail the cast and are skipped.
		/// </summary>
		private IDeviceObject GetOnlineDevice(IDeviceObject device)
		{
			IObject o = device;
			while (true)
			{
				if (o.MetaObject.ParentObjectGuid == Guid.Empty)
				{
					throw new DeviceNotConnectedException("There is no Parent with an online connection for this Device");
				}
				o = SystemInstances.ObjectMgr.GetObjectToRead(o.MetaObject.ProjectHandle, o.MetaObject.ParentObjectGuid).Object;
				if (o == null)
					break;
				try
				{
					IDeviceObject devo = (IDeviceObject)o;
					if (devo.AllowsDirectCommunication)
					{
						return devo;
					}
				}
				catch { }
			}
			return null;
		}

		/// <summary>
		/// With redundancy on, the redundant adapter's MAC is excluded from the list. A chosen MAC
		/// is assigned to the source box, whose handler then stores it.
		/// </summary>
		private void _btnBrowse_Click(object sender, System.EventArgs e)
		{
			String st;
			String stNetworkName;
			String stAddressToExclude = String.Empty;

			if (_ckbEnableRedundancy.Checked)
			{
				stAddressToExclude = _RedundancyDeviceSource.Text;
			}
			st = SelectAdapter(out stNetworkName, stAddressToExclude);
			if (!string.IsNullOrEmpty(st))
			{
				this._DeviceSource.Text = st;
				this._tbNetworkName.Text = stNetworkName;
			}
		}

		/// <summary>
		/// Lists the adapters reported by the gateway that hosts the connector, minus the excluded
		/// MAC, and shows a selection dialog. It returns the chosen MAC and sets stNetworkName.
		/// Every failure is reported through the message service and yields an empty string. The
		/// dialog form is disposed in all cases.
		/// </summary>
		private string SelectAdapter(out String stNetworkName, String stExcludeMacAddress)
		{
			String st = String.Empty;
			stNetworkName = String.Empty;

			// Dashes are removed and letters upper-cased so the excluded address compares equal to
			// the adapter's stMacAddress, matched exactly.
			stExcludeMacAddress = stExcludeMacAddress.Replace("-", "").ToUpperInvariant();
			NetworkAdaptersForm form = null;
			try
			{
				form = new NetworkAdaptersForm();
				IConnector3 con = (IConnector3)(_ParentFrame.GetConnector(ConnectorId, false));
				// An empty gateway guid reports No_Gateway; an online device that cannot be
				// created returns empty without any message.
				Guid guidGateway = con.GetHost().MetaObject.ObjectGuid;
				if (guidGateway != System.Guid.Empty)
				{
					IOnlineDevice onlGateway = SystemInstances.OnlineMgr.CreateOnlineDevice(guidGateway);
					if (onlGateway != null)
					{
						NetworkAdapter[] adapter = EthercatEditorFactory.GetAdapters(onlGateway);
						foreach (NetworkAdapter sAdapter in adapter)
						{
							if (sAdapter.stMacAddress != stExcludeMacAddress)
							{
								form.AddAdapter(sAdapter);
							}
						}
						form.ShowDialog();

						NetworkAdapter sAd = form.GetSelectedAdapter();
						if (sAd != null)
						{
							st = form.GetSelectedAdapter().stMacAddress;
							// Single quotes are escaped as $', the IEC string escape, because the
							// name handler stores the name between single quotes.
							stNetworkName = form.GetSelectedAdapter().stName.Replace("'", "$'");
						}
					}
				}
				else
				{
					SystemInstances.Engine.MessageService.Error(Strings.No_Gateway);
				}
			}
			catch (DeviceNotConnectedException ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message.ToString());
			}
			catch (InvalidOnlineConfigException ex1)
			{
				SystemInstances.Engine.MessageService.Error(ex1.Message.ToString());
			}
			catch (EndOfBufferException)
			{
				SystemInstances.Engine.MessageService.Error(Strings.ErrorAdapterUnkown);
			}
			catch (Exception ex2)
			{
				SystemInstances.Engine.MessageService.Error(ex2.Message.ToString());
			}
			finally
			{
				if (form != null)
				{
					form.Dispose();
				}
			}
			return st;
		}

		/// <summary>
		/// Shows the address controls only while autoconfig is off.
		/// </summary>
		private void updateAutoconfig()
		{
			this._OutAdress.Enabled = !this.bAutoconfig;
			this._InAdress.Enabled = !this.bAutoconfig;
			this._panelAddresses.Visible = !this.bAutoconfig;
		}

		/// <summary>
		/// Toggles bit 0 of ETC_AUTOCONFIG and keeps the other bits: stored 6 becomes 7 when
		/// checked, and 7 becomes 6 when unchecked. The page is disabled with a wait cursor until
		/// the finally block, so no second toggle can start meanwhile.
		/// </summary>
		private void _checkAutoconfig_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bReloadActive) return;

			try
			{
				// Re-enabled in the finally block even when a step below throws.
				this.Enabled = false;
				SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
				_checkAutoconfig.Enabled = false;
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null)
				{
					IParameter ipI = conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG);
					if (ipI != null)
					{
						int val;
						// Text that does not parse is treated as 0, so checking then stores "1".
						Int32.TryParse((ipI as IDataElement).Value, out val);
						if (this._checkAutoconfig.Checked)
						{
							((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG)).Value = ((val | 1).ToString());
							this.bAutoconfig = true;
						}
						else
						{
							((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG)).Value = ((val & (~1)).ToString());
							this.bAutoconfig = false;
						}
					}
				}
				updateAutoconfig();
				// Turning autoconfig off recalculates the manual configuration for the connector's
				// device right away.
				if (!bAutoconfig)
				{
					IDeviceObject io = conn.GetDeviceObject();
					ETCHelper.CalcManualConfig(io.MetaObject, true);
				}
				// Reload all Devices
				IEditor[] edtsReload = SystemInstances.Engine.EditorManager.GetEditors();
				Guid guidGateway = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject.ObjectGuid;
				// Every open editor of a slave-type device other than this gateway is reloaded so
				// it shows the new mode; a failure in one editor does not stop the others.
				foreach (IEditor edt in edtsReload)
				{
					if (edt.ObjectGuid != guidGateway)
					{
						try
						{
							IMetaObject objGateway = edt.GetObjectToRead();
							IDeviceObject io = objGateway.Object as IDeviceObject;
							if ((io != null) && (io.DeviceIdentification.Type == ETCConstants.SLAVE_TYPE))
							{
								edt.Reload();
							}
						}
						catch
						{
						}
					}
				}
				((IView)ConnectorEditorFrame).Control.Select();
				// Runs the data check on the device after all editors are refreshed.
				ETCNotification.CheckData(conn.GetDeviceObject());
			}
			finally
			{
				_checkAutoconfig.Enabled = true;
				SystemInstances.FrameForm.Cursor = Cursors.Default;
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Only marks the cycle time as changed and normalizes the value; the connector parameter
		/// itself is written later by UpdateSlaveData during Save.
		/// </summary>
		private void numericUpDown1_ValueChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}
			uint i = 0;
			try
			{
				this._bCycleTimeChange = true;
				i = (uint)numericUpDown1.Value;
				if (!_bSupportsMicroSecond)
				{
					i = (i / 1000) * 1000; // round down to full milliseconds
					if (i != (uint)numericUpDown1.Value)
					{
						try
						{
							// The guard stops the assignment below from re-entering this handler.
							// For example, 2500 is written back as 2000.
							this._bReloadActive = true;
							numericUpDown1.Value = i; // adopt value in editor field
						}
						finally
						{
							this._bReloadActive = false;
						}
					}
				}
				errorProvider1.SetError(numericUpDown1, null);
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				// If the connector cannot be fetched for modification, Reload puts the controls
				// back to the stored values.
				if (conn == null)
				{
					Reload();
				}
			}
			catch
			{
				errorProvider1.SetError(numericUpDown1, "This is not a valid master cycle time");
			}
		}

		/// <summary>
		/// Works only when committing. Slave updates run first, then the address recalculation,
		/// which clears _bAddressChange only while autoconfig is off.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (bCommit)
			{
				UpdateSlaveData();
				if (_bAddressChange)
				{
					if (!bAutoconfig)
					{
						_bAddressChange = false;
						IDeviceObject io = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
						ETCHelper.CalcManualConfig(io.MetaObject, true);
					}
				}
			}
		}

		/// <summary>
		/// Writes the master cycle time into one slave's first connector. If the slave's editor is
		/// open, the change goes through that editor, which is then saved. Otherwise the object is
		/// fetched for modification and written back in finally. It returns false when the closed
		/// slave is not found or its update throws.
		/// </summary>
		private bool UpdateOneSlave(Guid guidSlave, int nProjectHandle)
		{
			bool bOk = false;
			bool bIsOpen = false;
			IEditor edt = null;
			IEditor[] edts = SystemInstances.Engine.EditorManager.GetEditors();
			// If several editors match, the last one found is used.
			foreach (IEditor e in edts)
			{
				if (e.ObjectGuid == guidSlave)
				{
					bIsOpen = true;
					edt = e;
				}
			}
			if (!bIsOpen)
			{
				IMetaObject slaveObject = null;
				try
				{
					slaveObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidSlave);
					if (slaveObject != null)
					{
						IDeviceObject devObj = (IDeviceObject)slaveObject.Object;
						ETCHelper.UpdateSlaveData(devObj.Connectors[0], (int)numericUpDown1.Value);
						bOk = true;
					}
				}
				catch
				{
				}
				finally
				{
					// Written back only when the object really is open for modification, even
					// after an exception.
					if ((slaveObject != null) && (slaveObject.IsToModify == true))
					{
						SystemInstances.ObjectMgr.SetObject(slaveObject, true, null);
					}
				}
			}
			else
			{
				if (edt != null)
				{
					IMetaObject slaveObject = edt.GetObjectToModify();
					if (slaveObject != null)
					{
						IDeviceObject devObj = (IDeviceObject)slaveObject.Object;
						ETCHelper.UpdateSlaveData(devObj.Connectors[0], (int)numericUpDown1.Value);
						edt.Save(true);
						bOk = true;
					}
				}
			}

			return bOk;
		}

		/// <summary>
		/// Depth-first over the sub-objects: only slave-type devices are updated and descended
		/// into. Other children and everything below them are skipped, and the walk stops at the
		/// first failure.
		/// </summary>
		private bool UpdateSlavesRecursive(int nProjectHandle, Guid[] subguids)
		{
			bool bOk = true;
			foreach (Guid guid in subguids)
			{
				IMetaObject childObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
				if (childObject.Object is IDeviceObject && ((childObject.Object as IDeviceObject).DeviceIdentification.Type == ETCConstants.SLAVE_TYPE))
				{
					bOk = UpdateOneSlave(guid, nProjectHandle);
					if (!bOk)
					{
						break;
					}

					bOk = UpdateSlavesRecursive(nProjectHandle, childObject.SubObjectGuids);
					if (!bOk)
					{
						break;
					}
				}
			}
			return bOk;
		}

		/// <summary>
		/// Pushes a changed cycle time to every slave under the master inside one compound undo
		/// action named "Ethercat". On success it checks the task configuration and stores the
		/// cycle time in the connector. On failure it undoes the whole compound and reloads.
		/// </summary>
		private void UpdateSlaveData()
		{
			if (_bCycleTimeChange)
			{
				_bCycleTimeChange = false;
				int iProjectHandle = -1;
				Guid mastGuid = Guid.Empty;
				mastGuid = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject.ObjectGuid;
				iProjectHandle = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject.ProjectHandle;
				bool bOk = true;
				IUndoManager undoM = SystemInstances.ObjectMgr.GetUndoManager(iProjectHandle);
				try
				{
					undoM.BeginCompoundAction("Ethercat");
					IMetaObject objGateway = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle, mastGuid);
					if (objGateway != null)
					{
						bOk = UpdateSlavesRecursive(iProjectHandle, objGateway.SubObjectGuids);
					}
				}
				finally
				{
					// The compound action is closed before Undo, so one Undo reverts all slave
					// updates made so far; an exception from Undo is swallowed.
					undoM.EndCompoundAction();
					try
					{
						if (bOk == false)
							undoM.Undo();
					}
					catch
					{
					}
				}
				// The connector's cycle time is written only after every slave took the new value.
				if (bOk)
				{
					ETCGlobalVariable _GlVar = new ETCGlobalVariable();
					_GlVar.CheckTaskconfig(false, numericUpDown1.Value.ToString(), mastGuid);

					IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);

					if (conn != null)
					{
						((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_CYCLETIME)).Value = this.numericUpDown1.Value.ToString();
					}
				}

				if (!bOk)
				{
					Reload();
				}
			}
		}

		/// <summary>
		/// Runs the reload requested by _ehParameterChanged; the flag is cleared after Reload
		/// returns.
		/// </summary>
		private void EthercatMasterEditorPage_Paint(object sender, PaintEventArgs e)
		{
			if (_bReload)
			{
				Reload();
				_bReload = false;
			}
		}

		/// <summary>
		/// Writes "True" or "False" only if the parameter exists. It marks an address change
		/// whether or not the connector was found.
		/// </summary>
		private void _ckbUseLRW_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_USELRW))
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_USELRW)).Value = _ckbUseLRW.Checked.ToString();
			}
			this._bAddressChange = true;
		}


		#region IEditorPage Members


		public string PageIdentifier
		{
			get { return "EthercatMasterEditorPage"; }
		}

		#endregion

		/// <summary>
		/// Stores the name wrapped in single quotes; Reload strips them again.
		/// </summary>
		private void _tbNetworkName_TextChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_NETWORKNAME))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_NETWORKNAME)).Value = "'" + _tbNetworkName.Text + "'";
				}
			}
		}

		/// <summary>
		/// Unchecks the MAC radio and swaps which input is enabled even during Reload. Only the
		/// stored "True" is skipped under the guard.
		/// </summary>
		private void _rbSelectByName_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbSelectByName.Checked)
			{
				_rbSelectByMac.Checked = false;
				_tbNetworkName.Enabled = true;
				_DeviceSource.Enabled = false;
				if (!this._bReloadActive)
				{
					IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
					if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME))
					{
						((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME)).Value = Boolean.TrueString;
					}
				}
			}
		}

		/// <summary>
		/// Mirror of the name handler: enables the MAC box and stores "False".
		/// </summary>
		private void _rbSelectByMac_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbSelectByMac.Checked)
			{
				_rbSelectByName.Checked = false;
				_tbNetworkName.Enabled = false;
				_DeviceSource.Enabled = true;
				if (!this._bReloadActive)
				{
					IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
					if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME))
					{
						((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SELECTNETWORKBYNAME)).Value = Boolean.FalseString;
					}
				}
			}
		}

		/// <summary>
		/// Stores the checked state as "True" or "False" if the parameter exists.
		/// </summary>
		private void _ckbTaskMessage_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_ENABLETASKMESSAGE)).Value = _ckbTaskMessage.Checked.ToString();
				}
			}
		}

		private void _ckbAutoRestart_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SLAVEAUTORESTART))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SLAVEAUTORESTART)).Value = _ckbAutoRestart.Checked.ToString();
				}
			}
		}

		/// <summary>
		/// Stores the decimal value, so -20 becomes "-20"; the parameter is written without a
		/// Contains check.
		/// </summary>
		private void _numSyncOffset_ValueChanged(object sender, EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
			if (conn != null)
			{
				((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCOFFSET)).Value = _numSyncOffset.Value.ToString();
			}
		}

		/// <summary>
		/// The panel follows the checkbox even during Reload; only the stored value is skipped
		/// under the guard.
		/// </summary>
		private void _ckbEnableRedundancy_CheckedChanged(object sender, EventArgs e)
		{
			_panelRedundancy.Visible = _ckbEnableRedundancy.Checked;
			if (!this._bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_ENABLESECONDADAPTER))
				{
					((IDataElement) conn.HostParameterSet.GetParameter(ETCConstants.ETC_ENABLESECONDADAPTER)).Value = _ckbEnableRedundancy.Checked.ToString();
				}
			}
		}

		/// <summary>
		/// Same as the primary broadcast handler, but the all-FF address is stored as a byte-array
		/// string in a single parameter.
		/// </summary>
		private void _RedundancycheckBroadcast_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			if (_RedundancycheckBroadcast.Checked)
			{
				MacAddress _AdPcMa = new MacAddress("FF-FF-FF-FF-FF-FF");
				_RedundancyDeviceDest.Text = _AdPcMa.GetDashedMacAddress();
				_RedundancyDeviceDest.Enabled = false;
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_SECONDMACADRDEST))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_SECONDMACADRDEST)).Value = PrmDataUtil.ConvertArrayToString(_AdPcMa.GetMacAddressArray);
				}
			}
			else
			{
				_RedundancyDeviceDest.Enabled = true;
			}
		}

		/// <summary>
		/// Always excludes the primary source MAC from the list, so the same adapter is not offered
		/// for both roles.
		/// </summary>
		private void _btnRedundancyBrowse_Click(object sender, System.EventArgs e)
		{
			string st;
			string stNetworkName;
			st = SelectAdapter(out stNetworkName, this._DeviceSource.Text);
			if (!string.IsNullOrEmpty(st))
			{
				this._RedundancyDeviceSource.Text = st;
				this._tbRedundancyNetworkName.Text = stNetworkName;
			}
		}

		/// <summary>
		/// Same validation as the primary destination; stores the address as a byte-array string
		/// only if the parameter exists.
		/// </summary>
		private void _RedundancyDeviceDest_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			MacAddress _machAd = new MacAddress(_RedundancyDeviceDest.Text);
			if (!_machAd.IsValid)
			{
				errorProvider1.SetError(_RedundancyDeviceDest, Strings.Wrong_MACAddress);
				return;
			}
			errorProvider1.SetError(_RedundancyDeviceDest, null);
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);

			if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_SECONDMACADRDEST))
			{
				((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_SECONDMACADRDEST)).Value = PrmDataUtil.ConvertArrayToString(_machAd.GetMacAddressArray);
			}
			_RedundancyDeviceDest.Text = _machAd.GetDashedMacAddress();
		}

		/// <summary>
		/// Same validation as the primary source; stores the address as a byte-array string only if
		/// the parameter exists.
		/// </summary>
		private void _RedundancyDeviceSource_TextChanged(object sender, System.EventArgs e)
		{
			if (this._bReloadActive)
			{
				return;
			}

			MacAddress _machAd = new MacAddress(_RedundancyDeviceSource.Text);
			if (!_machAd.IsValid)
			{
				errorProvider1.SetError(_RedundancyDeviceSource, Strings.Wrong_MACAddress);
				return;
			}
			errorProvider1.SetError(_RedundancyDeviceSource, null);
			IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);

			if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_SECONDMACADR))
			{
				((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_SECONDMACADR)).Value = PrmDataUtil.ConvertArrayToString(_machAd.GetMacAddressArray);
			}
			_RedundancyDeviceSource.Text = _machAd.GetDashedMacAddress();
		}

		/// <summary>
		/// Stores the redundant network name wrapped in single quotes.
		/// </summary>
		private void _tbRedundancyNetworkName_TextChanged(object sender, System.EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SECONDNETWORKNAME))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SECONDNETWORKNAME)).Value = "'" + _tbRedundancyNetworkName.Text + "'";
				}
			}
		}

		/// <summary>
		/// Mirror of the primary MAC radio handler for the second adapter's selection mode.
		/// </summary>
		private void _rbRedundancySelectByMac_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbRedundancySelectByMac.Checked)
			{
				_rbRedundancySelectByName.Checked = false;
				_tbRedundancyNetworkName.Enabled = false;
				_RedundancyDeviceSource.Enabled = true;
				if (!this._bReloadActive)
				{
					IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
					if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME))
					{
						((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME)).Value = Boolean.FalseString;
					}
				}
			}
		}

		private void _rbRedundancySelectByName_CheckedChanged(object sender, EventArgs e)
		{
			if (_rbRedundancySelectByName.Checked)
			{
				_rbRedundancySelectByMac.Checked = false;
				_tbRedundancyNetworkName.Enabled = true;
				_RedundancyDeviceSource.Enabled = false;
				if (!this._bReloadActive)
				{
					IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
					if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME))
					{
						((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SECONDSELECTNETWORKBYNAME)).Value = Boolean.TrueString;
					}
				}
			}
		}

		/// <summary>
		/// The control shows milliseconds and stores microseconds: 5 is written as "5000".
		/// </summary>
		private void _numSyncMonitoring_ValueChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING)).Value = (_numSyncMonitoring.Value * 1000).ToString();
				}
			}
		}

		/// <summary>
		/// Checking stores "1000", one millisecond, and unchecking stores "0". The numeric field is
		/// then enabled to match. The store is skipped under the guard, but the enabling and reset
		/// below always run.
		/// </summary>
		private void _ckbSyncMonitoring_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				IConnector conn = _ParentFrame.GetConnector(ConnectorId, true);
				if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING))
				{
					((IDataElement)conn.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SYNCWINDOWMONITORING)).Value = (_ckbSyncMonitoring.Checked ? "1000" : "0");
				}
			}
			// When enabled, the value is reset to Minimum (1), which fires the value handler and
			// stores "1000" again. When disabled, the text is blanked.
			_numSyncMonitoring.Enabled = _ckbSyncMonitoring.Checked;
			if (!_ckbSyncMonitoring.Enabled)
			{
				_numSyncMonitoring.Text = String.Empty;
			}
			else
			{
				_numSyncMonitoring.Value = _numSyncMonitoring.Minimum;
			}
		}
	}
}
