/*
 * Edits one connector's CAN bus settings inside a connector editor frame: the baud rate, the
 * network id and the FDT block-access flag. Reload copies the connector's host parameter set into
 * the controls while _bReloadActive is raised, which keeps the change handlers from writing values
 * back as they are loaded. The frame's ParameterChanged event only marks the page stale, and the
 * reload itself waits until IsHidden is set to false. Handlers fetch the connector with
 * GetConnector(ConnectorId, true) before writing, while Reload reads it with false. Application
 * login and device logout events switch the block checkbox on or off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Edit settings of CAN bus
    /// </summary>
    [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canbus_node.htm")]
    public class BusEditorPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance, IVisibleEditor
    {
        #region Members

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox _cbbBaudrate;
        private ErrorProvider _errorProvider1;
        private PictureBox pictureBox1;

        /// <summary>
        /// Checker run after every baud rate written to the parameter set.
        /// </summary>
        private CheckCANbusSettings _check = new CheckCANbusSettings();
        // currently used as connector editor frame
        private IConnectorEditorFrame _ParentFrame;

        // connector id
        private int _ConnectorId;
        // object needs reload
        private bool _bReload;
        /// <summary>
        /// Raised for the whole of Reload so that setting control values there does not echo back
        /// into the parameters through the change handlers.
        /// </summary>
        private bool _bReloadActive;
        /// <summary>
        /// Starts true, so the first reload happens when the page is first shown.
        /// </summary>
        private bool _bIsHidden = true;
        private GroupBox _grbFDT;
        private CheckBox _ckbBlockSdo;
        private NumericUpDown _numNetID;
        private Label _lblNetId;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        
        #endregion

        #region Ctors

        /// <summary>
        /// Constructor
        /// </summary>
        public BusEditorPage()
        {
            // The designer fills the baud rate list with nine entries from resources and caps the
            // network id box at 63. Reload may later replace that list.
            InitializeComponent();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the error provider was created with the components container. The child
            // controls are disposed by the base class.
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion
        
        #region IEditorPage
 
        /// <summary>
        /// Get or set the editor frame
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            // Subscribing to the new frame's ParameterChanged lets parameter edits made elsewhere
            // mark this page for reload. Setting null while a frame is held detaches that handler.
            set
            {
                //unregister, if old frame is not null and new frame is null
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= _ehParameterChanged;
                }
                else
                {
                    _ParentFrame = value;
                    _ParentFrame.ParameterChanged += _ehParameterChanged;
                }
            }
        }

        /// <summary>
        /// Get or set the connector id
        /// </summary>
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

        #endregion
        
        #region Handler

        /// <summary>
        /// Only sets a flag. The reload runs later, when IsHidden turns false.
        /// </summary>
        private void _ehParameterChanged( object sender, ParameterChangedEventArgs e )
        {
            _bReload = true;
        }

        #endregion

        #region Misc methods

        /// <summary>
        /// Reload the values from the parameterset of the connector
        /// </summary>
        public void Reload()
        {
            // Must be raised before any control is touched and lowered at the end. Otherwise the
            // baud rate text assignment below would fire TextChanged and rewrite the parameter
            // with the value just read.
            _bReloadActive = true;

            // baudrate
            IConnector conn = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            ElreVia.Core.LanguageModel.IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            object value = null;
            ElreVia.Core.LanguageModel.TypeClass target = default(ElreVia.Core.LanguageModel.TypeClass);
            IParameter param;

            #region Init Buadrate
            // The stored baud rate is multiplied by 1000 for display. For example, a parameter of
            // "250" is shown as "250000", and _cbbBaudrate_SelectedValueChanged divides by 1000
            // again when writing.
            if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_BAUDRATE))
            {
                param = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_BAUDRATE);
                SetAccessRight(param, this._cbbBaudrate);
                String strParamValue = param.Value;
                if (strParamValue != null && strParamValue != "")
                {
					// A value the IEC converter cannot read as an integer, or one that cannot be
					// converted, shows "1" instead of stopping the reload.
					try
                    {
				    converter.GetInteger(strParamValue, ref value, ref target);
                    this._cbbBaudrate.Text = (Convert.ToUInt32(value) * 1000).ToString();
                    }
                    catch
                    {
                        // in this case it is buggy, but don't bother the user and continue initialization
                        this._cbbBaudrate.Text = "1";    
                    }
                }

            }
            #endregion

            #region Init Net-Id

            // The network id row appears only when the connector carries that parameter, and the
            // range is held to 0 through 63.
            if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_NETID))
            {
                this._lblNetId.Visible = true;
                this._numNetID.Visible = true;
                this._numNetID.Minimum = 0x00;
                this._numNetID.Maximum = 0x3f;
                this._numNetID.Increment = 1;
                param = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_NETID);
                SetAccessRight(param, this._numNetID);
                String strParamValue = param.Value;
                if (!string.IsNullOrEmpty(strParamValue))
                {
                    UInt32 iparsed;
                    // Text that fails to parse leaves iparsed at 0, so the box shows 0.
                    UInt32.TryParse(strParamValue, out iparsed);
                    // NumericUpDown rejects a value outside 0..63 with an exception, which is
                    // swallowed here. A stored 70, for example, leaves the box at its previous
                    // value.
                    try
                    {
                        this._numNetID.Value = iparsed;
                    }
                    catch { }
                }
            }
            else
            {
                this._lblNetId.Visible = false;
                this._numNetID.Visible = false;
            }

            #endregion

            #region FDT
            // Becomes true only when a CANopen manager whose device object CANHelper.IsDTMDevice
            // accepts is found above this connector. It decides whether the FDT group is shown.
            bool bCreateFDT = false;
            if (conn != null)
            {
                IConnector7 iconnector7 = conn as IConnector7;
                IIoModuleIterator2 iterator = (IIoModuleIterator2)iconnector7.CreateModuleIterator();
                // Each pass moves to the first child of the current position and checks that
                // module. The loop stops at the first connector whose connector is module type 48
                // or a CANopen manager, or when there is no first child.
                while (iterator.MoveToFirstChild())
                {
                    IIoModuleReference modRef = iterator.Current;
                    // our module should always be a connector (the Parent connector could be an explicit connector)
                    if (modRef != null && (modRef.IsConnector || modRef.IsExplicitConnector))
                    {
                        IIoModuleEditorHelper helper = modRef.CreateEditorHelper();
                        if (helper != null)
                        {
                            // get parent
                            IConnector bxConn = helper.GetConnector(false);
                            if (bxConn != null)
                            {
                                // plain CAN bus parent
                                if (bxConn.ModuleType == 48)
                                {
                                    // update field bus datarates
                                    if (this._cbbBaudrate.Items != null && this._cbbBaudrate.Items.Count != 0)
                                    {
                                        // When the list still holds the 1000000 entry, it is cut
                                        // down to three rates. The previous selection is kept if
                                        // it is still offered.
                                        if (this._cbbBaudrate.Items.Contains("1000000"))
                                        {
                                            object oldItem = null;
                                            if (this._cbbBaudrate.SelectedItem != null)
                                            {
                                                oldItem = this._cbbBaudrate.SelectedItem;
                                            }
                                            _cbbBaudrate.Items.Clear();

                                            _cbbBaudrate.Items.Add("125000");
                                            _cbbBaudrate.Items.Add("250000");
                                            _cbbBaudrate.Items.Add("500000");

                                            if (oldItem != null)
                                            {
                                                if (this._cbbBaudrate.Items.Contains(oldItem))
                                                {
                                                    this._cbbBaudrate.SelectedItem = oldItem;
                                                }
                                                else
                                                {
                                                    // The guard is dropped briefly so that the fallback
                                                    // choice of 250000 is actually written. For example,
                                                    // a selection of "1000000" is not offered any more,
                                                    // so "250" is stored through the change handler.
                                                    this._bReloadActive = false;
                                                    this._cbbBaudrate.SelectedItem = this._cbbBaudrate.Items[1];
                                                    this._bReloadActive = true;
                                                }
                                            }
                                        }
                                    }
                                    //init the items if not already done this fill in editor
                                    if (this._cbbBaudrate.Items == null || this._cbbBaudrate.Items.Count == 0)
                                    {
                                        this._cbbBaudrate.Items.Add("125000");
                                        this._cbbBaudrate.Items.Add("250000");
                                        this._cbbBaudrate.Items.Add("500000");
                                        this._bReloadActive = false;
                                        this._cbbBaudrate.SelectedItem = this._cbbBaudrate.Items[1];
                                        this._bReloadActive = true;
                                    }
                                    break;
                                }
                                // enable FDT, if parent is CANopen manager with CANopen DTM
                                else
                                {
                                    if (bxConn.ModuleType == CANConstants.CANOPEN_MANAGER)
                                    {
                                        IDeviceObject9 masterDevObj = (IDeviceObject9)bxConn.GetDeviceObject();
                                        bCreateFDT = CANHelper.IsDTMDevice(masterDevObj);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (bCreateFDT)
                    {
                System.Type canOpenFDT = null;
                        try
                        {
                    // A failed plug-in lookup is treated the same as a missing plug-in: the FDT
                    // group stays hidden.
                    canOpenFDT = ComponentManager.Singleton.GetPlugInType(CANFDTConstants.FTD_GUID, false);
                        }
                catch {	}

                if (canOpenFDT != null && conn != null)
                        {
                    // The handlers write through GetConnector(ConnectorId, true), and the same
                    // call is used here before the flag parameter is added. It is created as a
                    // std:BOOL with read and readwrite access rights.
                    if (!conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_FDTBLOCKACCESS))
                    {
                        conn = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                        param = conn.HostParameterSet.AddParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS, "BlockFDTSDO", AccessRight.read, AccessRight.readwrite, ChannelType.None, "std:BOOL");
                    }
                    else
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS);
                    }
                    if (param != null)
                        {
                        SetAccessRight(param, this._ckbBlockSdo);
                        String strParamValue = param.Value;
                        if (strParamValue != null && strParamValue != "")
                        {
                                bool bValue;
                                // The checkbox handler stores "TRUE" or "FALSE". Boolean.TryParse
                                // ignores case, so both read back correctly. Unparsable text gives
                                // false.
                                Boolean.TryParse(strParamValue, out bValue);
                                this._ckbBlockSdo.Checked = bValue;
                            }
                        }
                    }
                        else
                    {
                        // Without the plug-in type the FDT group stays hidden, even under a DTM
                        // manager.
                        bCreateFDT = false;
                    }
                }
            else
                {
                // When FDT does not apply but an earlier flag parameter is still marked for
                // download, that mark is cleared on the writable connector so the stale flag is
                // not carried along.
                bool bNeedToSet = false;
                if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_FDTBLOCKACCESS))
                        {
                    param = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS);
                    if (param != null && param.Download)
                        {
                        IParameter5 param5 = param as IParameter5;
                        if (param5 != null)
                        {
                            conn = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                            if (conn != null)
                            {

                                param5 = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS) as IParameter5;
                                if (param5 != null)
                                {
                                    bNeedToSet = true;
                                }
                            }
                        }

                        if (bNeedToSet)
                        {
                            param5.SetDownload(false);
                        }
                    }
                }
            }

            // The group box holds the block checkbox, so hiding it hides the checkbox too.
            _grbFDT.Visible = bCreateFDT;

            #endregion FDT

            // From here on, user edits reach the parameters again.
            _bReloadActive = false;
        }

        /// <summary>
        /// Under Mono a box takes the first change of its text after its value was set for its own, so a network
        /// typed over the 0 the box was made with reached no ValueChanged: the network shown is taken here, and
        /// its change handler writes it before the editor is saved.
        /// </summary>
        public void Save(bool bCommit)
        {
            // Text that is not a number or falls outside Minimum..Maximum is left alone, so
            // assigning Value cannot throw. For example, "70" is skipped because the maximum is
            // 63.
            decimal dNetId;
            if (decimal.TryParse(_numNetID.Text, out dNetId) && dNetId >= _numNetID.Minimum && dNetId <= _numNetID.Maximum)
                _numNetID.Value = dNetId;
        }

        #endregion

        /// <summary>
        ///  Check weather a parameter is readonly and allow or block users input
        /// </summary>
        /// <param name="param"></param>
        /// <param name="ctrl"></param>
        public void SetAccessRight(IParameter param, Control ctrl)
        {
            // The control is enabled only when the access right includes the write bit. A
            // read-only parameter greys it out.
            AccessRight right = param.GetAccessRight(false);

            ctrl.Enabled = (right & AccessRight.write) != 0;
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusEditorPage));
            this._cbbBaudrate = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._ckbBlockSdo = new System.Windows.Forms.CheckBox();
            this._grbFDT = new System.Windows.Forms.GroupBox();
            this._lblNetId = new System.Windows.Forms.Label();
            this._numNetID = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this._grbFDT.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numNetID)).BeginInit();
            this.SuspendLayout();
            // 
            // _cbbBaudrate
            // 
            this._cbbBaudrate.Items.AddRange(new object[] {
            resources.GetString("_cbbBaudrate.Items"),
            resources.GetString("_cbbBaudrate.Items1"),
            resources.GetString("_cbbBaudrate.Items2"),
            resources.GetString("_cbbBaudrate.Items3"),
            resources.GetString("_cbbBaudrate.Items4"),
            resources.GetString("_cbbBaudrate.Items5"),
            resources.GetString("_cbbBaudrate.Items6"),
            resources.GetString("_cbbBaudrate.Items7"),
            resources.GetString("_cbbBaudrate.Items8")});
            resources.ApplyResources(this._cbbBaudrate, "_cbbBaudrate");
            this._cbbBaudrate.Name = "_cbbBaudrate";
            this._cbbBaudrate.SelectedValueChanged += new System.EventHandler(this._cbbBaudrate_SelectedValueChanged);
            this._cbbBaudrate.TextChanged += new System.EventHandler(this._cbbBaudrate_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _errorProvider1
            // 
            this._errorProvider1.ContainerControl = this;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PELTELOR.ElreVia.DeviceEditorCANbus.Strings.CAN;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // _ckbBlockSdo
            // 
            resources.ApplyResources(this._ckbBlockSdo, "_ckbBlockSdo");
            this._ckbBlockSdo.Name = "_ckbBlockSdo";
            this._ckbBlockSdo.UseVisualStyleBackColor = true;
            this._ckbBlockSdo.CheckedChanged += new System.EventHandler(this._ckbBlockSdo_CheckedChanged);
            // 
            // _grbFDT
            // 
            this._grbFDT.Controls.Add(this._ckbBlockSdo);
            resources.ApplyResources(this._grbFDT, "_grbFDT");
            this._grbFDT.Name = "_grbFDT";
            this._grbFDT.TabStop = false;
            // 
            // _lblNetId
            // 
            resources.ApplyResources(this._lblNetId, "_lblNetId");
            this._lblNetId.Name = "_lblNetId";
            // 
            // _numNetID
            // 
            resources.ApplyResources(this._numNetID, "_numNetID");
            this._numNetID.Maximum = new decimal(new int[] {
            63,
            0,
            0,
            0});
            this._numNetID.Name = "_numNetID";
            this._numNetID.ValueChanged += new System.EventHandler(this._numNetID_ValueChanged);
            // 
            // BusEditorPage
            // 
            this.Controls.Add(this._numNetID);
            this.Controls.Add(this._lblNetId);
            this.Controls.Add(this._grbFDT);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this._cbbBaudrate);
            this.Controls.Add(this.label1);
            this.Name = "BusEditorPage";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this._grbFDT.ResumeLayout(false);
            this._grbFDT.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numNetID)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Selected baudrate has changed, store selected value to parameter
        /// </summary>
        private void _cbbBaudrate_SelectedValueChanged(object sender, System.EventArgs e)
        {
            // Skipped during Reload. Reload itself lowers this guard only for the fallback
            // selections.
            if (!_bReloadActive)
            {
                IConnector conn = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_BAUDRATE))
                {
                    try
                    {
                        UInt32 nrAsUInt;
                        // Parsing that fails leaves 0, so "0" is stored. Integer division drops
                        // the remainder: "125500" is stored as "125". The catch only covers
                        // exceptions from the parameter access or the check.
                        UInt32.TryParse(this._cbbBaudrate.Text, out nrAsUInt);
                        nrAsUInt = nrAsUInt / 1000;
                        conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_BAUDRATE).Value = nrAsUInt.ToString();
                        // A write that succeeds clears any error icon left by an earlier failure.
                        _errorProvider1.SetError(this._cbbBaudrate, null);
                        if (_check != null)
                            _check.CheckData();
                    }
                    catch
                    {
                        _errorProvider1.SetError(this._cbbBaudrate, Strings.Error_Value);
                    }
                }
            }

        }

        private void _cbbBaudrate_TextChanged(object sender, EventArgs e)
        {
            // Typed text takes the same write path, once per keystroke. For example, typing
            // "125000" writes "0" for each prefix shorter than four digits and "125" at the end.
            _cbbBaudrate_SelectedValueChanged(sender, e);
        }

        #region IEditorPageAppearance Members

        /// <summary>
        /// Get the page control
        /// </summary>
        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Get the page icon
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                // The page has no icon of its own.
                return null;
            }
        }

        /// <summary>
        /// Get the page title
        /// </summary>
        public String PageName
        {
            get
            {
                return Strings.BusEditorPageName;
            }
        }

        #endregion
        
        #region Misc methods

        private void _ckbBlockSdo_CheckedChanged(object sender, EventArgs e)
        {
            // Reload sets Checked with the guard raised, so loading the flag does not write it
            // back.
            if (!_bReloadActive)
            {
                IConnector conn = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conn != null)
                {
                    IParameter5 param = null;
                    try
                    {
                        if (conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_FDTBLOCKACCESS))
                        {
                            param = conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_FDTBLOCKACCESS) as IParameter5;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is reported to the user, and param stays null, so
                        // nothing is written.
                        SystemInstances.Engine.Frame.MessageService.Error(Strings.ErrorSavingParams);
                        Debug.Write(ex.Message);
                    }
                    // Stored as "TRUE" or "FALSE", which is the form Reload parses.
                    if (param != null) param.Value = this._ckbBlockSdo.Checked.ToString().ToUpperInvariant();
                }
            }
        }

        #endregion

        protected override void OnHandleCreated(EventArgs e)
        {
            // Subscriptions follow the window handle, so they are removed again in
            // OnHandleDestroyed. Removing with a new delegate works because delegates compare
            // equal by target and method.
            SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
            SystemInstances.OnlineMgr.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);
            base.OnHandleCreated(e);
        }
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            SystemInstances.OnlineMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
            SystemInstances.OnlineMgr.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(OnlineMgr_AfterDeviceLogout);
        }

        private void OnlineMgr_AfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            // Overrides whatever SetAccessRight chose: the checkbox is editable only while the
            // active application is not logged in.
            _ckbBlockSdo.Enabled = !IsOnline();
        }

        private void OnlineMgr_AfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            _ckbBlockSdo.Enabled = !IsOnline();
        }

        /// <summary>
        /// Only the primary project's active application is checked. Without a primary project the
        /// page counts as offline.
        /// </summary>
        private bool IsOnline()
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project != null)
            {
                Guid app = project.ActiveApplication;
                IOnlineApplication onlApp = SystemInstances.OnlineMgr.GetApplication(app);
                return onlApp != null && onlApp.IsLoggedIn;
            }
            return false;
        }

        private void _numNetID_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_CANBUS_NETID))
                {
                    // The decimal value is written as plain digits, for example 5 becomes "5". It
                    // only happens when the connector has a network id parameter.
                    conn.HostParameterSet.GetParameter(CANConstants.CAN_CANBUS_NETID).Value = this._numNetID.Value.ToString();
                }
            }
        }

        #region IVisibleEditor

        public string PageIdentifier
        {
            // A fixed key identifying this page.
            get { return "CANBusPage"; }
        }

        public bool IsHidden
        {
            get { return _bIsHidden; }
            // Showing the page runs at most one Reload for any number of parameter changes made
            // while it was hidden. Changes made while it is visible wait until the next hide and
            // show.
            set
            {
                _bIsHidden = value;
                if (!_bIsHidden && _bReload)
                {
                    Reload();
                    _bReload = false;
                }
            }
        }

        #endregion
    }
}
