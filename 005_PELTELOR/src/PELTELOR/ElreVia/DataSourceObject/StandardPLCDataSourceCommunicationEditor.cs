/*
 * Shows and edits the communication settings of a PLC data source: how the target address is
 * derived, the network-scan criteria, update rate, buffer sizes, login type with credentials, and
 * the symbolic monitoring mode. LoadDataSourceObject reads the provider of the parent editor's
 * read object and fills the controls, with _bDuringLoad set so the change handlers it triggers do
 * not write anything back. After that, each control's change handler writes its value into the
 * provider of the parent editor's modify object. When there is no modify object, a handler drops
 * the change, reverts the control, or blocks the key press. EnableControls ties the enabled state
 * of controls, and the collapse of the manual-address panel, to the chosen address derivation
 * type. A load that finds the no-longer-supported login type queues an update of the stored object
 * on the primary thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// One page of a data source editor, covering communication and login settings. It never holds
    /// settings itself; it reads from and writes to the providers returned by the parent editor.
    /// </summary>
    [AssociatedOnlineHelpTopic("ELREVIA.chm::/Data_Source_configuration.htm")]
    public class StandardPLCDataSourceCommunicationEditor : UserControl, IDataSourceEditorPage
    {
        #region Fields

        /// <summary>
        /// Supplies the read and modify meta objects, plus the project handle and object guid used
        /// for direct object-manager access.
        /// </summary>
        private IEditor _parentEditor;
        /// <summary>
        /// True while controls are set in code. Handlers that check it return without writing to
        /// the model and without reverting controls. Handlers that revert a control set it around
        /// the revert so the revert does not re-enter their own logic.
        /// </summary>
        private bool _bDuringLoad;
        /// <summary>
        /// Panel height captured once after the designer layout. It is the amount the splitter
        /// distance and group box height shrink or grow when the manual panel is hidden or shown.
        /// </summary>
        private int _manualConfigPanelHeight;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox _cbSearchType;
        private System.Windows.Forms.Label _lbSearchType;
        private System.Windows.Forms.RadioButton _rbAutomatic;
        private System.Windows.Forms.TextBox _tbTargetVersion;
        private System.Windows.Forms.TextBox _tbTargetId;
        private System.Windows.Forms.TextBox _tbPassword;
        private System.Windows.Forms.CheckBox _cbNodeName;
        private System.Windows.Forms.ComboBox _cbNetworkLocationType;
        private System.Windows.Forms.CheckBox _chkNetworkLocation;
        private System.Windows.Forms.TextBox _tbUserName;
        private System.Windows.Forms.TextBox _tbNetworkLocation;
        private System.Windows.Forms.CheckBox _cbTargetVersion;
        private System.Windows.Forms.TextBox _tbTargetType;
        private System.Windows.Forms.TextBox _tbNodeName;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox _groupCommAddress;
        private System.Windows.Forms.Panel _panelManualConfiguration;
        private System.Windows.Forms.RadioButton _rbAutomaticCommAddr;
        private System.Windows.Forms.RadioButton _rbFixCommAddr;
        private System.Windows.Forms.LinkLabel _llFromProject;
        private System.Windows.Forms.TextBox _tbAddress;
        private System.Windows.Forms.RadioButton _rbNetworkScanCommAddr;
        private System.Windows.Forms.CheckBox _cbTargetType;
        private System.Windows.Forms.CheckBox _cbTargetId;
        private System.Windows.Forms.SplitContainer _splitterComm;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox _cbUpdateWhileInStop;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox _tbUpdateRate;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel _pnLoginCredentials;
        private System.Windows.Forms.ComboBox _cbLoginType;
        private System.Windows.Forms.Label _lblSymMonitoringType;
        private System.Windows.Forms.ComboBox _cbMonitoringType;
        private System.Windows.Forms.Panel _pnExpert;
        private System.Windows.Forms.TextBox _tbMonitoringBuffer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox _tbDefaultCommBuffer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox _cbExpertSettings;
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.RadioButton _rbManual;
        private System.Windows.Forms.ToolTip _toolTip;
        private System.Windows.Forms.Label _lblCommHint;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Starts true to match the designer layout, where the manual panel is visible.
        /// EnableControls flips it so the shrink or grow by _manualConfigPanelHeight is applied
        /// once per state change, not on every call.
        /// </summary>
        private bool _manualConfigurationExpanded = true;
        #endregion

        #region Construction & Destruction

        /// <summary>
        /// The order matters. Controls must exist before the monitoring combo is filled, and the
        /// panel height is read only after InitializeComponent has applied the resource layout.
        /// </summary>
        public StandardPLCDataSourceCommunicationEditor(IEditor parentEditor)
        {
            _parentEditor = parentEditor;
            InitializeComponent();
            // Runs while _bDuringLoad is still false. Setting the combo's SelectedIndex here
            // therefore fires _cbMonitoringType_SelectedIndexChanged, which writes the same index
            // to the modify provider when one exists.
            InitializeSymbolicConfiguration();
            _manualConfigPanelHeight = _panelManualConfiguration.Height;
        }

        #endregion

        #region IDataSourceEditorPage Members

        /// <summary>
        /// Localized page title, looked up from the Strings resources under the key
        /// "CommunicationPageName".
        /// </summary>
        public string PageName
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CommunicationPageName"); }
        }

        public Icon Icon
        {
            get
            {
                // The page has no icon.
                return null;
            }
        }

        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Rereads every value from the read object and overwrites whatever the controls currently
        /// show.
        /// </summary>
        public void Reload()
        {
            LoadDataSourceObject();
        }

        #endregion 

        #region Migration

        /// <summary>
        /// Returns a provider only when the parent supplies a meta object flagged IsToModify. Every
        /// handler treats null as view mode and writes nothing.
        /// </summary>
        public IDataSourceProvider GetObjectToModify()
        {
            IMetaObject moToModify = _parentEditor.GetObjectToModify();

            if (moToModify != null && moToModify.IsToModify)
            {
                // Assumes the meta object wraps an IDataSourceObject. Any other object type throws
                // InvalidCastException.
                IDataSourceObject dataSourceObjectToModify = (IDataSourceObject)moToModify.Object;
                return dataSourceObjectToModify.Provider;
            }
            else
                return null;
        }

        /// <summary>
        /// Unlike GetObjectToModify, there is no IsToModify check. It is used for display, for the
        /// symbolic configuration, and to restore controls in view mode.
        /// </summary>
        public IDataSourceProvider GetObjectToRead()
        {
            IMetaObject moToRead = _parentEditor.GetObjectToRead();

            if (moToRead != null)
            {
                IDataSourceObject dataSourceObjectToRead = (IDataSourceObject)moToRead.Object;
                return dataSourceObjectToRead.Provider;
            }
            else
                return null;
        }
        #endregion

        #region Dispose support

        /// <summary>
        /// Clean up all resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // components owns the error provider and tooltip, which were created with it in
                // InitializeComponent, so disposing it releases both.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion Dispose support

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardPLCDataSourceCommunicationEditor));
            this.label5 = new System.Windows.Forms.Label();
            this._cbSearchType = new System.Windows.Forms.ComboBox();
            this._lbSearchType = new System.Windows.Forms.Label();
            this._rbAutomatic = new System.Windows.Forms.RadioButton();
            this._tbTargetVersion = new System.Windows.Forms.TextBox();
            this._tbTargetId = new System.Windows.Forms.TextBox();
            this._tbPassword = new System.Windows.Forms.TextBox();
            this._cbNodeName = new System.Windows.Forms.CheckBox();
            this._cbNetworkLocationType = new System.Windows.Forms.ComboBox();
            this._chkNetworkLocation = new System.Windows.Forms.CheckBox();
            this._tbUserName = new System.Windows.Forms.TextBox();
            this._tbNetworkLocation = new System.Windows.Forms.TextBox();
            this._cbTargetVersion = new System.Windows.Forms.CheckBox();
            this._tbTargetType = new System.Windows.Forms.TextBox();
            this._tbNodeName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this._groupCommAddress = new System.Windows.Forms.GroupBox();
            this._lblCommHint = new System.Windows.Forms.Label();
            this._rbManual = new System.Windows.Forms.RadioButton();
            this._panelManualConfiguration = new System.Windows.Forms.Panel();
            this._rbAutomaticCommAddr = new System.Windows.Forms.RadioButton();
            this._rbFixCommAddr = new System.Windows.Forms.RadioButton();
            this._llFromProject = new System.Windows.Forms.LinkLabel();
            this._tbAddress = new System.Windows.Forms.TextBox();
            this._rbNetworkScanCommAddr = new System.Windows.Forms.RadioButton();
            this._cbTargetType = new System.Windows.Forms.CheckBox();
            this._cbTargetId = new System.Windows.Forms.CheckBox();
            this._splitterComm = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._cbUpdateWhileInStop = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this._tbUpdateRate = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this._pnLoginCredentials = new System.Windows.Forms.Panel();
            this._cbLoginType = new System.Windows.Forms.ComboBox();
            this._lblSymMonitoringType = new System.Windows.Forms.Label();
            this._cbMonitoringType = new System.Windows.Forms.ComboBox();
            this._pnExpert = new System.Windows.Forms.Panel();
            this._tbMonitoringBuffer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._tbDefaultCommBuffer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._cbExpertSettings = new System.Windows.Forms.CheckBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._groupCommAddress.SuspendLayout();
            this._panelManualConfiguration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitterComm)).BeginInit();
            this._splitterComm.Panel1.SuspendLayout();
            this._splitterComm.Panel2.SuspendLayout();
            this._splitterComm.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this._pnLoginCredentials.SuspendLayout();
            this._pnExpert.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _cbSearchType
            // 
            resources.ApplyResources(this._cbSearchType, "_cbSearchType");
            this._cbSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbSearchType.FormattingEnabled = true;
            this._cbSearchType.Name = "_cbSearchType";
            this._cbSearchType.SelectedIndexChanged += new System.EventHandler(this._cbSearchType_SelectedIndexChanged);
            // 
            // _lbSearchType
            // 
            resources.ApplyResources(this._lbSearchType, "_lbSearchType");
            this._lbSearchType.Name = "_lbSearchType";
            // 
            // _rbAutomatic
            // 
            resources.ApplyResources(this._rbAutomatic, "_rbAutomatic");
            this._rbAutomatic.Name = "_rbAutomatic";
            this._rbAutomatic.TabStop = true;
            this._toolTip.SetToolTip(this._rbAutomatic, resources.GetString("_rbAutomatic.ToolTip"));
            this._rbAutomatic.UseVisualStyleBackColor = true;
            this._rbAutomatic.CheckedChanged += new System.EventHandler(this._rbAddrTypeChanged);
            // 
            // _tbTargetVersion
            // 
            resources.ApplyResources(this._tbTargetVersion, "_tbTargetVersion");
            this._tbTargetVersion.Name = "_tbTargetVersion";
            this._toolTip.SetToolTip(this._tbTargetVersion, resources.GetString("_tbTargetVersion.ToolTip"));
            this._tbTargetVersion.TextChanged += new System.EventHandler(this._tbTargetVersion_TextChanged);
            this._tbTargetVersion.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _tbTargetId
            // 
            resources.ApplyResources(this._tbTargetId, "_tbTargetId");
            this._tbTargetId.Name = "_tbTargetId";
            this._toolTip.SetToolTip(this._tbTargetId, resources.GetString("_tbTargetId.ToolTip"));
            this._tbTargetId.TextChanged += new System.EventHandler(this._tbTargetId_TextChanged);
            this._tbTargetId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _tbPassword
            // 
            resources.ApplyResources(this._tbPassword, "_tbPassword");
            this._tbPassword.Name = "_tbPassword";
            this._tbPassword.TextChanged += new System.EventHandler(this._tbPassword_TextChanged);
            this._tbPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _cbNodeName
            // 
            resources.ApplyResources(this._cbNodeName, "_cbNodeName");
            this._cbNodeName.Name = "_cbNodeName";
            this._cbNodeName.UseVisualStyleBackColor = true;
            this._cbNodeName.CheckedChanged += new System.EventHandler(this._cbNodeName_CheckedChanged);
            // 
            // _cbNetworkLocationType
            // 
            resources.ApplyResources(this._cbNetworkLocationType, "_cbNetworkLocationType");
            this._cbNetworkLocationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbNetworkLocationType.FormattingEnabled = true;
            this._cbNetworkLocationType.MinimumSize = new System.Drawing.Size(109, 0);
            this._cbNetworkLocationType.Name = "_cbNetworkLocationType";
            this._cbNetworkLocationType.SelectedIndexChanged += new System.EventHandler(this._cbNetworkLocationType_SelectedIndexChanged);
            // 
            // _chkNetworkLocation
            // 
            resources.ApplyResources(this._chkNetworkLocation, "_chkNetworkLocation");
            this._chkNetworkLocation.Name = "_chkNetworkLocation";
            this._chkNetworkLocation.UseVisualStyleBackColor = true;
            this._chkNetworkLocation.CheckedChanged += new System.EventHandler(this._chkNetworkLocation_CheckedChanged);
            // 
            // _tbUserName
            // 
            resources.ApplyResources(this._tbUserName, "_tbUserName");
            this._tbUserName.Name = "_tbUserName";
            this._tbUserName.TextChanged += new System.EventHandler(this._tbUserName_TextChanged);
            this._tbUserName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _tbNetworkLocation
            // 
            resources.ApplyResources(this._tbNetworkLocation, "_tbNetworkLocation");
            this._tbNetworkLocation.Name = "_tbNetworkLocation";
            this._tbNetworkLocation.TextChanged += new System.EventHandler(this._tbNetworkLocation_TextChanged);
            this._tbNetworkLocation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _cbTargetVersion
            // 
            resources.ApplyResources(this._cbTargetVersion, "_cbTargetVersion");
            this._cbTargetVersion.Name = "_cbTargetVersion";
            this._cbTargetVersion.UseVisualStyleBackColor = true;
            this._cbTargetVersion.CheckedChanged += new System.EventHandler(this._cbTargetVersion_CheckedChanged);
            // 
            // _tbTargetType
            // 
            resources.ApplyResources(this._tbTargetType, "_tbTargetType");
            this._tbTargetType.Name = "_tbTargetType";
            this._toolTip.SetToolTip(this._tbTargetType, resources.GetString("_tbTargetType.ToolTip"));
            this._tbTargetType.TextChanged += new System.EventHandler(this._tbTargetType_TextChanged);
            this._tbTargetType.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _tbNodeName
            // 
            resources.ApplyResources(this._tbNodeName, "_tbNodeName");
            this._tbNodeName.Name = "_tbNodeName";
            this._toolTip.SetToolTip(this._tbNodeName, resources.GetString("_tbNodeName.ToolTip"));
            this._tbNodeName.TextChanged += new System.EventHandler(this._tbNodeName_TextChanged);
            this._tbNodeName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // _groupCommAddress
            // 
            resources.ApplyResources(this._groupCommAddress, "_groupCommAddress");
            this._groupCommAddress.Controls.Add(this._lblCommHint);
            this._groupCommAddress.Controls.Add(this._rbManual);
            this._groupCommAddress.Controls.Add(this._rbAutomatic);
            this._groupCommAddress.Controls.Add(this._panelManualConfiguration);
            this._groupCommAddress.Name = "_groupCommAddress";
            this._groupCommAddress.TabStop = false;
            // 
            // _lblCommHint
            // 
            resources.ApplyResources(this._lblCommHint, "_lblCommHint");
            this._lblCommHint.Name = "_lblCommHint";
            // 
            // _rbManual
            // 
            resources.ApplyResources(this._rbManual, "_rbManual");
            this._rbManual.Name = "_rbManual";
            this._rbManual.TabStop = true;
            this._toolTip.SetToolTip(this._rbManual, resources.GetString("_rbManual.ToolTip"));
            this._rbManual.UseVisualStyleBackColor = true;
            this._rbManual.CheckedChanged += new System.EventHandler(this._rbAddrTypeChanged);
            // 
            // _panelManualConfiguration
            // 
            resources.ApplyResources(this._panelManualConfiguration, "_panelManualConfiguration");
            this._panelManualConfiguration.Controls.Add(this._rbAutomaticCommAddr);
            this._panelManualConfiguration.Controls.Add(this._rbFixCommAddr);
            this._panelManualConfiguration.Controls.Add(this._lbSearchType);
            this._panelManualConfiguration.Controls.Add(this._cbSearchType);
            this._panelManualConfiguration.Controls.Add(this._tbNetworkLocation);
            this._panelManualConfiguration.Controls.Add(this._cbNetworkLocationType);
            this._panelManualConfiguration.Controls.Add(this._llFromProject);
            this._panelManualConfiguration.Controls.Add(this._tbNodeName);
            this._panelManualConfiguration.Controls.Add(this._chkNetworkLocation);
            this._panelManualConfiguration.Controls.Add(this._tbAddress);
            this._panelManualConfiguration.Controls.Add(this._cbTargetVersion);
            this._panelManualConfiguration.Controls.Add(this._tbTargetType);
            this._panelManualConfiguration.Controls.Add(this._tbTargetVersion);
            this._panelManualConfiguration.Controls.Add(this._tbTargetId);
            this._panelManualConfiguration.Controls.Add(this._rbNetworkScanCommAddr);
            this._panelManualConfiguration.Controls.Add(this._cbNodeName);
            this._panelManualConfiguration.Controls.Add(this._cbTargetType);
            this._panelManualConfiguration.Controls.Add(this._cbTargetId);
            this._panelManualConfiguration.Name = "_panelManualConfiguration";
            // 
            // _rbAutomaticCommAddr
            // 
            resources.ApplyResources(this._rbAutomaticCommAddr, "_rbAutomaticCommAddr");
            this._rbAutomaticCommAddr.Name = "_rbAutomaticCommAddr";
            this._rbAutomaticCommAddr.TabStop = true;
            this._rbAutomaticCommAddr.UseVisualStyleBackColor = true;
            this._rbAutomaticCommAddr.CheckedChanged += new System.EventHandler(this._rbAddrTypeChanged);
            // 
            // _rbFixCommAddr
            // 
            resources.ApplyResources(this._rbFixCommAddr, "_rbFixCommAddr");
            this._rbFixCommAddr.Name = "_rbFixCommAddr";
            this._rbFixCommAddr.TabStop = true;
            this._rbFixCommAddr.UseVisualStyleBackColor = true;
            this._rbFixCommAddr.CheckedChanged += new System.EventHandler(this._rbAddrTypeChanged);
            // 
            // _llFromProject
            // 
            resources.ApplyResources(this._llFromProject, "_llFromProject");
            this._llFromProject.Name = "_llFromProject";
            this._llFromProject.TabStop = true;
            this._llFromProject.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._llFromProject_LinkClicked);
            // 
            // _tbAddress
            // 
            resources.ApplyResources(this._tbAddress, "_tbAddress");
            this._tbAddress.Name = "_tbAddress";
            this._tbAddress.TextChanged += new System.EventHandler(this._tbAddress_TextChanged);
            this._tbAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // _rbNetworkScanCommAddr
            // 
            resources.ApplyResources(this._rbNetworkScanCommAddr, "_rbNetworkScanCommAddr");
            this._rbNetworkScanCommAddr.Name = "_rbNetworkScanCommAddr";
            this._rbNetworkScanCommAddr.TabStop = true;
            this._rbNetworkScanCommAddr.UseVisualStyleBackColor = true;
            this._rbNetworkScanCommAddr.CheckedChanged += new System.EventHandler(this._rbAddrTypeChanged);
            // 
            // _cbTargetType
            // 
            resources.ApplyResources(this._cbTargetType, "_cbTargetType");
            this._cbTargetType.Name = "_cbTargetType";
            this._cbTargetType.UseVisualStyleBackColor = true;
            this._cbTargetType.CheckedChanged += new System.EventHandler(this._cbTargetType_CheckedChanged);
            // 
            // _cbTargetId
            // 
            resources.ApplyResources(this._cbTargetId, "_cbTargetId");
            this._cbTargetId.Name = "_cbTargetId";
            this._cbTargetId.UseVisualStyleBackColor = true;
            this._cbTargetId.CheckedChanged += new System.EventHandler(this._cbTargetId_CheckedChanged);
            // 
            // _splitterComm
            // 
            resources.ApplyResources(this._splitterComm, "_splitterComm");
            this._splitterComm.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this._splitterComm.Name = "_splitterComm";
            this._splitterComm.Panel1.Controls.Add(this._groupCommAddress);
            // 
            // _splitterComm.Panel2
            // 
            this._splitterComm.Panel2.Controls.Add(this.groupBox2);
            this._splitterComm.Panel2.Controls.Add(this.groupBox1);
            this._splitterComm.Panel2.Controls.Add(this._lblSymMonitoringType);
            this._splitterComm.Panel2.Controls.Add(this._cbMonitoringType);
            this._splitterComm.Panel2.Controls.Add(this._pnExpert);
            this._splitterComm.Panel2.Controls.Add(this._cbExpertSettings);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this._cbUpdateWhileInStop);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this._tbUpdateRate);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // _cbUpdateWhileInStop
            // 
            resources.ApplyResources(this._cbUpdateWhileInStop, "_cbUpdateWhileInStop");
            this._cbUpdateWhileInStop.Name = "_cbUpdateWhileInStop";
            this._cbUpdateWhileInStop.UseVisualStyleBackColor = true;
            this._cbUpdateWhileInStop.CheckedChanged += new System.EventHandler(this._cbUpdateWhileInStop_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _tbUpdateRate
            // 
            resources.ApplyResources(this._tbUpdateRate, "_tbUpdateRate");
            this._tbUpdateRate.Name = "_tbUpdateRate";
            this._tbUpdateRate.TextChanged += new System.EventHandler(this._tbUpdateRate_TextChanged);
            this._tbUpdateRate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._pnLoginCredentials);
            this.groupBox1.Controls.Add(this._cbLoginType);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _pnLoginCredentials
            // 
            resources.ApplyResources(this._pnLoginCredentials, "_pnLoginCredentials");
            this._pnLoginCredentials.Controls.Add(this._tbPassword);
            this._pnLoginCredentials.Controls.Add(this.label5);
            this._pnLoginCredentials.Controls.Add(this._tbUserName);
            this._pnLoginCredentials.Controls.Add(this.label6);
            this._pnLoginCredentials.Name = "_pnLoginCredentials";
            // 
            // _cbLoginType
            // 
            resources.ApplyResources(this._cbLoginType, "_cbLoginType");
            this._cbLoginType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbLoginType.FormattingEnabled = true;
            this._cbLoginType.Name = "_cbLoginType";
            this._cbLoginType.SelectedIndexChanged += new System.EventHandler(this._cbLoginType_SelectedIndexChanged);
            // 
            // _lblSymMonitoringType
            // 
            resources.ApplyResources(this._lblSymMonitoringType, "_lblSymMonitoringType");
            this._lblSymMonitoringType.Name = "_lblSymMonitoringType";
            // 
            // _cbMonitoringType
            // 
            resources.ApplyResources(this._cbMonitoringType, "_cbMonitoringType");
            this._cbMonitoringType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbMonitoringType.Name = "_cbMonitoringType";
            this._cbMonitoringType.SelectedIndexChanged += new System.EventHandler(this._cbMonitoringType_SelectedIndexChanged);
            // 
            // _pnExpert
            // 
            resources.ApplyResources(this._pnExpert, "_pnExpert");
            this._pnExpert.Controls.Add(this._tbMonitoringBuffer);
            this._pnExpert.Controls.Add(this.label3);
            this._pnExpert.Controls.Add(this._tbDefaultCommBuffer);
            this._pnExpert.Controls.Add(this.label2);
            this._pnExpert.Name = "_pnExpert";
            // 
            // _tbMonitoringBuffer
            // 
            resources.ApplyResources(this._tbMonitoringBuffer, "_tbMonitoringBuffer");
            this._tbMonitoringBuffer.Name = "_tbMonitoringBuffer";
            this._tbMonitoringBuffer.TextChanged += new System.EventHandler(this._tbMonitoringBuffer_TextChanged);
            this._tbMonitoringBuffer.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _tbDefaultCommBuffer
            // 
            resources.ApplyResources(this._tbDefaultCommBuffer, "_tbDefaultCommBuffer");
            this._tbDefaultCommBuffer.Name = "_tbDefaultCommBuffer";
            this._tbDefaultCommBuffer.TextChanged += new System.EventHandler(this._tbDefaultCommBuffer_TextChanged);
            this._tbDefaultCommBuffer.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnChangingKeyPress);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _cbExpertSettings
            // 
            resources.ApplyResources(this._cbExpertSettings, "_cbExpertSettings");
            this._cbExpertSettings.Name = "_cbExpertSettings";
            this._cbExpertSettings.CheckedChanged += new System.EventHandler(this._cbExpertSettings_CheckedChanged);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // StandardPLCDataSourceCommunicationEditor
            // 
            this.Controls.Add(this._splitterComm);
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(590, 572);
            this.Name = "StandardPLCDataSourceCommunicationEditor";
            this._groupCommAddress.ResumeLayout(false);
            this._groupCommAddress.PerformLayout();
            this._panelManualConfiguration.ResumeLayout(false);
            this._panelManualConfiguration.PerformLayout();
            this._splitterComm.Panel1.ResumeLayout(false);
            this._splitterComm.Panel2.ResumeLayout(false);
            this._splitterComm.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitterComm)).EndInit();
            this._splitterComm.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this._pnLoginCredentials.ResumeLayout(false);
            this._pnLoginCredentials.PerformLayout();
            this._pnExpert.ResumeLayout(false);
            this._pnExpert.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Load

        /// <summary>
        /// Copies every communication setting of the read provider into the controls, then sets
        /// enabled states and layout through EnableControls. It can be called again through Reload.
        /// </summary>
        public void LoadDataSourceObject()
        {
            // Set before the first assignment so that every TextChanged, CheckedChanged and
            // SelectedIndexChanged raised by the fill returns without writing. The finally block
            // clears it even if the fill throws.
            _bDuringLoad = true;
            try
            {
                IMetaObject moToRead = _parentEditor.GetObjectToRead();
                // A null read meta object throws NullReferenceException here. There is no null
                // check, unlike GetObjectToRead.
                IDataSourceObject dataSourceObjectToRead = (IDataSourceObject)moToRead.Object;
                // The assertion runs only in debug builds. In a release build, a provider of
                // another type fails at the cast on the next line instead.
                IDataSourceProvider provider = dataSourceObjectToRead.Provider; Debug.Assert(provider is StandardPLCDataSourceProviderBase);
                StandardPLCDataSourceCommunication comm = ((StandardPLCDataSourceProviderBase)provider)._Communication;

                _tbAddress.Text = comm.TargetAddress;
                // Numbers are shown with default ToString formatting, which the buffer and rate
                // handlers parse back with int.Parse and uint.Parse.
                _tbMonitoringBuffer.Text = comm.ServiceBufferSize.ToString();
                _tbDefaultCommBuffer.Text = comm.InitialCommBufferSize.ToString();
                _tbUpdateRate.Text = comm.CycleTime.ToString();

                // Fixed, Dynamic and NetworkScan each check their sub-radio and leave the outer
                // Manual radio selected. Only Automatic selects the outer Automatic radio. Any
                // other enum value leaves manual true with no sub-radio checked.
                bool manual = true;
                switch (comm.AddressDerivationType)
                {
                    case PlcCommAddressDerivation.Fixed:
                        _rbFixCommAddr.Checked = true;
                        break;
                    case PlcCommAddressDerivation.Dynamic:
                        _rbAutomaticCommAddr.Checked = true;
                        break;
                    case PlcCommAddressDerivation.NetworkScan:
                        _rbNetworkScanCommAddr.Checked = true;
                        break;
                    case PlcCommAddressDerivation.Automatic:
                        manual = false;
                        break;
                }
                // Both outer radios are set explicitly, because _bDuringLoad makes
                // _rbAddrTypeChanged ignore these changes.
                _rbAutomatic.Checked = !manual;
                _rbManual.Checked = manual;

                _tbNodeName.Text = comm.NetworkScanNodeName;
                _tbTargetType.Text = comm.NetworkScanTargetType.ToString();
                _tbTargetId.Text = comm.NetworkScanTargetId;
                _tbTargetVersion.Text = comm.NetworkScanTargetVersion;
                _tbNetworkLocation.Text = comm.NetworkScanChildOf;

                // SetSearchFlags reads index 0 as "search all" and any other index as "search
                // first", so the list order must follow that. Selecting index 1 requires at least
                // two entries.
                string[] poss = comm.PossibleSearchTypes;
                if (poss == null || poss.Length == 0)
                    _cbSearchType.Hide();
                else
                {
                    _cbSearchType.Items.Clear();
                    _cbSearchType.Items.AddRange(poss);
                    bool bAll = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchAll) != 0;
                    if (bAll) _cbSearchType.SelectedIndex = 0;
                    else _cbSearchType.SelectedIndex = 1;
                }
                // When no location types are offered, the type combo, its checkbox and the address
                // text box are all hidden. SetSearchFlags then sees SelectedIndex -1 and adds no
                // location flag.
                poss = comm.PossibleNetworkLocationTypes;
                if (poss == null || poss.Length == 0)
                {
                    _cbNetworkLocationType.Hide();
                    _chkNetworkLocation.Hide();
                    _tbNetworkLocation.Hide();
                }
                else
                {
                    _cbNetworkLocationType.Items.Clear();
                    _cbNetworkLocationType.Items.AddRange(poss);
                    // The list index is the numeric value of NetworkLocationType, so
                    // PossibleNetworkLocationTypes must be ordered like that enum.
                    // DirectChildOfPlc needs no address text, so its text box is hidden.
                    _cbNetworkLocationType.SelectedIndex = (int)comm.NetworkLocation;
                    if (comm.NetworkLocation == NetworkLocationType.DirectChildOfPlc)
                        _tbNetworkLocation.Hide();
                }

                // Each criterion checkbox mirrors one bit of NetworkScanFlags. The CheckedChanged
                // handlers this fires run SetSearchFlags, which computes flags but skips the write
                // while loading.
                _cbNodeName.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchForNodeName) != 0;
                _cbTargetType.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchForTargetType) != 0;
                _cbTargetId.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchForTargetId) != 0;
                _cbTargetVersion.Checked = (comm.NetworkScanFlags & PlcCommNetworkScanSearchTypeFlags.SearchForTargetVersion) != 0;
                // The location checkbox is on if either location bit is set. The combo selection
                // above decides which of the two SetSearchFlags will rebuild.
                _chkNetworkLocation.Checked = (comm.NetworkScanFlags & (PlcCommNetworkScanSearchTypeFlags.SearchAtChildOfPlc | PlcCommNetworkScanSearchTypeFlags.SearchAtParent)) != 0;

                _cbUpdateWhileInStop.Checked = comm.UpdateWhileInStop;

                // The list is rebuilt on each load so that the extra obsolete entry added below
                // does not accumulate across reloads.
                _cbLoginType.Items.Clear();
                _cbLoginType.Items.AddRange(comm.PossibleLoginTypes);
                _tbUserName.Text = comm.Credentials.UserName;
                _tbPassword.Text = comm.Credentials.Password;

                // The stored type is no longer supported. A user-visible message and a deferred
                // update to Credentials are queued, and an explanatory entry is appended so an
                // entry exists at that enum value's index.
                if (comm.LoginType == LoginType.WithoutDeviceLogin)
                {
                    ScheduleUpdateOfObsoleteLoginType();
                    _cbLoginType.Items.Add(Strings.WithoutDeviceLogin_NoLongerSupported);
                }

                // The index is the numeric LoginType value, so PossibleLoginTypes must follow the
                // enum order. The handler this fires skips the write but still sets the
                // credentials panel's enabled state.
                _cbLoginType.SelectedIndex = (int)comm.LoginType;

                // Runs last so it sees the checkbox states just loaded, overriding the text box
                // enabling that the checkbox handlers did during the fill.
                EnableControls(comm.AddressDerivationType);

            }
            finally
            {
                _bDuringLoad = false;
            }
        }

        /// <summary>
        /// Posts an information message, then queues the model update on the primary thread instead
        /// of modifying the object in the middle of the load.
        /// </summary>
        private void ScheduleUpdateOfObsoleteLoginType()
        {
            SystemInstances.MessageStorage.AddMessage(
                DataserverMessageCategory.Singleton,
                new Message(Strings.WithoutDeviceLogin_AutomaticUpdate, Severity.Information));
            SystemInstances.Engine.InvokeInPrimaryThread(new Action(TryToUpdateLoginTypeForObsoleteType), null, true);
        }

        /// <summary>
        /// Fetches the modify object directly from the object manager, using the parent editor's
        /// project handle and guid. It switches the login to Credentials and empties the user name
        /// and password.
        /// </summary>
        private void TryToUpdateLoginTypeForObsoleteType()
        {
            // Declared outside the try block so the finally block can store the object back even
            // when the cast or an assignment throws. Exceptions are swallowed.
            IMetaObject metaObject = null;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_parentEditor.ProjectHandle, _parentEditor.ObjectGuid);
                IDataSourceObject dataSourceObjectToRead = (IDataSourceObject)metaObject.Object;
                StandardPLCDataSourceCommunication comm = ((StandardPLCDataSourceProviderBase)dataSourceObjectToRead.Provider)._Communication;
                comm.LoginType = LoginType.Credentials;
                comm.Credentials.UserName = string.Empty;
                comm.Credentials.Password = string.Empty;
            }
            catch
            {
            }
            finally
            {
                // When GetObjectToModify itself threw, metaObject is still null and nothing is
                // stored.
                if (metaObject != null)
                    SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
            }
        }

        #endregion

        #region 

        /// <summary>
        /// Pulls communication data from the device that owns the application, looked up in the
        /// primary project. For Fixed it copies the device address; for NetworkScan it copies the
        /// scan criteria; for Dynamic it does nothing. Any exception is reported through the
        /// message service with its message text.
        /// </summary>
        private void _llFromProject_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                IMetaObjectStub deviceStub = Utilities.GetOwningDevice(SystemInstances.Engine.Projects.PrimaryProject.Handle, dataSourceProviderToModify.ApplicationGuid);
                if (_rbFixCommAddr.Checked)
                {
                    // The chained assignment stores the address in the model and shows it. Because
                    // the load flag is not set, the resulting _tbAddress_TextChanged writes the
                    // same value once more.
                    _tbAddress.Text =  dataSourceProviderToModify._Communication.TargetAddress = Utilities.GetDeviceCommAddress(deviceStub);
                }
                else if (_rbNetworkScanCommAddr.Checked)
                {
                    // Fills the scan fields of the communication object in place. The text box
                    // updates below only mirror them, and each fires its TextChanged handler,
                    // which writes the same value back; the target type makes a round trip through
                    // ToString and int.Parse.
                    Utilities.GetDeviceCommunicationSettings(deviceStub, dataSourceProviderToModify._Communication);

                    _tbNodeName.Text = dataSourceProviderToModify._Communication.NetworkScanNodeName;
                    _tbTargetType.Text = dataSourceProviderToModify._Communication.NetworkScanTargetType.ToString();
                    _tbTargetId.Text = dataSourceProviderToModify._Communication.NetworkScanTargetId;
                    _tbTargetVersion.Text = dataSourceProviderToModify._Communication.NetworkScanTargetVersion;
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }
     
        #endregion
        
        #region Change Settings

        #region Communication Settings

        #region Expert Settings

        /// <summary>
        /// Only toggles visibility of the buffer fields. It is not gated by the load flag and
        /// writes nothing to the model.
        /// </summary>
        private void _cbExpertSettings_CheckedChanged(object sender, EventArgs e)
        {
            _pnExpert.Visible = _cbExpertSettings.Checked;
        }

        /// <summary>
        /// The address text is stored as typed, without validation. An empty text is stored as
        /// empty.
        /// </summary>
        private void _tbAddress_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;
                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.TargetAddress = _tbAddress.Text;
            }
        }

        /// <summary>
        /// On a successful parse the error icon is cleared and the value is stored; for example
        /// "4096" stores 4096. Empty text, non-digits or a value beyond int range shows the
        /// IntValueRequested error and leaves the stored size unchanged.
        /// </summary>
        private void _tbDefaultCommBuffer_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                int iVal = 0;
                try
                {
                    // int.Parse accepts a leading minus sign, so "-1" is stored.
                    iVal = int.Parse(_tbDefaultCommBuffer.Text);
                    _errorProvider.SetError(_tbDefaultCommBuffer, null);
                    StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                    comm.InitialCommBufferSize = iVal;
                }
                catch
                {
                    _errorProvider.SetError(_tbDefaultCommBuffer, Strings.IntValueRequested);
                }
            }
        }

        /// <summary>
        /// Same parse-and-flag scheme as the default buffer, but stored as ServiceBufferSize.
        /// </summary>
        private void _tbMonitoringBuffer_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                int iVal = 0;
                try
                {
                    iVal = int.Parse(_tbMonitoringBuffer.Text);
                    _errorProvider.SetError(_tbMonitoringBuffer, null);
                    StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                    comm.ServiceBufferSize = iVal;
                }
                catch
                {
                    _errorProvider.SetError(_tbMonitoringBuffer, Strings.IntValueRequested);
                }
            }
        }

        #endregion

        /// <summary>
        /// Parsed as uint, so negative input such as "-5" is rejected with the error icon. The
        /// value is then stored through an (int) cast.
        /// </summary>
        private void _tbUpdateRate_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                uint uiVal = 0;
                try
                {
                    uiVal = uint.Parse(_tbUpdateRate.Text);
                    _errorProvider.SetError(_tbUpdateRate, null);
                    StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                    comm.CycleTime = (int)uiVal;
                }
                catch
                {
                    _errorProvider.SetError(_tbUpdateRate, Strings.IntValueRequested);
                }
            }
        }

        #endregion

        #region Symbolic Configuration
        
        /// <summary>
        /// Fill the symbolic config settings from the symbolic config object
        /// </summary>
        private void InitializeSymbolicConfiguration()
        {
            // Only a symbolic provider offers monitoring modes. For any other provider, or an
            // empty mode list, the label and combo are hidden and the combo stays empty.
            StandardSymbolicDataSourceProvider symbolicProvider = GetObjectToRead() as StandardSymbolicDataSourceProvider;
            if (symbolicProvider == null)
            {
                _lblSymMonitoringType.Hide();
                _cbMonitoringType.Hide();
                return;
            }
            string[] modes = symbolicProvider.PossibleMonitoringModes;
            if (modes == null || modes.Length == 0)
            {
                _lblSymMonitoringType.Hide();
                _cbMonitoringType.Hide();
                return;
            }
            _cbMonitoringType.Items.AddRange(modes);
            // The stored index must lie within the mode list, otherwise ComboBox throws
            // ArgumentOutOfRangeException.
            _cbMonitoringType.SelectedIndex = symbolicProvider.MonitoringModeIndex;
        }

        /// <summary>
        /// Monitoring type has changed
        /// </summary>
        private void _cbMonitoringType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                // The modifiable provider decides view mode here. The new index goes to the
                // provider returned by GetObjectToModify.
                IDataSourceProvider dataSourceProviderToModify = GetObjectToModify();
                // Read first so that in view mode the user's choice can be reverted to the stored
                // index.
                StandardSymbolicDataSourceProvider symbolicProvider = GetObjectToRead() as StandardSymbolicDataSourceProvider;
                if (dataSourceProviderToModify == null)
                {
                    if (symbolicProvider != null)
                        _cbMonitoringType.SelectedIndex = symbolicProvider.MonitoringModeIndex;
                    return;
                }
                ((StandardSymbolicDataSourceProvider)dataSourceProviderToModify).MonitoringModeIndex = _cbMonitoringType.SelectedIndex;
            }
        }
        #endregion

        #region Addressing Configuration

        /// <summary>
        /// Shared KeyPress handler for every editable text box. It queries the modify object on
        /// each keystroke.
        /// </summary>
        private void OnChangingKeyPress(object sender, KeyPressEventArgs e)
        {
            IDataSourceProvider dataSourceProviderToModify = GetObjectToModify();
            if (dataSourceProviderToModify == null)
                e.Handled = true; // In view mode no key is allowed
        }

        /// <summary>
        /// Examples: Fixed enables only the address box and the link; NetworkScan enables the scan
        /// checkboxes and search-type combo, with each criterion box enabled only if its checkbox
        /// is ticked; Dynamic disables everything in the panel except the radios; Automatic
        /// collapses the panel and shows the hint label.
        /// </summary>
        private void EnableControls(PlcCommAddressDerivation addrDerivationType)
        {
            _tbAddress.Enabled = (addrDerivationType == PlcCommAddressDerivation.Fixed);

            bool bNetwScanEnabled = (addrDerivationType == PlcCommAddressDerivation.NetworkScan);
            _tbNodeName.Enabled = bNetwScanEnabled && _cbNodeName.Checked;
            _tbTargetType.Enabled = bNetwScanEnabled && _cbTargetType.Checked;
            _tbTargetId.Enabled = bNetwScanEnabled && _cbTargetId.Checked;
            _tbTargetVersion.Enabled = bNetwScanEnabled && _cbTargetVersion.Checked;
            _cbSearchType.Enabled = _cbNodeName.Enabled = _cbTargetType.Enabled = _cbTargetId.Enabled = bNetwScanEnabled;
            _cbTargetVersion.Enabled = _chkNetworkLocation.Enabled = bNetwScanEnabled;
            _cbNetworkLocationType.Enabled = bNetwScanEnabled && _chkNetworkLocation.Checked;
            _tbNetworkLocation.Enabled = bNetwScanEnabled && _chkNetworkLocation.Checked;
            _llFromProject.Enabled = 
                addrDerivationType == PlcCommAddressDerivation.Fixed || 
                addrDerivationType == PlcCommAddressDerivation.NetworkScan;

            // Collapsing subtracts the saved panel height from both the splitter distance and the
            // group height. For example, a 200-pixel panel moves a splitter at 450 to 250, and
            // switching back restores 450. The expanded flag prevents a second subtraction.
            if (addrDerivationType == PlcCommAddressDerivation.Automatic)
            {
                if (_manualConfigurationExpanded)
                {
                    _splitterComm.SplitterDistance -= _manualConfigPanelHeight;
                    _groupCommAddress.Height -= _manualConfigPanelHeight;
                
                    _panelManualConfiguration.Hide();
                    _manualConfigurationExpanded = false;
                }
                // Refilled on every call with Automatic, so the hint reflects the current device
                // at that moment.
                ShowAndFillCommHintLabel();
            }
            else
            {
                if (!_manualConfigurationExpanded)
                {
                    _splitterComm.SplitterDistance += _manualConfigPanelHeight;
                    _groupCommAddress.Height += _manualConfigPanelHeight;

                    _panelManualConfiguration.Show();
                    _manualConfigurationExpanded = true;
                }
                _lblCommHint.Hide();
            }
        }

        /// <summary>
        /// Starts from "[Undetermined]" in the localized text and keeps it when there is no read
        /// provider, the application object does not exist in the project, or the device has no
        /// scan information.
        /// </summary>
        private void ShowAndFillCommHintLabel()
        {
            _lblCommHint.Show();
            StandardPLCDataSourceProviderBase dsp = GetObjectToRead() as StandardPLCDataSourceProviderBase;
            string hint = string.Format("[{0}]", Strings.Undetermined);
            if (dsp != null)
            {
                int projectHandle = _parentEditor.ProjectHandle;
                Guid dsGuid = dsp.ApplicationGuid;
                if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, dsGuid))
                {
                    IMetaObjectStub target = Utilities.GetOwningDevice(projectHandle, dsGuid);
                    IScanInformation scanInfo = Utilities.GetDeviceCommScanInfo(target);
                    if (scanInfo != null)
                    {
                        // Without an IP address and port, the hint names the device and target;
                        // for example, DeviceName "Dev" and TargetName "T" give "[Dev] (T)". With
                        // an address, a localized text is shown instead.
                        if (string.IsNullOrEmpty(scanInfo.IPAddressAndPort))
                            hint = string.Format("[{0}] ({1})", scanInfo.DeviceName, scanInfo.TargetName);
                        else
                          hint = Strings.TCPConnectionNotYetImplemented;  
                    }                    
                }
            }
            _lblCommHint.Text = hint;
        }

        /// <summary>
        /// Stores the node name as typed. An empty text is stored as empty.
        /// </summary>
        private void _tbNodeName_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.NetworkScanNodeName = _tbNodeName.Text;
            }
        }

        /// <summary>
        /// Parsed as int like the buffer fields. "12" stores 12, while "12a" shows the error icon
        /// and keeps the previous target type.
        /// </summary>
        private void _tbTargetType_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;
                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                try { 
                    int targetType = int.Parse(_tbTargetType.Text);
                    _errorProvider.SetError(_tbTargetType, null);
                    
                    comm.NetworkScanTargetType = targetType;
                }
                catch
                {
                    _errorProvider.SetError(_tbTargetType, Strings.IntValueRequested);
                }
            }
        }

        /// <summary>
        /// Target id is free text, stored unvalidated.
        /// </summary>
        private void _tbTargetId_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.NetworkScanTargetId = _tbTargetId.Text;
            }
        }

        /// <summary>
        /// Version text is stored unvalidated, so any format is accepted.
        /// </summary>
        private void _tbTargetVersion_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.NetworkScanTargetVersion = _tbTargetVersion.Text;
            }
        }

        /// <summary>
        /// The location address is stored regardless of whether the location checkbox is ticked.
        /// SetSearchFlags decides whether it takes part in the scan.
        /// </summary>
        private void _tbNetworkLocation_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.NetworkScanChildOf = _tbNetworkLocation.Text;
            }
        }

        /// <summary>
        /// Set the search flags according to the current check- and comboBoxes
        /// </summary>
        private void SetSearchFlags()
        {
            // Flags are rebuilt from zero on every call, so any bit not represented by these
            // controls is cleared in the stored value.
            PlcCommNetworkScanSearchTypeFlags searchFlags = 0;
            if (_cbNodeName.Checked)
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchForNodeName;
            if (_cbTargetType.Checked)
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchForTargetType;
            if (_cbTargetId.Checked)
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchForTargetId;
            if (_cbTargetVersion.Checked)
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchForTargetVersion;

            // SelectedIndex -1, which occurs when no location types are offered, matches no case
            // and adds no location bit.
            if (_chkNetworkLocation.Checked)
                switch ((NetworkLocationType)_cbNetworkLocationType.SelectedIndex)
                {
                    case NetworkLocationType.DirectChildOfPlc:
                        searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAtChildOfPlc;
                        break;
                    case NetworkLocationType.DirectChildOfAddress:
                        searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAtParent;
                        break;
                    // The combined choice sets both location bits. Load reads either bit as
                    // ticking the location checkbox.
                    case NetworkLocationType.DirectChildOfPlcOrAddress:
                        searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAtChildOfPlc;
                        if (_cbNetworkLocationType.SelectedIndex == (int)NetworkLocationType.DirectChildOfPlcOrAddress)
                            searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAtParent;
                        break;
                }
            // Index 0 means SearchAll. Any other index, including -1 when the search-type combo is
            // hidden and empty, means SearchFirst.
            if (_cbSearchType.SelectedIndex == 0) 
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchAll;
            else
                searchFlags |= PlcCommNetworkScanSearchTypeFlags.SearchFirst;

            // The flags are computed in every case, but written only outside a load and only when
            // a modify object exists. In view mode the checkbox change remains only on screen.
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                comm.NetworkScanFlags = searchFlags;
            }
        }

        private void _cbSearchType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSearchFlags();
        }

        /// <summary>
        /// Enables the text box directly, without the NetworkScan check EnableControls applies.
        /// EnableControls overrides this at the end of a load.
        /// </summary>
        private void _cbNodeName_CheckedChanged(object sender, EventArgs e)
        {
            _tbNodeName.Enabled = _cbNodeName.Checked;
            SetSearchFlags();
        }

        private void _cbTargetType_CheckedChanged(object sender, EventArgs e)
        {
            _tbTargetType.Enabled = _cbTargetType.Checked;
            SetSearchFlags();
        }

        private void _cbTargetId_CheckedChanged(object sender, EventArgs e)
        {
            _tbTargetId.Enabled = _cbTargetId.Checked;
            SetSearchFlags();
        }

        private void _cbTargetVersion_CheckedChanged(object sender, EventArgs e)
        {
            _tbTargetVersion.Enabled = _cbTargetVersion.Checked;
            SetSearchFlags();
        }

        /// <summary>
        /// During a load, visibility is handled by LoadDataSourceObject instead, which hides the
        /// address box only for DirectChildOfPlc.
        /// </summary>
        private void _cbNetworkLocationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                // Only the two location types that involve an address show the text box.
                // DirectChildOfPlc hides it.
                _tbNetworkLocation.Visible = (_cbNetworkLocationType.SelectedIndex == (int)NetworkLocationType.DirectChildOfAddress) ||
                    (_cbNetworkLocationType.SelectedIndex == (int)NetworkLocationType.DirectChildOfPlcOrAddress);
                SetSearchFlags();
            }
        }

        private void _chkNetworkLocation_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                // Mirrors the location checkbox onto the type combo and address box, then rebuilds
                // the flags with or without a location bit.
                _cbNetworkLocationType.Enabled = _chkNetworkLocation.Checked;
                _tbNetworkLocation.Enabled = _chkNetworkLocation.Checked;
                SetSearchFlags();
            }
        }

        #endregion

        #region User Settings

        /// <summary>
        /// In view mode the checkbox is flipped back, so the stored value stays visible.
        /// </summary>
        private void _cbUpdateWhileInStop_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null)
                {
                    try
                    {
                        // Without the flag, the flip would raise this handler again, find no
                        // modify object, flip again, and recurse without end.
                        _bDuringLoad = true;
                        _cbUpdateWhileInStop.Checked = !_cbUpdateWhileInStop.Checked;
                    }
                    finally
                    {
                        _bDuringLoad = false;
                    }
                }
                else
                {
                    StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                    comm.UpdateWhileInStop = _cbUpdateWhileInStop.Checked;
                }
            }
        }

        /// <summary>
        /// In view mode the selection is restored from the read provider under the load flag, and
        /// the early return leaves the credentials panel as it was.
        /// </summary>
        private void _cbLoginType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null)
                {
                    try
                    {
                        _bDuringLoad = true;
                        dataSourceProviderToModify = GetObjectToRead() as StandardPLCDataSourceProviderBase;
                        if (dataSourceProviderToModify != null)
                            _cbLoginType.SelectedIndex = (int)dataSourceProviderToModify._Communication.LoginType;
                    }
                    finally
                    {
                        _bDuringLoad = false;
                    }
                    return;
                }
                else
                {
                    // The list index becomes the LoginType value directly, which relies on the
                    // list order matching the enum.
                    dataSourceProviderToModify._Communication.LoginType = (LoginType)_cbLoginType.SelectedIndex;
                }
            }

            // Also runs during a load. The user name and password fields are usable only while
            // Credentials is selected.
            _pnLoginCredentials.Enabled = _cbLoginType.SelectedIndex == (int)LoginType.Credentials;
        }

        /// <summary>
        /// Credentials are written field by field as typed. Nothing is written in view mode.
        /// </summary>
        private void _tbUserName_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                dataSourceProviderToModify._Communication.Credentials.UserName = _tbUserName.Text;
            }
        }

        /// <summary>
        /// The password text is stored in Credentials exactly as entered.
        /// </summary>
        private void _tbPassword_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;

                dataSourceProviderToModify._Communication.Credentials.Password = _tbPassword.Text;
            }
        }

        #endregion

        /// <summary>
        /// Shared by all four address radios. A single click can raise it more than once, for the
        /// radio being unchecked and the one being checked, but each run decides only from the
        /// current check states.
        /// </summary>
        private void _rbAddrTypeChanged(object sender, EventArgs e)
        {
            if (!_bDuringLoad)
            {
                StandardPLCDataSourceProviderBase dataSourceProviderToModify = GetObjectToModify() as StandardPLCDataSourceProviderBase;
                if (dataSourceProviderToModify == null) return;
                StandardPLCDataSourceCommunication comm = dataSourceProviderToModify._Communication;
                // The outer Automatic radio is tested first, because sub-radio states persist
                // inside the manual panel while Automatic is selected.
                if (_rbAutomatic.Checked) 
                    comm.AddressDerivationType = PlcCommAddressDerivation.Automatic;
                else if (_rbNetworkScanCommAddr.Checked)
                    comm.AddressDerivationType = PlcCommAddressDerivation.NetworkScan;
                else if (_rbFixCommAddr.Checked)
                    comm.AddressDerivationType = PlcCommAddressDerivation.Fixed;
                else // Manual
                {
                    // Reached when Manual is chosen and no sub-radio is checked. The device
                    // address is copied into the model and text box, and Dynamic is preselected,
                    // all under the load flag so the nested change events write nothing.
                    try
                    {
                        _bDuringLoad = true;
                        IMetaObjectStub deviceStub = Utilities.GetOwningDevice(SystemInstances.Engine.Projects.PrimaryProject.Handle, dataSourceProviderToModify.ApplicationGuid);
                        _tbAddress.Text = dataSourceProviderToModify._Communication.TargetAddress = Utilities.GetDeviceCommAddress(deviceStub);
                        // Checking this sub-radio inside the load flag keeps _rbAddrTypeChanged
                        // from re-entering for it.
                        _rbAutomaticCommAddr.Checked = true;
                    }
                    catch
                    { }
                    finally
                    {
                        _bDuringLoad = false;
                    }
                    // Dynamic is stored even if the device lookup threw, since that exception is
                    // swallowed above.
                    comm.AddressDerivationType = PlcCommAddressDerivation.Dynamic;
                }
                // Refreshes enabled states and panel layout for whichever derivation type was just
                // stored.
                EnableControls(comm.AddressDerivationType);
            }
        }

        #endregion
    }
}
