/*
 * Implements a CANopen remote-device configuration page that reads the connector's host parameter
 * set into WinForms controls and writes edits back. Reload sets control ranges, raises
 * _bReloadActive so control events do not write while LoadConfig fills the controls, and then
 * locks the node ID if the PLC or a DTM is online. Most control handlers write their value
 * straight into the connector fetched with GetConnector(ConnectorId, true) and set _bChanged.
 * Save(true) then writes the remaining options, adjusts COB-IDs and regenerates PDO and SDO data.
 * A ParameterChanged event from the frame only sets _bReload, and the actual reload runs when
 * IsHidden turns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{  
	/// <summary>
	/// EditorPage for the Remote DeviceEditor
	/// </summary>
    [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canopen_remote_device.htm")]
    public class RemoteDeviceEditorPage : UserControl, IEditorPage, IEditorPageAppearance3, IVisibleEditor
    {
        private GroupBox _grGeneral;
        private Label label1;
        private CheckBox _ckbWriteDXF;
        private CheckBox _ckkNoInit;
        private CheckBox _ckbOptionalDevice;
        private CheckBox _ckbCreateAllSDO;
        private CheckBox _ckbResetNode;
        private GroupBox _grNodeGuard;
        private Label label2;
        private Label label3;
        private CheckBox _ckbEnableNodeguard;
        private CheckBox _ckbEnableEmergency;
        private Label label5;
        private TextBox _tbEmergency;
        private GroupBox _grEmergency;
        private GroupBox _grHeartBeat;
        private CheckBox _ckbEnableHeartbeatGeneration;
        private CheckBox _cbAutoConfig;
        private ErrorProvider errorProvider1;
        private NumericUpDown _numNodeId;
        private NumericUpDown _numLifeTimeFactor;
        private NumericUpDown _numGuardTime;
        private NumericUpDown _numHeartbeatProducerTime;
        private Button _btHeartbeatProperties;
        private PictureBox pictureBox1;
        private CheckBox _ckbExpert;
        private CheckBox _ckbSyncProducer;
        private GroupBox _grCheckStartup;
        private CheckBox _ckbProductNumber;
        private CheckBox _ckbVendor;
        private CheckBox _ckbRevisionNumber;
        private ComboBox _cbResetSubIndex;
        private IContainer components;
        /// <summary>
        /// Fetched on the first Reload from the component manager. It stays null when no FDT
        /// integration instance is registered, and every DTM-related step checks for that null.
        /// </summary>
        private IFdtIntegration4 _fdt;
        /// <summary>
        /// Set by LoadConfig when the object dictionary has at least one entry under index 0x1011
        /// with sub-index 1 to 254. It then enables the reset checkbox and the sub-index combo box.
        /// </summary>
        private bool _bResetAvailable;
        /// <summary>
        /// PLC and DTM online flags are kept apart because either one alone is enough to lock the
        /// node ID field in UpdateControlStates.
        /// </summary>
        private bool _bPlcOnline;
        private bool _bDtmOnline;
        private Button _btSDOChannelProperties;
        private GroupBox _grpTIME;
        private NumericUpDown _numTIMECOBID;
        private Label label7;
        private CheckBox _ckbTIMEProducing;
        private CheckBox _ckbTIMEConsuming;
        private Label label4;
        private Panel _pnHeartbeatProducing;
        private Panel _pNodeguarding;
        private Label label6;
        private IConnectorEditorFrame _ParentFrame;
        private Int32 _ConnectorId;
        /// <summary>
        /// Set by the frame's ParameterChanged event. It tells Save to re-read the node ID and
        /// tells IsHidden to reload when the page becomes visible. It is cleared after a reload,
        /// after a Save that runs through, and by the heartbeat and expert handlers.
        /// </summary>
        private bool _bReload;
        /// <summary>
        /// Guard flag. It is true while Reload fills the controls and after the handle is
        /// destroyed, so the CheckedChanged and ValueChanged events fired by programmatic updates
        /// neither write to the connector nor mark the page changed.
        /// </summary>
        private bool _bReloadActive;
        private bool _bNodeguardingSupported;
        private bool _bEmcySupported;
        private bool _bHeartBeatProducingSupported;
        private bool _bHeartBeatConsumingSupported;
        private bool _bMultipleSDOChannelsSupported;
        private bool _bTIMESupported;
        /// <summary>
        /// Set by the node ID handler and cleared in Save's finally block. Together with _bChanged
        /// it decides whether Save(true) writes anything.
        /// </summary>
        private bool _bNodeIDChanged;
        private CANopenRemoteDeviceConnectorEditor _editor;
        /// <summary>
        /// Marks edits that Save still has to commit. It is set through SetProjectChange and
        /// several handlers, and it is reset in Save's finally block whether or not the write
        /// succeeded.
        /// </summary>
        private bool _bChanged;
        /// <summary>
        /// Set by LoadSDOChannelConfig when the stored SDO channel bytes do not fit the channels
        /// the EDS allows. It forces the SDO channel button handler to rewrite the configuration
        /// even if the dialog reports no change.
        /// </summary>
        private bool _bSDOChannelPropertiesInvalid;
        private UInt32 _uiNodeIDSaved;
        private bool _bIsOnline;
        /// <summary>
        /// Caches the root object of the project tree found by IsPlcOnline, so the parent chain is
        /// walked only once for each page instance.
        /// </summary>
        private Guid _guidPlc = Guid.Empty;
        /// <summary>
        /// Holds HeartbeatProperties entries. Position i maps to the parameter ID
        /// CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16.
        /// </summary>
        private ArrayList _heartbeatConsumer = new ArrayList();
        /// <summary>
        /// Entry 0 is always the fixed channel 1. Later entries are the EDS-permitted channels 2
        /// and up, in ascending channel order, which SaveSDOChannelConfig relies on when it packs
        /// them into a byte array.
        /// </summary>
        private List<SDOChannelProperties> _lChannelPropertiesList = new List<SDOChannelProperties>();
        /// <summary>
        /// Shared checker. It re-validates the CAN configuration after node ID, timing, SDO
        /// channel, heartbeat and sync edits, and it supplies free and duplicate node IDs to the
        /// SDO channel dialog.
        /// </summary>
        private CheckCANbusSettings _check = new CheckCANbusSettings();
        /// <summary>
        /// Starts hidden, so the first switch to visible can trigger a pending reload through the
        /// IsHidden setter.
        /// </summary>
        private bool _bIsHidden = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public RemoteDeviceEditorPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overwritten: disposes the controls
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A handle has been created. Registers the event handler for the
        /// online logout.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // Both events route to OnOnlineStateChanged, which re-queries the PLC state, so a
            // logout as well as a frame online change unlocks or locks the node ID field.
            SystemInstances.OnlineMgr.AfterApplicationLogout += OnOnlineStateChanged;
            ConnectorEditorFrame.OnlineStateChanged +=OnOnlineStateChanged;

            // The DTM state event is subscribed only when DTM support is enabled for this object.
            // OnHandleDestroyed repeats the same check, so the unsubscribe matches the subscribe.
            if (_fdt != null)
            {
                if (_fdt.IsObjectDtmEnabled(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid))
                {
                    _fdt.DtmStateChanged += OnDtmStateChanged;
                }
            }
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// The handle will be destroyed. Removes the event handler for the
        /// online logout. 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Raising the guard first makes control events fired during teardown return early
            // instead of writing to a connector that is going away.
            _bReloadActive = true;
            ConnectorEditorFrame.OnlineStateChanged -= OnOnlineStateChanged;
            SystemInstances.OnlineMgr.AfterApplicationLogout -= OnOnlineStateChanged;

            if (_fdt != null)
            {
                if (_fdt.IsObjectDtmEnabled(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid))
                {
                    _fdt.DtmStateChanged -= OnDtmStateChanged;
                }
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Called after online logout.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
        {
            _bPlcOnline = IsPlcOnline();
            UpdateControlStates();
        }

        /// <summary>
        /// The Dtm online state has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDtmStateChanged(object sender, FdtEventArgs e)
        {
            // The FDT event is raised for every object, so only state changes for the object this
            // editor shows are handled.
            if (e.ObjectGuid == ConnectorEditorFrame.Editor.ObjectGuid)
            {
                string state = _fdt.GetDtmStateString(e.ProjectHandle, e.ObjectGuid);
                // Any state string other than the names of Offline and Unknown counts as online.
                // For example, a DTM reporting a connected state locks the node ID.
                if (state != DtmState.Offline.ToString() && state != DtmState.Unknown.ToString())
                {
                    _bDtmOnline = true;
                    UpdateControlStates();
                }
                else
                {
                    _bDtmOnline = false;
                    // When the DTM goes offline, the PLC state is queried again because a
                    // connected PLC must still keep the node ID locked.
                    _bPlcOnline = IsPlcOnline();
                    UpdateControlStates();
                }
            }
        }

        /// <summary>
        /// Update the control states (NodeId disable if online)
        /// </summary>
        private void UpdateControlStates()
        {
            // The node ID is editable only when neither the PLC nor the DTM is online. Changing it
            // online would move the COB-IDs of a running device.
            if (_bDtmOnline || _bPlcOnline)
            {
                _numNodeId.Enabled = false;
            }
            else
            {
                _numNodeId.Enabled = true;
            }
        }

        /// <summary>
        /// The online state of the plc device has been changed.
        /// Update the controls...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOnlineStateChanged(object sender, EventArgs e)
        {
            _bPlcOnline = IsPlcOnline();
            UpdateControlStates();
        }

        /// <summary>
        /// Gets or sets the associated parent frame
        /// </summary>
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                // The handler is detached from the previous frame before a new one is attached, so
                // repeated assignment never subscribes twice. A null value detaches the handler
                // but leaves the old frame reference stored.
                if (_ParentFrame != null)
                    _ParentFrame.ParameterChanged -= _ehParameterChanged;
                if (value == null)
                    return;
                _ParentFrame = value;
                _ParentFrame.ParameterChanged += _ehParameterChanged;
            }
        }

        /// <summary>
        /// Über das Konfigurationsgerät (CANbusMaster) wird die CANbus-Konfigurationsversion
        /// des Gerätes ermittelt.
        /// </summary>
        public Version ConfigVersion
        {
            get
            {
                IDeviceObject devObj = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                IDeviceObject manObj = CANHelper.GetCanOpenManagerDevice(devObj);
                return CANConfigVersionManager.GetConfigVersion(manObj);
            }
        }

        /// <summary>
        /// Gets or sets the associated ConnectorId
        /// </summary>
        public Int32 ConnectorId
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
        /// Set the device editor
        /// </summary>
        public CANopenRemoteDeviceConnectorEditor Editor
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

        /// <summary>
        /// Ein Parameter wurde vom Benutzer verändert -> neu laden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _ehParameterChanged(object sender, PELTELOR.ElreVia.DeviceObject.ParameterChangedEventArgs e)
        {
            // Only flags the page as stale. The reload itself is deferred to IsHidden or Save, so
            // a hidden page does not rebuild its controls for every parameter change.
            _bReload = true;
        }

        /// <summary>
        /// Load the data in the controls from the _config, if the device was opened the last time
        /// </summary>
        public void Reload()
        {
            // Ranges are set before any value is loaded. Assigning a NumericUpDown value outside
            // its range throws, and LoadConfig relies on that to fall back to defaults. Node IDs
            // run from 1 to 127, guard and heartbeat times from 0 to 65535 in steps of 10, and the
            // lifetime factor from 0 to 255.
            _numNodeId.Minimum = 1;
            _numNodeId.Maximum = 127;
            _numNodeId.Increment = 1;

            _numGuardTime.Minimum = 0;
            _numGuardTime.Maximum = 65535;
            _numGuardTime.Increment = 10;

            _numLifeTimeFactor.Minimum = 0;
            _numLifeTimeFactor.Maximum = 255;
            _numLifeTimeFactor.Increment = 1;

            _numHeartbeatProducerTime.Minimum = 0;
            _numHeartbeatProducerTime.Maximum = 65535;
            _numHeartbeatProducerTime.Increment = 10;

            // From here to the end of Reload, event handlers fired by control updates skip their
            // write-back and change marking.
            _bReloadActive = true;

            //Load the CANopen configuration
            if(_fdt == null)
            {
                // The instance is looked up under the name of IFdtIntegration but cast to
                // IFdtIntegration4. If the registered instance lacks that interface, _fdt stays
                // null and DTM handling is skipped.
                if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFdtIntegration).FullName))
                {
                    _fdt = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration4;
                }
            }
            // LoadConfig must run before the COB-ID check below, because the check reads the node
            // ID and emergency state from the controls it fills.
            LoadConfig();

            IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            // The COB-ID helper runs first on the read-only connector with the flag true. Only
            // when it returns true is a writable connector fetched and the helper run again with
            // false to apply the change.
            if (CobIDHelper.CheckAndChangeCobIds((UInt32)_numNodeId.Value, true, _ckbEnableEmergency.Checked, conToModify))
            {
                conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                    CobIDHelper.CheckAndChangeCobIds((UInt32)_numNodeId.Value, false, _ckbEnableEmergency.Checked, conToModify);
            }
            // Applies expert visibility after loading, since LoadConfig may have checked the
            // expert box while handlers were suppressed.
            ShowExpertSettings();
            // A connected PLC takes precedence. The DTM state is only consulted when the PLC is
            // offline and DTM support is enabled for this object.
            if (IsPlcOnline())
            {
                _bPlcOnline = true;
                UpdateControlStates();
            }
            else if(_fdt != null)
            {
                if (_fdt.IsObjectDtmEnabled(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid))
                {
                    string state = _fdt.GetDtmStateString(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid);
                    if (state != DtmState.Offline.ToString() && state != DtmState.Unknown.ToString())
                    {
                        _bDtmOnline = true;
                        UpdateControlStates();
                    }
                }
            }
            // Clears the guard only after all programmatic updates, so any later control event
            // comes from the user.
            _bReloadActive = false;
        }

        /// <summary>
        /// Check if the plc is online
        /// </summary>
        /// <returns></returns>
        private bool IsPlcOnline()
        {
            try
            {
                // The root is found by following ParentObjectGuid until an object reports
                // Guid.Empty as its parent. For a device nested under bus, manager and PLC, the
                // walk ends at the PLC object, whose guid is then cached.
                if (_guidPlc == Guid.Empty)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(ConnectorEditorFrame.Editor.ProjectHandle, ConnectorEditorFrame.Editor.ObjectGuid);
                    if (stub != null)
                    {
                        while (stub != null && stub.ParentObjectGuid != Guid.Empty)
                        {
                            stub = SystemInstances.ObjectMgr.GetMetaObjectStub(ConnectorEditorFrame.Editor.ProjectHandle, stub.ParentObjectGuid);
                        }
                        // If GetMetaObjectStub returns null during the walk, reading ObjectGuid
                        // throws, and the catch below makes the method report offline.
                        _guidPlc = stub.ObjectGuid;
                    }
                }
                if (_guidPlc != Guid.Empty)
                {
                    // A missing online device means offline. When the device is found, its
                    // IsConnected value is also stored in _bPlcOnline as a side effect.
                    IOnlineDevice device = SystemInstances.OnlineMgr.GetOnlineDevice(_guidPlc);
                    if (device != null)
                    {
                        _bPlcOnline = device.IsConnected;
                        return _bPlcOnline;
                    }
                }
            }
            catch
            {
            }
            // Reached when no root was found, no online device exists or any lookup threw. All of
            // these count as offline.
            return false;
        }

        /// <summary>
        /// Loads the configuration from the project and fills the editor
        /// with the data.
        /// </summary>
        /// <returns></returns>
        private void LoadConfig()
        {
            // value and type are reused by every IEC integer conversion in this method. Each
            // conversion overwrites them, so no value carries over between parameters.
            TypeClass type = default(TypeClass);
            object value = null;
            // Without a connector the controls keep their previous values and no
            // supported-function flags are updated.
            IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            if (con == null)
            {
                return;
            }

            // Numbers are stored as IEC literals, so they are parsed with the IEC converter rather
            // than Int32.Parse.
            IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            String sStr;
            // Read NodeID
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
            {
                sStr = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                // An empty or missing node ID leaves the control at its current value. A value
                // that fails to convert, or lies outside 1 to 127 so that the control throws,
                // resets it to 1 and reports a read error.
                if (sStr != null && sStr != "")
                    try
                    {
                        conv.GetInteger(sStr, ref value, ref type);
                        _numNodeId.Value = Convert.ToUInt32(value);
                    }
                    catch
                    {
                        _numNodeId.Value = 1;
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
            }
            // The saved node ID is read silently. Conversion errors are ignored and leave the
            // field unchanged.
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEIDSAVED))
            {
                sStr = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEIDSAVED).Value;
                if (sStr != null && sStr != "")
                {
                    try
                    {
                        conv.GetInteger(sStr, ref value, ref type);
                        _uiNodeIDSaved = Convert.ToUInt32(value);
                    }
                    catch
                    {
                    }
                }
            }

            // Each supported-function sub-element enables or disables its controls. The comparison
            // is case-insensitive, so "true", "True" and "TRUE" all count as supported. An empty
            // value leaves both the flag and the controls unchanged.
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);
                if(par != null)
                {
                    //Nodeguarding
                    sStr = par.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value;
                    // Nodeguarding support enables the checkbox and both timing fields here. Later
                    // steps may still disable the timing fields when no guard values are stored.
                    if (sStr != null && sStr != "")
                    {
                        _bNodeguardingSupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        if (_bNodeguardingSupported)
                        {
                            _ckbEnableNodeguard.Enabled = true;
                            _numLifeTimeFactor.Enabled = true;
                            _numGuardTime.Enabled = true;
                        }
                        else
                        {
                            _ckbEnableNodeguard.Enabled = false;
                            _numLifeTimeFactor.Enabled = false;
                            _numGuardTime.Enabled = false;
                        }
                    }
                    sStr = par.SubElements[CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED].Value;
                    if (sStr != null && sStr != "")
                    {
                        _bEmcySupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        if (_bEmcySupported)
                        {
                            _ckbEnableEmergency.Enabled = true;
                            _tbEmergency.Enabled = true;
                        }
                        else
                        {
                            _ckbEnableEmergency.Enabled = false;
                            _tbEmergency.Enabled = false;
                        }
                    }
                    //Heartbeatproducing
                    sStr = par.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED].Value;
                    if (sStr != null && sStr != "")
                    {
                        _bHeartBeatProducingSupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        if (_bHeartBeatProducingSupported)
                        {
                            _ckbEnableHeartbeatGeneration.Enabled = true;
                            _numHeartbeatProducerTime.Enabled = true;
                        }
                        else
                        {
                            _ckbEnableHeartbeatGeneration.Enabled = false;
                            _numHeartbeatProducerTime.Enabled = false;
                        }
                    }
                    //Heartbeatconsuming
                    sStr = par.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED].Value;
                    if (sStr != null && sStr != "")
                    {
                        _bHeartBeatConsumingSupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        if (_bHeartBeatConsumingSupported)
                        {
                            _btHeartbeatProperties.Enabled = true;
                        }
                        else
                        {
                            _btHeartbeatProperties.Enabled = false;
                        }
                    }

                    //SDO | Mutltiple Channels 
                    _btSDOChannelProperties.Enabled = false;
                    if (par.SubElements.Contains(CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS))
                    {
                        sStr = par.SubElements[CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS].Value;

                        if (!string.IsNullOrEmpty(sStr))
                        {
                            _bMultipleSDOChannelsSupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                    }
                    _btSDOChannelProperties.Enabled = _bMultipleSDOChannelsSupported;
                    // The SDO channel list is built here because it needs
                    // _bMultipleSDOChannelsSupported and the node ID already loaded. Its result
                    // feeds UpdateSDOChannel near the end.
                    LoadSDOChannelConfig(con, conv);

                    // TIME 
                    if (par.SubElements.Contains(CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED))
                    {
                        // TIME support is read only when the sub-element exists, and
                        // whitespace-only values are ignored. The enable states set here can be
                        // overridden by the timestamp section below, which makes producing and
                        // consuming exclusive.
                        sStr = par.SubElements[CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED].Value;
                        if (!string.IsNullOrWhiteSpace(sStr))
                        {
                            _bTIMESupported = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                            _ckbTIMEProducing.Enabled = _bTIMESupported;
                            _ckbTIMEConsuming.Enabled = _bTIMESupported;
                        }
                    }

                }
            }
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                if (par != null)
                {
                    // One try covers all general options, so a missing sub-element stops reading
                    // the rest and shows a single read error.
                    try
                    {
                        //Write DCF
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE].Value;
                        if (sStr != null && sStr != "")
                        {
                            _ckbWriteDXF.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                        //Add all SDOs
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value;
                        if (sStr != null && sStr != "")
                        {
                            _ckbCreateAllSDO.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                        //Optional device
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL].Value;
                        if (sStr != null && sStr != "")
                        {
                            _ckbOptionalDevice.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                        //No initialization
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value;
                        if (sStr != null && sStr != "")
                        {
                            _ckkNoInit.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                        //Reset
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value;
                        if (sStr != null && sStr != "")
                        {
                            // The reset sub-index combo box follows the reset checkbox so that a
                            // sub-index can only be chosen while reset is on.
                            _ckbResetNode.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                            _cbResetSubIndex.Enabled = _ckbResetNode.Checked;
                        }
                        // The reset checkbox's enabled state comes from the sub-element's
                        // DefaultValue, not its Value. When the object dictionary is present, the
                        // reset sub-index section below overrides it with _bResetAvailable.
                        sStr = par.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].DefaultValue;
                        if (sStr != null && sStr != "")
                        {
                            _ckbResetNode.Enabled = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }
            // TIME-STAMP
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
                if (par != null)
                {
                    try
                    {
                        //Time Stamp - PRODUCING
                        sStr = par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE].Value;
                        // Producing and consuming are made mutually exclusive. A checked producing
                        // box disables consuming and vice versa, matching the CheckedChanged
                        // handlers.
                        _ckbTIMEProducing.Checked = conv.GetBoolean(sStr);
                        _ckbTIMEConsuming.Enabled = !_ckbTIMEProducing.Checked;

                        //Time Stamp - CONSUMING
                        sStr = par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE].Value;
                        _ckbTIMEConsuming.Checked = conv.GetBoolean(sStr);
                        _ckbTIMEProducing.Enabled = !_ckbTIMEConsuming.Checked;

                        //Time Stamp - PRODUCING COB-ID
                        sStr = par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID].Value;
                        if (!string.IsNullOrWhiteSpace(sStr))
                        {
                            conv.GetInteger(sStr, ref value, ref type);
                            UInt32 cobid = Convert.ToUInt32(value);
                            // Only the lower 29 bits are kept, dropping the upper flag bits. For
                            // example, a stored 16#80000100 yields 256, shown as 100 in the
                            // hexadecimal field. A masked value above the field maximum of 2047
                            // makes the assignment throw, which the catch reports as a read error.
                            _numTIMECOBID.Value = 0x1FFFFFFF & cobid;
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }

            //Nodeguarding time
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                if (par != null)
                {
                    try
                    {
                        // Guard time and lifetime factor are read independently. An empty string
                        // keeps the control's current value.
                        sStr = par.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value;
                        if (sStr != null && sStr != "")
                        {
                            conv.GetInteger(sStr, ref value, ref type);
                            _numGuardTime.Value = Convert.ToUInt32(value);
                        }
                        sStr = par.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value;
                        if (sStr != null && sStr != "")
                        {
                            conv.GetInteger(sStr, ref value, ref type);
                            _numLifeTimeFactor.Value = Convert.ToUInt16(value);
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }

            //Enable checkbox if there are entries
            if (_numLifeTimeFactor.Value != 0 || _numGuardTime.Value != 0)
            {
                // The nodeguarding checkbox is checked only when the device supports nodeguarding
                // and at least one of guard time or lifetime factor is non-zero. For example, a
                // guard time of 100 with a factor of 0 still checks it.
                if (_bNodeguardingSupported)
                {
                    _ckbEnableNodeguard.Checked = true;
                    _numLifeTimeFactor.Enabled = true;
                    _numGuardTime.Enabled = true;
                }
                else
                {
                    _ckbEnableNodeguard.Checked = false;
                    _numLifeTimeFactor.Enabled = false;
                    _numGuardTime.Enabled = false;
                }
            }
            else
            {
                _ckbEnableNodeguard.Checked = false;
                _numLifeTimeFactor.Enabled = false;
                _numGuardTime.Enabled = false;
            }

            //Emergency
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                if(par != null)
                {
                    try
                    {
                        // Only the enable flag is read from the emergency parameter. The COB-ID
                        // text comes from the generic emergency COB-ID parameter below.
                        sStr = par.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
                        if (sStr != null && sStr != "")
                        {
                            _ckbEnableEmergency.Checked = sStr.ToUpperInvariant() == Boolean.TrueString.ToUpperInvariant();
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }
            // The COB-ID text box is usable only when emergency is both enabled and supported. A
            // read-only COB-ID parameter below disables it again.
            if (_ckbEnableEmergency.Checked && _bEmcySupported)
                _tbEmergency.Enabled = true;
            else
                _tbEmergency.Enabled = false;

            // Show auch ReadOnly
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERICEMCYCOBID))
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID);
                // A read-only emergency COB-ID parameter locks both the checkbox and the text box,
                // but its value is still shown.
                if (par.GetAccessRight(false) == AccessRight.ReadOnly)
                {
                    _tbEmergency.Enabled = false;
                    _ckbEnableEmergency.Enabled = false;
                }
                sStr = par.Value;
                if (sStr != null && sStr != "")
                {
                    // The stored literal is normalised for display. Surrounding quotes are removed
                    // and a 0x prefix becomes the IEC 16# prefix, so '0x80' is shown as 16#80.
                    // Save adds the quotes back around the text.
                    sStr = sStr.Replace("'", "");
                    sStr = sStr.ToUpperInvariant();
                    if (sStr.Contains("0X"))
                    {
                        sStr = sStr.Replace("0X", "16#");
                    }
                    _tbEmergency.Text = sStr;
                }
            }

            //Heartbeatproducer
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
            {
                sStr = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME).Value;
                if (sStr != null && sStr != "")
                {
                    try
                    {
                        conv.GetInteger(sStr, ref value, ref type);
                        _numHeartbeatProducerTime.Value = Convert.ToUInt32(value);
                    }
                    catch
                    {
                        _numHeartbeatProducerTime.Value = 0;
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }
            
            //Enable checkbox if there is an entry
            if (_numHeartbeatProducerTime.Value != 0 && _bHeartBeatProducingSupported)
            {
                // The heartbeat producer box is checked only for a non-zero time on a device that
                // supports producing. A zero time is treated as disabled.
                _ckbEnableHeartbeatGeneration.Checked = true;
                _numHeartbeatProducerTime.Enabled = true;
            }
            else
            {
                _ckbEnableHeartbeatGeneration.Checked = false;
                _numHeartbeatProducerTime.Enabled = false;
            }

            // Heartbeatconsumer
            _heartbeatConsumer.Clear();
            // Consumer parameters are read while consecutive IDs exist, spaced 16 apart, so the
            // first missing ID ends the list. With consumers at base, base+16 and base+32, three
            // entries are loaded.
            for (int i = 0; con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16); i++)
            {
                IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16);
                if (par != null)
                {
                    try
                    {
                        // A consumer whose time or node ID is zero is kept in the list as
                        // disabled. The heartbeat dialog and the button caption count it towards
                        // the total but not towards the enabled count.
                        HeartbeatProperties heartbeat = new HeartbeatProperties();
                        sStr = par.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value;
                        if (sStr != null && sStr != "")
                        {
                            conv.GetInteger(sStr, ref value, ref type);
                            heartbeat.usNodeID = Convert.ToUInt16(value);
                        }
                        sStr = par.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value;
                        if (sStr != null && sStr != "")
                        {
                            conv.GetInteger(sStr, ref value, ref type);
                            heartbeat.usHeartbeatTime = Convert.ToUInt16(value);
                        }
                        // A consumer counts as enabled when both its time and its node ID are
                        // non-zero.
                        if (heartbeat.usHeartbeatTime != 0 && heartbeat.usNodeID != 0)
                        {
                            heartbeat.bEnabled = true;
                        }
                        _heartbeatConsumer.Add(heartbeat);
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }

            // PDO auto-configuration only applies to modular EDS devices. Otherwise the checkbox
            // is hidden. When the parameter is missing, the checkbox defaults to checked.
            if (_editor.EDSHelper != null && _editor.EDSHelper.HasModules())
            {
                _cbAutoConfig.Visible = true;
                _cbAutoConfig.Enabled = true;
                if (con.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG))
                {
                    sStr = con.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG).Value;
                    if (sStr != null && sStr != "")
                    {
                        _cbAutoConfig.Checked = conv.GetBoolean(sStr);
                    }
                }
                else
                {
                    _cbAutoConfig.Checked = true;
                }
            }
            else
            {
                _cbAutoConfig.Visible = false;
            }

            // Enable / Disable Sync producer checkbox
            if (_editor.OD != null)
            {
                // The sync producer option is offered only when the object dictionary contains
                // both 0x1005 and 0x1006 at sub-index 0 and the connector has a SYNC parameter.
                if (_editor.OD.GetObject(0x1005, 0) != null && _editor.OD.GetObject(0x1006, 0) != null)
                {
                    IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
                    if (par != null)
                    {
                        _ckbSyncProducer.Enabled = true;
                        UInt32 syncObj = 0;
                        try
                        {
                            conv.GetInteger(par.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value, ref value, ref type);
                            syncObj = Convert.ToUInt32(value);
                        }
                        catch
                        {
                        }
                        // The checkbox mirrors bit 30 of the stored sync COB-ID. For example,
                        // 16#40000080 checks it and 16#80 leaves it unchecked. A value that fails
                        // to parse counts as 0, which is unchecked.
                        _ckbSyncProducer.Checked = (syncObj & 0x40000000) != 0;
                    }
                }
                else
                {
                    _ckbSyncProducer.Enabled = false;
                }
            }

            //Check startup
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKVENDORDID))
                _ckbVendor.Checked =  con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKVENDORDID).Download;
            else
                _ckbVendor.Enabled = false;
            // Each startup check reflects the Download flag of its parameter, not its value. A
            // missing parameter disables its checkbox.
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER))
                _ckbProductNumber.Checked = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER).Download;
            else
                _ckbProductNumber.Enabled = false;
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER))
                _ckbRevisionNumber.Checked = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER).Download;
            else
                _ckbRevisionNumber.Enabled = false;

            // Reset sub index
            if (_editor.OD != null)
            {
                // The combo box is rebuilt from the object dictionary on every load, so entries
                // never accumulate across reloads.
                _cbResetSubIndex.Items.Clear();
                // -1 means no stored selection. A stored value that fails to parse becomes 0
                // through TryParse, and 0 also never matches because the loop starts at sub-index
                // 1.
                int resetReqSubobjectIndex = -1; // default
                bool bIndexFound = false;
                if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX))
                {
                    string subindex_val = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX).Value;
                    Int32.TryParse(subindex_val, out resetReqSubobjectIndex);
                }
                // Each sub-index from 1 to 254 present under object 0x1011 adds one entry to the
                // combo box.
                for (int i = 1; i < 255; i++)
                {
                    if (_editor.OD.GetObject(0x1011, (byte)i) != null)
                    {
                        _bResetAvailable = true;
                        // The three-digit padding keeps the sorted combo box in numeric order.
                        // "002" sorts before "010", whereas unpadded "10" would come before "2".
                        // Since items are added in ascending order, each Add appends at the end
                        // and its returned index stays valid.
                        int curItem = _cbResetSubIndex.Items.Add(Strings.CheckboxResetSubIndex + i.ToString("000"));
                        if (resetReqSubobjectIndex == i)
                        {
                            _cbResetSubIndex.SelectedIndex = curItem;
                            bIndexFound = true;
                        }
                    }
                }
                // if there is no preselected index, select the first one as default.
                if (!bIndexFound && _bResetAvailable)
                {
                    // Without a stored match, the first available sub-index is selected as the
                    // default.
                    _cbResetSubIndex.SelectedIndex = 0;
                }
                // The reset controls follow availability in the object dictionary and override the
                // DefaultValue-based enable state set above.
                _ckbResetNode.Enabled = _bResetAvailable;
                _cbResetSubIndex.Enabled = _bResetAvailable;
            }

            // Both updates run after all values are loaded. They need the final checkbox states,
            // the consumer list and the SDO channel list.
            UpdateHeartbeatNodeguarding();
            UpdateSDOChannel();

            //Expert settings
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
            {
                sStr = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS).Value;
                if (!String.IsNullOrEmpty(sStr))
                {
                    bool bExpert;
                    // A value that does not parse as a Boolean gives false through TryParse, so
                    // the expert view stays off.
                    Boolean.TryParse(sStr, out bExpert);
                    _ckbExpert.Checked = bExpert;
                }
            }
        }

        /// <summary>
        /// Builds _lChannelPropertiesList from the EDS channel access rights and the stored
        /// SDOChannelConfig byte array. Channel 1 is always present, enabled, read-only and bound
        /// to the device's own node ID.
        /// </summary>
        private void LoadSDOChannelConfig(IConnector con, IConverterFromIEC conv)
        {
            // A new list replaces the old one on every load, so channels edited but not saved are
            // discarded by a reload.
            _lChannelPropertiesList = new List<SDOChannelProperties>();
            object objLength = null;
            TypeClass type = default(TypeClass);
            SDOChannelProperties channelProperties = new SDOChannelProperties();
            //Add SDO Channel 1
            channelProperties.bEnabled = true;
            channelProperties.bReadOnly = true;
            channelProperties.byChannel = 1; // index from 1.
            channelProperties.usNodeID = (UInt16)_numNodeId.Value;
            _lChannelPropertiesList.Add(channelProperties);
            // The invalid flag is reset on each load and set again only if the stored
            // configuration conflicts with the EDS.
            _bSDOChannelPropertiesInvalid = false;

            ICanEdsFile3 edsfile;
            Int32 iChannelLength = 0;
            bool foundChannelLength = false;
            List<int> iSdoChannelAccess = null;
            Byte[] sdoChannelConfig = null;

            // Extra channels are only built when the EDS file supports the ICanEdsFile3 interface.
            // Otherwise the list holds just channel 1.
            if (_editor.EDSHelper != null && _editor.EDSHelper.EDSFile != null && _editor.EDSHelper.EDSFile is ICanEdsFile3)
            {
                edsfile = (_editor.EDSHelper.EDSFile as ICanEdsFile3);
                // Position i of the access list describes channel i + 1. Position 0 is channel 1
                // and is skipped by the loops below.
                iSdoChannelAccess = edsfile.GetSDOServerChannelAccessRights();

                // Check available
                if (con.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) && con.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                {
                    // The stored configuration is used only when both the length and the array
                    // parameter exist. The length tells ConvertStringToArray how many bytes to
                    // expect.
                    IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                    if (par != null)
                    {
                        conv.GetInteger(par.Value, ref objLength, ref type);
                        iChannelLength = Convert.ToInt32(objLength);
                        foundChannelLength = true;
                    }
                    // Get values if data is available
                    if (foundChannelLength)
                    {
                        par = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                        if (par != null)
                        {
                            sdoChannelConfig = ConvertHelper.ConvertStringToArray(par.Value, iChannelLength);
                        }
                    }
                }
                // With stored data, each available channel takes its node ID from the array, whose
                // element i - 1 belongs to channel i + 1. For example, bytes {5, 0, 7} give
                // channel 2 node 5, channel 3 disabled and channel 4 node 7.
                if (foundChannelLength && sdoChannelConfig != null)
                {
                    for (int i = 1; i < iSdoChannelAccess.Count; i++)
                    {
                        // Access values 0 and 5 mark channels that are not offered. A non-zero
                        // stored node ID for such a channel makes the whole setting invalid.
                        if (iSdoChannelAccess[i] == 0 || iSdoChannelAccess[i] == 5)
                        {
                            //SDO Channel are not available

                            //setting data exists -> invalid setting
                            if (i <= sdoChannelConfig.Length)
                            {
                                if (sdoChannelConfig[i - 1] != 0)
                                {
                                    _bSDOChannelPropertiesInvalid = true;
                                }
                            }
                        }
                        else
                        {
                            SDOChannelProperties channelProperty = new SDOChannelProperties();
                            // Channel numbers start at 2 here because position i in the access
                            // list is channel i + 1.
                            channelProperty.byChannel =(byte)((i+1));
                            channelProperty.bReadOnly = false;
                            if(i <= sdoChannelConfig.Length)
                            {
                                channelProperty.usNodeID = (UInt16)sdoChannelConfig[i - 1]; // first channel is preset. the first entry for channel two is index 0.
                            }
                            else
                            {
                                channelProperty.usNodeID = 0;
                            }
                            
                            // Node ID 0 is the stored encoding of a disabled channel, so the
                            // enabled state is derived from it rather than stored separately.
                            channelProperty.bEnabled = channelProperty.usNodeID == 0 ? false : true;

                            _lChannelPropertiesList.Add(channelProperty);
                        }
                    }
                    // The current setting might be invalid because it is configured to a channel index not available by device.
                    // The configuration should be corrected to have a consistent setting.
                    if (iSdoChannelAccess.Count <= sdoChannelConfig.Length)
                    {
                            // When the array has at least as many bytes as the access list has
                            // entries, it holds data for a channel beyond those the EDS lists. For
                            // example, 4 access entries cover channels 1 to 4, so an array of 4
                            // bytes would describe channels 2 to 5. Such a setting is marked
                            // invalid so the next dialog run rewrites it.
                            _bSDOChannelPropertiesInvalid = true;
                            return;
                    }                            
                    
                }
                else
                {
                    // Without stored data, every available channel is added as disabled with node
                    // ID 0, and the configuration is not marked invalid.
                    for (int i = 1; i < iSdoChannelAccess.Count; i++)
                    {
                        if (iSdoChannelAccess[i] == 0 || iSdoChannelAccess[i] == 5)
                        {
                            //SDO Channel are not available
                            //no setting data available -> no warning
                        }
                        else
                        {
                            SDOChannelProperties channelProperty = new SDOChannelProperties();
                            channelProperty.byChannel = (byte)((i + 1));
                            channelProperty.bReadOnly = false;
                            channelProperty.usNodeID = 0;
                            channelProperty.bEnabled = false;

                            _lChannelPropertiesList.Add(channelProperty);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Sets the project change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetProjectChange(object sender, EventArgs e)
        {
            // Changes during Reload or after handle destruction are ignored. Otherwise the page is
            // marked changed and the connector is requested writable, which checks it out for
            // modification even though the result is unused.
            if (!_bReloadActive)
            {
                _bChanged = true;
                ConnectorEditorFrame.GetConnector(ConnectorId, true);
            }
        }

        /// <summary>
        /// Save the data from the editor to the config
        /// </summary>
        public void Save(bool bCommit)
        {
            if (bCommit && _bReload)
            {
                // When a reload is pending and the user changed nothing, only the node ID is
                // re-synchronised from the connector. A node ID changed elsewhere is then adopted
                // and the page marked changed, so the COB-IDs are recalculated below.
                if (!_bChanged)
                {
                    // Set Control values from Config
                    IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                    IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    String sIn;
                    object value = null;
                    TypeClass tcOut = default(TypeClass);
                    UInt32 uiNeuNodeId = 0;
                    // Read NodeID
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                    {
                        sIn = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                        if (sIn != null && sIn != "")
                            try
                            {
                                conv.GetInteger(sIn, ref value, ref tcOut);
                                uiNeuNodeId = Convert.ToUInt32(value);
                            }
                            catch
                            {
                                uiNeuNodeId = 1;
                            }
                    }
                    // Reads the node ID the same way LoadConfig does. A missing parameter leaves
                    // 0, which differs from any valid control value and so always triggers the
                    // update.
                    if (uiNeuNodeId != _numNodeId.Value)
                    {
                        try
                        {
                            // A value outside 1 to 127 is rejected by the control and the old
                            // value stays. The finally block still marks the page changed.
                            _numNodeId.Value = uiNeuNodeId;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                        finally
                        {
                            // Assigning the control runs _numNodeId_ValueChanged, which writes the
                            // node ID and adjusts COB-IDs immediately, because _bReloadActive is
                            // false here.
                            _bChanged = true;
                        }
                    }
                }
            }
            // Nothing is written unless this is a commit and either a general change or a node ID
            // change is pending. The finally block clears both flags however the write ends,
            // including the early returns.
            if (bCommit && (_bChanged || _bNodeIDChanged))
            {
                try
                {
                    try
                    {
                        // Read before any writes, because the download flags below depend on
                        // whether the manager's configuration version is at least 3.5.1.0.
                        Version confVersion = ConfigVersion;
                        SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);

                        //get the Editor Device for this
                        IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                        IConnector conToModify = null;
                        // The device is fetched writable and the connector is matched by ID. If
                        // either is missing, the method returns and the finally block still clears
                        // the change flags.
                        if (device == null)
                        {
                            return;
                        }

                        foreach (IConnector con in device.Connectors)
                        {
                            if (con.ConnectorId == ConnectorId)
                            {
                                conToModify = con;
                                break;
                            }
                        }

                        if (conToModify == null)
                        {
                            return;
                        }

                        try
                        {
                            // Node-ID
                            if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEIDSAVED))
                            {
                                // The node ID is written both to the saved-ID parameter and to the
                                // node ID parameter. The saved-ID parameter is created on first
                                // save with download disabled, so it is only kept in the project.
                                conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEIDSAVED).Value = _numNodeId.Value.ToString();
                            }
                            else
                            {
                                IParameter4 parSaved = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_NODEIDSAVED, CANConstants.CAN_PARAMETER_NODEIDSAVED, AccessRight.None, AccessRight.None, ChannelType.Runtime, "std:uint") as IParameter4;
                                if(parSaved!=null)
                                {
                                    parSaved.SetDownload(false);
                                    parSaved.Value = _numNodeId.Value.ToString();
                                }
                                
                            }
                            conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value = _numNodeId.Value.ToString();

                            // General options
                            //Write DCF
                            IParameter parToModify = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                            // General option flags are stored as uppercase TRUE or FALSE, the same
                            // form LoadConfig compares against.
                            if (parToModify != null)
                            {
                                parToModify.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE].Value = _ckbWriteDXF.Checked.ToString().ToUpperInvariant();
                                //Add all SDOs
                                parToModify.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value = _ckbCreateAllSDO.Checked.ToString().ToUpperInvariant();
                                //Optional device
                                parToModify.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL].Value = _ckbOptionalDevice.Checked.ToString().ToUpperInvariant();
                                //No initialization
                                parToModify.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value = _ckkNoInit.Checked.ToString().ToUpperInvariant();
                                //Reset
                                parToModify.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value = _ckbResetNode.Checked.ToString().ToUpperInvariant();
                            }
                            if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                            {
                                // Guard time
                                parToModify = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                                if (parToModify != null)
                                {
                                    parToModify.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = _numGuardTime.Value.ToString();
                                    parToModify.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = _numLifeTimeFactor.Value.ToString();
                                    if (confVersion >= new Version(3, 5, 1, 0))
                                    {
                                        IParameter4 par4 = parToModify as IParameter4;
                                        if(par4!=null)
                                            par4.SetDownload(_ckbEnableNodeguard.Checked);
                                    }
                                }
                            }
                            if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                            {
                                // Heartbeat producer time
                                parToModify = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                                if (confVersion >= new Version(3, 5, 1, 0))
                                {
                                    if (parToModify != null && parToModify is IParameter4)
                                    {
                                        (parToModify as IParameter4).SetDownload(_ckbEnableHeartbeatGeneration.Checked);
                                    }
                                }
                            }


                            //Emergency-Message
                            if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
                            {
                                parToModify = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                                if (parToModify != null)
                                {
                                    parToModify.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value = _ckbEnableEmergency.Checked.ToString().ToUpperInvariant();
                                }
                                // The emergency COB-ID is written only when the text box has no
                                // validation error, so an invalid entry keeps the last valid
                                // stored value.
                                if (errorProvider1.GetError(_tbEmergency) == "")
                                {
                                    conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID).Value = "'" + _tbEmergency.Text + "'";
                                }
                            }
                        }
                        catch
                        {
                            SystemInstances.Engine.MessageService.Error(Strings.ErrorSavingParams);
                        }

                        // NodeID und COB-IDs überprüfen und evtl. Warnung ausgeben, Änderung in ConnectorHostParameterSet wird automatisch erledigt
                        if (CobIDHelper.CheckAndChangeCobIds((UInt32)_numNodeId.Value, !(_bNodeIDChanged || _bChanged), _ckbEnableEmergency.Checked, conToModify))
                        {
                            // Same two-step COB-ID check as in Reload. The check flag is true only
                            // when nothing changed; since this block runs only after a change, it
                            // is false here.
                            if(conToModify != null)
                                CobIDHelper.CheckAndChangeCobIds((UInt32)_numNodeId.Value, false, _ckbEnableEmergency.Checked, conToModify);
                        }
                        // Save PDO informations as separate SDOs

                        PDOHelper pdoHelper = new PDOHelper(false, device, _editor.EDSHelper);
                        // PDO data is regenerated twice, once with the helper flag false and once
                        // with true. Each pass loads from the config, saves back to the connector
                        // and rebuilds the I/O mapping.
                        pdoHelper.LoadPDOFromConfig();
                        pdoHelper.SaveToConfig(conToModify);
                        pdoHelper.CreateIOMapping(conToModify);
                        pdoHelper = new PDOHelper(true, device, _editor.EDSHelper);
                        pdoHelper.LoadPDOFromConfig();
                        pdoHelper.SaveToConfig(conToModify);
                        pdoHelper.CreateIOMapping(conToModify);

                        // SDOs are regenerated after the PDOs, so the generated SDO list reflects
                        // the PDO settings just saved.
                        SDOHelper sdoHelper = new SDOHelper(device, false, _editor.EDSHelper);
                        sdoHelper.GenerateAndSaveSDOs();

                        // Reached only when everything above succeeded. An exception is reported
                        // and leaves _bReload set.
                        _bReload = false;
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorSavingParams);
                    }
                }
                finally
                {
                    // Clearing the flags in finally means a failed save is not retried
                    // automatically. The user has to change something again.
                    _bChanged = false;
                    _bNodeIDChanged = false;
                }
            }
        }

        /// <summary>
        /// Saves the Multiple SDO Channel information in the connection host configuration(PCPD)
        /// </summary>
        private void SaveSDOChannelConfig(IConnector conToModify)
        {
            // Packs the channel list into SDOChannelConfigLength and an SDOChannelConfig byte
            // array of that length, where element k holds the node ID for channel k + 2. When no
            // channel above 1 remains enabled, both parameters are removed instead.
            Int32 highestchannel = 0;
            Int32 iIndex = 0;
            IParameterSection pSection = null;
            //Clear Invalid Channels so not important channels are not saved in device
            List<SDOChannelProperties> channelList = new List<SDOChannelProperties>(_lChannelPropertiesList);
            // Trailing disabled channels are dropped so the stored array ends at the highest
            // enabled channel. The backward scan stops at channel 1 at the latest, since
            // LoadSDOChannelConfig creates it enabled, which keeps RemoveAt(0) below valid.
            for (int i = channelList.Count - 1; i >= 0; i--)
            {
                if (channelList[i].bEnabled == false)
                {
                    // remove all entries until the last enabled one
                    channelList.RemoveAt(i);
                }
                else
                {
                    // when entry is enabled stop
                    break;
                }
            }
            // remove first entry as this is a dummy entry(Default one)
            channelList.RemoveAt(0);

            // retrieve highest channelvalue of first one off remaining ones
            if (channelList.Count > 0)
            {
                // The highest remaining channel sets the array size. For remaining channels 2 and
                // 4, highestchannel becomes 4 and then 3 after the decrement, one byte for each of
                // channels 2 to 4.
                foreach (SDOChannelProperties sdoChannelProperty in channelList)
                {
                    if (sdoChannelProperty.byChannel > highestchannel)
                    {
                        highestchannel = sdoChannelProperty.byChannel;
                    }
                }
            }

            // decrement highest channelvalue by one because first array index from 0-254 not from 1-255
            highestchannel = highestchannel - 1;


            // A value of 0 or less means only channel 1 is left. For example, if channel 1 alone
            // remains, 1 is removed, nothing is left, and 0 - 1 gives -1, so the stored parameters
            // are deleted in the else branch.
            if (highestchannel > 0)
            {
                IParameter par = null;
                IParameterSet2 pSet2 = conToModify.HostParameterSet as IParameterSet2;

                // Because iIndex is 0 and highestchannel is positive here, any existing array
                // parameter is removed. It is then re-added below with an ARRAY type sized to the
                // new length.
                if (highestchannel != iIndex)
                {
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                    {
                        conToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                    }
                }

                // A missing length parameter is added to the top-level "CAN-Parameter" section
                // when the set supports sections. Otherwise it falls back to a plain AddParameter
                // without section placement.
                if (!conToModify.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
                {
                    
                    if (pSet2 != null && pSet2.StringTable != null)
                    {
                        // Only top-level sections are searched for "CAN-Parameter".
                        IParameterSection2[] pSections = Array.ConvertAll(pSet2.GetTopLevelSections(), s => (IParameterSection2)s);
                        foreach (IParameterSection2 topSection in pSections)
                        {
                            // there should be no subsections because all new parameters are added in top level
                            if (string.Equals(topSection.Name, "CAN-Parameter"))
                            {
                                pSection = topSection;
                                break;
                            }
                        }
                        IStringRef desc = pSet2.StringTable.CreateStringRef("", "", "");
                        IStringRef name = pSet2.StringTable.CreateStringRef("", "", "SDOChannelConfigLength");
                        if (pSection != null)
                        {
                            par = pSet2.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH, name, desc, AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.Runtime, "std:USINT", pSection);
                        }
                    }
                    // saving without parameter section information was not the wanted behavior But did not resultin an error
                    // but new parameters would be in the wrong section
                    if (pSection == null)
                    {
                        par = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH, "SDOChannelConfigLength", AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.Runtime, "std:USINT");
                    }
                }
                else
                {
                    par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                }
                // The length is stored as the number of array bytes, for example 3 for channels 2
                // to 4.
                if (par != null)
                {
                    // Count of Active Entries
                    par.Value = (highestchannel).ToString();
                }



                if (!conToModify.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                {
                    

                    // The array type is declared with zero-based bounds. A length of 3 gives
                    // std:ARRAY[0..2] OF USINT.
                    string sArrayDefinition = "std:ARRAY[0.." + (highestchannel - 1).ToString() + "] OF USINT";
                    if (pSet2 != null && pSet2.StringTable != null)
                    {
                        if (pSection == null) // Search
                        {
                            IParameterSection2[] pSections = Array.ConvertAll(pSet2.GetTopLevelSections(), s => (IParameterSection2)s);
                            foreach (IParameterSection2 topSection in pSections)
                            {
                                // there should be no subsections because all new parameters are added in top level
                                if (string.Equals(topSection.Name, "CAN-Parameter"))
                                {
                                    pSection = topSection;
                                    break;
                                }
                            }
                        }

                        IStringRef desc = pSet2.StringTable.CreateStringRef("", "", "");
                        IStringRef name = pSet2.StringTable.CreateStringRef("", "", "SDOChannelConfig");
                        if (pSection != null)
                        {
                            par = pSet2.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIG, name, desc, AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.Runtime, sArrayDefinition, pSection);
                        }
                    }
                    if (pSection == null)
                    {
                        par = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIG, "SDOChannelConfig", AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.Runtime, sArrayDefinition);
                    }
                }
                else
                {
                    par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                }

                if (par != null)
                {
                    String sStr;
                    // Positions with no matching channel stay 0, the same value
                    // LoadSDOChannelConfig reads back as a disabled channel.
                    Byte[] byArray = new Byte[highestchannel];
                    Int32 indexChannelList = 0;
                    for (Int32 curChannelIndex = 0; curChannelIndex < highestchannel; curChannelIndex++)
                    {

                        // One pass over both sequences. It matches the channel list in ascending
                        // channel order, advancing in the list only when its channel equals
                        // position + 2. With channels {2: node 5, 4: node 7} the array becomes {5,
                        // 0, 7}.
                        if (indexChannelList < channelList.Count && channelList[indexChannelList].byChannel == curChannelIndex+2) 
                        {
                            // A disabled channel is stored as 0. The node ID is cast to byte.
                            byArray[curChannelIndex] = channelList[indexChannelList].bEnabled == true ? (byte) channelList[indexChannelList].usNodeID : (byte)0;
                            indexChannelList++;
                        }
                        else
                        {
                            byArray[curChannelIndex] = 0;
                        }
                    }
                    // The byte array is stored as a string that ConvertHelper.ConvertStringToArray
                    // parses back in LoadSDOChannelConfig.
                    sStr = ConvertHelper.ConvertArrayToString(byArray);
                    par.Value = sStr;
                }
            }
            else
            {
                // With no extra channel configured, both parameters are removed rather than stored
                // empty.
                if (conToModify.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
                {
                    // masterdevice offline: remove none standard paramters. they will be implemented in canopenmanager
                    conToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                }
                if (conToModify.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                {
                    conToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                }
            }
        }

        /// <summary>
        /// Returns the first section whose name matches exactly, case-sensitive, or null if none
        /// does.
        /// </summary>
        private IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
        {
            foreach (IParameterSection2 section in sections)
            {
                if (section.Name == stName)
                {
                    return section;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a section by name among the top-level sections when subsection is null, or among
        /// the children of subsection, and creates it when missing. The heartbeat handler chains
        /// calls to build CAN-Parameter, then Heartbeating, then Heartbeat-Consuming.
        /// </summary>
        private IParameterSection2 GetOrCreateSection(IParameterSet2 paramSet, IParameterSection2 subsection, string stName)
        {
            IParameterSection2 foundSection;
            IParameterSection2[] sections;
            if (subsection == null)
            {
                sections = Array.ConvertAll(paramSet.GetTopLevelSections(), s => (IParameterSection2)s);
            }
            else
            {
                sections = subsection.SubSections;
            }
            foundSection = FindSection(sections, stName);
            if (foundSection == null)
            {
                // Creation needs the set's string table for the section name. Without one, null is
                // returned, and callers then skip adding parameters that depend on the section.
                if (paramSet.StringTable != null)
                {
                    // found no second level subsection and there is an iec string table:
                    // create a new parameter child section for device specific parameters.

                    IStringTable stTable = paramSet.StringTable;
                    if (subsection == null)
                    {
                        foundSection = (IParameterSection2)paramSet.AddParameterSection(stTable.CreateStringRef("", "", stName), stTable.CreateStringRef("", "", ""), -1);
                    }
                    else
                    {
                        foundSection = subsection.AddSubSection(stTable.CreateStringRef("", "", stName), stTable.CreateStringRef("", "", ""), -1);
                    }
                }
            }
            return foundSection;
        }

        /// <summary>
        /// Designer-generated layout. Node ID starts at 1 in the range 1 to 127. The TIME COB-ID
        /// field shows hexadecimal, defaults to 256 (100 in hex) and has a maximum of 2047. The
        /// DCF, optional-device and no-init checkboxes and the lifetime factor report straight to
        /// SetProjectChange, while the other controls have dedicated handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteDeviceEditorPage));
            this._grGeneral = new System.Windows.Forms.GroupBox();
            this._btSDOChannelProperties = new System.Windows.Forms.Button();
            this._cbResetSubIndex = new System.Windows.Forms.ComboBox();
            this._ckbSyncProducer = new System.Windows.Forms.CheckBox();
            this._ckbExpert = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._numNodeId = new System.Windows.Forms.NumericUpDown();
            this._ckbWriteDXF = new System.Windows.Forms.CheckBox();
            this._ckbResetNode = new System.Windows.Forms.CheckBox();
            this._ckbCreateAllSDO = new System.Windows.Forms.CheckBox();
            this._ckbOptionalDevice = new System.Windows.Forms.CheckBox();
            this._ckkNoInit = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this._cbAutoConfig = new System.Windows.Forms.CheckBox();
            this._grNodeGuard = new System.Windows.Forms.GroupBox();
            this._pNodeguarding = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this._numLifeTimeFactor = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this._ckbEnableNodeguard = new System.Windows.Forms.CheckBox();
            this._numGuardTime = new System.Windows.Forms.NumericUpDown();
            this._ckbEnableEmergency = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this._tbEmergency = new System.Windows.Forms.TextBox();
            this._grEmergency = new System.Windows.Forms.GroupBox();
            this._grHeartBeat = new System.Windows.Forms.GroupBox();
            this._btHeartbeatProperties = new System.Windows.Forms.Button();
            this._pnHeartbeatProducing = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this._ckbEnableHeartbeatGeneration = new System.Windows.Forms.CheckBox();
            this._numHeartbeatProducerTime = new System.Windows.Forms.NumericUpDown();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this._grCheckStartup = new System.Windows.Forms.GroupBox();
            this._ckbRevisionNumber = new System.Windows.Forms.CheckBox();
            this._ckbProductNumber = new System.Windows.Forms.CheckBox();
            this._ckbVendor = new System.Windows.Forms.CheckBox();
            this._grpTIME = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this._ckbTIMEConsuming = new System.Windows.Forms.CheckBox();
            this._numTIMECOBID = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this._ckbTIMEProducing = new System.Windows.Forms.CheckBox();
            this._grGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeId)).BeginInit();
            this._grNodeGuard.SuspendLayout();
            this._pNodeguarding.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numLifeTimeFactor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numGuardTime)).BeginInit();
            this._grEmergency.SuspendLayout();
            this._grHeartBeat.SuspendLayout();
            this._pnHeartbeatProducing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numHeartbeatProducerTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this._grCheckStartup.SuspendLayout();
            this._grpTIME.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numTIMECOBID)).BeginInit();
            this.SuspendLayout();
            // 
            // _grGeneral
            // 
            this._grGeneral.Controls.Add(this._btSDOChannelProperties);
            this._grGeneral.Controls.Add(this._cbResetSubIndex);
            this._grGeneral.Controls.Add(this._ckbSyncProducer);
            this._grGeneral.Controls.Add(this._ckbExpert);
            this._grGeneral.Controls.Add(this.pictureBox1);
            this._grGeneral.Controls.Add(this._numNodeId);
            this._grGeneral.Controls.Add(this._ckbWriteDXF);
            this._grGeneral.Controls.Add(this._ckbResetNode);
            this._grGeneral.Controls.Add(this._ckbCreateAllSDO);
            this._grGeneral.Controls.Add(this._ckbOptionalDevice);
            this._grGeneral.Controls.Add(this._ckkNoInit);
            this._grGeneral.Controls.Add(this.label1);
            this._grGeneral.Controls.Add(this._cbAutoConfig);
            resources.ApplyResources(this._grGeneral, "_grGeneral");
            this._grGeneral.Name = "_grGeneral";
            this._grGeneral.TabStop = false;
            // 
            // _btSDOChannelProperties
            // 
            resources.ApplyResources(this._btSDOChannelProperties, "_btSDOChannelProperties");
            this._btSDOChannelProperties.Name = "_btSDOChannelProperties";
            this._btSDOChannelProperties.UseVisualStyleBackColor = true;
            this._btSDOChannelProperties.Click += new System.EventHandler(this._btSDOChannelProperties_Click);
            // 
            // _cbResetSubIndex
            // 
            this._cbResetSubIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbResetSubIndex.FormattingEnabled = true;
            resources.ApplyResources(this._cbResetSubIndex, "_cbResetSubIndex");
            this._cbResetSubIndex.Name = "_cbResetSubIndex";
            this._cbResetSubIndex.Sorted = true;
            this._cbResetSubIndex.SelectedIndexChanged += new System.EventHandler(this._cbResetIndex_SelectedIndexChanged);
            // 
            // _ckbSyncProducer
            // 
            resources.ApplyResources(this._ckbSyncProducer, "_ckbSyncProducer");
            this._ckbSyncProducer.Name = "_ckbSyncProducer";
            this._ckbSyncProducer.CheckedChanged += new System.EventHandler(this._ckbSyncProducer_CheckedChanged);
            // 
            // _ckbExpert
            // 
            resources.ApplyResources(this._ckbExpert, "_ckbExpert");
            this._ckbExpert.Name = "_ckbExpert";
            this._ckbExpert.CheckedChanged += new System.EventHandler(this._ckbExpert_CheckedChanged);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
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
            // _ckbWriteDXF
            // 
            resources.ApplyResources(this._ckbWriteDXF, "_ckbWriteDXF");
            this._ckbWriteDXF.Name = "_ckbWriteDXF";
            this._ckbWriteDXF.CheckedChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // _ckbResetNode
            // 
            resources.ApplyResources(this._ckbResetNode, "_ckbResetNode");
            this._ckbResetNode.Name = "_ckbResetNode";
            this._ckbResetNode.CheckedChanged += new System.EventHandler(this._ckbResetNode_CheckedChanged);
            // 
            // _ckbCreateAllSDO
            // 
            resources.ApplyResources(this._ckbCreateAllSDO, "_ckbCreateAllSDO");
            this._ckbCreateAllSDO.Name = "_ckbCreateAllSDO";
            this._ckbCreateAllSDO.CheckedChanged += new System.EventHandler(this._ckbCreateAllSDO_CheckedChanged);
            // 
            // _ckbOptionalDevice
            // 
            resources.ApplyResources(this._ckbOptionalDevice, "_ckbOptionalDevice");
            this._ckbOptionalDevice.Name = "_ckbOptionalDevice";
            this._ckbOptionalDevice.CheckedChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // _ckkNoInit
            // 
            resources.ApplyResources(this._ckkNoInit, "_ckkNoInit");
            this._ckkNoInit.Name = "_ckkNoInit";
            this._ckkNoInit.CheckedChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _cbAutoConfig
            // 
            resources.ApplyResources(this._cbAutoConfig, "_cbAutoConfig");
            this._cbAutoConfig.Name = "_cbAutoConfig";
            this._cbAutoConfig.CheckedChanged += new System.EventHandler(this._cbAutoConfig_CheckedChanged);
            // 
            // _grNodeGuard
            // 
            this._grNodeGuard.Controls.Add(this._pNodeguarding);
            resources.ApplyResources(this._grNodeGuard, "_grNodeGuard");
            this._grNodeGuard.Name = "_grNodeGuard";
            this._grNodeGuard.TabStop = false;
            // 
            // _pNodeguarding
            // 
            this._pNodeguarding.Controls.Add(this.label3);
            this._pNodeguarding.Controls.Add(this._numLifeTimeFactor);
            this._pNodeguarding.Controls.Add(this.label2);
            this._pNodeguarding.Controls.Add(this._ckbEnableNodeguard);
            this._pNodeguarding.Controls.Add(this._numGuardTime);
            resources.ApplyResources(this._pNodeguarding, "_pNodeguarding");
            this._pNodeguarding.Name = "_pNodeguarding";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _numLifeTimeFactor
            // 
            resources.ApplyResources(this._numLifeTimeFactor, "_numLifeTimeFactor");
            this._numLifeTimeFactor.Name = "_numLifeTimeFactor";
            this._numLifeTimeFactor.ValueChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _ckbEnableNodeguard
            // 
            resources.ApplyResources(this._ckbEnableNodeguard, "_ckbEnableNodeguard");
            this._ckbEnableNodeguard.Name = "_ckbEnableNodeguard";
            this._ckbEnableNodeguard.CheckedChanged += new System.EventHandler(this._ckbEnableNodeguard_CheckedChanged);
            // 
            // _numGuardTime
            // 
            resources.ApplyResources(this._numGuardTime, "_numGuardTime");
            this._numGuardTime.Name = "_numGuardTime";
            this._numGuardTime.ValueChanged += new System.EventHandler(this._numGuardTime_ValueChanged);
            // 
            // _ckbEnableEmergency
            // 
            resources.ApplyResources(this._ckbEnableEmergency, "_ckbEnableEmergency");
            this._ckbEnableEmergency.Name = "_ckbEnableEmergency";
            this._ckbEnableEmergency.CheckedChanged += new System.EventHandler(this._ckbEnableEmergency_CheckedChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _tbEmergency
            // 
            resources.ApplyResources(this._tbEmergency, "_tbEmergency");
            this._tbEmergency.Name = "_tbEmergency";
            this._tbEmergency.TextChanged += new System.EventHandler(this.TextBoxes_TextChanged);
            // 
            // _grEmergency
            // 
            this._grEmergency.Controls.Add(this._ckbEnableEmergency);
            this._grEmergency.Controls.Add(this.label5);
            this._grEmergency.Controls.Add(this._tbEmergency);
            resources.ApplyResources(this._grEmergency, "_grEmergency");
            this._grEmergency.Name = "_grEmergency";
            this._grEmergency.TabStop = false;
            // 
            // _grHeartBeat
            // 
            this._grHeartBeat.Controls.Add(this._btHeartbeatProperties);
            this._grHeartBeat.Controls.Add(this._pnHeartbeatProducing);
            resources.ApplyResources(this._grHeartBeat, "_grHeartBeat");
            this._grHeartBeat.Name = "_grHeartBeat";
            this._grHeartBeat.TabStop = false;
            // 
            // _btHeartbeatProperties
            // 
            resources.ApplyResources(this._btHeartbeatProperties, "_btHeartbeatProperties");
            this._btHeartbeatProperties.Name = "_btHeartbeatProperties";
            this._btHeartbeatProperties.Click += new System.EventHandler(this._btHeartbeatProperties_Click);
            // 
            // _pnHeartbeatProducing
            // 
            this._pnHeartbeatProducing.Controls.Add(this.label6);
            this._pnHeartbeatProducing.Controls.Add(this._ckbEnableHeartbeatGeneration);
            this._pnHeartbeatProducing.Controls.Add(this._numHeartbeatProducerTime);
            resources.ApplyResources(this._pnHeartbeatProducing, "_pnHeartbeatProducing");
            this._pnHeartbeatProducing.Name = "_pnHeartbeatProducing";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // _ckbEnableHeartbeatGeneration
            // 
            resources.ApplyResources(this._ckbEnableHeartbeatGeneration, "_ckbEnableHeartbeatGeneration");
            this._ckbEnableHeartbeatGeneration.Name = "_ckbEnableHeartbeatGeneration";
            this._ckbEnableHeartbeatGeneration.CheckedChanged += new System.EventHandler(this._ckbEnableHeartbeatGeneration_CheckedChanged);
            // 
            // _numHeartbeatProducerTime
            // 
            resources.ApplyResources(this._numHeartbeatProducerTime, "_numHeartbeatProducerTime");
            this._numHeartbeatProducerTime.Name = "_numHeartbeatProducerTime";
            this._numHeartbeatProducerTime.ValueChanged += new System.EventHandler(this._numHeartbeatProducerTime_ValueChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // _grCheckStartup
            // 
            this._grCheckStartup.Controls.Add(this._ckbRevisionNumber);
            this._grCheckStartup.Controls.Add(this._ckbProductNumber);
            this._grCheckStartup.Controls.Add(this._ckbVendor);
            resources.ApplyResources(this._grCheckStartup, "_grCheckStartup");
            this._grCheckStartup.Name = "_grCheckStartup";
            this._grCheckStartup.TabStop = false;
            // 
            // _ckbRevisionNumber
            // 
            resources.ApplyResources(this._ckbRevisionNumber, "_ckbRevisionNumber");
            this._ckbRevisionNumber.Name = "_ckbRevisionNumber";
            this._ckbRevisionNumber.UseVisualStyleBackColor = true;
            this._ckbRevisionNumber.CheckedChanged += new System.EventHandler(this._ckbRevisionNumber_CheckedChanged);
            // 
            // _ckbProductNumber
            // 
            resources.ApplyResources(this._ckbProductNumber, "_ckbProductNumber");
            this._ckbProductNumber.Name = "_ckbProductNumber";
            this._ckbProductNumber.UseVisualStyleBackColor = true;
            this._ckbProductNumber.CheckedChanged += new System.EventHandler(this._ckbProductNumber_CheckedChanged);
            // 
            // _ckbVendor
            // 
            resources.ApplyResources(this._ckbVendor, "_ckbVendor");
            this._ckbVendor.Name = "_ckbVendor";
            this._ckbVendor.UseVisualStyleBackColor = true;
            this._ckbVendor.CheckedChanged += new System.EventHandler(this._ckbVendor_CheckedChanged);
            // 
            // _grpTIME
            // 
            this._grpTIME.Controls.Add(this.label4);
            this._grpTIME.Controls.Add(this._ckbTIMEConsuming);
            this._grpTIME.Controls.Add(this._numTIMECOBID);
            this._grpTIME.Controls.Add(this.label7);
            this._grpTIME.Controls.Add(this._ckbTIMEProducing);
            resources.ApplyResources(this._grpTIME, "_grpTIME");
            this._grpTIME.Name = "_grpTIME";
            this._grpTIME.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _ckbTIMEConsuming
            // 
            resources.ApplyResources(this._ckbTIMEConsuming, "_ckbTIMEConsuming");
            this._ckbTIMEConsuming.Name = "_ckbTIMEConsuming";
            this._ckbTIMEConsuming.UseVisualStyleBackColor = true;
            this._ckbTIMEConsuming.CheckedChanged += new System.EventHandler(this._chkTIMECONSUMING_CheckedChanged);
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
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // _ckbTIMEProducing
            // 
            resources.ApplyResources(this._ckbTIMEProducing, "_ckbTIMEProducing");
            this._ckbTIMEProducing.Name = "_ckbTIMEProducing";
            this._ckbTIMEProducing.UseVisualStyleBackColor = true;
            this._ckbTIMEProducing.CheckedChanged += new System.EventHandler(this._chkTIMEProducing_CheckedChanged);
            // 
            // RemoteDeviceEditorPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._grpTIME);
            this.Controls.Add(this._grEmergency);
            this.Controls.Add(this._grCheckStartup);
            this.Controls.Add(this._grNodeGuard);
            this.Controls.Add(this._grGeneral);
            this.Controls.Add(this._grHeartBeat);
            this.Name = "RemoteDeviceEditorPage";
            this._grGeneral.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeId)).EndInit();
            this._grNodeGuard.ResumeLayout(false);
            this._pNodeguarding.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._numLifeTimeFactor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numGuardTime)).EndInit();
            this._grEmergency.ResumeLayout(false);
            this._grEmergency.PerformLayout();
            this._grHeartBeat.ResumeLayout(false);
            this._pnHeartbeatProducing.ResumeLayout(false);
            this._pnHeartbeatProducing.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numHeartbeatProducerTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this._grCheckStartup.ResumeLayout(false);
            this._grCheckStartup.PerformLayout();
            this._grpTIME.ResumeLayout(false);
            this._grpTIME.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numTIMECOBID)).EndInit();
            this.ResumeLayout(false);

        }

        #region IEditorPage Members

        /// <summary>
        /// Gets the WinForms controls, returns the instance itself
        /// </summary>
        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Gets the icon of the page
        /// </summary>
        public Icon Icon
        {
            get
            {
                // No icon is supplied, so the page is shown without one.
                return null;
            }
        }

        /// <summary>
        /// Gets the page name
        /// </summary>
        public string PageName
        {
            get
            {
                // The page caption comes from the localised string resources.
                return Strings.RemoteDeviceEditorPageName;
            }
        }
        #endregion

        /// <summary>
        /// Sets the SDO channel button caption to the enabled count and total. Without
        /// multi-channel support it shows 1 of 1. For example, channels 1 and 3 enabled out of 4
        /// give 2 and 4.
        /// </summary>
        private void UpdateSDOChannel()
        {
            int selectedSDOChannels = 1;       //standard channel
            int maxSDOChannels = 1;                                 //standard channel
            // The counter restarts at 0 because channel 1 is in the list and is counted like any
            // other enabled entry.
            if (_bMultipleSDOChannelsSupported && _lChannelPropertiesList != null)
            {
                selectedSDOChannels = 0;

                foreach (SDOChannelProperties item in _lChannelPropertiesList)
                {
                    if (item.bEnabled)
                        ++selectedSDOChannels;                   
                }

                maxSDOChannels = _lChannelPropertiesList.Count;
            }
            _btSDOChannelProperties.Text = string.Format(Strings.SDOChannelBtnName, selectedSDOChannels, maxSDOChannels);
        }

        /// <summary>
        /// Keeps nodeguarding and heartbeat producing mutually exclusive and refreshes the consumer
        /// button. A checked nodeguard box disables the producer panel. Otherwise a checked
        /// producer box disables the nodeguard panel, and with neither checked both panels stay
        /// enabled.
        /// </summary>
        private void UpdateHeartbeatNodeguarding()
        {
            bool bNodeguarding = true;
            bool bHeartbeatProducing = true;
            int iConsumer = 0;
            int iConsumerAll = 0;

            if (_ckbEnableNodeguard.Checked)
            {
                bHeartbeatProducing = false;
            }
            else
                if (_ckbEnableHeartbeatGeneration.Checked)
                {
                    bNodeguarding = false;
                }

            // Consumers are counted only when the device supports consuming. A check image marks
            // the button when at least one consumer is enabled.
            if (_bHeartBeatConsumingSupported)
            {
                foreach (HeartbeatProperties heartbeat in _heartbeatConsumer)
                {
                    if (heartbeat.bEnabled)
                        ++iConsumer;
                }
                if (iConsumer > 0)
                {
                    _btHeartbeatProperties.Image = global::PELTELOR.ElreVia.DeviceEditorCANbus.Strings.Check.ToBitmap();
                }
                else
                {
                    _btHeartbeatProperties.Image = null;
                }
                // The total includes disabled consumers. Three stored entries with one enabled
                // give the counts 1 and 3 in the caption.
                iConsumerAll = _heartbeatConsumer.Count;
            }
            else
            {
                _btHeartbeatProperties.Image = null;
            }

            // Without consuming support both counts stay 0.
            _btHeartbeatProperties.Text = string.Format(Strings.HeartbeatConsumingBtnName, iConsumer, iConsumerAll);
            _pnHeartbeatProducing.Enabled = bHeartbeatProducing;
            _pNodeguarding.Enabled = bNodeguarding;
        }


        /// <summary>
        /// A textbox has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBoxes_TextChanged(object sender, EventArgs e)
        {
            // Validation is skipped while loading, so a stored COB-ID is shown without an error
            // icon even if it would fail to parse.
            if (_bReloadActive)
                return;

            Control boxRef = sender as Control;
            try
            {
                // The parsed COB-ID is not kept. CalcCobID throwing is the only signal used, and a
                // successful parse clears the error and marks the page changed.
                UInt32 uiId = CobIDHelper.CalcCobID(boxRef.Text);
                errorProvider1.SetError(boxRef, null);
                SetProjectChange(sender, e);
            }
            catch
            {
                // An invalid entry only shows an error and does not mark the page changed. Save
                // also checks this error before writing the text.
                errorProvider1.SetError(boxRef, Strings.Error_Value);
            }
        }

        /// <summary>
        /// The COB-ID box follows the checkbox. The box's content is written only by Save.
        /// </summary>
        void _ckbEnableEmergency_CheckedChanged(object sender, EventArgs e)
        {
            if (_ckbEnableEmergency.Checked)
                _tbEmergency.Enabled = true;
            else
                _tbEmergency.Enabled = false;
            SetProjectChange(sender, e);
        }

        /// <summary>
        /// Turning nodeguarding on fills zero fields with defaults. It takes the object dictionary
        /// default of the lifetime object 0x100D and the guard-time object 0x100C, and falls back
        /// to the CANConstants defaults when the object is missing or its default is 0.
        /// </summary>
        void _ckbEnableNodeguard_CheckedChanged(object sender, EventArgs e)
        {
            Int32 usLifetimefactor = CANConstants.CAN_NODEGUARDING_LIFETIME_DEFAULT;
            Int32 usGuardTime = CANConstants.CAN_NODEGUARDING_GUARDTIME_DEFAULT;


            if (_ckbEnableNodeguard.Checked)
            {
                _numLifeTimeFactor.Enabled = true;
                _numGuardTime.Enabled = true;
                // Only a zero field is replaced, so a value the user entered earlier survives
                // toggling the box off and on only if it was not zeroed in between.
                if (_numLifeTimeFactor.Value == 0)
                {
                    Int32 value = usLifetimefactor;
                    if (_editor.OD != null)
                    {
                        SDO lifetimeSDO = _editor.OD.GetObject(0x100D, 0);
                        if (lifetimeSDO != null)
                        {
                            value = lifetimeSDO.GetIntDefaultValue(usLifetimefactor);
                        }
                        // Value==0 ist klar Fehlverhalten im EDS
                        // und darf daher ignoriert werden
                        if (value == 0)
                        {
                            value = usLifetimefactor;
                        }
                    }
                    _numLifeTimeFactor.Value = value;
                }
                if (_numGuardTime.Value == 0)
                {
                    Int32 value = usGuardTime;
                    if (_editor.OD != null)
                    {
                        SDO guardTimeSDO = _editor.OD.GetObject(0x100C, 0);
                        if (guardTimeSDO != null)
                        {
                            value = guardTimeSDO.GetIntDefaultValue(usGuardTime);
                        }
                        // Value==0 ist klar Fehlverhalten im EDS
                        // und darf daher ignoriert werden
                        if (value == 0)
                        {
                            value = usGuardTime;
                        }
                    }
                    _numGuardTime.Value = value;
                }
            }
            else
            {
                // Turning nodeguarding off zeroes both values, so LoadConfig later reads 0 and
                // leaves the checkbox unchecked. The guard-time handler writes the 0 to the
                // connector.
                _numLifeTimeFactor.Value = 0;
                _numGuardTime.Value = 0;
                _numLifeTimeFactor.Enabled = false;
                _numGuardTime.Enabled = false;
            }
            UpdateHeartbeatNodeguarding();
            SetProjectChange(sender, e);
        }

        /// <summary>
        /// Turning heartbeat producing on with a zero time derives a default. It starts at 10 ms or
        /// the 0x1017 default from the object dictionary, is replaced by the manager's heartbeat
        /// time when that is set, and is then rounded to the bus task cycle and clamped to the
        /// field range.
        /// </summary>
        void _ckbEnableHeartbeatGeneration_CheckedChanged(object sender, EventArgs e)
        {
            if (_ckbEnableHeartbeatGeneration.Checked)
            {
                _numHeartbeatProducerTime.Enabled = true;
                if (_numHeartbeatProducerTime.Value == 0)
                {
                    Int32 value = 10; // Cycle time in ms 10ms is better than nothing - MAster Cycle Time will be read
                    if (_editor.OD != null)
                    {
                        SDO heartbeatSDO = _editor.OD.GetObject(0x1017, 0);
                        if (heartbeatSDO != null)
                        {
                            value = heartbeatSDO.GetIntDefaultValue(10);
                        }
                        // Value==0 ist klar Fehlverhalten im EDS
                        // und darf daher ignoriert werden
                        if (value == 0)
                        {
                            value = 10;
                        }
                    }

                    // When a manager device exists, its own heartbeat time overrides the object
                    // dictionary default.
                    IDeviceObject managerDevice = CANHelper.GetCanOpenManagerDevice(this.ConnectorEditorFrame.GetAssociatedDeviceObject(false));
                    if (managerDevice != null)
                    {
                        IConnector managerConn = CANHelper.GetCANManagerConnector(managerDevice);
                        if (managerConn != null && managerConn.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME)) {
                            IParameter par = managerConn.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                            if (!string.IsNullOrEmpty(par.Value))
                            {
                                Int32.TryParse(par.Value, out value);
                            }
                        }
                        // The bus task cycle time is divided by 1000, turning microseconds into
                        // milliseconds. A result of 0, such as a cycle below 1 ms, skips the
                        // rounding below.
                        long masterBusTaskCycleTimeInMs = CANHelper.GetBusTaskCycleTime(managerDevice as IDeviceObject2) / 1000; // Microseconds  / Milliseconds
                        if ((masterBusTaskCycleTimeInMs != 0) && (value % masterBusTaskCycleTimeInMs != 0))
                        {
                            // Rounds to the nearest multiple of the bus cycle, half-way cases
                            // rounding up. With a 10 ms cycle, 24 becomes 20 and 25 becomes 30.
                            value = (int)(((value + masterBusTaskCycleTimeInMs / 2) / masterBusTaskCycleTimeInMs) * masterBusTaskCycleTimeInMs);
                        }
                    }

                    try
                    {
                        // Clamping keeps the assignment inside the 0 to 65535 range, so the
                        // control accepts the value.
                        if (value < _numHeartbeatProducerTime.Minimum)
                        {
                            _numHeartbeatProducerTime.Value = _numHeartbeatProducerTime.Minimum;
                        }
                        else if (value > _numHeartbeatProducerTime.Maximum)
                        {
                            _numHeartbeatProducerTime.Value = _numHeartbeatProducerTime.Maximum;
                        }
                        else
                        {
                            _numHeartbeatProducerTime.Value = value;
                        }
                    }
                    catch { }
                }
            }
            else
            {
                _numHeartbeatProducerTime.Value = 0;
                _numHeartbeatProducerTime.Enabled = false;
            }
            SetProjectChange(sender, e);
            UpdateHeartbeatNodeguarding();
        }

        /// <summary>
        /// Node ID edits are applied at once. The node ID parameter is updated, the COB-IDs are
        /// recomputed for the new ID and the bus configuration is re-checked, in addition to the
        /// flag Save uses.
        /// </summary>
        void _numNodeId_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bNodeIDChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    //Nodeid also in connector?
                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                    {
                        con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value = _numNodeId.Value.ToString();
                    }
                    // The check flag is false here, so COB-IDs are changed directly rather than
                    // checked first as in Reload.
                    CobIDHelper.CheckAndChangeCobIds((UInt32)_numNodeId.Value, false, _ckbEnableEmergency.Checked, con);
                    _check.CheckData();
                }
            }
        }

        /// <summary>
        /// The producer time goes straight into the connector parameter. Save only adds the
        /// Download flag later.
        /// </summary>
        void _numHeartbeatProducerTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                {
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                        conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME).Value = _numHeartbeatProducerTime.Value.ToString();

                    SetProjectChange(sender, e);
                    _check.CheckData();
                }
            }
        }

        /// <summary>
        /// Only the guard time is written here. The lifetime factor reaches the connector through
        /// SetProjectChange and Save.
        /// </summary>
        void _numGuardTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                    {
                        IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                        par.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = _numGuardTime.Value.ToString();
                    }
                    SetProjectChange(sender, e);
                    _check.CheckData();
                }
            }
        }

        /// <summary>
        /// The auto-config flag is written immediately and created as a std:BOOL parameter when
        /// missing. Switching it on also regenerates the PDO configuration.
        /// </summary>
        void _cbAutoConfig_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify == null)
                    return;
                if (conToModify.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG))
                {
                    conToModify.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG).Value = _cbAutoConfig.Checked.ToString().ToUpperInvariant();
                }
                else
                {
                    IParameter parToModify = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_PDO_AUTOCONFIG, "PDO_Autoconfig", AccessRight.None, AccessRight.None, ChannelType.Runtime, "std:BOOL");
                    if (parToModify != null)
                    {
                        parToModify.Value = _cbAutoConfig.Checked.ToString().ToUpperInvariant();
                    }
                }
                // Both PDO directions are regenerated inside one compound undo action, so the user
                // can undo the whole auto-configuration in one step.
                if (_cbAutoConfig.Checked)
                {
                    IUndoManager undo = null;
                    try
                    {
                        // The device's meta object is committed with SetObject when it is still
                        // checked out for modification, before the PDO helpers read the associated
                        // device.
                        undo = SystemInstances.ObjectMgr.GetUndoManager(ConnectorEditorFrame.GetAssociatedDeviceObject(false).MetaObject.ProjectHandle);
                        undo.BeginCompoundAction(Name);

                        // a parameter set will be changed
                        IMetaObject metaObj = conToModify.GetDeviceObject().MetaObject;
                        if (metaObj.IsToModify)
                        {
                            SystemInstances.ObjectMgr.SetObject(conToModify.GetDeviceObject().MetaObject, true, this);
                        }

                        // update the RPDOs and TPDOs and the
                        // local Device (visualization)
                        IDeviceObject device = _editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false);

                        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                        PDOHelper pdoHelper = new PDOHelper(false, device, _editor.EDSHelper);
                        pdoHelper.CreateAutoConfig(true);
                        pdoHelper = new PDOHelper(true, device, _editor.EDSHelper);
                        pdoHelper.CreateAutoConfig(true);
                    }
                    finally
                    {
                        // The undo action is closed and the cursor restored even if PDO generation
                        // throws.
                        undo.EndCompoundAction();
                        System.Windows.Forms.Cursor.Current = Cursors.Default;
                    }
                }
            }
            ShowExpertSettings();
        }

        /// <summary>
        /// Opens the SDO channel dialog with the current channel list, the free node IDs on the
        /// manager's bus and the duplicate node IDs. The configuration is written back when the
        /// dialog reports a change or the loaded setting was invalid.
        /// </summary>
        void _btSDOChannelProperties_Click(object sender, EventArgs e)
        {
            SDOChannelForm sdoform = new SDOChannelForm();

            IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IDeviceObject g_devicemanager = CANHelper.GetCanOpenManagerDevice(this.ConnectorEditorFrame.GetAssociatedDeviceObject(false));

            List<byte> freenodeids = _check.GetFreeNodeIDs(g_devicemanager);
            SortedList doubles = _check.DoubleNodeIdbyName;

            sdoform.SetFormData(_lChannelPropertiesList, freenodeids,doubles);
            //Channel 1 
            bool bChanged = false;
            // Cancelling keeps the old list, and bChanged stays false.
            if (sdoform.ShowDialog(this) == DialogResult.OK)
            {
                _lChannelPropertiesList = sdoform.GetFormData(out bChanged);
            }

            // An invalid loaded setting is rewritten even on cancel. The configuration is then
            // made consistent with the channels the EDS allows.
            if ( bChanged || _bSDOChannelPropertiesInvalid)
            {
                con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    SaveSDOChannelConfig(con);
                }
                SetProjectChange(sender, e);
                _check.CheckData();
            }
            // The caption is refreshed in every case, so it matches the list just returned or
            // kept.
            UpdateSDOChannel();
        }


        /// <summary>
        /// Opens the heartbeat consumer dialog and writes the result into the consumer parameters.
        /// The manager's own node ID and expected heartbeat time are derived first and passed in.
        /// </summary>
        void _btHeartbeatProperties_Click(object sender, EventArgs e)
        {
            bool heartbeatactive = false;

            UInt16 ownHeartbeatTime = 0;
            UInt16 ownNodeId = 0;

            UInt16 cycleFactor = 0;

            Int32 calculatedHeartbeatTime = 0;
            bool bChanged = false;
            // Each manager setting is parsed with TryParse. A missing or unparsable value leaves
            // its default, which is false for enable and 0 for node ID, time and ratio.
            IDeviceObject manager = CANHelper.GetCanOpenManagerDevice(ConnectorEditorFrame.GetAssociatedDeviceObject(false));

            //Calculate timing from manager
            if (manager != null)
            {
                IConnector con = CANHelper.GetCANManagerConnector(manager);

                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                    {
                        IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE);
                        if (!string.IsNullOrEmpty(par.Value))
                        {
                            Boolean.TryParse(par.Value, out heartbeatactive);
                        }
                    }

                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID);
                        if (!string.IsNullOrEmpty(par.Value))
                        {
                            UInt16.TryParse(par.Value, out ownNodeId);
                        }
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                        if (!string.IsNullOrEmpty(par.Value))
                        {
                            UInt16.TryParse(par.Value, out ownHeartbeatTime);
                        }
                    }
                    if (con.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATRATIO))
                    {
                        IParameter par = con.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATRATIO);
                        if (!string.IsNullOrEmpty(par.Value))
                        {
                            UInt16.TryParse(par.Value, out cycleFactor);
                        }
                    }
                }

                long masterBusTaskCycleTimeInMs = CANHelper.GetBusTaskCycleTime(manager as IDeviceObject2) / 1000; // Microseconds  / Milliseconds
                // The ratio is a percentage of the manager's heartbeat time. For example, 200 ms
                // at ratio 150 gives 200 * 150 / 100 = 300 ms.
                calculatedHeartbeatTime = ownHeartbeatTime * cycleFactor / 100;
                // As in the producer handler, the time is rounded to the nearest bus cycle. 300 ms
                // with a 40 ms cycle gives (300 + 20) / 40 = 8, so 320 ms.
                if ((masterBusTaskCycleTimeInMs != 0) && (calculatedHeartbeatTime % masterBusTaskCycleTimeInMs != 0))
                {
                    calculatedHeartbeatTime = (int)(((calculatedHeartbeatTime + masterBusTaskCycleTimeInMs / 2) / masterBusTaskCycleTimeInMs) * masterBusTaskCycleTimeInMs);
                }
            }
            HeartbeatPropertiesForm form = new HeartbeatPropertiesForm();
            // When the manager's heartbeat is disabled, the dialog receives 0 for both the node ID
            // and the time.
            form.SetFormData(_heartbeatConsumer, heartbeatactive ? ownNodeId : 0, heartbeatactive ? calculatedHeartbeatTime : 0);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // The returned list replaces the old one, and SetProjectChange marks the page
                // changed.
                _heartbeatConsumer = form.GetFormData();
                bChanged = true;
                SetProjectChange(sender, e);
            }

            // The button caption is refreshed before saving, so it reflects the dialog result even
            // if writing the parameters fails.
            UpdateHeartbeatNodeguarding();
            //Saving here because other data, which should not saved has also changed...
            if (bChanged)
            {
                IParameter par = null;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    IParameterSet2 paramSet = null;
                    IStringTable stTable = null;
                    try
                    {
                        // A parameter set without IParameterSet2 leaves paramSet and stTable null,
                        // and the exception from the cast is swallowed.
                        paramSet = (IParameterSet2)con.HostParameterSet;
                        stTable = paramSet.StringTable;
                    }
                    catch
                    {
                    }
                    IParameterSection2 can = null;
                    IParameterSection2 heartbeating = null;
                    IParameterSection2 heartbeatconsuming = null;
                    // The section chain is created only when needed. New consumer parameters are
                    // placed under CAN-Parameter, Heartbeating and Heartbeat-Consuming.
                    can = GetOrCreateSection(paramSet, null, "CAN-Parameter");
                    if (can != null)
                    {
                        heartbeating = GetOrCreateSection(paramSet, can, "Heartbeating");
                        if (heartbeating != null)
                        {
                            heartbeatconsuming = GetOrCreateSection(paramSet, heartbeating, "Heartbeat-Consuming");
                        }
                    }

                    //only add Parameter when not already present
                    for (int i = 0; i < _heartbeatConsumer.Count; i++)
                    {
                        // Entry i is written to the parameter with ID
                        // CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16, the same spacing LoadConfig
                        // reads. A missing parameter is added as "Heartbeat-Consuming" plus i.
                        HeartbeatProperties heartbeat = (HeartbeatProperties)_heartbeatConsumer[i];
                        par = null;
                        // Existing parameters are reused. A new one is created only when the
                        // Heartbeat-Consuming section could be found or created.
                        if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16))
                        {
                            par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16);
                        }
                        else
                            if (heartbeatconsuming != null)
                            {
                                //just in case, not found in TopLevelSections.
                                IStringRef paramDescription = stTable.CreateStringRef("", "", "");
                                IStringRef parameterName;
                                String paramName = "Heartbeat-Consuming" + i.ToString();
                                parameterName = stTable.CreateStringRef("", "", paramName);
                                par = paramSet.AddParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16, parameterName, paramDescription, AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.Runtime, "localTypes:" + CANConstants.CAN_STRUCT_HEARTBEAT, heartbeatconsuming);
                            }
                        if (par != null)
                        {
                            UInt32 value = heartbeat.usNodeID;
                            // A disabled consumer is stored with node ID 0 and keeps its time.
                            // LoadConfig reads node ID 0 back as disabled.
                            if (!heartbeat.bEnabled) value = 0;
                            par.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value = value.ToString();
                            par.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value = heartbeat.usHeartbeatTime.ToString();
                        }
                    }
                }
                _check.CheckData();
            }
            // Clears any pending reload, so the IsHidden setter does not rebuild the page.
            _bReload = false;
        }

        /// <summary>
        /// Shows the expert group boxes and options when either the page's expert checkbox or the
        /// editor's ExpertPDOSettings flag is set. The DCF checkbox is hidden in every case.
        /// </summary>
        private void ShowExpertSettings()
        {
            // The editor flag can switch the expert view on but never off. An unchecked box with
            // ExpertPDOSettings true still shows everything.
            bool bExpert = _ckbExpert.Checked;
            if (_editor != null)
            {
                if (!bExpert)
                    bExpert = _editor.ExpertPDOSettings;
            }
            _grEmergency.Visible = bExpert;
            _grHeartBeat.Visible = bExpert;
            _grNodeGuard.Visible = bExpert;
            _grCheckStartup.Visible = bExpert;
            _grpTIME.Visible = bExpert;
            _ckbCreateAllSDO.Visible = bExpert;
            _ckbOptionalDevice.Visible = bExpert;
            _ckbResetNode.Visible = bExpert;
            _cbResetSubIndex.Visible = bExpert;
            _ckkNoInit.Visible = bExpert;
            _btSDOChannelProperties.Visible = bExpert;
            // The write-DCF option is never shown, although LoadConfig still reads it and Save
            // still writes it.
            _ckbWriteDXF.Visible = false;
            UpdateHeartbeatNodeguarding();
            UpdateSDOChannel();
        }
        

        /// <summary>
        /// Stores the expert choice in the editor and in the connector, creating the parameter with
        /// download disabled when missing. The frame then rebuilds its pages so the layout matches.
        /// </summary>
        private void _ckbExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive && _editor != null)
            {
                // The editor flag is updated first so that ShowExpertSettings and the rebuilt
                // pages see the new value.
                _editor.ExpertPDOSettings = _ckbExpert.Checked;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    IParameter par = null;

                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
                    {
                        par = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS);
                    }
                    else
                    {
                        // A new expert parameter is kept only in the project. SetDownload(false)
                        // keeps it out of the download.
                        par = con.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS, CANConstants.CAN_PARAMETER_EXPERTSETTINGS, AccessRight.None, AccessRight.None, ChannelType.Runtime, "std:BOOL") as IParameter4;
                        if(par!=null && par is IParameter4)
                        {
                            (par as IParameter4).SetDownload(false);
                        }
                    }

                    if (par != null)
                    {
                        par.Value = _ckbExpert.Checked.ToString();
                    }
                }

                //Reload editor to show changed page layout
                if (ConnectorEditorFrame is IParameterSetEditorFrame2)
                {
                    IParameterSetEditorFrame2 frame = (IParameterSetEditorFrame2)ConnectorEditorFrame;
                    // UpdatePages is only available on frames that implement
                    // IParameterSetEditorFrame2. Other frames just get the local visibility update
                    // below.
                    frame.UpdatePages(_editor);
                }
            }
            ShowExpertSettings();
            // Clears any pending reload so the expert change does not trigger a reload that
            // overwrites the page.
            _bReload = false;
        }

        /// <summary>
        /// Sets or clears bit 30 of this device's sync COB-ID, then marks the manager's sync
        /// consumer parameter TRUE when the manager has SYNC enabled.
        /// </summary>
        private void _ckbSyncProducer_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bChanged = true;
                IConnector con = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (con != null)
                {
                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SYNC))
                    {
                        IParameter paramSync = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
                        if (paramSync != null)
                        {
                            IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                            IConverterFromIEC convf = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                            TypeClass type = default(TypeClass);
                            object value = null;
                            UInt32 syncCobId = 0;
                            try
                            {
                                convf.GetInteger(paramSync.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value, ref value, ref type);
                                syncCobId = Convert.ToUInt32(value);
                            }
                            catch { }

                            if (_ckbSyncProducer.Checked)
                            {
                                // Checking sets bit 30 and unchecking clears it with the mask
                                // 16#BFFFFFFF, leaving the other bits unchanged. For example,
                                // 16#80 becomes 16#40000080 and back.
                                syncCobId = syncCobId | 0x40000000;
                            }
                            else
                            {
                                syncCobId = syncCobId & 0xBFFFFFFF;
                            }
                            // The result is written as a hexadecimal UDINT literal through the
                            // to-IEC converter.
                            paramSync.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value = conv.GetInteger(syncCobId, TypeClass.T_UDINT);
                        }
                    }
                }
                _check.CheckData();
                //Now change info in other devices
                IDeviceObject manager = CANHelper.GetCanOpenManagerDevice(con.GetDeviceObject());
                if (manager != null)
                {
                    IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
                    bool bReload = false;
                    IDeviceEditorFrame frame = null;
                    IDeviceObject modDevice = null;
                    // An open editor for the manager decides the path. If one exists and is a
                    // device editor frame, it is modified through the frame and reloaded. If none
                    // exists, or the matching editor is not a device frame, the manager object is
                    // modified directly.
                    foreach (IEditor editor in editors)
                    {
                        if (editor.ObjectGuid == ((IObject)manager).MetaObject.ObjectGuid)
                        {
                            frame = editor as IDeviceEditorFrame;
                            if (frame == null) break;

                            bReload = true;
                            break;
                        }
                    }
                    string stValue = string.Empty;
                    bool bSyncEnabled = false;
                    // With no open manager editor, the consumer flag is only set when producing is
                    // switched on, and unchecking leaves the manager unchanged.
                    if (!bReload)
                    {
                        if (_ckbSyncProducer.Checked)
                        {
                            #region when other editor is not open in device editor
                            IMetaObject meta = null;
                            try
                            {
                                // The manager is checked out for modification and committed in the
                                // finally block, so the change is stored even if reading a
                                // parameter throws.
                                meta = SystemInstances.ObjectMgr.GetObjectToModify(((IObject)manager).MetaObject);
                                if (meta != null && meta.Object is IDeviceObject)
                                {
                                    modDevice = meta.Object as IDeviceObject;
                                    IConnector conManager = CANHelper.GetCANManagerConnector(modDevice);
                                    if (conManager != null)
                                    {
                                        if (conManager.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                                        {
                                            stValue = conManager.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE).Value;
                                            if (!String.IsNullOrEmpty(stValue))
                                            {
                                                // Any SyncEnable value other than "FALSE", compared
                                                // case-insensitively, counts as enabled. For
                                                // example, "TRUE", "1" and "yes" all enable it.
                                                bSyncEnabled = String.Compare(stValue, "FALSE", StringComparison.OrdinalIgnoreCase) != 0 ? true : false;
                                            }
                                        }
                                        if (bSyncEnabled)
                                        {
                                            if (conManager.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                                            {
                                                conManager.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER).Value = Boolean.TrueString;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if ((meta != null) && meta.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(meta, true, null);
                                }
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // The manager device is taken from its open editor frame, so the change is
                        // visible to that editor.
                        modDevice = frame.GetDeviceObject(true);
                        IConnector conManager = CANHelper.GetCANManagerConnector(modDevice);
                        if (conManager != null)
                        {
                            if (conManager.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                            {
                                stValue = conManager.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE).Value;
                                if (!String.IsNullOrEmpty(stValue))
                                {
                                    bSyncEnabled = String.Compare(stValue, "FALSE", StringComparison.OrdinalIgnoreCase) != 0 ? true : false;
                                }
                            }
                            if (bSyncEnabled)
                            {
                                if (conManager.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                                {
                                    // The open manager editor is reloaded whenever sync is enabled
                                    // and the consumer parameter exists, including when producing
                                    // was switched off and nothing was written.
                                    if (_ckbSyncProducer.Checked)
                                    {
                                        conManager.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER).Value = Boolean.TrueString;
                                    }
                                    frame.Editor.Reload();
                                }
                            }
                            bSyncEnabled = false;   //One manager connector for all...
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or removes the manufacturer and profile SDOs (index 0x2000 and up) that "create all
        /// SDOs" generates, then saves the SDO list. Any exception is swallowed, and the cursor is
        /// restored afterwards unless a reload is active.
        /// </summary>
        private void _ckbCreateAllSDO_CheckedChanged(object sender, EventArgs e)
        {
            TypeClass typeClass = default(TypeClass), typeClass2 = default(TypeClass);
            object defaultValue = null, sdoValue = null;
            IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            try
            {
                if (!_bReloadActive)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                    if (device == null)
                        return;
                    // The helper loads the device's current SDO list. The changes below operate on
                    // SDOList and are persisted by SaveSDOToConfig at the end.
                    SDOHelper sdoHelper = new SDOHelper(device, true, true, false, _editor.EDSHelper);
                    if (_ckbCreateAllSDO.Checked)
                    {
                        HashSet<UInt32> availableIndex = new HashSet<UInt32>();
                        HashSet<String> indexandSubindex = new HashSet<String>();
                        if (_editor.OD == null)
                            return;
                        // Existing SDOs from index 0x2000 up are indexed twice, once by index
                        // alone and once by an "index_subindex" key such as "8192_1", so
                        // per-object and per-entry lookups are cheap.
                        foreach (SDO item in sdoHelper.SDOList)
                        {
                            if (item.uiIndex >= 0x2000)
                            {
                                indexandSubindex.Add(item.uiIndex.ToString() + "_" + item.usSubIndex.ToString());
                                availableIndex.Add(item.uiIndex);
                            }
                        }

                        // ObjectList holds one group of entries per object. The first entry's
                        // index decides whether the finer sub-index lookup is needed for the whole
                        // group.
                        foreach (ArrayList object1 in _editor.OD.ObjectList)
                        {
                            bool objectContained = false;
                            bool containedInBlock = false;
                            foreach (SDO item in object1)
                            {
                                // A group with an index below 0x2000 is skipped from its first
                                // entry on, since all entries of one group share the index.
                                if (item.uiIndex < 0x2000)
                                {
                                    // new object must be in next block, so all subindizes are checked
                                    break;
                                }
                                if (!objectContained)
                                {
                                    containedInBlock = availableIndex.Contains(item.uiIndex);
                                    objectContained = true;
                                }
                                // Only writable entries of 1 to 32 bits with a value are added,
                                // and only if that index and sub-index pair is not yet in the
                                // list.
                                if (item.bIsWritable && item.uiBitSize <= 32 && item.uiBitSize > 0 && !String.IsNullOrEmpty(item.sValue))
                                {
                                    bool included = false;
                                    if (containedInBlock)
                                        included = indexandSubindex.Contains(item.uiIndex.ToString() + "_" + item.usSubIndex.ToString());
                                    if (!included)
                                    {
                                        // The bit size is rounded up to whole bytes. 1 bit becomes
                                        // 8, 12 becomes 16 and 32 stays 32.
                                        item.uiBitSize = ((item.uiBitSize + 7) / 8) * 8;
                                        item.eSDOType = SDOType.CreateAllSDO;
                                        sdoHelper.SDOList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        IDeviceObject manager = CANHelper.GetCanOpenManagerDevice(device);

                        bool bRemoveUserSDO = false;

                        Version confVersion = CANConfigVersionManager.GetConfigVersion(manager);
                        List<SDO> sdoList = new List<SDO>();

                        if (confVersion == new Version(3, 5, 0, 0))
                        {
                            foreach (SDO sdo in sdoHelper.SDOList)
                            {
                                if (sdo.eSDOType == SDOType.CreateAllSDO)
                                {
                                    bRemoveUserSDO = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bRemoveUserSDO = true;
                        }

                        // Counts, as a negative number, the generated SDOs removed so far. Jump
                        // targets of user SDOs later in the list are shifted by it.
                        Int32 jumpOffset = 0;
                        if (bRemoveUserSDO)
                        {
                            // Ab CANbus-Konfigurationsversion 3.5.0.1 ist das Umspringen auf den Wert für vorhandene SDOs
                            // in der CANopen-Fernbediengung implementiert.
                            // Ab diesem Zeitpunk ist es nicht mehr notwendig SDOs, die per EDS automatisch hinzugefügt werden
                            // aus den Geräten zu entfernen.
                            // Bis zur Version 3.5.0.0 werden diese SDOs allerdings entfernt.
                            foreach (SDO sdo in sdoHelper.SDOList)
                            {
                                if (sdo.eSDOType != SDOType.CreateAllSDO)
                                {
                                    if (sdo.eSDOType == SDOType.UserSDO)
                                    {
                                        if (sdo.uiJumpLine != 0xffffffff)
                                        {
                                            sdo.uiJumpLine = (uint)(Convert.ToInt64(sdo.uiJumpLine) + jumpOffset);
                                        }
                                    }
                                    sdoList.Add(sdo);
                                }
                                else
                                {
                                    jumpOffset--;
                                }
                            }
                        }
                        else
                        {
                            if (_editor.OD == null)
                                return;
                            foreach (SDO sdo in sdoHelper.SDOList)
                            {
                                // Non-user SDOs are kept as they are. User SDOs are kept only when
                                // their value differs from the object dictionary default at the
                                // same sub-index. SDOs whose object or sub-index is not in the
                                // dictionary are not added to the new list.
                                if (sdo.eSDOType != SDOType.UserSDO)
                                {
                                    sdoList.Add(sdo);
                                    continue;
                                }
                                ArrayList objectList = _editor.OD.GetObject((int)sdo.uiIndex);
                                if (objectList != null)
                                {
                                    foreach (SDO comparingSDO in objectList)
                                    {
                                        if (comparingSDO.usSubIndex == sdo.usSubIndex)
                                        {
                                            // An identical default string drops the user SDO
                                            // without parsing. Otherwise the values are compared
                                            // numerically as signed, REAL or unsigned, so "16#0A"
                                            // and "10" count as equal.
                                            if (comparingSDO.sDefault == sdo.sValue)
                                            {
                                                break;
                                            }
                                            try
                                            {
                                                conv.GetLiteralValue(comparingSDO.sDefault, ref defaultValue, ref typeClass);
                                                conv.GetLiteralValue(sdo.sValue, ref sdoValue, ref typeClass2);
                                                if (comparingSDO.IsSignedType)
                                                {
                                                    Int32 setval = Convert.ToInt32(defaultValue);
                                                    Int32 outval = Convert.ToInt32(sdoValue);
                                                    if (setval != outval)
                                                    {
                                                        sdoList.Add(sdo);
                                                    }
                                                }
                                                else if (comparingSDO.eDataType == TypeClass.T_REAL)
                                                {
                                                    float setvalf = Convert.ToSingle(defaultValue);
                                                    float outvalf = Convert.ToSingle(sdoValue);
                                                    if (setvalf != outvalf)
                                                    {
                                                        sdoList.Add(sdo);
                                                    }
                                                }
                                                else
                                                {
                                                    UInt32 setval = Convert.ToUInt32(defaultValue);
                                                    UInt32 outval = Convert.ToUInt32(sdoValue);
                                                    if (setval != outval)
                                                    {
                                                        sdoList.Add(sdo);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                // A value that cannot be parsed is kept, so an entry
                                                // is never lost just because it could not be
                                                // compared.
                                                sdoList.Add(sdo);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        sdoHelper.SDOList = sdoList;
                    }
                    // SaveSDOToConfig runs for both the add and the remove path. Early returns,
                    // for a missing device or missing object dictionary, skip the save.
                    sdoHelper.SaveSDOToConfig();
                    SetProjectChange(sender, e);
                }
            }
            catch { }
            finally
            {
                // The cursor is reset only outside reloads, matching the try block, which sets the
                // wait cursor only outside reloads.
                if (!_bReloadActive)
                {
                    Cursor.Current = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// The vendor, product number and revision checks only switch the Download flag of their
        /// parameter. The stored value is left as it is.
        /// </summary>
        private void _ckbVendor_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conAssign = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conAssign != null)
                {
                    IParameter4 param = conAssign.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKVENDORDID) as IParameter4;
                    if (param != null)
                        param.SetDownload(_ckbVendor.Checked);
                }
            }
        }

        private void _ckbProductNumber_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conAssign = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conAssign != null)
                {
                    IParameter4 param = conAssign.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER) as IParameter4;
                    if (param != null)
                        param.SetDownload(_ckbProductNumber.Checked);
                }
            }
        }

        private void _ckbRevisionNumber_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conAssign = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conAssign != null)
                {
                    IParameter4 param = conAssign.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER) as IParameter4;
                    if (param != null)
                        param.SetDownload(_ckbRevisionNumber.Checked);
                }
            }
        }

        /// <summary>
        /// Stores the chosen reset sub-index as a number. The "ResetSubIndex" USINT parameter is
        /// created in the CAN-Parameter section when missing, and the number is parsed from the
        /// item text after the localised prefix, so a prefix followed by "005" is stored as 5.
        /// </summary>
        private void _cbResetIndex_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                {
                    IParameter par = null;
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX))
                    {
                        par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX);
                    }
                    else
                    {
                        IParameterSet2 paramSet = null;
                        IStringTable stTable = null;
                        try
                        {
                            paramSet = (IParameterSet2)conToModify.HostParameterSet;
                            stTable = paramSet.StringTable;
                        }
                        catch
                        {
                        }
                        IParameterSection2 can = null;
                        can = GetOrCreateSection(paramSet, null, "CAN-Parameter");
                        if (can != null)
                        {
                            IStringRef paramDescription = stTable.CreateStringRef("", "", "SubIndex for reset node");
                            IStringRef parameterName = stTable.CreateStringRef("", "", "ResetSubIndex");
                            try
                            {
                                par = paramSet.AddParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX, parameterName, paramDescription, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.Runtime, "std:USINT", can);
                            }
                            catch{}
                        }
                    }
                    if(par!=null)
                    {
                        string sIndex = _cbResetSubIndex.SelectedItem as string;
                        if(sIndex != null)
                        {
                            Int32 iIndex;
                            // An item text without a number after the prefix makes TryParse yield
                            // 0, and 0 is stored.
                            Int32.TryParse(sIndex.Substring(Strings.CheckboxResetSubIndex.Length), out iIndex);
                            par.Value = iIndex.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checkbox mit Reset gesetzt (existiert immer im GUI)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ckbResetNode_CheckedChanged(object sender, EventArgs e)
        {
            // The reset flag is written by Save, so the handler only marks the page changed and
            // checks out the connector.
            if (!_bReloadActive)
            {
                _bChanged = true;
                ConnectorEditorFrame.GetConnector(ConnectorId, true);
            }
            // The sub-index combo box follows the checkbox even during reload. This matches the
            // state LoadConfig set from the stored value.
            _cbResetSubIndex.Enabled = _ckbResetNode.Checked;
        }

        private void _chkTIMEProducing_CheckedChanged(object sender, EventArgs e)
        {
            // Producing and consuming exclude each other. The COB-ID field is usable while either
            // is checked, so unchecking both disables it.
            _ckbTIMEConsuming.Enabled = !_ckbTIMEProducing.Checked;
            _numTIMECOBID.Enabled = (_ckbTIMEProducing.Checked || _ckbTIMEConsuming.Checked);

            // The enable flag is written only when the TIME parameter and its sub-element exist.
            // _bChanged is set either way outside a reload.
            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                {
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
                    {
                        IParameter par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
                        if (par.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE))
                        {
                            par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE].Value = _ckbTIMEProducing.Checked ? "TRUE" : "FALSE";
                        }
                    }
                }
                _bChanged = true;
            }
        }

        /// <summary>
        /// Mirrors the producing handler for the consuming flag, with the same mutual exclusion and
        /// the same COB-ID field rule.
        /// </summary>
        private void _chkTIMECONSUMING_CheckedChanged(object sender, EventArgs e)
        {
            _ckbTIMEProducing.Enabled = !_ckbTIMEConsuming.Checked;
            _numTIMECOBID.Enabled = (_ckbTIMEProducing.Checked || _ckbTIMEConsuming.Checked);

            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                {
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
                    {
                        IParameter par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
                        if (par.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE))
                        {
                            par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE].Value = _ckbTIMEConsuming.Checked ? "TRUE" : "FALSE";
                        }
                    }
                }
                _bChanged = true;
            }
        }

        private void _numTIMECOBID_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conToModify = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (conToModify != null)
                {
                    if (conToModify.HostParameterSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
                    {
                        IParameter par = conToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
                        if (par.SubElements.Contains(CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID))
                        {
                            // The COB-ID is stored as its decimal number. LoadConfig reads it back
                            // through the IEC converter and masks it to 29 bits.
                            par.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID].Value = _numTIMECOBID.Value.ToString();
                        }
                    }
                }
                _bChanged = true;
            }
        }

        /// <summary>
        /// Gets the identifier of the page
        /// </summary>
        public string PageIdentifier
        {
            get
            {
                // Fixed identifier the hosting frame uses to tell this page apart from others.
                return "CANRemotePage";
            }
        }

        /// <summary>
        /// Gets the controls which stay enabled in online mode
        /// </summary>
        public IList<Control> OnlineModeExcludeList
        {
            get
            {
                // Only the expert checkbox stays usable in online mode, so the view can still be
                // switched while all other controls are locked.
                List<Control> controls = new List<Control>();
                controls.Add(_ckbExpert);
                return controls;
            }
        }

        /// <summary>
        /// Sets the online state
        /// </summary>
        public bool IsOnline
        {
            set
            {
                // Only recorded here. IsHidden uses it to skip the pending reload while online.
                _bIsOnline = value;
            }
        }

        /// <summary>
        /// The page has no online mode
        /// </summary>
        public bool HasOnlineMode
        {
            get
            {
                // The page never offers an online view, so the frame shows only this configuration
                // view.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the hidden state. Reloads the page when it becomes visible.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return _bIsHidden;
            }
            set
            {
                _bIsHidden = value;
                // A pending reload runs only when the page becomes visible and is offline. A page
                // that stays hidden, or becomes visible while online, keeps _bReload set for
                // later.
                if (!_bIsHidden && _bReload && !_bIsOnline)
                {
                    Reload();
                    _bReload = false;
                }
            }
        }
    }
}
