/*
 * Shows and edits the main settings page for one DTM-backed device inside a connector editor.
 * Reload reads the device object's attributes, bus address and DTM state into labels and a
 * bus-address text box. Save writes a changed, valid address back either as a host parameter or
 * through a bus-specific factory and the DTM's parameter XML. The page listens to DTM list events,
 * object modifications, project-load completion and online-state changes, and UpdateControlStates
 * recomputes what is enabled from the shared fields _bPlcOnline, _dtmState and
 * _bDisableBusAddressTextBox. Reload must run before the handle is created, because
 * OnHandleCreated dereferences _conneditorframe and only Reload assigns it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

// ElreVia-specific namespaces
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

// FDT sdk namespaces
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Callbacks;

// plugin specific namespaces
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.FdtIntegration.Properties;


namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Summary description for DtmMainEditorPage.
    /// </summary>
    public class DtmMainEditorPage
        : System.Windows.Forms.UserControl
        , PELTELOR.ElreVia.DeviceEditor.IEditorPage
        , PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance2
        , PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance
        , PELTELOR.ElreVia.DeviceEditor.ICustomBaseDeviceEditor
    {
        #region Fields

        /// <summary>
        /// Connector being edited. Reload fetches it with the second GetConnector argument false;
        /// SetProjectChange and Save refetch it with true, which the inline comment further down
        /// describes as forcing a copy for Save.
        /// </summary>
        IConnector _conn = null;

        /// <summary>
        /// Copy of ConnectorEditorFrame taken in Reload. The handle, online and object-modified
        /// handlers read the editor's ObjectGuid and ProjectHandle through it.
        /// </summary>
        IConnectorEditorFrame _conneditorframe = null;

        /// <summary>
        /// Integration object from FdtHelper.GetFdtIntegration, fetched again in both Reload and
        /// OnHandleCreated.
        /// </summary>
        FdtIntegration _fdt = null;

        /// <summary>
        /// Assigned only by the ConnectorEditorFrame setter, which ignores null, so once set it
        /// cannot be cleared through the property.
        /// </summary>
        IConnectorEditorFrame _parentFrame = null;

        /// <summary>
        /// Last bus address that passed the fixed range checks in IsValidBusAddress;
        /// factory-validated addresses are not stored here.
        /// </summary>
        string _stOldBusAddress = string.Empty;

        string _stProgID = string.Empty;

        /// <summary>
        /// DTM identifier of this object. Every DTM event handler compares the incoming dtmID with
        /// it to ignore other devices, and the frame-project lookup uses it.
        /// </summary>
        string _stDtmID = string.Empty;

        Label _lbSlaveId;

        TextBox _tbBusAddress;

        GroupBox _groupBoxDeviceInfo;

        ErrorProvider errorProvider1;

        Label label4;

        Label _lbDtmType;

        GroupBox groupBoxDtmInfo;

        PictureBox _pictureBoxFdtIcon;

        Label _lbDtmVendor;

        Label _lbDtmName;

        Label _lbDtmVersion;

        Label _lbFdtVersion;

        Label label9;
        Label label11;
        Label label12;
        Label label13;

        PictureBox _pictureBoxBusIcon;

        Label label1;

        /// <summary>
        /// True until the first SearchForAdditionalControls call; later calls only reload the
        /// control that was found, if any.
        /// </summary>
        bool _bNeedToSearch = true;

        int _ConnectorId = 0;

        /// <summary>
        /// Bus type code set through BusType. Reload overwrites it with 4055 for communication
        /// DTMs, and Save skips writing for that value; GetBusSupport and the bus-type switches all
        /// key off this field.
        /// </summary>
        int _nBusType = 0;

        /// <summary>
        /// When true, no DTM state is queried, no DTM events are subscribed and the bus address box
        /// stays disabled.
        /// </summary>
        bool _bReadOnly = false;

        /// <summary>
        /// True while Reload fills the controls and again from handle destruction on, so
        /// programmatic text changes and late modification events do not set _bChanged.
        /// </summary>
        bool _bReloadActive = false;

        /// <summary>
        /// Set by SetProjectChange and cleared by Save; Save writes nothing while it is false.
        /// </summary>
        bool _bChanged = false;

        /// <summary>
        /// Set by Reload for read-only pages or when the device attribute ignoreDtmProcessChannels
        /// is "TRUE"; UpdateControlStates then keeps the box disabled in every DTM and online
        /// state.
        /// </summary>
        private bool _bDisableBusAddressTextBox = false;

        /// <summary>
        /// Project handle and object guid cached by Reload once the device object exists;
        /// UpdateControlStates uses them to get the DTM proxy. They keep -1 and Guid.Empty until
        /// then.
        /// </summary>
        private int _nProjectHandle = -1;

        private Guid _objectGuid = Guid.Empty;

        /// <summary>
        /// Event source of the frame project's DTM list; null until a frame project with DTMs is
        /// found, either at subscription time or after project load.
        /// </summary>
        DTMListEvents _dtmListEvents = null;

        /// <summary>
        /// Last known DTM state; drives the enable rules and the state and version labels.
        /// </summary>
        DTMStateEnum _dtmState = DTMStateEnum.dtmNotLoaded;

        /// <summary>
        /// Frame project looked up lazily from _stDtmID and kept once found.
        /// </summary>
        IFrameProject _frameProject = null;

        GroupBox _gbProgress;

        Label _lbState;

        Label _lbProgress;

        Label label2;

        /// <summary>
        /// Bus-specific factory from FdtHelper.GetDevdescFactoryByBusType; may be null, in which
        /// case the generic bus address parameter and generic labels are used.
        /// </summary>
        IFdtCreateDevDescFactory3 _factory = null;

        /// <summary>
        /// Plug-in control chosen by SearchForAdditionalControls; null when no factory matched or
        /// the result does not implement IFdtAdditionalControl2.
        /// </summary>
        private IFdtAdditionalControl2 _fdtAddCtrl = null;

        /// <summary>
        /// Records that ProjectLoadFinished was hooked, so UnsubscribeFromDtmListEvents removes
        /// that handler only when it was added.
        /// </summary>
        private bool _bProjectLoadRegistered = false;

        /// <summary>
        /// Guid of the root object of this device's object tree, found by walking parents once and
        /// then cached.
        /// </summary>
        private Guid _guidPlc = Guid.Empty;

        /// <summary>
        /// Whether the online device of the root object is connected; while true the bus address
        /// box is disabled.
        /// </summary>
        private bool _bPlcOnline = false;

        private Label _lbCommDtm;
        private Label label3;
        private Panel _addCtrlPanel;

        #endregion Fields


        #region Constructors

        /// <summary>
        /// bReadOnly is stored before InitializeComponent so the later Reload and handle creation
        /// see it.
        /// </summary>
        public DtmMainEditorPage(bool bReadOnly)
        {
            _bReadOnly = bReadOnly;
            InitializeComponent();
            // Puts the validation icon to the left of the bus address box, where IsValidBusAddress
            // reports invalid input.
            this.errorProvider1.SetIconAlignment(_tbBusAddress, ErrorIconAlignment.MiddleLeft);
        }

        #endregion Constructors


        #region Properties

        /// <summary>
        /// Reload branches on this value, so the owner sets it before calling Reload.
        /// </summary>
        public int BusType
        {
            get { return _nBusType; }
            set { _nBusType = value; }
        }

        public bool ReadOnly
        {
            get { return _bReadOnly; }
            set { _bReadOnly = value; }
        }


        #region IEditorPage Members

        /// <summary>
        /// The control of the IEditorPage
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            // The page is its own hosted control.
            get { return this; }
        }

        public System.Drawing.Icon Icon
        {
            // No page icon is supplied.
            get { return null; }
        }

        /// <summary>
        /// Page title 
        /// required
        /// </summary>
        public String PageName
        {
            get { return Strings.TitleDtmMainEditorPage; }
        }

        /// <summary>
        /// Page name 
        /// </summary>
        public string PageIdentifier
        {
            // Fixed identifier used to tell this page apart from other editor pages.
            get { return "DtmMainEditorPage"; }
        }


        #region IConnectorEditorPage Members

        /// <summary>
        /// The IConnectorEditorFrame which contain this page
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _parentFrame; }
            set
            {
                // A null frame is ignored and the previous frame stays in place.
                if (value == null)
                {
                    return;
                }

                _parentFrame = value;
            }
        }

        /// <summary>
        /// Get or set the ConnectorId.
        /// </summary>
        public Int32 ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        #endregion IConnectorEditorPage Members


        #region IEditorPageAppearance Members

        public bool SkipReload
        {
            // Always true.
            get { return true; }
        }

        #endregion IEditorPageAppearance Members

        #region ICustomBaseDeviceEditor Members

        /// <summary>
        /// Specifies if the page requires an online mode.
        /// </summary>
        public bool HasOnlineMode
        {
            // Always true, so the page takes part in online mode.
            get { return true; }
        }

        #endregion ICustomBaseDeviceEditor Members

        #endregion IEditorPage Members

        #endregion Properties


        #region Methods

        /// <summary>
        /// Completes setup once the window handle exists: resolves the DTM ID, reads the DTM state,
        /// hooks events and refreshes the enable state before the base handler runs.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            this._fdt = FdtHelper.GetFdtIntegration();
            // The DTM ID is needed before SubscribeToDtmListEvents, because the frame-project
            // lookup and all event filters compare against it.
            this._stDtmID = _fdt.GetDtmIDFromMetaObject(_fdt.FdtProjectHandle, this._conneditorframe.Editor.ObjectGuid);

            // Read-only pages are treated as having no loaded DTM and receive no DTM events.
            if (this._bReadOnly == true)
            {
                _dtmState = DTMStateEnum.dtmNotLoaded;
            }
            else
            {
                _dtmState = _fdt.GetDtmState(_fdt.FdtProjectHandle, this._conneditorframe.Editor.ObjectGuid);
                SubscribeToDtmListEvents();
            }

            // Application logout and frame online changes share one handler that re-reads the PLC
            // online state.
            SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnOnlineStateChanged);
            _conneditorframe.OnlineStateChanged += new EventHandler(OnOnlineStateChanged);

            // Runs after the state and online wiring so the first visible enable state reflects
            // the current DTM state.
            UpdateControlStates();

            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Removes every subscription made in OnHandleCreated, SubscribeToDtmListEvents and
        /// SearchForAdditionalControls, then optionally unlocks the DTM instance.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Setting this flag first blocks SetProjectChange from marking the page changed while
            // controls are torn down.
            this._bReloadActive = true;

            // Removing a freshly created delegate works because delegate equality compares target
            // and method.
            SystemInstances.OnlineMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnOnlineStateChanged);
            _conneditorframe.OnlineStateChanged -= new EventHandler(OnOnlineStateChanged);

            UnsubscribeFromDtmListEvents();

            if (_fdtAddCtrl != null)
            {
                _fdtAddCtrl.IsModified -= new FdtAdditionalControlIsModifed(SetProjectChange);
            }

            // The unlock happens only when the option UnlockWhenEditorIsClosed is enabled.
            if (FdtOptionHelper.UnlockWhenEditorIsClosed == true)
            {
                DtmInstanceController.UnlockDtmInstance(_conneditorframe.Editor.ObjectGuid, false, true, false, false, false);
            }

            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// On the first call, asks every IFdtAdditionalControlFactory in the plug-in cache for a
        /// match score and takes the control of the first factory that returns 200. A factory that
        /// throws is skipped. Later calls only ask the found control to reload its parameters.
        /// </summary>
        private void SearchForAdditionalControls()
        {
            // suche nach AdditionalControl
            if (_bNeedToSearch == true)
            {
                // Cleared before the scan, so even when nothing matches or every factory throws
                // the scan is not repeated.
                _bNeedToSearch = false;
                Guid[] _additionalControlFactories = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IFdtAdditionalControlFactory).FullName, null);

                foreach (Guid itemGuid in _additionalControlFactories)
                {
                    try
                    {
                        IFdtAdditionalControlFactory controlFactory = (IFdtAdditionalControlFactory)ComponentManager.Singleton.CreateInstance(itemGuid);

                        if (controlFactory.GetMatch(_conn.GetDeviceObject(), _conn) == 200)
                        {
                            // A matching factory ends the search even when its control does not
                            // implement IFdtAdditionalControl2, leaving _fdtAddCtrl null.
                            _fdtAddCtrl = controlFactory.GetAdditionalControl(_conn, ConnectorEditorFrame) as IFdtAdditionalControl2;

                            if (_fdtAddCtrl != null)
                            {
                                // Changes inside the plug-in control mark this page changed the
                                // same way as edits to the bus address.
                                _fdtAddCtrl.IsModified += new FdtAdditionalControlIsModifed(SetProjectChange);
                            }

                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // nur zum reload
                if (_fdtAddCtrl != null)
                {
                    // Re-reads the custom parameters into the control that is already hosted.
                    _fdtAddCtrl.ReloadCustomParameter();
                }
            }
        }

        /// <summary>
        /// Hooks DTM list events and object modifications. It unsubscribes first, so repeated
        /// Reload calls never attach the handlers twice.
        /// </summary>
        internal void SubscribeToDtmListEvents()
        {
            UnsubscribeFromDtmListEvents();
            // Reset after unsubscribing, because UnsubscribeFromDtmListEvents reads the flag to
            // decide whether to remove the project-load handler.
            _bProjectLoadRegistered = false;

            if (this._frameProject == null)
            {
                _frameProject = FdtHelper.GetFrameProject(_stDtmID);
            }

            if (_frameProject != null
                && _frameProject.DTMs != null)
            {
                // The same handler serves downloads and uploads, since both only reset the
                // progress label.
                _dtmListEvents = _frameProject.DTMs.Events;
                _dtmListEvents.DTMProgress += new DTMProgressEventHandler(OnDtmProgress);
                _dtmListEvents.DTMDownloadFinished += new DTMDownloadFinishedEventHandler(OnDtmParameterTransferFinished);
                _dtmListEvents.DTMUploadFinished += new DTMUploadFinishedEventHandler(OnDtmParameterTransferFinished);
                _dtmListEvents.DTMStateChanged += new DTMStateChangedEventHandler(OnDtmStateChanged);
            }

            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);

            // normalerweiser sollte _dtmListEvents schon gesetzt sein
            // ansonsten auf Projektlade-Event reagieren
            if (_dtmListEvents == null
                && _bProjectLoadRegistered == false
                && SystemInstances.ObjectMgr is IObjectManager6
                )
            {
                _bProjectLoadRegistered = true;
                ((IObjectManager6)SystemInstances.ObjectMgr).ProjectLoadFinished += new ProjectLoadFinishedEventHandler(OnProjectLoadFinished);
            }
        }

        /// <summary>
        /// Subscribes to the DTM list events after the project finished loading, but only when
        /// nothing is subscribed yet and the loaded project is the FDT project.
        /// </summary>
        void OnProjectLoadFinished(object sender, ProjectLoadFinishedEventArgs e)
        {
            if (_dtmListEvents == null
                && FdtHelper.GetFdtProjectHandle() == e.ProjectHandle
                )
            {
                if (this._frameProject == null)
                {
                    _frameProject = FdtHelper.GetFrameProject(_stDtmID);
                }

                if (_frameProject != null
                    && _frameProject.DTMs != null)
                {
                    _dtmListEvents = _frameProject.DTMs.Events;
                    _dtmListEvents.DTMProgress += new DTMProgressEventHandler(OnDtmProgress);
                    _dtmListEvents.DTMDownloadFinished += new DTMDownloadFinishedEventHandler(OnDtmParameterTransferFinished);
                    _dtmListEvents.DTMUploadFinished += new DTMUploadFinishedEventHandler(OnDtmParameterTransferFinished);
                    _dtmListEvents.DTMStateChanged += new DTMStateChangedEventHandler(OnDtmStateChanged);
                }
            }
        }

        /// <summary>
        /// Counterpart of SubscribeToDtmListEvents; it also removes the project-load handler when
        /// that was registered.
        /// </summary>
        private void UnsubscribeFromDtmListEvents()
        {
            if (_dtmListEvents != null)
            {
                _dtmListEvents.DTMDownloadFinished -= new DTMDownloadFinishedEventHandler(OnDtmParameterTransferFinished);
                _dtmListEvents.DTMProgress -= new DTMProgressEventHandler(OnDtmProgress);
                _dtmListEvents.DTMUploadFinished -= new DTMUploadFinishedEventHandler(OnDtmParameterTransferFinished);
                _dtmListEvents.DTMStateChanged -= new DTMStateChangedEventHandler(OnDtmStateChanged);
            }

            SystemInstances.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectModified);

            // The cast holds because the flag is only set after ObjectMgr tested as
            // IObjectManager6.
            if (_bProjectLoadRegistered)
            {
                ((IObjectManager6)SystemInstances.ObjectMgr).ProjectLoadFinished -= new ProjectLoadFinishedEventHandler(OnProjectLoadFinished);
            }
        }

        /// <summary>
        /// Keeps the bus address box in step when this object is modified elsewhere, as long as the
        /// bus type supports a bus address.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            // Events arriving while DTM instances are being disposed are ignored.
            if (DtmInstanceController.IsDisposing)
            {
                return;
            }

            if (_conneditorframe != null
                && e.ProjectHandle == _conneditorframe.Editor.ProjectHandle
                && e.ObjectGuid == _conneditorframe.Editor.ObjectGuid
                && FdtHelper.GetBusSupport(_nBusType) == FdtBusSupport.On)
            {
                try
                {
                    string oldBusAddress = _tbBusAddress.Text;
                    // CheckNodeID returns the bus address currently stored for the object.
                    string newBusAddress = _fdt.CheckNodeID(_conneditorframe.Editor.ObjectGuid, _nBusType);

                    // Replaces the text only when both values are non-empty and differ. Example:
                    // box "5", stored "7" gives "7"; an empty box or empty result leaves the text
                    // alone. Setting Text raises TextChanged, which can mark the page changed.
                    if (newBusAddress != oldBusAddress
                        && oldBusAddress != string.Empty
                        && newBusAddress != string.Empty)
                    {
                        _tbBusAddress.Text = newBusAddress;
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Fills the page from the connector's device object and the bus factory, hosts the
        /// additional control and refreshes the enable state. It is the only place _conneditorframe
        /// and _conn are first set.
        /// </summary>
        public void Reload()
        {
            this._fdt = FdtHelper.GetFdtIntegration();
            _conneditorframe = this.ConnectorEditorFrame;
            // Fetched with false here; a writable copy is fetched only when something changes or
            // on Save.
            _conn = _conneditorframe.GetConnector(ConnectorId, false);

            if (_bReadOnly == true)
            {
                _dtmState = DTMStateEnum.dtmNotLoaded;
                _lbProgress.Text = Strings.WarningStateNotPossible;
            }
            else
            {
                // Writable pages read the live DTM state and (re)subscribe, because the DTM may
                // have been loaded or unloaded since the last reload.
                _dtmState = _fdt.GetDtmState(_fdt.FdtProjectHandle, _conneditorframe.Editor.ObjectGuid);
                _lbProgress.Text = Strings.OpModeIdle;
                SubscribeToDtmListEvents();
            }

            _lbCommDtm.Text = _fdt.GetCommDtmName(_conneditorframe.Editor.ObjectGuid);

            // The factory is chosen by the bus type as set by the owner, before the communication
            // case below can change it to 4055.
            _factory = FdtHelper.GetDevdescFactoryByBusType(_nBusType);

            // From here on, text changes made by this method must not set _bChanged.
            _bReloadActive = true;

            IDeviceObject devObj = _conn.GetDeviceObject();
            // Without a device object nothing can be shown; the flag is cleared before the early
            // return so later user edits are still tracked.
            if (devObj == null)
            {
                SystemInstances.Engine.Frame.MessageService.Error(Strings.ErrorLoadingDtmData);
                _bReloadActive = false;
                return;
            }

            _nProjectHandle = _fdt.FdtProjectHandle;
            _objectGuid = this._conneditorframe.Editor.ObjectGuid;

            _lbDtmName.Text = devObj.Attributes["dtmName"];
            _lbDtmVendor.Text = devObj.Attributes["dtmVendor"];
            _lbDtmType.Text = devObj.Attributes["dtmType"];

            // The real DTM version is filled in by UpdateControlStates from the DTM catalog.
            _lbDtmVersion.Text = Strings.Unknown;
            _lbFdtVersion.Text = devObj.Attributes["supportedFdtVersion"];

            _stProgID = devObj.Attributes["dtmProgID"];

            string ignoreProcessChannels = devObj.Attributes["ignoreDtmProcessChannels"];
            // The attribute comparison ignores case, so "true" and "True" also disable the box.
            if (_bReadOnly == true || 
                (ignoreProcessChannels != null && ignoreProcessChannels.ToUpperInvariant() == "TRUE"))
            {
                _bDisableBusAddressTextBox = true;
                _tbBusAddress.Enabled = false;
            }
            else
            {
                _bDisableBusAddressTextBox = false;
                _tbBusAddress.Enabled = true;
            }
            
            // Device Info
            switch (devObj.Attributes["dtmType"])
            {
                case "device":
                    _lbDtmType.Text = Strings.DtmType_Device;
                    break;
                case "module":
                    _lbDtmType.Text = Strings.DtmType_Module;
                    break;
                case "block":
                    _lbDtmType.Text = Strings.DtmType_Block;
                    break;
                case "gateway":
                    _lbDtmType.Text = Strings.DtmType_Gateway;
                    break;
                case "communication":
                    _nBusType = 4055;
                    _lbDtmType.Text = Strings.DtmType_Communication;
                    break;
                default:
                    _lbDtmType.Text = Strings.DtmType_Device;
                    break;
            }


            // pruefen, ob bus-protokoll ausgewaehlt werden kann
            if (FdtHelper.GetBusSupport(_nBusType) == FdtBusSupport.On)
            {
                // vom entsprechenden Factory-Objekt holen
                if (_factory != null
                    && _factory.ProvidesOwnBusAddressParameter == true)
                {
                    // A factory that provides its own bus address parameter reads the address
                    // itself; otherwise the generic host parameter is used.
                    _tbBusAddress.Text = _factory.GetCurrentBusAddressFromDeviceObject(_conneditorframe.Editor.ProjectHandle, _conneditorframe.Editor.ObjectGuid);
                }
                // ansonsten den Secondary-Key holen
                else
                {
                    try
                    {
                        _tbBusAddress.Text = FdtHelper.LoadSingleHostParameter(_conn, FdtConstants.PARAM_ID_BUS_ADDRESS);
                        // The return value of CheckNodeID is not used here.
                        _fdt.CheckNodeID(_conneditorframe.Editor.ObjectGuid, _nBusType);
                    }
                    catch
                    {
                        // A failing parameter read is reported but does not stop the reload.
                        SystemInstances.Engine.Frame.MessageService.Error(Strings.ErrorLoadingParameter + " " + Strings.BusAddressString_Generic);
                    }
                }
            }
            else
            {
                _groupBoxDeviceInfo.Visible = false;
            }

            // Bus types 17 to 19 show the canopen_logo resource and 33 the profibus_logo resource;
            // all others use the factory's name and optional image, or the generic label and no
            // image.
            switch (_nBusType)
            {
                case 17:
                case 18:
                case 19:
                    _lbSlaveId.Text = _factory.BusSpecificAddressName;
                    _pictureBoxBusIcon.Image = Resources.canopen_logo;
                    _pictureBoxBusIcon.SizeMode = PictureBoxSizeMode.Normal;
                    break;
                case 33:
                    _lbSlaveId.Text = _factory.BusSpecificAddressName;
                    _pictureBoxBusIcon.Image = Resources.profibus_logo;
                    _pictureBoxBusIcon.SizeMode = PictureBoxSizeMode.CenterImage;
                    break;
                default:
                    _pictureBoxBusIcon.Visible = false;
                    _lbSlaveId.Text = Strings.BusAddressString_Generic;
                    if (_factory != null)
                    {
                        _lbSlaveId.Text = _factory.BusSpecificAddressName;

                        if (_factory is IFdtCreateDevDescFactory4)
                        {
                            if (((IFdtCreateDevDescFactory4)_factory).BusImage != null)
                            {
                                _pictureBoxBusIcon.Image = (Image)((IFdtCreateDevDescFactory4)_factory).BusImage;
                                // An image that fits the box is drawn at its own size, otherwise
                                // stretched. Example: 32×32 in a 48×48 box stays Normal, while
                                // 64×32 in the same box is stretched.
                                if (_pictureBoxBusIcon.Image.Size.Width <= _pictureBoxBusIcon.Width
                                    && _pictureBoxBusIcon.Image.Size.Height <= _pictureBoxBusIcon.Height)
                                {
                                    _pictureBoxBusIcon.SizeMode = PictureBoxSizeMode.Normal;
                                }
                                else
                                {
                                    _pictureBoxBusIcon.SizeMode = PictureBoxSizeMode.StretchImage;
                                }
                                _pictureBoxBusIcon.Visible = true;
                            }
                        }
                    }
                    break;
            }


            // Runs after the bus fields, so a reload of an existing control sees the current
            // address.
            SearchForAdditionalControls();

            if (_fdtAddCtrl != null)
            {
                // The hosted control docks to the top and the panel takes its size.
                UserControl addCtrl = _fdtAddCtrl.GetControl();
                addCtrl.Dock = DockStyle.Top;
                _addCtrlPanel.Size = new Size(addCtrl.Size.Width, addCtrl.Size.Height);
                _addCtrlPanel.Controls.Add(addCtrl);
                addCtrl.BringToFront();
            }

            // Only raises the flag here; the online and DTM state handlers recompute it in both
            // directions.
            if (IsPlcOnline())
            {
                _bPlcOnline = true;
            }

            UpdateControlStates();

            // Cleared last, so only user edits after this point count as changes.
            _bReloadActive = false;
        }

        /// <summary>
        /// Writes the bus address only when it changed, the bus type is not 4055 and the address
        /// box shows no validation error. After the host parameter step, the address is also pushed
        /// into the DTM when a factory exists.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (_bChanged == true
                && _nBusType != 4055
                && errorProvider1.GetError(_tbBusAddress).Equals(string.Empty))
            {
                IParameterSet2 hostParameterSet = null;
                XmlDocument _xmlDocDevData = null;

                try
                {
                    // Refetches the connector with true, the same as SetProjectChange, so the
                    // write goes to the copy meant for saving.
                    _conn = _conneditorframe.GetConnector(_conn.ConnectorId, true);

                    // falls bus-address parameter von einer factory bereitgestellt werden,
                    // wird es gleich zum geräteobjekt hinzugefuegt
                    if (_factory != null)
                    {
                        if (_factory.ProvidesOwnBusAddressParameter == true)
                        {
                            _factory.SetBusAddressToDeviceObject(_conn.HostParameterSet as IParameterSet2, _tbBusAddress.Text);
                        }
                        else
                        {
                            hostParameterSet = _conn.HostParameterSet as IParameterSet2;

                            // The generic address is stored as a UINT16 host parameter with no
                            // channel type.
                            FdtHelper.SaveSingleHostParameter(
                                hostParameterSet,
                                FdtConstants.PARAM_ID_BUS_ADDRESS,
                                FdtConstants.PARAM_NAME_BUS_ADDRESS,
                                FdtConstants.PARAM_TYPE_UINT16,
                                ChannelType.None,
                                _tbBusAddress.Text,
                                true);
                        }

                        // When a plug-in control exists, its custom parameters are merged into the
                        // DTM parameter XML, which is reused below.
                        if (_fdtAddCtrl != null)
                        {
                            _xmlDocDevData = _fdt.GetDtmParameterXml(_parentFrame.Editor.ObjectGuid);
                            if (_xmlDocDevData != null)
                            {
                                _xmlDocDevData = _fdtAddCtrl.SaveCustomParameter(_conn, _xmlDocDevData);
                            }
                        }
                    }
                    // ansonsten den allgemeinen Bus-Address-Parameter erstellen
                    else
                    {
                        hostParameterSet = _conn.HostParameterSet as IParameterSet2;

                        FdtHelper.SaveSingleHostParameter(
                            hostParameterSet,
                            FdtConstants.PARAM_ID_BUS_ADDRESS,
                            FdtConstants.PARAM_NAME_BUS_ADDRESS,
                            FdtConstants.PARAM_TYPE_UINT16,
                            ChannelType.None,
                            _tbBusAddress.Text,
                            true);
                    }
                }
                catch
                {
                    // A failed save is shown as information and does not stop the DTM update
                    // below.
                    if (_factory != null)
                    {
                        SystemInstances.Engine.MessageService.Information(Strings.ErrorSavingParameter + " (" + _factory.BusSpecificAddressName + ")");
                    }
                    else
                    {
                        SystemInstances.Engine.MessageService.Information(Strings.ErrorSavingParameter + " (" + Strings.BusAddressString_Generic + ")");
                    }
                }

                // Cleared even when the write above failed, so the same edit is not saved again
                // without a new change.
                _bChanged = false;

                if (_factory != null)
                {
                    // Three routes in order: the standard FDT bus address call, the XML already
                    // read for the plug-in control, or a fresh XML read when there is no plug-in
                    // control. When a plug-in control exists but its XML was null, no route
                    // applies.
                    if (_factory.UsesStandardFdtBusAddressMechanism == true && _conneditorframe != null && _conneditorframe.Editor != null)
                    {
                        _fdt.SetStandardDtmBusAddress(_conneditorframe.Editor.ObjectGuid, _tbBusAddress.Text);
                    }
                    else if (_xmlDocDevData != null && _parentFrame != null && _parentFrame.Editor != null)
                    {
                        string newXml = _factory.GetXmlForSettingNewBusAddress(_xmlDocDevData, _tbBusAddress.Text);
                        // An empty string from the factory means no XML change, so the DTM
                        // parameters are left untouched.
                        if (newXml != string.Empty)
                        {
                            _xmlDocDevData.LoadXml(newXml);
                            _fdt.SetDtmParameterXml(_parentFrame.Editor.ObjectGuid, _xmlDocDevData);
                        }
                    }
                    else if (_fdtAddCtrl == null && _parentFrame != null && _parentFrame.Editor != null)
                    {
                        _xmlDocDevData = _fdt.GetDtmParameterXml(_parentFrame.Editor.ObjectGuid);
                        if (_xmlDocDevData != null)
                        {
                            string newXml = _factory.GetXmlForSettingNewBusAddress(_xmlDocDevData, _tbBusAddress.Text);
                            if (newXml != string.Empty)
                            {
                                _xmlDocDevData.LoadXml(newXml);
                                _fdt.SetDtmParameterXml(_parentFrame.Editor.ObjectGuid, _xmlDocDevData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the page changed and refetches the connector for Save, except while a reload is
        /// active or the page is being torn down.
        /// </summary>
        private void SetProjectChange(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bChanged = true;
                _conn = this.ConnectorEditorFrame.GetConnector(ConnectorId, true); // erzwingt ein Kopie fuer Save
            }
        }

        /// <summary>
        /// Walks the parent chain from this object to the root, caches that root guid, and asks the
        /// online manager whether its device is connected. It returns false when no online device
        /// exists or any lookup throws.
        /// </summary>
        private bool IsPlcOnline()
        {
            try
            {
                if (_guidPlc == Guid.Empty)
                {
                    IMetaObjectStub metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid);
                    if (metaObj != null)
                    {
                        while (metaObj != null && metaObj.ParentObjectGuid != Guid.Empty)
                        {
                            metaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(ConnectorEditorFrame.Editor.ProjectHandle, metaObj.ParentObjectGuid);
                        }

                        _guidPlc = metaObj.ObjectGuid;
                    }
                }

                // Only a found root is asked; the cached guid means the parent walk happens once
                // per page.
                if (_guidPlc != Guid.Empty)
                {
                    IOnlineDevice onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(_guidPlc);
                    if (onlineDevice != null)
                    {
                        _bPlcOnline = onlineDevice.IsConnected;
                        return _bPlcOnline;
                    }
                }
            }
            catch 
            {
            }

            return false;
        }

        /// <summary>
        /// Shared handler for frame online changes and application logout.
        /// </summary>
        private void OnOnlineStateChanged(object sender, EventArgs e)
        {
            _bPlcOnline = IsPlcOnline();
            UpdateControlStates();
        }

        /// <summary>
        /// Enables the bus address box and the plug-in control only when bus support is on and none
        /// of these hold: the box is disabled, the PLC is online, or the DTM is loaded or in an
        /// upload or download. It also refreshes the state and DTM version labels.
        /// </summary>
        private void UpdateControlStates()
        {
            if (FdtHelper.GetBusSupport(_nBusType) == FdtBusSupport.On)
            {
                if (_bDisableBusAddressTextBox == true
                    || _bPlcOnline == true
                    || _dtmState == DTMStateEnum.dtmDownloadStarted
                    || _dtmState == DTMStateEnum.dtmUploadStarted
                    || _dtmState == DTMStateEnum.dtmDownloadInProgress
                    || _dtmState == DTMStateEnum.dtmUploadInProgress
                    || _dtmState == DTMStateEnum.dtmLoaded
                    )
                {
                    _tbBusAddress.Enabled = false;
                    if (_fdtAddCtrl != null)
                    {
                        _fdtAddCtrl.UpdateControlStates(false);
                    }
                }
                else
                {
                    _tbBusAddress.Enabled = true;
                    if (_fdtAddCtrl != null)
                    {
                        _fdtAddCtrl.UpdateControlStates(true);
                    }
                }
            }
            else
            {
                _tbBusAddress.Enabled = false;
            }

            // The state label follows the last DTM state even when bus support is off.
            _lbState.Text = FdtHelper.GetNameForDtmState(_dtmState);

            _lbDtmVersion.Text = Strings.Unknown;
            // For a loaded DTM the version comes from the catalog entry whose ProgID matches the
            // proxy's; without a match the label stays unknown.
            if (_dtmState != DTMStateEnum.dtmNotLoaded)
            {
                IDTMProxy dtmProxy = _fdt.GetDtmProxy(_nProjectHandle, _objectGuid);
                if (dtmProxy != null)
                {
                    IDTMCatalog dtmCatalog = _fdt.RuntimeFrame.GetDTMCatalog(DataAccessModeEnum.CurrentState, _fdt);
                    if (dtmCatalog != null)
                    {
                        DTMInfo[] result = dtmCatalog.DTMInfoQuery(null, null);
                        if (result != null)
                        {
                            foreach (DTMInfo info in result)
                            {
                                if (info.ProgID == dtmProxy.DTMDeviceTypeInfo.DTMProgID)
                                {
                                    _lbDtmVersion.Text = info.Version;
                                    break;
                                }
                            }
                        }

                        // The catalog and the proxy obtained here are disposed on every call.
                        dtmCatalog.Dispose();
                    }
                    DtmInstanceController.DisposeDtmProxyAndInstance(dtmProxy, _objectGuid);
                }
            }
            else
            {
                _lbDtmVersion.Text = Strings.NoDtmVersionIfNotRunning;
            }
        }

        /// <summary>
        /// Matches the OnDtmStateChanged signature so the call can be marshalled to the UI thread.
        /// </summary>
        delegate void OnDtmPageStateChangedDelegate(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error);

        /// <summary>
        /// Records a new state for this page's DTM and refreshes the controls, after moving the
        /// call to the frame form's thread when needed.
        /// </summary>
        public void OnDtmStateChanged(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error)
        {
            if (SystemInstances.FrameForm.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the handler, which then passes the
                // InvokeRequired test.
                SystemInstances.FrameForm.Invoke(
                    new OnDtmPageStateChangedDelegate(this.OnDtmStateChanged),
                    new object[] { sender, dtmID, dtmState, error });
                return;
            }

            if (dtmID.Equals(_stDtmID))
            {
                this._dtmState = dtmState;

                // Unloading and upload completion both re-read the online state; upload completion
                // also resets the progress text.
                if (_dtmState == DTMStateEnum.dtmNotLoaded)
                {
                    _bPlcOnline = IsPlcOnline();
                }
                else if (_dtmState == DTMStateEnum.dtmUploadFinished)
                {
                    _bPlcOnline = IsPlcOnline();
                    _lbProgress.Text = Strings.OpModeIdle;
                }

                UpdateControlStates();
            }
        }

        /// <summary>
        /// Shows transfer progress for this DTM. Example: message "Download", progress 40 gives
        /// "Download: 40%"; a blank message uses the ParameterTransfer text instead; show false
        /// resets to idle.
        /// </summary>
        private void OnDtmProgress(object sender, string dtmID, int progress, string message, bool show)
        {
            if (dtmID.Equals(_stDtmID))
            {
                if (show == true)
                {
                    string stProgress = Strings.ParameterTransfer;
                    if (message.Trim() != String.Empty)
                    {
                        stProgress = message + ": " + progress.ToString() + "%";
                    }
                    else
                    {
                        stProgress = stProgress + ": " + progress.ToString() + "%";
                    }
                    _lbProgress.Text = stProgress;
                }
                else
                {
                    _lbProgress.Text = Strings.OpModeIdle;
                }
            }
        }

        /// <summary>
        /// Any finished upload or download of this DTM resets the progress label, whether it
        /// succeeded or not.
        /// </summary>
        public void OnDtmParameterTransferFinished(object sender, string dtmID, bool success)
        {
            if (dtmID.Equals(_stDtmID))
            {
                _lbProgress.Text = Strings.OpModeIdle;
            }
        }

        /// <summary>
        /// Checks the box text by bus type: 17 to 19 accept 1 to 127, 33 accepts 0 to 255, others
        /// ask the factory, and with no factory anything passes. Non-numeric, negative or empty
        /// text makes Convert.ToUInt32 throw, which counts as invalid. Example: "128" for bus type
        /// 17 is rejected.
        /// </summary>
        private bool IsValidBusAddress()
        {
            bool bValid = false;

            try
            {
                if (_nBusType == 17
                    || _nBusType == 19
                    || _nBusType == 18)
                {
                    uint uiBusAddress = Convert.ToUInt32(_tbBusAddress.Text);
                    if (uiBusAddress > 0 && uiBusAddress < 128)
                    {
                        _stOldBusAddress = _tbBusAddress.Text;
                        bValid = true;
                    }
                }
                else if (_nBusType == 33)
                {
                    uint uiBusAddress = Convert.ToUInt32(_tbBusAddress.Text);
                    if (uiBusAddress >= 0 && uiBusAddress < 256)
                    {
                        _stOldBusAddress = _tbBusAddress.Text;
                        bValid = true;
                    }
                }
                else if (_factory != null)
                {
                    bValid = _factory.ValidateBusAddress(_tbBusAddress.Text);
                }
                else
                {
                    bValid = true;
                }
            }
            catch
            {
            }

            // The error text set here is what Save checks, so an invalid address blocks saving
            // until corrected.
            if (!bValid)
            {
                errorProvider1.SetError(_tbBusAddress, Strings.BusAddressString_Generic + ": " + Strings.InvalidEntry);

                return false;
            }

            // An empty error clears the icon and lets Save proceed.
            errorProvider1.SetError(_tbBusAddress, string.Empty);

            return true;
        }

        /// <summary>
        /// Marks the page changed for user edits of a valid address and forwards the address to a
        /// plug-in control that implements IFdtAdditionalControl3.
        /// </summary>
        private void _tbSlaveId_TextChanged(object sender, EventArgs e)
        {
            // The short-circuit order means no validation runs during a reload or while the box is
            // disabled, so the error icon is not refreshed then.
            if (!_bReloadActive
                && _tbBusAddress.Enabled == true
                && IsValidBusAddress())
            {
                SetProjectChange(sender, e);

                if (_fdtAddCtrl != null
                    && _fdtAddCtrl is IFdtAdditionalControl3
                    )
                {
                    ((IFdtAdditionalControl3)_fdtAddCtrl).SetCustomParameter(CustomParameterType.BusAddress, _tbBusAddress.Text);
                }
            }
        }

        #endregion Methods


        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here; event unsubscription happens in
            // OnHandleDestroyed.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DtmMainEditorPage));
            this._lbSlaveId = new System.Windows.Forms.Label();
            this._tbBusAddress = new System.Windows.Forms.TextBox();
            this._groupBoxDeviceInfo = new System.Windows.Forms.GroupBox();
            this._pictureBoxBusIcon = new System.Windows.Forms.PictureBox();
            this._lbDtmType = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBoxDtmInfo = new System.Windows.Forms.GroupBox();
            this._pictureBoxFdtIcon = new System.Windows.Forms.PictureBox();
            this._lbDtmVendor = new System.Windows.Forms.Label();
            this._lbDtmName = new System.Windows.Forms.Label();
            this._lbDtmVersion = new System.Windows.Forms.Label();
            this._lbFdtVersion = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._gbProgress = new System.Windows.Forms.GroupBox();
            this._lbCommDtm = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._lbProgress = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._lbState = new System.Windows.Forms.Label();
            this._addCtrlPanel = new System.Windows.Forms.Panel();
            this._groupBoxDeviceInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxBusIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBoxDtmInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxFdtIcon)).BeginInit();
            this._gbProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lbSlaveId
            // 
            resources.ApplyResources(this._lbSlaveId, "_lbSlaveId");
            this._lbSlaveId.Name = "_lbSlaveId";
            // 
            // _tbBusAddress
            // 
            resources.ApplyResources(this._tbBusAddress, "_tbBusAddress");
            this._tbBusAddress.Name = "_tbBusAddress";
            this._tbBusAddress.TextChanged += new System.EventHandler(this._tbSlaveId_TextChanged);
            // 
            // _groupBoxDeviceInfo
            // 
            this._groupBoxDeviceInfo.Controls.Add(this._pictureBoxBusIcon);
            this._groupBoxDeviceInfo.Controls.Add(this._tbBusAddress);
            this._groupBoxDeviceInfo.Controls.Add(this._lbSlaveId);
            resources.ApplyResources(this._groupBoxDeviceInfo, "_groupBoxDeviceInfo");
            this._groupBoxDeviceInfo.Name = "_groupBoxDeviceInfo";
            this._groupBoxDeviceInfo.TabStop = false;
            // 
            // _pictureBoxBusIcon
            // 
            this._pictureBoxBusIcon.Image = global::PELTELOR.ElreVia.FdtIntegration.Properties.Resources.profibus_logo;
            resources.ApplyResources(this._pictureBoxBusIcon, "_pictureBoxBusIcon");
            this._pictureBoxBusIcon.Name = "_pictureBoxBusIcon";
            this._pictureBoxBusIcon.TabStop = false;
            // 
            // _lbDtmType
            // 
            resources.ApplyResources(this._lbDtmType, "_lbDtmType");
            this._lbDtmType.Name = "_lbDtmType";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // groupBoxDtmInfo
            // 
            this.groupBoxDtmInfo.Controls.Add(this._pictureBoxFdtIcon);
            this.groupBoxDtmInfo.Controls.Add(this._lbDtmVendor);
            this.groupBoxDtmInfo.Controls.Add(this._lbDtmName);
            this.groupBoxDtmInfo.Controls.Add(this._lbDtmVersion);
            this.groupBoxDtmInfo.Controls.Add(this._lbDtmType);
            this.groupBoxDtmInfo.Controls.Add(this._lbFdtVersion);
            this.groupBoxDtmInfo.Controls.Add(this.label9);
            this.groupBoxDtmInfo.Controls.Add(this.label11);
            this.groupBoxDtmInfo.Controls.Add(this.label12);
            this.groupBoxDtmInfo.Controls.Add(this.label4);
            this.groupBoxDtmInfo.Controls.Add(this.label13);
            resources.ApplyResources(this.groupBoxDtmInfo, "groupBoxDtmInfo");
            this.groupBoxDtmInfo.Name = "groupBoxDtmInfo";
            this.groupBoxDtmInfo.TabStop = false;
            // 
            // _pictureBoxFdtIcon
            // 
            this._pictureBoxFdtIcon.Image = global::PELTELOR.ElreVia.FdtIntegration.Properties.Resources.fdtgroup_logo1;
            resources.ApplyResources(this._pictureBoxFdtIcon, "_pictureBoxFdtIcon");
            this._pictureBoxFdtIcon.Name = "_pictureBoxFdtIcon";
            this._pictureBoxFdtIcon.TabStop = false;
            // 
            // _lbDtmVendor
            // 
            resources.ApplyResources(this._lbDtmVendor, "_lbDtmVendor");
            this._lbDtmVendor.Name = "_lbDtmVendor";
            // 
            // _lbDtmName
            // 
            resources.ApplyResources(this._lbDtmName, "_lbDtmName");
            this._lbDtmName.Name = "_lbDtmName";
            // 
            // _lbDtmVersion
            // 
            resources.ApplyResources(this._lbDtmVersion, "_lbDtmVersion");
            this._lbDtmVersion.Name = "_lbDtmVersion";
            // 
            // _lbFdtVersion
            // 
            resources.ApplyResources(this._lbFdtVersion, "_lbFdtVersion");
            this._lbFdtVersion.Name = "_lbFdtVersion";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _gbProgress
            // 
            this._gbProgress.Controls.Add(this._lbCommDtm);
            this._gbProgress.Controls.Add(this.label3);
            this._gbProgress.Controls.Add(this._lbProgress);
            this._gbProgress.Controls.Add(this.label2);
            this._gbProgress.Controls.Add(this.label1);
            this._gbProgress.Controls.Add(this._lbState);
            resources.ApplyResources(this._gbProgress, "_gbProgress");
            this._gbProgress.Name = "_gbProgress";
            this._gbProgress.TabStop = false;
            // 
            // _lbCommDtm
            // 
            resources.ApplyResources(this._lbCommDtm, "_lbCommDtm");
            this._lbCommDtm.Name = "_lbCommDtm";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _lbProgress
            // 
            resources.ApplyResources(this._lbProgress, "_lbProgress");
            this._lbProgress.Name = "_lbProgress";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _lbState
            // 
            resources.ApplyResources(this._lbState, "_lbState");
            this._lbState.Name = "_lbState";
            // 
            // _addCtrlPanel
            // 
            resources.ApplyResources(this._addCtrlPanel, "_addCtrlPanel");
            this._addCtrlPanel.Name = "_addCtrlPanel";
            // 
            // DtmMainEditorPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._addCtrlPanel);
            this.Controls.Add(this._gbProgress);
            this.Controls.Add(this.groupBoxDtmInfo);
            this.Controls.Add(this._groupBoxDeviceInfo);
            this.Name = "DtmMainEditorPage";
            this._groupBoxDeviceInfo.ResumeLayout(false);
            this._groupBoxDeviceInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxBusIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBoxDtmInfo.ResumeLayout(false);
            this.groupBoxDtmInfo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBoxFdtIcon)).EndInit();
            this._gbProgress.ResumeLayout(false);
            this._gbProgress.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code
    }
}
