/*
 * Provides the editor page for the FSoE settings of an EtherCAT safety module: it shows the FSoE
 * address and user version, and it runs download, upload, delete, history, diagnosis and user
 * administration against the device. The owner first assigns ConnectorEditorFrame, ConnectorId and
 * Editor. Reload then reads the connector parameters into the controls and builds the
 * EL6900Project instance that every device operation goes through. Reload runs when the owner
 * calls it, or on the next Paint after the frame raises ParameterChanged. Login, logout and
 * device-update events from the online managers all feed EnableGroups, which turns the online
 * controls on or off. Device reads are asynchronous: each button hands StartReadCompleteIndex a
 * callback that decodes the returned byte arrays into the diagnosis or user tree models.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.LegacyOnlineManager;
using PELTELOR.ElreVia.EthercatModularDevice;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Ethercat.Safety;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// plugin page to parameterize FSoE Parameter in EtherCAT Safety Module
    /// </summary>
    [AssociatedOnlineHelpTopic("ELREVIA_Safety_for_EtherCAT_Safety_Module.chm::/EL6900_OLH_ethercat_slave_safetyparameter.htm")]
    public partial class EtherCATSafetyParameterPage : UserControl, IEditorPage3
    {
        /// <summary>
        /// the legacy online manager, if server is legacy
        /// </summary>
        private ILegacyOnlineManager _legacyOnlineManager;
        /// <summary>
        /// the connector id, provided by owner
        /// </summary>
        private int _ConnectorId;
        /// <summary>
        /// the connector editor frame
        /// </summary>
        private PELTELOR.ElreVia.DeviceEditor.IConnectorEditorFrame _ParentFrame;
        /// <summary>
        /// the editor
        /// </summary>
        private EthercatBaseEditor _editor;
        /// <summary>
        /// will be set by parameter changed event
        /// </summary>
        private bool _bReload;

        /// <summary>
        /// reload is active
        /// </summary>
        private bool _bReloadActive;

        /// <summary>
        /// Tree model behind the diagnosis view. Reload creates a fresh one, so an earlier
        /// diagnosis disappears after a reload. DiagnosisDataCallback clears and refills it on each
        /// read.
        /// </summary>
        private DiagnosisModel _diagmodel;

        /// <summary>
        /// The user list reuses the DiagnosisModel type. The row Index of the selected node is cast
        /// to byte and passed as the user index to download, delete, project delete and password
        /// change. The history decoder also maps a user byte back to a row by this same Index.
        /// </summary>
        private DiagnosisModel _usermodel;

        /// <summary>
        /// Created anew by each Reload from the host device. The button handlers, EnableGroups and
        /// OnHandleDestroyed all call into it directly, so they depend on Reload having run first.
        /// </summary>
        private EL6900Project _el6900updown;

        //administrator name
        public static readonly String stAdmin = "Administrator";

        /// <summary>
        /// Standard constructor
        /// </summary>
        public EtherCATSafetyParameterPage()
        {
            // Only builds the controls. Connector, model and project state exist only after the
            // owner sets the properties and Reload runs.
            InitializeComponent();
        }
        #region properties

        /// <summary>
        /// The ConnectorEditorFrame property
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            // A non-null value is stored and subscribed to ParameterChanged. Null removes the
            // handler from the current frame and returns early, so _ParentFrame keeps the old
            // frame and the getter still returns it.
            set
            {
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                    return;
                }
                _ParentFrame = value;
                // Each non-null assignment adds one subscription. The handler only sets a flag, so
                // duplicate subscriptions set the same flag again.
                _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
            }
            get
            {
                return _ParentFrame;
            }
        }

        /// <summary>
        /// The ConnectorId property
        /// </summary>
        public int ConnectorId
        {
            set
            {
                _ConnectorId = value;
            }
            get
            {
                return _ConnectorId;
            }
        }

        /// <summary>
        /// The Editor property
        /// </summary>
        internal EthercatBaseEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }
        #endregion

        /// <summary>
        /// parameter has changed, perform a reload
        /// </summary>
        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            // Only marks the page as stale. SafetyParameterPage_Paint runs the actual Reload on
            // the next repaint, so several parameter changes before one paint cause a single
            // reload.
            _bReload = true;
        }

        /// <summary>
        /// reload content
        /// </summary>
        public void Reload()
        {
            // Set before any control value is touched. Assigning Minimum, Maximum or Value below
            // fires the ValueChanged handlers, and they check this flag so reload values are not
            // written back into the connector. The finally block clears it even when an exception
            // escapes.
            _bReloadActive = true;

            //get device object
            IMetaObject host = GetHost();
            IDeviceObject dev = host.Object as IDeviceObject;
            // Replaces the previous project object. It is built from the editor's object GUID and
            // the host device found through GetHost.
            _el6900updown = new EL6900Project(this, ConnectorEditorFrame.Editor.ObjectGuid, dev);

            try
            {
                // New models discard everything shown before, so both lists are empty until the
                // user reads diagnosis or uploads users again.
                _diagmodel = new DiagnosisModel(_diagnosisListView);
                _diagnosisListView.Model = _diagmodel;
                _usermodel = new DiagnosisModel(_userListView);
                _userListView.Model = _usermodel;

                // The download panel stays hidden unless the top-level device has at least one
                // connector whose ModuleType is 1067. bShowDownload records the same condition so
                // the master and address lookup below runs only then.
                _panelDownload.Visible = false;
                bool bShowDownload = false;

                IDeviceObject devTop = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                if (devTop != null)
                {
                    foreach (IConnector connector in devTop.Connectors)
                    {
                        if (connector.ModuleType == 1067)
                        {
                            _panelDownload.Visible = true;
                            bShowDownload = true;
                        }
                    }
                }
                //checking, if master is configured for automatic address assignment
                if (bShowDownload)
                {
                    // This is the only use of _editor in Reload, so Editor must be assigned before
                    // Reload whenever the download panel is shown. MasterGuid is set only if the
                    // master's device object has a meta object.
                    IConnector connectorMaster = _editor.GetConnectorMaster();
                    if (connectorMaster != null)
                    {
                        IMetaObject metaLogic = connectorMaster.GetDeviceObject().MetaObject;
                        if (metaLogic != null)
                        {
                            _el6900updown.Services.MasterGuid = metaLogic.ObjectGuid;
                        }
                        bool bAutoAddr = false;
                        // The slave address is resolved only when the master carries
                        // ETC_AUTOCONFIG. Both the automatic and the user-defined branch sit
                        // inside this check, so without the parameter SlaveAddress is left unset
                        // here.
                        if (connectorMaster.HostParameterSet.Contains(ETCConstants.ETC_AUTOCONFIG))
                        {
                            IParameter auto = connectorMaster.HostParameterSet.GetParameter(ETCConstants.ETC_AUTOCONFIG);
                            if (!String.IsNullOrEmpty(auto.Value))
                            {
                                int iVal;
                                int.TryParse(auto.Value, out iVal);
                                // Only bit 0 decides. "3" gives 3 & 1 = 1, so addressing is
                                // automatic. "2" gives 0, so the user-defined address is used. A
                                // non-numeric value fails TryParse, leaves 0 and also selects
                                // user-defined.
                                bAutoAddr = ((iVal & 1) != 0);
                            }
                            if (bAutoAddr)
                            {
                                //calculate automatic address
                                IMetaObject host1 = ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject;
                                if (host1 != null)
                                {
                                    // Automatic addresses are offset by 1001 from the calculated
                                    // value; if CalculateAutoAddress returns 5, SlaveAddress
                                    // becomes 1006.
                                    _el6900updown.Services.SlaveAddress = (UInt16)(ETCHelper.CalculateAutoAddress(host1.ObjectGuid, host1.ProjectHandle) + 1001);
                                }
                            }
                            else
                            {
                                //user defined address
                                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                                // The user-defined address is read from the page's own connector,
                                // not the master.
                                if (connector.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
                                {
                                    string sVal = connector.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR).Value;
                                    if (!string.IsNullOrEmpty(sVal))
                                    {
                                        UInt16 usVal = 0;
                                        // A failed parse, or a value above 65535, leaves usVal at
                                        // 0, and that 0 is still assigned as the slave address.
                                        UInt16.TryParse(sVal, out usVal);
                                        _el6900updown.Services.SlaveAddress = (UInt16)usVal;
                                    }
                                }
                            }
                        }
                    }
                }
                // Limits are set before the stored values are loaded so the range checks below
                // compare against 1 and 65534. Raising Minimum can lift the current value and fire
                // ValueChanged; _bReloadActive keeps that from writing back.
                _numFSoEAddress.Minimum = 1;
                _numFSoEAddress.Maximum = 0xFFFE;
                _numVersion.Minimum = 1;
                _numVersion.Maximum = 0xFFFE;
                // All FSoE values of this page live in the host parameter set of the connector
                // identified by ConnectorId. The false argument is the form used for reads
                // throughout this file.
                IConnector connectorCurrent = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                //Get FSOE-Address
                if (connectorCurrent != null && connectorCurrent.HostParameterSet.Contains(ETCConstants.ETC_FSOE_ADDRESS))
                {
                    IParameter adParameter = connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_ADDRESS);
                    if (!string.IsNullOrEmpty(adParameter.Value))
                    {
                        uint iVal = 0;
                        uint.TryParse(adParameter.Value, out iVal);
                        // A value is applied only when it fits the control range, otherwise the
                        // control keeps its previous value. "300" is applied. "0" or an unparsable
                        // string gives 0, which is below Minimum and ignored. "70000" is above
                        // Maximum and ignored.
                        if (iVal >= _numFSoEAddress.Minimum && iVal <= _numFSoEAddress.Maximum)
                        {
                            _numFSoEAddress.Value = iVal;
                        }
                    }
                    //Get User Version
                    adParameter = connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_USERVERSION);
                    if (adParameter != null && !string.IsNullOrEmpty(adParameter.Value))
                    {
                        uint iVal = 0;
                        uint.TryParse(adParameter.Value, out iVal);
                        if (iVal >= _numVersion.Minimum && iVal <= _numVersion.Maximum)
                        {
                            _numVersion.Value = iVal;
                        }
                    }
                }
                // After the values are loaded, the online controls are re-evaluated. The three
                // user buttons stay disabled until users are uploaded and a row is selected,
                // because SelectionChanged and UploadUseCallback are what enable them.
                EnableGroups();
                _btAddUser.Enabled = false;
                _btDeleteUser.Enabled = false;
                _btChangePassword.Enabled = false;
            }
            finally
            {
                _bReloadActive = false;
            }
        }

        /// <summary>
        /// store editor content to parameter
        /// </summary>
        public void Save(bool bCommit)
        {
        }

        /// <summary>
        /// prepare for online mode
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // application state changes and login / logout at application level
            SystemInstances.OnlineMgr.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
            // These subscriptions are tied to the window handle's lifetime. OnHandleDestroyed
            // removes the same three handlers; removal matches because delegate equality compares
            // target and method.
            SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
            SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);

            //get device object
            IMetaObject host = GetHost();
            IDeviceObject dev = host.Object as IDeviceObject;
            // The legacy online manager is attached only when the device has customized online
            // functionality and the system instance is registered. If the device is already
            // online, the groups are enabled right away instead of waiting for a login event.
            if (CustomizedOnlineHelper.HasCustomizedOnlineFunctionality(dev))
            {
                // device login and logout at device/ plc config level
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILegacyOnlineManager).FullName))
                {
                    _legacyOnlineManager = (ILegacyOnlineManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILegacyOnlineManager).FullName);
                    Debug.Assert(_legacyOnlineManager != null);
                    _legacyOnlineManager.AfterDeviceLogin += new AfterLoginEventHandler(OnCustomizedOnlineManagerAfterDeviceLogin);
                    _legacyOnlineManager.AfterDeviceLogout += new AfterLogoutEventHandler(OnCustomizedOnlineManagerAfterDeviceLogout);
                    if (_legacyOnlineManager.IsOnline(dev.MetaObject.ObjectGuid))
                    {
                        EnableGroups();
                    }
                }
            }
            // Device updates are watched so that OnDeviceUpdated can attach or drop the legacy
            // manager when the device's customized online functionality changes later.
            IDeviceManager devman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
            if (devman != null)
            {
                devman.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
            }
            // The base handler is called only after all subscriptions are in place.
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// prepare for offline mode
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // Closes the project's service when the handle goes away. After that, every handler
            // added in OnHandleCreated or OnDeviceUpdated is removed again.
            _el6900updown.CloseService();
            // go back offline
            SystemInstances.OnlineMgr.ApplicationStateChanged -= new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
            SystemInstances.OnlineMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
            SystemInstances.OnlineMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
            if (_legacyOnlineManager != null)
            {
                _legacyOnlineManager.AfterDeviceLogin -= new AfterLoginEventHandler(OnCustomizedOnlineManagerAfterDeviceLogin);
                _legacyOnlineManager.AfterDeviceLogout -= new AfterLogoutEventHandler(OnCustomizedOnlineManagerAfterDeviceLogout);
            }
            IDeviceManager devman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
            if (devman != null)
            {
                devman.DeviceUpdated -= new DeviceEventHandler(OnDeviceUpdated);
            }
        }

        /// <summary>
        /// an application login/logout was executed
        /// </summary>
        private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
        {
            // Events for a GUID without an online application are ignored. In every other case the
            // state is recomputed from scratch by EnableGroups, not taken from the event
            // arguments.
            IOnlineApplication objOnlineApplication = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);
            if (objOnlineApplication == null)
            {
                return;
            }
            EnableGroups();
        }

        /// <summary>
        /// application login
        /// </summary>
        private void OnlineMgr_AfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            // Like the other login and logout handlers, this one ignores the event data and lets
            // EnableGroups query the current online state.
            EnableGroups();
        }

        /// <summary>
        /// application logout
        /// </summary>
        private void OnlineMgr_AfterApplicationLogout(object sender, OnlineEventArgs e)
        {
            EnableGroups();
        }

        /// <summary>
        /// device login at legacy online manager
        /// </summary>
        private void OnCustomizedOnlineManagerAfterDeviceLogin(object sender, LegacyOnlineEventArgs e)
        {
            EnableGroups();
        }

        /// <summary>
        /// device logout at legacy online manager
        /// </summary>
        private void OnCustomizedOnlineManagerAfterDeviceLogout(object sender, LegacyOnlineEventArgs e)
        {
            EnableGroups();
        }

        /// <summary>
        /// the device was updated, check for customized online functionality
        /// </summary>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            // Reacts only to updates of the device hosting this page; updates for other devices
            // are ignored.
            IMetaObject host = GetHost();
            if (host != null && host.ObjectGuid == e.ObjectGuid)
            {
                IDeviceObject dev = host.Object as IDeviceObject;
                if (CustomizedOnlineHelper.HasCustomizedOnlineFunctionality(dev))
                {
                    // The null check prevents a second subscription when the device is updated
                    // again while the manager is already attached.
                    if (_legacyOnlineManager == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILegacyOnlineManager).FullName))
                    {
                        _legacyOnlineManager = (ILegacyOnlineManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILegacyOnlineManager).FullName);
                        Debug.Assert(_legacyOnlineManager != null);
                        _legacyOnlineManager.AfterDeviceLogin += new AfterLoginEventHandler(OnCustomizedOnlineManagerAfterDeviceLogin);
                        _legacyOnlineManager.AfterDeviceLogout += new AfterLogoutEventHandler(OnCustomizedOnlineManagerAfterDeviceLogout);
                    }
                }
                else
                {
                    if (_legacyOnlineManager != null)
                    {
                        _legacyOnlineManager.AfterDeviceLogin -= new AfterLoginEventHandler(OnCustomizedOnlineManagerAfterDeviceLogin);
                        _legacyOnlineManager.AfterDeviceLogout -= new AfterLogoutEventHandler(OnCustomizedOnlineManagerAfterDeviceLogout);
                    }
                    // Once the device loses customized functionality, the page falls back to the
                    // editor's online application in EnableGroups.
                    _legacyOnlineManager = null;
                }
                EnableGroups();
            }
        }

        /// <summary>
        /// enable the online functions depending on the online state
        /// </summary>
        private void EnableGroups()
        {
            // Online is taken from one of two sources. With a legacy manager it is that manager's
            // per-device state. Otherwise the editor's online application must exist and be in
            // ApplicationState.Run.
            bool bOnline = false;
            if (_legacyOnlineManager != null)
            {
                IMetaObject host = GetHost();
                bOnline = _legacyOnlineManager.IsOnline(host.ObjectGuid);
            }
            else
            {
                Guid guidApplication = Guid.Empty;
                // Any exception in the application lookup is swallowed, for example a null
                // application returned by GetApplication. bOnline then stays false and the
                // controls are disabled.
                try
                {
                    if (_editor != null)
                    {
                        guidApplication = _editor.OnlineState.OnlineApplication;
                    }
                    if (guidApplication != Guid.Empty)
                    {
                        IOnlineApplication onlineApplication = SystemInstances.OnlineMgr.GetApplication(guidApplication);
                        if (onlineApplication.ApplicationState == ApplicationState.Run)
                        {
                            bOnline = true;
                        }
                    }
                }
                catch
                {
                }
            }
            ICommandManager3 commandManager = (ICommandManager3)SystemInstances.Engine.CommandManager;
            // Both the generate and the compare command of the project must be registered with the
            // command manager. If either is missing, all online controls stay disabled even while
            // online.
            if (commandManager.GetCommand(_el6900updown.GUIDGENERATEEL6900) == null || commandManager.GetCommand(_el6900updown.GUIDCOMPAREEL6900) == null)
            {
                bOnline = false;
            }
            // Disabling _grpUserAdmin also disables the user buttons inside it, independent of
            // their own Enabled flags set elsewhere.
            _btDownloadEL6900.Enabled = bOnline;
            _btUpload.Enabled = bOnline;
            _btDelete.Enabled = bOnline;
            _btHistory.Enabled = bOnline;
            _grpDiagnosis.Enabled = bOnline;
            _grpUserAdmin.Enabled = bOnline;
        }

        /// <summary>
        /// get the meta object of the host device
        /// </summary>
        private IMetaObject GetHost()
        {
            // Returns null at each missing link: no frame, no IConnector3, no host device, or a
            // host without a meta object.
            if (ConnectorEditorFrame == null)
            {
                return null;
            }
            IConnector3 connector = ConnectorEditorFrame.GetConnector(ConnectorId, false) as IConnector3;
            if (connector == null)
            {
                return null;
            }
            IDeviceObject host = connector.GetHost();
            if (host == null || host.MetaObject == null)
            {
                return null;
            }
            return host.MetaObject;
        }

        private void _numFSoEAddress_ValueChanged(object sender, EventArgs e)
        {
            // User edits are written immediately as the decimal text of the control value; for
            // example 300 becomes "300". Nothing is written when the connector lacks
            // ETC_FSOE_ADDRESS.
            if (!_bReloadActive)
            {
                // The true argument is the form this page uses whenever it writes parameters,
                // while reads pass false.
                IConnector connectorCurrent = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connectorCurrent != null && connectorCurrent.HostParameterSet.Contains(ETCConstants.ETC_FSOE_ADDRESS))
                {
                    connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_ADDRESS).Value = _numFSoEAddress.Value.ToString();
                }
            }
        }

        private void _btDownloadEL6900_Click(object sender, EventArgs e)
        {
            // With no row selected, the download runs as the administrator with user index 0.
            string userName = stAdmin;
            byte userIndex = 0;
            if (_userListView.SelectedNodes.Count > 0)
            {
                TreeTableViewNode node = _userListView.SelectedNodes[0];
                userName = ((_userListView.GetModelNode(node)) as DiagnosisNode).Text;
                userIndex = (byte)_userListView.SelectedNodes[0].Index;
            }
            byte slaves = 0;
            IConnector connectorCurrent = ConnectorEditorFrame.GetConnector(_ConnectorId, false);
            if (connectorCurrent.HostParameterSet.Contains(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES))
            {
                // A missing parameter, an unparsable value or a number above 255 leaves slaves at
                // 0.
                byte.TryParse(connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES).Value, out slaves);
            }
            // The numeric controls are limited to 1 through 65534 by Reload, so both casts fit
            // UInt16.
            _el6900updown.StartDownload(ConnectorEditorFrame, ConnectorId, userName, userIndex, (UInt16) _numFSoEAddress.Value, (UInt16)_numVersion.Value, slaves);
        }

        private void _btUpload_Click(object sender, EventArgs e)
        {
            // The upload reads from the top-level device associated with the frame, not from the
            // connector's host.
            _el6900updown.StartUpload(ConnectorEditorFrame.GetAssociatedDeviceObject(false));
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // No standard command is offered, and ExecuteStandardCommand does nothing.
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
            // Only the safety position identifier is handled, by focusing the FSoE address field.
            // Every other position is ignored.
            if (nPosition == ETCConstants.SAFETYPOSITIONID)
            {
                _numFSoEAddress.Focus();
            }
        }

        public void UnmarkAll(object tag)
        {
        }

        public void GetSelection(out long lPosition, out short sOffset, out int nLength)
        {
            // Always reports position -1, offset -1 and length 0.
            lPosition = -1;
            sOffset = -1;
            nLength = 0;
        }

        public bool HasOnlineMode
        {
            get
            {
                return true;
            }
        }

        private void _btHistory_Click(object sender, EventArgs e)
        {
            List<uint> Indexes = new List<uint>();
            // The history is read from this single index. The asynchronous result is passed to
            // HistoryUploadFinished.
            Indexes.Add(8201u);
            _el6900updown.StartReadCompleteIndex(ConnectorEditorFrame.GetAssociatedDeviceObject(false), HistoryUploadFinished, Indexes);
        }

        private void HistoryUploadFinished(IAsyncResult result)
        {
            // Each entry needs at least 10 bytes. Byte 0 is the user, byte 1 the list key, bytes
            // 2–5 the seconds, bytes 6–7 the version and bytes 8–9 the CRC. The SortedList orders
            // entries by byte 1 in ascending order.
            SortedList<byte, VersionHistoryData> listVersions = new SortedList<byte, VersionHistoryData>();
            if (result.AsyncState != null)
            {
                List<TwinCATSafetyData> listData = result.AsyncState as List<TwinCATSafetyData>;
                if (listData != null)
                {
                    foreach (TwinCATSafetyData data in listData)
                    {
                        if (data.byData.Length >= 10)
                        {
                            VersionHistoryData vd = new VersionHistoryData();
                            // User byte 0 means the administrator. With 3 rows, byte 2 takes the
                            // third row's text, while byte 5 falls back to the formatted Username
                            // string with 5.
                            if (data.byData[0] == 0)
                            {
                                vd.stUserName = stAdmin;
                            }
                            else if (_userListView.Nodes.Count > data.byData[0])
                            {
                                TreeTableViewNode node = _userListView.Nodes[data.byData[0]];
                                vd.stUserName = (_userListView.GetModelNode(node) as DiagnosisNode).Text;
                            }
                            else
                            {
                                vd.stUserName = String.Format(SafetyStrings.Username, data.byData[0]);
                            }
                            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0);
                            // Bytes 2–5 are read as an unsigned 32-bit count of seconds added to
                            // the start value above; a count of 60 gives one minute after start.
                            // BitConverter uses the machine's byte order.
                            vd.Timestamp = start.AddSeconds(BitConverter.ToUInt32(data.byData, 2));

                            vd.uiVersion = BitConverter.ToUInt16(data.byData, 6);
                            vd.uiCRC = BitConverter.ToUInt16(data.byData, 8);
                            // Entries with key 0 are dropped, and for a repeated key only the
                            // first entry is kept.
                            if (data.byData[1] != 0 && !listVersions.ContainsKey(data.byData[1]))
                            {
                                listVersions.Add(data.byData[1], vd);
                            }
                        }
                    }
                }
            }
            // The dialog is shown even when the read returned nothing, then with an empty list.
            // ShowDialog does not dispose the form on close, hence the explicit Dispose.
            VersionHistoryForm form = new VersionHistoryForm(listVersions);
            form.ShowDialog();
            form.Dispose();
        }

        private void _numVersion_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connectorCurrent = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connectorCurrent != null)
                {
                    IParameter param = connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_USERVERSION);
                    if (param == null)
                    {
                        // The user version parameter is created on first edit when the connector
                        // does not yet have it.
                        param = connectorCurrent.HostParameterSet.AddParameter(ETCConstants.ETC_FSOE_USERVERSION, "FSoE User Version", AccessRight.Default, AccessRight.Default, ChannelType.Default, "std:WORD");
                    }
                    if (param != null)
                    {
                        // SetDownload(false) is applied on every write, before the value is set,
                        // whenever the parameter supports IParameter5.
                        if (param is IParameter5)
                        {
                            (param as IParameter5).SetDownload(false);
                        }
                        param.Value = _numVersion.Value.ToString();
                    }
                }
            }
        }

        private void _btReadDiagnosis_Click(object sender, EventArgs e)
        {
            List<uint> Indexes = new List<uint>();
            // One read covers five indexes. DiagnosisDataCallback decodes them entry by entry,
            // switching on usIndex.
            Indexes.Add(8208u);
            Indexes.Add(8464u);
            Indexes.Add(8480u);
            Indexes.Add(8496u);
            Indexes.Add(61696u);
            _el6900updown.StartReadCompleteIndex(ConnectorEditorFrame.GetAssociatedDeviceObject(false), DiagnosisDataCallback, Indexes);
        }

        private void DiagnosisDataCallback(IAsyncResult result)
        {
            // The model is cleared first, so each read replaces the previous diagnosis. A null
            // AsyncState leaves the view empty.
            _diagmodel.Clear();
            if (result.AsyncState != null)
            {
                bool bError = false;
                List<TwinCATSafetyData> listData = result.AsyncState as List<TwinCATSafetyData>;
                // Maps subindex to FSoE address. Entries of the first index fill it and entries of
                // the second index look it up, so a connection error is shown only if its address
                // entry appeared earlier in the result list.
                Dictionary<byte, UInt16> listFSoEAddresses = new Dictionary<byte, UInt16>();
                foreach (TwinCATSafetyData data in listData)
                {
                    switch (data.usIndex)
                    {
                        case 8208:
                            // The data needs at least 22 bytes; the address is bytes 20 and 21,
                            // low byte first. With bytes 10 and 1 it is 10 + 1·256 = 266.
                            // Dictionary.Add throws if a subindex appears twice.
                            if (data.byData.Length > 21)
                            {
                                UInt16 usVal = (UInt16)(data.byData[20] + (data.byData[21] * 256));
                                listFSoEAddresses.Add(data.bySubIndex, usVal);
                            }
                            break;
                        case 8464:
                            if (data.byData.Length > 1)
                            {
                                byte errorState = data.byData[1];
                                // A connection gets a node only when its state byte is nonzero and
                                // its address was recorded above. Any such node sets bError.
                                if (errorState != 0 && listFSoEAddresses.ContainsKey(data.bySubIndex))
                                {
                                    DiagnosisNode root = _diagmodel.AdRootNode(String.Format(SafetyStrings.DiagFSoEConnection, listFSoEAddresses[data.bySubIndex]));
                                    bError = true;
                                    // The low four bits select the error detail, while bits 32, 64
                                    // and 128 each add a flag child. For example, 52 = 32 + 16 + 4
                                    // adds the slave-no-process-data child, takes bit 16 as a
                                    // slave error, and adds the wrong-CRC detail for state 4.
                                    byte bstate = (byte)(errorState & (byte)(15));
                                    if ((errorState & 32) != 0)
                                    {
                                        _diagmodel.AddChildNode(SafetyStrings.DiagSlaveNoProcessData, root);
                                    }
                                    if ((errorState & 64) != 0)
                                    {
                                        _diagmodel.AddChildNode(SafetyStrings.DiagConnectionInStartup, root);
                                    }
                                    if ((errorState & 128) != 0)
                                    {
                                        _diagmodel.AddChildNode(SafetyStrings.DiagMasterNoProcessData, root);
                                    }
                                    if (bstate != 0)
                                    {
                                        DiagnosisNode error = null;
                                        // Bit 16 decides whether the error node is labeled as
                                        // master or slave error.
                                        if ((errorState & 16) == 0)
                                        {
                                            error = _diagmodel.AddChildNode(SafetyStrings.DiagMasterError, root);
                                        }
                                        else
                                        {
                                            error = _diagmodel.AddChildNode(SafetyStrings.DiagSlaveError, root);
                                        }
                                        switch (bstate)
                                        {
                                            // A state of 13 adds the error node without any detail
                                            // child. States 14 and 15 have no case and behave the
                                            // same way.
                                            case 13:
                                                break;
                                            case 1:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagNotAllowedCommand, error);
                                                break;
                                            case 2:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagUnknownCommand, error);
                                                break;
                                            case 3:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongConnectionID, error);
                                                break;
                                            case 4:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongCRC, error);
                                                break;
                                            case 5:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWachdogExpired, error);
                                                break;
                                            case 6:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongFSoEAddress, error);
                                                break;
                                            case 7:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongData, error);
                                                break;
                                            case 8:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongLengthCommParam, error);
                                                break;
                                            case 9:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongCommParam, error);
                                                break;
                                            case 10:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongLengthUserParam, error);
                                                break;
                                            case 11:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagWrongUserParam, error);
                                                break;
                                            case 12:
                                                _diagmodel.AddChildNode(SafetyStrings.DiagUnexpectedSessionCommand, error);
                                                break;
                                        }
                                    }
                                }
                            }
                            break;
                        case 8480:
                            {
                                // Status codes 1 through 5 are named and any other value adds no
                                // node. Only 4 counts as an error.
                                byte devStatus = data.byData[0];
                                string state = string.Empty;
                                switch (devStatus)
                                {
                                    case 1:
                                        state = SafetyStrings.DiagRun;
                                        break;
                                    case 2:
                                        state = SafetyStrings.DiagStop;
                                        break;
                                    case 3:
                                        state = SafetyStrings.DiagSafe;
                                        break;
                                    case 4:
                                        state = SafetyStrings.DiagError;
                                        bError = true;
                                        break;
                                    case 5:
                                        state = SafetyStrings.DiagReset;
                                        break;

                                }
                                if (!string.IsNullOrEmpty(state))
                                {
                                    _diagmodel.AdRootNode(String.Format(SafetyStrings.DiagSafePOUStatus, data.bySubIndex, state, devStatus));
                                }
                                break;
                            }
                        case 8496:
                            {
                                // Byte 0 is the block type, byte 1 the status and bytes 2–3 the
                                // function number. A node is added only when both the block type
                                // and the status are known values.
                                byte blockType = data.byData[0];
                                byte devStatus = data.byData[1];
                                string block = string.Empty;
                                switch (blockType)
                                {
                                    case 11:
                                        block = SafetyStrings.DiagFBEStop;
                                        break;
                                    case 12:
                                        block = SafetyStrings.DiagFBMon;
                                        break;
                                    case 13:
                                        block = SafetyStrings.DiagFBAnd;
                                        break;
                                    case 14:
                                        block = SafetyStrings.DiagFBOr;
                                        break;
                                    case 15:
                                        block = SafetyStrings.DiagFBDecoupler;
                                        break;
                                    case 16:
                                        block = SafetyStrings.DiagFBMode;
                                        break;
                                    case 20:
                                        block = SafetyStrings.DiagFBTwoHand;
                                        break;
                                    case 21:
                                        block = SafetyStrings.DiagFBEDM;
                                        break;
                                    case 22:
                                        block = SafetyStrings.DiagFBMuting;
                                        break;
                                    case 23:
                                        block = SafetyStrings.DiagFBRS;
                                        break;
                                    case 24:
                                        block = SafetyStrings.DiagFBSR;
                                        break;
                                    case 25:
                                        block = SafetyStrings.DiagFBTof;
                                        break;
                                    case 26:
                                        block = SafetyStrings.DiagFBTon;
                                        break;
                                    case 27:
                                        block = SafetyStrings.DiagFBCS;
                                        break;
                                }
                                string state = string.Empty;
                                switch (devStatus)
                                {
                                    case 1:
                                        state = SafetyStrings.DiagRun;
                                        break;
                                    case 2:
                                        state = SafetyStrings.DiagStop;
                                        break;
                                    case 3:
                                        state = SafetyStrings.DiagSafe;
                                        break;
                                    case 4:
                                        state = SafetyStrings.DiagError;
                                        bError = true;
                                        break;
                                    case 5:
                                        state = SafetyStrings.DiagReset;
                                        break;

                                }
                                UInt16 funcNo = BitConverter.ToUInt16(data.byData, 2);
                                if (!string.IsNullOrEmpty(block) && !string.IsNullOrEmpty(state))
                                {
                                    _diagmodel.AdRootNode(String.Format(SafetyStrings.DiagFunctionBlock, data.bySubIndex, block, state, devStatus, funcNo));
                                }
                            }
                            break;
                        case 61696:
                            // Subindex 1 carries the project state. Subindexes 9 and 10 are input
                            // and output size mismatch flags, where any nonzero byte is an error.
                            switch (data.bySubIndex)
                            {
                                case 1:
                                    {
                                        string projState = string.Empty;
                                        byte state = data.byData[0];
                                        switch (state)
                                        {
                                            case 0:
                                                projState = SafetyStrings.DiagOffline;
                                                break;
                                            case 1:
                                                projState = SafetyStrings.DiagRun;
                                                break;
                                            case 2:
                                                projState = SafetyStrings.DiagStop;
                                                break;
                                            case 3:
                                                projState = SafetyStrings.DiagStart;
                                                break;
                                            case 4:
                                                projState = SafetyStrings.DiagRestore;
                                                break;
                                            // Only state 7 counts as an error. States 5, 6 and
                                            // values above 7 add no node.
                                            case 7:
                                                projState = SafetyStrings.DiagFault;
                                                bError = true;
                                                break;
                                        }
                                        if (!string.IsNullOrEmpty(projState))
                                        {
                                            _diagmodel.AdRootNode(String.Format(SafetyStrings.DiagProjectState, projState, state));
                                        }
                                        break;
                                    }
                                case 9:
                                    if (data.byData[0] != 0)
                                    {
                                        _diagmodel.AdRootNode(SafetyStrings.DiagInputSizeMismatch);
                                        bError = true;
                                    }
                                    break;
                                case 10:
                                    if (data.byData[0] != 0)
                                    {
                                        _diagmodel.AdRootNode(SafetyStrings.DiagOutputSizeMismatch);
                                        bError = true;
                                    }
                                    break;
                            }
                            break;
                    }
                }
                // The OK node appears only when no entry was flagged, including when the read
                // returned no entries at all.
                if (!bError)
                {
                    _diagmodel.AdRootNode(SafetyStrings.DiagOK);
                }
            }
        }

        private void _btUploadUser_Click(object sender, EventArgs e)
        {
            List<uint> Indexes = new List<uint>();
            // User names are read from this index. AddUser and DeleteUser get the same callback so
            // the list is rebuilt after they run.
            Indexes.Add(8200u);
            _el6900updown.StartReadCompleteIndex(ConnectorEditorFrame.GetAssociatedDeviceObject(false), UploadUseCallback, Indexes);
        }


        private void UploadUseCallback(IAsyncResult result)
        {
            // Cleared before decoding, so the list always shows only the latest upload, and node
            // indexes restart at 0.
            _usermodel.Clear();
            if (result.AsyncState != null)
            {
                List<TwinCATSafetyData> listData = result.AsyncState as List<TwinCATSafetyData>;
                foreach (TwinCATSafetyData data in listData)
                {
                    string name = string.Empty;
                    // Up to 16 bytes are read as characters and a zero byte ends the name early.
                    // For example, the bytes of "Bob" followed by 0 give "Bob".
                    for (int i = 0; i < 16; i++)
                    {
                        char c = ' ';
                        try
                        {
                            if (data.byData[i] == 0)
                            {
                                break;
                            }
                            c = (char)data.byData[i];
                        }
                        catch { }
                        // Reading past the end of byData throws, and the empty catch leaves c as a
                        // space. A 3-byte "Bob" without a terminator therefore becomes "Bob"
                        // followed by 13 spaces.
                        name = name + c;
                    }
                    // An entry whose first byte is 0 yields an empty name and adds no row.
                    if (!string.IsNullOrEmpty(name))
                    {
                        _usermodel.AdRootNode(name);
                    }
                }
                // The list holds at most 8 users. With 8 rows Add is disabled, and Delete and
                // Change Password wait for a new selection.
                _btAddUser.Enabled = _userListView.Nodes.Count < 8;
                _btDeleteUser.Enabled = false;
                _btChangePassword.Enabled = false;
            }
        }

        private void _btAddUser_Click(object sender, EventArgs e)
        {
            // The count check below uses the rows present right after AddUser returns.
            _el6900updown.AddUser(ConnectorEditorFrame, ConnectorId, UploadUseCallback, (UInt16)_numFSoEAddress.Value);
            if (_userListView.Nodes.Count >= 8)
            {
                _btAddUser.Enabled = false;
            }
        }

        private void _btDeleteUser_Click(object sender, EventArgs e)
        {
            if (_userListView.SelectedNodes.Count > 0)
            {
                // The selected row's Index is sent as the user index, and
                // _userListView_SelectionChanged keeps row 0 from reaching here.
                _el6900updown.DeleteUser(ConnectorEditorFrame, ConnectorId, UploadUseCallback, (UInt16)_numFSoEAddress.Value, (byte)_userListView.SelectedNodes[0].Index);
            }
        }

        private void _btChangePassword_Click(object sender, EventArgs e)
        {
            if (_userListView.SelectedNodes.Count > 0)
            {
                TreeTableViewNode node = _userListView.SelectedNodes[0];
                string userName = ((_userListView.GetModelNode(node)) as DiagnosisNode).Text;
                // Sends both the row text as the name and the row Index as the user index of the
                // selected user.
                _el6900updown.ChangePassword(ConnectorEditorFrame, ConnectorId, (UInt16)_numFSoEAddress.Value, userName, (byte)_userListView.SelectedNodes[0].Index);
            }
        }

        private void _userListView_SelectionChanged(object sender, EventArgs e)
        {
            if (_userListView.SelectedNodes.Count > 0)
            {
                // The first row, index 0, can never be deleted. Every selected row can have its
                // password changed.
                _btDeleteUser.Enabled = _userListView.SelectedNodes[0].Index != 0 ? true : false;
                _btChangePassword.Enabled = true;
            }
            else
            {
                _btChangePassword.Enabled = false;
                _btDeleteUser.Enabled = false;
            }
        }

        private void _btRestoreMode_Click(object sender, EventArgs e)
        {
            // The dialog is filled from the project before it is shown modally. Changes are
            // written only when it closes with OK.
            RestoreMode form = new RestoreMode();

            IConnector connectorCurrent = ConnectorEditorFrame.GetConnector(_ConnectorId, false);
            IDeviceObject device = connectorCurrent.GetDeviceObject();
            IMetaObjectStub logic = SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);
            // Without a safety application the list stays empty, but the CRC slave count is still
            // loaded and saved.
            IMetaObject safetyTask = EL6900Project.FindSafetyApplication(logic);
            if (safetyTask != null)
            {
                Guid[] ioGuids = (safetyTask.Object as IEtherCATSafetyApplication).GetLogicalIOs();
                foreach (Guid guid in ioGuids)
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(device.MetaObject.ProjectHandle, guid);
                    if (mo.Object is IDeviceObject)
                    {
                        IDeviceObject dev = mo.Object as IDeviceObject;
                        // Only logical devices are listed, one item per connector that carries
                        // ETC_FSOE_SAVECRCVALUE, labeled "object name (device name)". An item is
                        // pre-checked when the value parses as true; bool.TryParse accepts "True"
                        // in any letter case.
                        if (dev.DeviceIdentification.Type == ETCConstants.LOGICAL_TYPE)
                        {
                            foreach (IConnector connector in dev.Connectors)
                            {
                                if (connector.HostParameterSet.Contains(ETCConstants.ETC_FSOE_SAVECRCVALUE))
                                {
                                    string name = mo.Name + " (" + dev.DeviceInfo.Name + ")";

                                    form.AddListItem(name, guid);
                                    bool b;
                                    bool.TryParse(connector.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_SAVECRCVALUE).Value, out b);
                                    if (b)
                                    {
                                        form.CheckItem(guid);
                                    }
                                }
                            }
                        }
                    }


                }
            }
            uint slaveCount;
            if (connectorCurrent.HostParameterSet.Contains(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES))
            {
                // A missing or unparsable count leaves the form's own default unchanged.
                if (uint.TryParse(connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES).Value, out slaveCount))
                {
                    form.NumberOfCRCSlaves = slaveCount;
                }
            }
            DialogResult result = form.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The connector is fetched again with true before writing, as the ValueChanged
                // handlers do.
                connectorCurrent = ConnectorEditorFrame.GetConnector(_ConnectorId, true);
                if (connectorCurrent != null)
                {
                    IParameterSection2 section = null;
                    IParameterSet2 parameterSet = null;
                    IStringTable stringTable = null;
                    try
                    {
                        parameterSet = (IParameterSet2)connectorCurrent.HostParameterSet;
                        stringTable = parameterSet.StringTable;
                    }
                    catch
                    {
                    }
                    // The count goes into the "FSoE" section, which is created if it does not
                    // exist. On first use, a read-only USINT parameter with an empty hint is
                    // added.
                    section = SectionHelper.GetOrCreateSection(parameterSet, null, "FSoE");
                    if (section != null)
                    {
                        IParameter param = connectorCurrent.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES);
                        if (param == null)
                        {
                            IStringRef hint = stringTable.CreateStringRef(string.Empty, string.Empty, string.Empty);
                            IStringRef name = stringTable.CreateStringRef(string.Empty, string.Empty, "NumberOfCRCSlaves");

                            param = parameterSet.AddParameter(ETCConstants.ETC_FSOE_NUMBEROFCRCSLAVES, name, hint,
                                                                    AccessRight.ReadOnly,
                                                                    AccessRight.ReadOnly,
                                                                    ChannelType.Default,
                                                                    "std:USINT",
                                                                    section);
                        }
                        param.Value = form.NumberOfCRCSlaves.ToString();

                        // Each entry's bool is written as "True" or "False" to
                        // ETC_FSOE_SAVECRCVALUE on every connector that has ETC_FSOE_SAFETYPARAM.
                        // The parameter is created as a read-only BOOL if it is missing, so an
                        // entry with false clears the flag.
                        Dictionary<Guid, bool> list = form.GetCheckedItems;
                        foreach (KeyValuePair<Guid, bool> item in list)
                        {
                            IMetaObject slaveObject = null;
                            try
                            {
                                IDeviceObject devSlave;
                                // Each slave is opened for modification separately. The finally
                                // block commits it through SetObject whenever it is still open for
                                // modification, even after the empty catch swallowed an exception.
                                // A failure only skips the rest of that slave.
                                slaveObject = SystemInstances.ObjectMgr.GetObjectToModify(device.MetaObject.ProjectHandle, item.Key);
                                devSlave = slaveObject.Object as IDeviceObject;
                                if (devSlave != null)
                                {
                                    foreach (IConnector slaveConnector in devSlave.Connectors)
                                    {
                                        if (slaveConnector.HostParameterSet.Contains(ETCConstants.ETC_FSOE_SAFETYPARAM))
                                        {
                                            IParameter newParam = slaveConnector.HostParameterSet.GetParameter(ETCConstants.ETC_FSOE_SAVECRCVALUE);
                                            if (newParam == null)
                                            {
                                                newParam = slaveConnector.HostParameterSet.AddParameter(ETCConstants.ETC_FSOE_SAVECRCVALUE,
                                                                                                    "SafeCRC",
                                                                                                    AccessRight.ReadOnly,
                                                                                                    AccessRight.ReadOnly,
                                                                                                    ChannelType.Default,
                                                                                                    "std:BOOL");
                                            }
                                            newParam.Value = Convert.ToString(item.Value);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (slaveObject != null && slaveObject.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(slaveObject, true, null);
                                }
                            }
                        }
                    }
                }
            }
            // ShowDialog does not dispose the form, so it is disposed here on both the OK and the
            // cancel path.
            form.Dispose();
        }

        private void _btDelete_Click(object sender, EventArgs e)
        {
            // The user is chosen as for download: the selected row, otherwise the administrator
            // with index 0.
            string userName = stAdmin;
            byte userIndex = 0;
            if (_userListView.SelectedNodes.Count > 0)
            {
                TreeTableViewNode node = _userListView.SelectedNodes[0];
                userName = ((_userListView.GetModelNode(node)) as DiagnosisNode).Text;
                userIndex = (byte)_userListView.SelectedNodes[0].Index;
            }
            _el6900updown.StartDeleteProject(ConnectorEditorFrame, ConnectorId, userName, userIndex, (UInt16)_numFSoEAddress.Value);
        }
        #region IEditorPage Members

        public string PageIdentifier
        {
            get { return "EthercatSafetyPage"; }
        }

        public Control Control
        {
            get { return this; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.SafetyParameterPageName; }
        }

        private void SafetyParameterPage_Paint(object sender, PaintEventArgs e)
        {
            // Performs the reload deferred by _ehParameterChanged. The flag is reset before Reload
            // so that an exception inside it does not cause a retry on every paint.
            if (_bReload)
            {
                _bReload = false;
                this.Reload();
            }
        }
        #endregion

    }
}
