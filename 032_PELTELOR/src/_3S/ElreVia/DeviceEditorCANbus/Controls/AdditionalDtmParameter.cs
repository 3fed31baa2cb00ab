/*
 * Edits a device connector's additional CANopen settings in a WinForms panel: node guarding,
 * heartbeat producing and consuming, emergency COB-ID, SYNC producer bit, startup identity checks,
 * reset-node subindex, PDO auto configuration, SDO server channels and create-all-SDO. The
 * constructor loads values through ReloadCustomParameter and LoadParameter from the connector's
 * host parameter set. During loading _bReloadActive is set, so the change handlers ignore the
 * updates the code itself makes. Many handlers write straight into the connector returned by
 * GetConnector(..., true) and then call SetProjectChange, which sets _bChanged and raises
 * IsModified. SaveCustomParameter writes the remaining values and patches the DTM parameter XML,
 * but only while _bChanged is set. UpdateHeartbeatNodeguarding keeps node guarding and heartbeat
 * mutually exclusive, and ShowExpertSettings switches the expert-only controls on and off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Xml.XPath;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus.Controls
{
	public partial class AdditionalDtmParameter : UserControl, IFdtAdditionalControl3
	{
        /// <summary>
        /// Bool, um auf Aktionen des Anwenders oder Aktionen des Codes zu unterscheiden
        /// </summary>
        bool _bReloadActive = false;

        /// <summary>
        /// Dirty flag. SetProjectChange and the SYNC handler set it. ReloadCustomParameter clears
        /// it, and so does the finally block of each SaveCustomParameter call that finds it set.
        /// While it is false, SaveCustomParameter writes nothing and returns null.
        /// </summary>
        private bool _bChanged = false;
        /// <summary>
        /// Support flags that LoadParameter reads from the supported-functions parameter. Each
        /// becomes true only when its sub-element text equals "TRUE", ignoring case; an empty value
        /// leaves the flag as it was. SaveCustomParameter uses the node guarding, emergency and
        /// heartbeat-producing flags to decide which XML elements to patch.
        /// </summary>
        private bool _bNodeguardingSupported = false;
        private bool _bEmcySupported = false;
        private bool _bHeartBeatProducingSupported = false;
        private bool _bHeartBeatConsumingSupported = false;
        /// <summary>
        /// Taken from the default value of the reset-node flag, not from its current value.
        /// UpdateControlStates re-enables the reset controls only when this is true.
        /// </summary>
        private bool _bResetNodeSupported = false;
        /// <summary>
        /// Supplies the ConnectorId used to fetch connectors from the editor frame.
        /// SaveCustomParameter replaces it with the connector it is given.
        /// </summary>
        private IConnector _conn = null;
        /// <summary>
        /// Source of the connectors: GetConnector(id, false) is used where values are only read,
        /// and GetConnector(id, true) wherever a handler writes a value.
        /// </summary>
        private IConnectorEditorFrame _connEditorFrame = null;

        /// <summary>
        /// Liste um die Parameter für die Hearbeatkonsumierung zwischenzuspeichern
        /// </summary>
        private ArrayList _heartbeatConsumer = new ArrayList();

        /// <summary>
        /// Shared checker. CheckData is rerun after edits to the heartbeat time, guard time, SYNC
        /// flag, consumers and SDO channels. The checker also supplies the free and the duplicate
        /// node IDs shown in the SDO channel dialog.
        /// </summary>
        private CheckCANbusSettings _check = new CheckCANbusSettings();

        /// <summary>
        /// LoadParameter clears these when the node guarding parameter or the generic emergency
        /// COB-ID parameter is read-only, and nothing in this class sets them back to true. They
        /// keep the node guarding group and the emergency text box disabled even where other code
        /// would enable them.
        /// </summary>
        private bool _bNodeguardingReadWrite = true, _bEmcyReadWrite = true;

        /// <summary>
        /// Node ID used for the COB-ID checks, for the emergency COB-ID offset in the XML and for
        /// the fixed first SDO channel. It starts at 1 and falls back to 1 when the stored node ID
        /// cannot be parsed; SetCustomParameter only accepts values from 1 to 127.
        /// </summary>
        private uint _uiNodeID = 1;

        /// <summary>
        /// Wraps the EDS file of the associated device and is set to null when there is no EDS
        /// file. Every EDS-dependent feature checks for null first: default values, the reset
        /// subindex list, auto configuration, SDO channels and create-all-SDO.
        /// </summary>
        private EDSFileHelper _edsHelper = null;
        
        /// <summary>
        /// Backing delegate for IsModified. It is raised only through SetProjectChange and is null
        /// while nobody has subscribed.
        /// </summary>
        event FdtAdditionalControlIsModifed _FdtAdditionalControl;
        /// <summary>
        /// Explicit add and remove accessors that forward to the private delegate, so subscribers
        /// registered through the interface receive every SetProjectChange notification.
        /// </summary>
        public event FdtAdditionalControlIsModifed IsModified
        {
            add { _FdtAdditionalControl += value; }
            remove { _FdtAdditionalControl -= value; }
        }

        /// <summary>
        /// The EDS helper is built first from the device object returned by
        /// GetAssociatedDeviceObject(false), because loading asks it for modules and reset
        /// subindices. InitializeComponent must run before ReloadCustomParameter, because loading
        /// writes into the controls.
        /// </summary>
        public AdditionalDtmParameter(IConnector conn, IConnectorEditorFrame connEditorFrame)
        {
            _conn = conn;
            _connEditorFrame = connEditorFrame;
            _edsHelper = new EDSFileHelper(connEditorFrame.GetAssociatedDeviceObject(false).MetaObject);
            // A helper without an EDS file is dropped, so later code needs only one null test
            // instead of two.
            if (_edsHelper.EDSFile == null)
            {
                _edsHelper = null;
            }

            InitializeComponent();

            this.ReloadCustomParameter();                        
        }

        /// <summary>
        /// Enables or disables the whole panel. Enabling runs ShowExpertSettings again, so controls
        /// hidden outside expert mode stay hidden and the node guarding and heartbeat lock is
        /// recomputed. The reset-node controls are re-enabled only for devices whose reset-node
        /// default was TRUE.
        /// </summary>
        public void UpdateControlStates(bool bEnable)
        {
            if (bEnable == true)
            {
                _ckbExpert.Enabled = true;
                _grEmergency.Enabled = true;
                _grHeartBeat.Enabled = true;
                _grNodeGuard.Enabled = true;
                _grCheckStartup.Enabled = true;
                _ckbCreateAllSDO.Enabled = true;
                _ckbOptionalDevice.Enabled = true;
                if (_bResetNodeSupported)
                {
                    _ckbResetNode.Enabled = true;
                    _cbResetSubIndex.Enabled = true;
                    _cbResetSubIndex.Enabled = true;
                }
                _ckbWriteDXF.Enabled = true;
                _ckkNoInit.Enabled = true;
                _btSDOChannelProperties.Enabled = true;
                _cbAutoConfig.Enabled = true;
                this.ShowExpertSettings();
            }
            else
            {
                _ckbExpert.Enabled = false;
                _grEmergency.Enabled = false;
                _grHeartBeat.Enabled = false;
                _grNodeGuard.Enabled = false;
                _grCheckStartup.Enabled = false;
                _ckbCreateAllSDO.Enabled = false;
                _ckbOptionalDevice.Enabled = false;
                _ckbResetNode.Enabled = false;
                _cbResetSubIndex.Enabled = false;
                _cbResetSubIndex.Enabled = false;
                _ckbWriteDXF.Enabled = false;
                _ckkNoInit.Enabled = false;
                _btSDOChannelProperties.Enabled = false;
                _cbAutoConfig.Enabled = false;
            }

            // The create-all-SDO checkbox ends up hidden whichever branch ran; ShowExpertSettings
            // hides it as well.
            _ckbCreateAllSDO.Visible = false;
        }

        /// <summary>
        /// Writes the control values into the given connector's host parameters and patches the
        /// matching elements of dtmParameterXml. It returns the same XmlDocument after a successful
        /// write. It returns null when nothing changed, when con is null, or when any exception
        /// occurs, in which case an error message is shown. Once _bChanged was set, the finally
        /// block clears it on every path, so a failed save is not repeated on the next call.
        /// </summary>
        public XmlDocument SaveCustomParameter(IConnector con, XmlDocument dtmParameterXml)
        {
            if (_bChanged)
            {
                try
                {
                    SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Import);
                    if (con == null)
                    {
                        return null;
                    }
                    IDeviceObject dev = con.GetDeviceObject();
                    Version currentConfigVersion = CANConfigVersionManager.GetConfigVersion(CANHelper.GetCanOpenManagerDevice(dev));
                    // _conn is replaced so that later handlers use this connector's ID.
                    _conn = con;
                    IParameter param;

                    try
                    {
                        #region Node Settings
                        // CAN_DEVICE_CREATEALLSDOS-Flag setzen
                        param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                        if (param != null)
                        {
                            // Flags are stored as "TRUE" or "FALSE", which the case-insensitive
                            // comparisons in LoadParameter read back.
                            param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value = _ckbCreateAllSDO.Checked.ToString().ToUpperInvariant();
                            param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL].Value = _ckbOptionalDevice.Checked.ToString().ToUpperInvariant();
                            param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value = _ckkNoInit.Checked.ToString().ToUpperInvariant();
                        }

                        // Nodeguard Settings
                        if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                        {
                            param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                            if (param != null)
                            {
                                // Guard time and life time factor are written even when node
                                // guarding is off. Switching it off sets both values to zero, and
                                // that is how LoadParameter later recognises the off state.
                                param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = _numGuardTime.Value.ToString();
                                param.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = _numLifeTimeFactor.Value.ToString();
                                if (currentConfigVersion >= new Version(3, 5, 1, 0) && param is PELTELOR.ElreVia.DeviceObject.IParameter4)
                                {
                                    (param as PELTELOR.ElreVia.DeviceObject.IParameter4).SetDownload(_ckbEnableNodeguard.Checked);
                                }
                            }
                        }

                        // Heartbeat Settings
                        if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                        {
                            // The heartbeat producer time itself is written by
                            // _numHeartbeatProducerTime_ValueChanged; here only its Download flag
                            // follows the enable checkbox.
                            param = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
                            if (currentConfigVersion >= new Version(3, 5, 1, 0) && param != null && param is PELTELOR.ElreVia.DeviceObject.IParameter4)
                            {
                                (param as PELTELOR.ElreVia.DeviceObject.IParameter4).SetDownload(_ckbEnableHeartbeatGeneration.Checked);
                            }
                        }

                        // Emergency Settings
                        if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
                        {
                            param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                            if (param != null)
                            {
                                param.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value = _ckbEnableEmergency.Checked.ToString().ToUpperInvariant();
                            }
                            // The generic emergency COB-ID is written only when
                            // TextBoxes_TextChanged left no error on the text box, so an invalid
                            // entry keeps the stored value. The text is wrapped in single quotes,
                            // which LoadParameter strips again.
                            if (errorProvider1.GetError(_tbEmergency) == "")
                            {
                                _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID).Value = "'" + _tbEmergency.Text + "'";
                            }
                        }

                        // Nodeid zwischenspeichern
                        if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                        {
                            param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID);
                            if (param != null)
                            {
                                // Convert.ToUInt32 parses only decimal text, so any other value
                                // throws here and ends in the error message of the catch below.
                                _uiNodeID = Convert.ToUInt32(param.Value);
                            }
                        }

                        // CobIDs prüfen
                        CobIDHelper.CheckAndChangeCobIds(_uiNodeID, false, _ckbEnableEmergency.Checked, _conn);
                        #endregion

                        SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                        #region Update DCF
                        // Finds the device list inside the first UserDefinedBus element whose
                        // inner XML mentions canNodeID. The first child whose name contains
                        // DeviceList becomes the search root and supplies the namespace prefix for
                        // all element names below. If none is found, nodeUserDevice stays null and
                        // sPrefix stays empty.
                        XmlNodeList nodeUserDefinedBus = dtmParameterXml.GetElementsByTagName("UserDefinedBus");
                        XmlNode nodeUserDevice = null;
                        string sPrefix = string.Empty;

                        if (nodeUserDefinedBus != null && nodeUserDefinedBus.Count >= 1)
                        {
                            foreach (XmlNode node in nodeUserDefinedBus)
                            {
                                if (node.InnerXml.Contains("canNodeID"))
                                {
                                    XmlNodeList nodeDeviceListChilds = node.ChildNodes;
                                    foreach (XmlNode nodeChild in nodeDeviceListChilds)
                                    {
                                        if (nodeChild.Name.Contains("DeviceList"))
                                        {
                                            // Example: a child in a namespace bound to prefix "ns"
                                            // gives sPrefix "ns:", so the searches below look for
                                            // "ns:GuardTime", "ns:CobIdEMCY" and so on.
                                            sPrefix = nodeChild.GetPrefixOfNamespace(nodeChild.NamespaceURI) + ":";
                                            nodeUserDevice = nodeChild;
                                            break;
                                        }
                                    }
                                    // Only the first UserDefinedBus that mentions a node ID is
                                    // considered, whether or not it has a DeviceList child.
                                    break;
                                }
                            }
                        }

                        // Nodeguardong
                        if (_bNodeguardingSupported)
                        {
                            // Node guarding values go into the existing guardTime and
                            // lifeTimeFactor attributes. A missing element or attribute is
                            // skipped, not created.
                            XmlNode nodeGuardTime = CANopenCreateDevDescFactory.FindXmlNodeRecursive(nodeUserDevice, sPrefix + "GuardTime");
                            if (nodeGuardTime != null)
                            {
                                XmlAttribute attrGuardTime = nodeGuardTime.Attributes["guardTime"];
                                if (attrGuardTime != null)
                                {
                                    attrGuardTime.Value = _numGuardTime.Value.ToString();
                                }
                            }

                            XmlNode nodeLifeTimeFactor = CANopenCreateDevDescFactory.FindXmlNodeRecursive(nodeUserDevice, sPrefix + "LifeTimeFactor");
                            if (nodeLifeTimeFactor != null)
                            {
                                XmlAttribute attrLifeTimeFactor = nodeLifeTimeFactor.Attributes["lifeTimeFactor"];
                                if (attrLifeTimeFactor != null)
                                {
                                    attrLifeTimeFactor.Value = _numLifeTimeFactor.Value.ToString();
                                }
                            }
                        }

                        // Emergency
                        if (_bEmcySupported)
                        {
                            // Each COBId child of CobIdEMCY is rewritten. If the text contains
                            // NODE in any case, the COB-ID is stored as node-relative:
                            // dependsOnNodeId becomes "1", offset becomes the CalcCobID result,
                            // and the element value becomes offset plus node ID. Otherwise both
                            // attributes are removed and the absolute CalcCobID result is written.
                            XmlNode nodeEmcyCobIdNode = CANopenCreateDevDescFactory.FindXmlNodeRecursive(nodeUserDevice, sPrefix + "CobIdEMCY");
                            if (nodeEmcyCobIdNode != null)
                            {
                                foreach (XmlNode nodeCOBId in nodeEmcyCobIdNode)
                                {
                                    if (nodeCOBId.Name == sPrefix + "COBId")
                                    {
                                        if (_tbEmergency.Text.ToUpperInvariant().Contains("NODE"))
                                        {
                                            XmlAttribute attrDependsOnNodeID = nodeCOBId.Attributes["dependsOnNodeId"];
                                            if (attrDependsOnNodeID != null)
                                            {
                                                attrDependsOnNodeID.Value = "1";
                                            }
                                            else
                                            {
                                                XmlAttribute dependsOnNodeIdAttribute = dtmParameterXml.CreateAttribute("dependsOnNodeId");
                                                dependsOnNodeIdAttribute.Value = "1";
                                                nodeCOBId.Attributes.Append(dependsOnNodeIdAttribute);
                                            }

                                            // Example: if CalcCobID yields 128 for the text and
                                            // _uiNodeID is 5, the offset attribute becomes "128"
                                            // and the stored value "133". Attributes that are
                                            // missing are created on dtmParameterXml and appended.
                                            uint offsetValue = CobIDHelper.CalcCobID(_tbEmergency.Text);
                                            attrDependsOnNodeID = nodeCOBId.Attributes["offset"];
                                            if (attrDependsOnNodeID != null)
                                            {
                                                attrDependsOnNodeID.Value = offsetValue.ToString();
                                            }
                                            else
                                            {
                                                XmlAttribute offsetAttribute = dtmParameterXml.CreateAttribute("offset");
                                                offsetAttribute.Value = offsetValue.ToString();
                                                nodeCOBId.Attributes.Append(offsetAttribute);
                                            }

                                            offsetValue += _uiNodeID;
                                            //wieder als subelement der node
                                            CANopenCreateDevDescFactory.SetDataObjectValue(nodeCOBId, sPrefix, offsetValue.ToString());                                        
                                        }
                                        else
                                        {
                                            XmlAttribute attrDependsOnNodeID = nodeCOBId.Attributes["dependsOnNodeId"];
                                            if (attrDependsOnNodeID != null)
                                            {
                                                nodeCOBId.Attributes.Remove(attrDependsOnNodeID);
                                            }
                                            attrDependsOnNodeID = nodeCOBId.Attributes["offset"];
                                            if (attrDependsOnNodeID != null)
                                            {
                                                nodeCOBId.Attributes.Remove(attrDependsOnNodeID);
                                            }

                                            // An absolute COB-ID does not depend on the node ID,
                                            // which is why the two relative attributes are removed
                                            // before the value is written.
                                            uint cobIdValue = CobIDHelper.CalcCobID(_tbEmergency.Text);
                                            CANopenCreateDevDescFactory.SetDataObjectValue(nodeCOBId, sPrefix, cobIdValue.ToString());                                        
                                        }
                                    }
                                }
                            }
                        }

                        // Heartbeat
                        if (_bHeartBeatProducingSupported)
                        {
                            // Only an existing producerHeartbeatTime attribute is updated; this
                            // method writes nothing about the heartbeat enable state into the XML.
                            XmlNode nodeProducerHeartbeatTime = CANopenCreateDevDescFactory.FindXmlNodeRecursive(nodeUserDevice, sPrefix + "ProducerHeartbeatTime");
                            if (nodeProducerHeartbeatTime != null)
                            {
                                XmlAttribute attrProducerHeartbeatTime = nodeProducerHeartbeatTime.Attributes["producerHeartbeatTime"];
                                if (attrProducerHeartbeatTime != null)
                                {
                                    attrProducerHeartbeatTime.Value = _numHeartbeatProducerTime.Value.ToString();
                                }
                            }
                        }
                        #endregion
                        // Returning the patched document signals that something was saved; the
                        // finally block still resets _bChanged.
                        return dtmParameterXml;
                    }


                    catch
                    {
                        // Any failure while writing parameters or XML ends here. Control then
                        // leaves the inner block, the finally block runs and the method returns
                        // null.
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorSavingParams);
                    }
                }
            
                finally
                {
                    _bChanged = false;
                }
            }
            return null;
        }

        public UserControl GetControl()
        {
            return this;
        }

        /// <summary>
        /// Rebuilds the control state from the connector. The numeric ranges are forced first,
        /// because NumericUpDown throws when a Value outside Minimum to Maximum is assigned and
        /// LoadParameter assigns stored values directly; each bound is changed only when it
        /// differs. _bReloadActive stays true while loading so the handlers treat the updates as
        /// programmatic.
        /// </summary>
        public void ReloadCustomParameter()
        {
            _bChanged = false;

            // Guard time range: 0 to 65535 in steps of 10.
            if (_numGuardTime.Minimum != 0)
            {
                _numGuardTime.Minimum = 0;
            }
            if (_numGuardTime.Maximum != 0xFFFF)
            {
                _numGuardTime.Maximum = 0xFFFF;
            }
            if (_numGuardTime.Increment != 10)
            {
                _numGuardTime.Increment = 10;
            }

            // Life time factor range: 0 to 255 in steps of 1.
            if (_numLifeTimeFactor.Minimum != 0)
            {
                _numLifeTimeFactor.Minimum = 0;
            }
            if (_numLifeTimeFactor.Maximum != 0xFF)
            {
                _numLifeTimeFactor.Maximum = 0xFF;
            }
            if (_numLifeTimeFactor.Increment != 1)
            {
                _numLifeTimeFactor.Increment = 1;
            }

            // Heartbeat producer time range: 0 to 65535 in steps of 10.
            if (_numHeartbeatProducerTime.Minimum != 0)
            {
                _numHeartbeatProducerTime.Minimum = 0;
            }
            if (_numHeartbeatProducerTime.Maximum != 0xFFFF)
            {
                _numHeartbeatProducerTime.Maximum = 0xFFFF;
            }
            if (_numHeartbeatProducerTime.Increment != 10)
            {
                _numHeartbeatProducerTime.Increment = 10;
            }

            // Must be set before LoadParameter. Setting Checked, Value, Text or SelectedIndex
            // raises the handlers, which would otherwise write to the connector and report changes
            // while loading.
            _bReloadActive = true;               

            this.LoadParameter();

            IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, false);
            // The COB-IDs are first checked against the connector from GetConnector(..., false),
            // with true as the second argument. Only when that call returns true is a connector
            // fetched with true and the call repeated with false. The change is then reported
            // through SetProjectChange even though reloading is active.
            if(CobIDHelper.CheckAndChangeCobIds(_uiNodeID, true, _ckbEnableEmergency.Checked, conn))
            {
                conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    CobIDHelper.CheckAndChangeCobIds(_uiNodeID, false, _ckbEnableEmergency.Checked, conn);
                    this.SetProjectChange(this, new EventArgs());
                }
            }

            // Expert visibility is applied after loading, when _ckbExpert.Checked holds the stored
            // value; this also recomputes the node guarding and heartbeat lock.
            this.ShowExpertSettings();
            // Cleared last, so that later user edits reach the handlers again.
            _bReloadActive = false;
        }

        /// <summary>
        /// Reads each supported setting from the connector's host parameter set into the controls.
        /// It also fills the fields the other methods rely on: support flags, read-write flags,
        /// node ID and the heartbeat consumer list. Each section runs only when its parameter
        /// exists. Most read failures show ErrorReadingParams and continue with the next section,
        /// so one bad value does not stop the rest from loading. Integer texts go through the IEC
        /// converter, so any literal form it accepts can be read.
        /// </summary>
        private void LoadParameter()
        {
            TypeClass typeUsed;
            object oValue;

            // Without a connector nothing is loaded and the controls keep their designer defaults.
            if (_conn == null) return;            

            AccessRight allowedAccessRight = AccessRight.ReadWrite;

            #region Read and save values
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

            // NodeID
            string sValue;
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
            {
                sValue = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                if (sValue != null && sValue != ""){
                    try
                    {
                        // If the node ID cannot be parsed, it falls back to 1, the same as the
                        // field default.
                        converter.GetInteger(sValue, out oValue, out typeUsed);
                        _uiNodeID = Convert.ToUInt32(oValue);
                    }
                    catch
                    {
                        _uiNodeID = 1;
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams); 
                    }
                }
            }

            // Unterstützte Funktionen
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
            {
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);
                if (param != null)
                {
                    // Each supported-function flag sets its field and enables or disables the
                    // matching controls. An empty value leaves both the field and the controls
                    // untouched.
                    sValue = param.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value;
                    if (sValue != null && sValue != "")
                    {
                        _bNodeguardingSupported = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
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

                    sValue = param.SubElements[CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED].Value;
                    if (sValue != null && sValue != "")
                    {
                        _bEmcySupported = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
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

                    sValue = param.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED].Value;
                    if (sValue != null && sValue != "")
                    {
                        _bHeartBeatProducingSupported = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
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

                    sValue = param.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED].Value;
                    if (sValue != null && sValue != "")
                    {
                        _bHeartBeatConsumingSupported = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
                        if (_bHeartBeatConsumingSupported)
                        {
                            _btHeartbeatProperties.Enabled = true;
                        }
                        else
                        {
                            _btHeartbeatProperties.Enabled = false;
                        }
                    }
                }
            }

            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
            {
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS);
                if (param != null)
                {
                    try
                    {
                        // Each general-option checkbox follows its sub-element only when the value
                        // is non-empty. All options are read inside one try, so an exception on
                        // one of them skips the options after it.
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE].Value;
                        if (sValue != null && sValue != "")
                        {
                            _ckbWriteDXF.Checked = (sValue.ToUpperInvariant() == true.ToString().ToUpperInvariant());
                        }
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value;
                        if (sValue != null && sValue != "")
                        {
                            _ckbCreateAllSDO.Checked = (sValue.ToUpperInvariant() == true.ToString().ToUpperInvariant());
                        }
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_OPTIONAL].Value;
                        if (sValue != null && sValue != "")
                        {
                            _ckbOptionalDevice.Checked = (sValue.ToUpperInvariant() == true.ToString().ToUpperInvariant());
                        }
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value;
                        if (sValue != null && sValue != "")
                        {
                            _ckkNoInit.Checked = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
                        }
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value;
                        if (sValue != null && sValue != "")
                        {
                            // The reset-node checkbox takes its checked state from the value,
                            // while its Enabled state and _bResetNodeSupported come from the
                            // default value. The subindex combo is enabled only while the checkbox
                            // is checked.
                            _ckbResetNode.Checked = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
                            _cbResetSubIndex.Enabled = _ckbResetNode.Checked;
                        }
                        sValue = param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].DefaultValue;
                        if (sValue != null && sValue != "")
                        {
                            _ckbResetNode.Enabled = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
                            _bResetNodeSupported = _ckbResetNode.Enabled;
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);
                    }
                }
            }

            // allowedAccessRight is reset before reuse. If the node guarding parameter is missing,
            // it stays ReadWrite and the group is not disabled here.
            allowedAccessRight = AccessRight.ReadWrite;
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING)){
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                if (param != null){
                    allowedAccessRight = param.GetAccessRight(false);
                    try{
                        sValue = param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value;
                        if (sValue != null && sValue != ""){
                            converter.GetInteger(sValue, out oValue, out typeUsed);                        
                            // The parsed value passes through Convert.ToUInt32. A value above
                            // 65535 makes NumericUpDown throw, which lands in the catch below.
                            _numGuardTime.Value = Convert.ToUInt32(oValue);
                        }

                        sValue = param.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value;
                        if (sValue != null && sValue != ""){
                            converter.GetInteger(sValue, out oValue, out typeUsed);
                            _numLifeTimeFactor.Value = Convert.ToUInt16(oValue);
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams); 
                    }
                }
            }

            // Node guarding counts as enabled when the guard time or the life time factor is
            // nonzero and the device supports node guarding. Example: guard time 100 and factor 0
            // on a supporting device give a checked box; the same values on a device without
            // support give an unchecked box and disabled inputs.
            if ((_numLifeTimeFactor.Value != 0 || _numGuardTime.Value != 0) && _bNodeguardingSupported)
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

            // A read-only node guarding parameter disables the whole group and is recorded in
            // _bNodeguardingReadWrite, which UpdateHeartbeatNodeguarding honours later.
            if (allowedAccessRight == AccessRight.ReadOnly)
            {
                _bNodeguardingReadWrite = false;
                _grNodeGuard.Enabled = false;
            }



            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY)){
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);

                if (param != null){
                    try
                    {
                        sValue = param.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
                        if (sValue != null && sValue != ""){
                            _ckbEnableEmergency.Checked = (sValue.ToUpperInvariant() == bool.TrueString.ToUpperInvariant());
                        }
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams); 
                    }
                }
            }

            // The emergency text box is editable only when emergency is both enabled and
            // supported. The access right of the generic COB-ID below can disable it again.
            if (_ckbEnableEmergency.Checked && _bEmcySupported)
            {
                _tbEmergency.Enabled = true;
            }
            else
            {
                _tbEmergency.Enabled = false;
            }

            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERICEMCYCOBID))
            {
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID);

                // A read-only generic emergency COB-ID disables the text box and is recorded in
                // _bEmcyReadWrite, which _ckbEnableEmergency_CheckedChanged checks before enabling
                // the box.
                if (param.GetAccessRight(false) == AccessRight.ReadOnly)
                {
                    _bEmcyReadWrite = false;
                    _tbEmergency.Enabled = false;
                }
                
                sValue = param.Value;
                if (sValue != null && sValue != "")
                {
                    // The stored value is normalised for display: single quotes are removed, the
                    // text is upper-cased and a 0X prefix becomes the IEC 16# form. Example:
                    // "'0x80'" becomes "16#80". Because _bReloadActive is set, assigning Text does
                    // not run the validation in TextBoxes_TextChanged.
                    sValue = sValue.Replace("'", "");                    
                    sValue = sValue.ToUpperInvariant();
                    if (sValue.Contains("0X"))
                    {
                        sValue = sValue.Replace("0X", "16#");
                    }
                    _tbEmergency.Text = sValue;
                }
            }

            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME)){
                sValue = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME).Value;
                if (sValue != null && sValue != ""){
                    try
                    {
                        converter.GetInteger(sValue, out oValue, out typeUsed);                    
                        _numHeartbeatProducerTime.Value = Convert.ToUInt32(oValue);
                    }
                    catch
                    {
                        // An unreadable producer time resets the input to 0, which the check below
                        // treats as generation off.
                        _numHeartbeatProducerTime.Value = 0;
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams);                        
                    }
                }
            }

            // Heartbeat generation counts as enabled when the producer time is nonzero and the
            // device supports producing. Otherwise the box is unchecked and the time input
            // disabled.
            if (_numHeartbeatProducerTime.Value != 0 && _bHeartBeatProducingSupported)
            {
                _ckbEnableHeartbeatGeneration.Checked = true;
                _numHeartbeatProducerTime.Enabled = true;
            }
            else
            {
                _ckbEnableHeartbeatGeneration.Checked = false;
                _numHeartbeatProducerTime.Enabled = false;
            }

            // The consumer list is rebuilt from scratch. Consumer parameters sit 16 IDs apart
            // starting at CAN_DEVICE_HEARTBEATCONSUMER1, and the scan stops at the first missing
            // ID. Example: parameters at +0, +16 and +32 with nothing at +48 give three entries; a
            // gap at +16 would also hide the one at +32.
            _heartbeatConsumer.Clear();
            for (int i = 0; _conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + (i*16)); i++)
            {
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + (i*16));
                if (param != null)
                {
                    try
                    {
                        HeartbeatProperties heartbeatProperties = new HeartbeatProperties();

                        sValue = param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value;
                        if (sValue != null && sValue != "")
                        {
                            converter.GetInteger(sValue, out oValue, out typeUsed);
                            heartbeatProperties.usNodeID = Convert.ToUInt16(oValue);
                        }

                        sValue = param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value;
                        if (sValue != null && sValue != "")
                        {
                            converter.GetInteger(sValue, out oValue, out typeUsed);
                            heartbeatProperties.usHeartbeatTime = Convert.ToUInt16(oValue);
                        }

                        // A consumer counts as enabled only when its heartbeat time and its node
                        // ID are nonzero. A node ID alone does not enable it.
                        if (heartbeatProperties.usHeartbeatTime != 0 && heartbeatProperties.usNodeID != 0)
                        {
                            heartbeatProperties.bEnabled = true;
                        }

                        // Disabled entries are added as well, so list positions match parameter
                        // IDs when _btHeartbeatProperties_Click writes them back.
                        _heartbeatConsumer.Add(heartbeatProperties);
                    }
                    catch
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ErrorReadingParams); 
                    }
                }
            }

            // Auto configuration is offered only for EDS files with modules. A missing parameter
            // means checked, and an existing one is read with the IEC Boolean converter.
            if (_edsHelper != null && _edsHelper.HasModules())
            {
                _cbAutoConfig.Visible = true;
                _cbAutoConfig.Enabled = true;
                if (_conn.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG)){
                    sValue = _conn.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG).Value;
                    if (sValue != null && sValue != ""){
                        _cbAutoConfig.Checked = converter.GetBoolean(sValue);                        
                    }
                }
                else{
                    _cbAutoConfig.Checked = true;
                }
            }
            else
            {
                _cbAutoConfig.Visible = false;
            }

            // The SYNC producer checkbox can be edited only when the SYNC parameter is read-write.
            // It is checked when bit 30 (1073741824) of the SYNC COB-ID is set. An unreadable
            // COB-ID counts as 0, so the box is unchecked. Without a SYNC parameter the box is
            // hidden.
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SYNC))
            {
                IParameter param = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
                if (param != null)
                {
                    allowedAccessRight = param.GetAccessRight(false);
                    if (allowedAccessRight == AccessRight.ReadWrite)
                    {
                        _ckbSyncProducer.Enabled = true;
                    }
                    else
                    {
                        _ckbSyncProducer.Enabled = false;
                    }

                    uint syncCobId = 0;
                    try
                    {
                        converter.GetInteger(param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value, out oValue, out typeUsed);
                        syncCobId = Convert.ToUInt32(oValue);
                    }
                    catch
                    {
                    }
                    _ckbSyncProducer.Checked = (syncCobId & 1073741824) != 0;
                }
            }
            else
            {
                _ckbSyncProducer.Enabled = false;
                _ckbSyncProducer.Visible = false;
            }


            // Each of the three startup checkboxes shows the Download flag of its parameter and is
            // disabled when that parameter does not exist.
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKVENDORDID))
            {
                _ckbVendor.Checked = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKVENDORDID).Download; ;
            }
            else
            {
                _ckbVendor.Enabled = false;
            }

            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER))
            {
                _ckbProductNumber.Checked = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER).Download;
            }
            else
            {
                _ckbProductNumber.Enabled = false;
            }

            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER))
            {
                _ckbRevisionNumber.Checked = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER).Download;
            }
            else
            {
                _ckbRevisionNumber.Enabled = false;
            }

            // The reset subindex list comes from the EDS: one entry for each subindex 1 to 254
            // that exists for object 0x1011. Each entry is the CheckboxResetSubIndex text followed
            // by a three-digit number. Without any such subindex both reset controls are disabled,
            // which overrides the Enabled state taken from the default value above.
            if (_edsHelper != null && _edsHelper.EDSFile != null)
            {
                bool res = false;
                _cbResetSubIndex.Items.Clear();

                int iSelectedSubIndex = -1;
                bool bFoundInList = false;
                if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX)){
                    string value = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX).Value;
                    // A missing stored subindex leaves -1, and a non-numeric one makes TryParse
                    // set 0. Neither matches a listed subindex, so the first entry is selected
                    // below.
                    int.TryParse(value, out iSelectedSubIndex);
                }

                for (int subIndex = 1; subIndex < 255; subIndex++)
                {                   
                    if (_edsHelper.EDSFile.HasObject(0x1011, subIndex))
                    {
                        res = true;
                        // The combo box is sorted, so Add returns the sorted position.
                        // Zero-padding keeps the text order equal to the numeric order, for
                        // example 002 before 010.
                        int pos = _cbResetSubIndex.Items.Add(Strings.CheckboxResetSubIndex + subIndex.ToString("000"));
                        if (iSelectedSubIndex == subIndex)
                        {
                            _cbResetSubIndex.SelectedIndex = pos;
                            bFoundInList = true;
                        }
                    }
                }
                // When the stored subindex is not listed and at least one entry exists, the first
                // entry is selected instead.
                if (bFoundInList == false)
                {
                    if (res == true)
                    {
                        _cbResetSubIndex.SelectedIndex = 0;
                    }
                }

                _ckbResetNode.Enabled = res;
                _cbResetSubIndex.Enabled = res;                    
            }

			// The lock between node guarding and heartbeat is computed from the states just
			// loaded.
			this.UpdateHeartbeatNodeguarding();

            // The expert flag is stored as bool text. TryParse ignores case, and an unparsable
            // value unchecks expert mode.
            if (_conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
            {
                string value = _conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS).Value;
                if (!string.IsNullOrEmpty(value))
                {
                    bool expert;
                    bool.TryParse(value, out expert);
                    _ckbExpert.Checked = expert;
                }
            }
            #endregion
        }

        /// <summary>
        /// The common end of every edit: marks the control dirty for SaveCustomParameter and
        /// notifies IsModified subscribers. The designer also wires it directly to the controls
        /// that need no extra handling: DCF write, no-init, optional device and life time factor.
        /// </summary>
        private void SetProjectChange(object sender, EventArgs e)
        {
            _bChanged = true;

            if (_FdtAdditionalControl != null)
            {
              _FdtAdditionalControl(this, new EventArgs());
            }
        }

        /// <summary>
        /// Keeps node guarding and heartbeat exclusive. With node guarding checked, the heartbeat
        /// group is disabled and the node guarding group enabled. Otherwise the heartbeat group is
        /// enabled, and the node guarding group is disabled as soon as heartbeat generation is
        /// checked or any consumer in _heartbeatConsumer is enabled. A read-only node guarding
        /// parameter keeps its group disabled in every case.
        /// </summary>
        private void UpdateHeartbeatNodeguarding()
        {
            bool bActive = true;
            bool bActiveNodeGuarding = true;

            if (_ckbEnableNodeguard.Checked == true)
            {
                bActiveNodeGuarding = false;
            }
            else
            {
                if (_ckbEnableHeartbeatGeneration.Checked == true)
                {
                    bActive = false;
                }

                // Only entries with bEnabled count. LoadParameter sets it when both node ID and
                // time are nonzero, and the heartbeat dialog may change it.
                foreach (HeartbeatProperties heartbeatProperties in _heartbeatConsumer)
                {
                    if (heartbeatProperties.bEnabled == true)
                    {
                        bActive = false;
                        break;
                    }
                }
            }

            _grHeartBeat.Enabled = bActiveNodeGuarding;
            if (_bNodeguardingReadWrite == true)
            {
                _grNodeGuard.Enabled = bActive;
            }
            else
            {
                _grNodeGuard.Enabled = false;
            }
        }

        /// <summary>
        /// Validates the emergency COB-ID text by running CalcCobID, whose exception marks the
        /// entry invalid. A valid text clears the error and reports a change. An invalid text only
        /// sets the error, which SaveCustomParameter checks before writing the COB-ID.
        /// </summary>
        private void TextBoxes_TextChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                Control control = sender as Control;
                try
                {
                    CobIDHelper.CalcCobID(control.Text);
                    errorProvider1.SetError(control, null);
                    this.SetProjectChange(sender, e);
                }
                catch
                {
                    errorProvider1.SetError(control, Strings.Error_Value);
                }
            }
        }

        /// <summary>
        /// The text box follows the emergency checkbox but stays disabled when the COB-ID parameter
        /// was read-only. The enable value itself is written later by SaveCustomParameter.
        /// </summary>
        private void _ckbEnableEmergency_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                if (_ckbEnableEmergency.Checked == true && _bEmcyReadWrite == true)
                {
                    _tbEmergency.Enabled = true;
                }
                else
                {
                    _tbEmergency.Enabled = false;
                }
                this.SetProjectChange(sender, e);
            }
        }

        /// <summary>
        /// Switching node guarding on replaces any zero value with a default. That default is the
        /// EDS default of object 0x100D for the life time factor or of 0x100C for the guard time
        /// when an EDS file exists, otherwise the CANConstants defaults. An EDS value that is 0 or
        /// fails to parse also falls back to the constant. Switching it off sets both values to
        /// zero, which LoadParameter reads as disabled.
        /// </summary>
        private void _ckbEnableNodeguard_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                int iDefLifeTimeFactorValue = CANConstants.CAN_NODEGUARDING_LIFETIME_DEFAULT;
                int iDefGuardTimeValue = CANConstants.CAN_NODEGUARDING_GUARDTIME_DEFAULT;

                if (_ckbEnableNodeguard.Checked == true)
                {
                    _numLifeTimeFactor.Enabled = true;
                    _numGuardTime.Enabled = true;

                    if (_numLifeTimeFactor.Value == 0)
                    {
                        int iValue = iDefLifeTimeFactorValue;
                        if (_edsHelper != null && _edsHelper.EDSFile != null)
                        {
                            // EDS defaults may be hex with a 0x prefix or decimal. Example: "0x64"
                            // is parsed as hex 64, giving 100, and "100" also gives 100. "abc"
                            // fails, TryParse leaves 0, and the constant default is used.
                            string sDefaultValue = _edsHelper.EDSFile.GetDefaultValue(0x100D, -1).ToLowerInvariant();
                            if (sDefaultValue.Contains("0x"))
                            {
                                int.TryParse(sDefaultValue.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier, null, out iValue);
                            }
                            else
                            {
                                int.TryParse(sDefaultValue, out iValue);
                            }
                            if (iValue == 0)
                            {
                                iValue = iDefLifeTimeFactorValue;
                            }
                        }

                        // Assigning Value raises ValueChanged. For the life time factor that only
                        // reports the change; the guard time handler also writes the value into
                        // the connector.
                        _numLifeTimeFactor.Value = iValue;
                    }

                    if (_numGuardTime.Value == 0)
                    {
                        int iValue = iDefGuardTimeValue;
                        if (_edsHelper != null && _edsHelper.EDSFile != null)
                        {
                            string sDefaultValue = _edsHelper.EDSFile.GetDefaultValue(0x100C, -1).ToLowerInvariant();
                            if (sDefaultValue.Contains("0x"))
                            {
                                int.TryParse(sDefaultValue.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier, null, out iValue);
                            }
                            else
                            {
                                int.TryParse(sDefaultValue, out iValue);
                            }
                            if (iValue == 0)
                            {
                                iValue = iDefGuardTimeValue;
                            }
                        }

                        _numGuardTime.Value = iValue;
                    }
                }
                else
                {
                    // Setting these to zero also runs _numGuardTime_ValueChanged, so the
                    // connector's guard time becomes 0 straight away.
                    _numLifeTimeFactor.Value = 0;
                    _numGuardTime.Value = 0;
                    _numLifeTimeFactor.Enabled = false;
                    _numGuardTime.Enabled = false;
                }

                // The lock is recomputed before the change is reported, so the heartbeat group
                // already reflects the new state.
                this.UpdateHeartbeatNodeguarding();

                this.SetProjectChange(sender, e);
            }
        }

        /// <summary>
        /// Switching generation on with a producer time of zero picks a starting value. It starts
        /// at 10 and is replaced by the EDS default of object 0x1017 when that is nonzero. It is
        /// then replaced by the CANopen manager's heartbeat time when that parameter is set,
        /// rounded to the bus task cycle and clamped to the input range. Switching generation off
        /// sets the time to zero, and _numHeartbeatProducerTime_ValueChanged writes that to the
        /// connector.
        /// </summary>
        private void _ckbEnableHeartbeatGeneration_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                if (_ckbEnableHeartbeatGeneration.Checked == true)
                {
                    _numHeartbeatProducerTime.Enabled = true;
                
                    if (_numHeartbeatProducerTime.Value == 0)
                    {
                        int iValue = 10;
                        if (_edsHelper != null && _edsHelper.EDSFile != null)
                        {
                            string sDefaultValue = _edsHelper.EDSFile.GetDefaultValue(0x1017, -1).ToLowerInvariant();
                            if (sDefaultValue.Contains("0x"))
                            {
                                int.TryParse(sDefaultValue.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier, null, out iValue);
                            }
                            else
                            {
                                int.TryParse(sDefaultValue, out iValue);
                            }
                            if (iValue == 0)
                            {
                                iValue = 10;
                            }
                        }                        

                        IDeviceObject devObj = CANHelper.GetCanOpenManagerDevice(_connEditorFrame.GetAssociatedDeviceObject(false));
                        if (devObj != null)
                        {
                            IConnector conn = CANHelper.GetCANManagerConnector(devObj);
                            IParameter param;
                            if (conn != null && conn.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                            {
                                param = conn.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                                if (!string.IsNullOrEmpty(param.Value))
                                {
                                    // The manager's value takes precedence over the EDS default. A
                                    // non-numeric value makes TryParse set 0, and the clamp below
                                    // keeps that at the minimum of 0.
                                    int.TryParse(param.Value, out iValue);
                                }
                            }

                            // The bus task cycle time is divided by 1000, and the value is rounded
                            // to the nearest multiple of the result, with halves rounding up.
                            // Example: a cycle time of 10000 gives 10; 25 becomes (25 + 5) / 10 *
                            // 10 = 30, and 24 becomes 20. A cycle of 0 leaves the value unchanged.
                            long lCycleTime = CANHelper.GetBusTaskCycleTime(devObj) / 1000;
                            if (lCycleTime != 0 && iValue % lCycleTime != 0)
                            {
                                iValue =  (int)(((iValue + lCycleTime / 2) / lCycleTime) * lCycleTime);
                            }
                        }

                        // The clamp keeps the assignment inside Minimum to Maximum, which is 0 to
                        // 65535 after a reload, so a large EDS or manager value becomes 65535
                        // rather than an exception.
                        try
                        {
                            if (iValue < _numHeartbeatProducerTime.Minimum)
                            {
                                _numHeartbeatProducerTime.Value = _numHeartbeatProducerTime.Minimum;
                            }
                            else if (iValue > _numHeartbeatProducerTime.Maximum)
                            {
                                _numHeartbeatProducerTime.Value = _numHeartbeatProducerTime.Maximum;
                            }
                            else
                            {
                                _numHeartbeatProducerTime.Value = iValue;
                            }
                        }
                        catch {}
                    }
                }
                else
                {
                    _numHeartbeatProducerTime.Value = 0;
                    _numHeartbeatProducerTime.Enabled = false;
                }				
				// Here SetProjectChange runs before the lock update, the reverse of the node
				// guarding handler; both orders reach the same final state.
				this.SetProjectChange(sender, e);
                this.UpdateHeartbeatNodeguarding();
			}
        }

        /// <summary>
        /// Writes the producer time as a decimal string straight into the connector from
        /// GetConnector(..., true), so it is stored even if SaveCustomParameter is never called.
        /// The overlap check then runs, even when no connector could be fetched.
        /// </summary>
        private void _numHeartbeatProducerTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {

                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    if (conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
                    {
                        conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME).Value = _numHeartbeatProducerTime.Value.ToString();
                    }
                    this.SetProjectChange(sender, e);
                }
                _check.CheckData();
            }
        }

        /// <summary>
        /// The same immediate write, here for the guard time sub-element of the node guarding
        /// parameter. The life time factor has no such handler and is written only by
        /// SaveCustomParameter.
        /// </summary>
        private void _numGuardTime_ValueChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    if (conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
                    {
                        IParameter param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
                        param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = _numGuardTime.Value.ToString();
                    }

                    this.SetProjectChange(sender, e);
                }
                _check.CheckData();
            }
        }

        /// <summary>
        /// Stores the auto configuration flag as "TRUE" or "FALSE" and creates a NoAccess BOOL
        /// parameter the first time. ShowExpertSettings runs even during reload, so visibility is
        /// applied again on every change of the box.
        /// </summary>
        private void _cbAutoConfig_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn == null)
                {
                    return;
                }
                if (conn.HostParameterSet.Contains(CANConstants.CAN_PDO_AUTOCONFIG))
                {
                    conn.HostParameterSet.GetParameter(CANConstants.CAN_PDO_AUTOCONFIG).Value = _cbAutoConfig.Checked.ToString().ToUpperInvariant();
                }
                else
                {
                    IParameter param;
                    param = conn.HostParameterSet.AddParameter(CANConstants.CAN_PDO_AUTOCONFIG, "PDO_Autoconfig", AccessRight.NoAccess, AccessRight.NoAccess, ChannelType.std, "std:BOOL");
                    if (param != null)
                    {
                        param.Value = _cbAutoConfig.Checked.ToString().ToUpperInvariant();
                    }
                }
                this.SetProjectChange(sender, e);
            }
            this.ShowExpertSettings();
        }

        /// <summary>
        /// Opens the consumer dialog with the consumer list, the manager's producer node ID and a
        /// maximum heartbeat time. The node ID and maximum time are passed as 0 when the manager's
        /// heartbeat enable flag is missing, unparsable or false. After the dialog the list is
        /// written back to the consumer parameters whether or not OK was pressed. Missing
        /// parameters are created under CAN-Parameter, Heartbeating, Heartbeat-Consuming.
        /// </summary>
        private void _btHeartbeatProperties_Click(object sender, EventArgs e)
        {
            bool bHeartBeatProducingEnabled = false;
            ushort usHeartBeatProducingTime = 0;
            ushort usHeartBeatProducingNodeId = 0;
            ushort usHeartBeatProducingRatio = 0;
            int iMaxHeartBeatTime = 0;
            IDeviceObject canOpenManager = CANHelper.GetCanOpenManagerDevice(_connEditorFrame.GetAssociatedDeviceObject(false));
            if (canOpenManager != null)
            {
                IConnector conn = CANHelper.GetCANManagerConnector(canOpenManager);
                if (conn != null)
                {
                    IParameter param;
                    if (conn.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            // bool.TryParse ignores case, so "TRUE" and "True" both count as
                            // enabled; any other text leaves the flag false.
                            bool.TryParse(param.Value, out bHeartBeatProducingEnabled);
                        }
                    }

                    if (conn.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            ushort.TryParse(param.Value, out usHeartBeatProducingNodeId);
                        }
                    }

                    if (conn.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            ushort.TryParse(param.Value, out usHeartBeatProducingTime);
                        }
                    }

                    if (conn.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATRATIO))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATRATIO);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            ushort.TryParse(param.Value, out usHeartBeatProducingRatio);
                        }
                    }
                }

                // The maximum is the producer time multiplied by the ratio in percent, rounded to
                // the bus task cycle like the producer time. Example: time 200 and ratio 150 give
                // 300; with a cycle of 8, the remainder 4 rounds it to (300 + 4) / 8 * 8 = 304.
                long lCycleTime = CANHelper.GetBusTaskCycleTime(canOpenManager as IDeviceObject2) / 1000;
                iMaxHeartBeatTime = (usHeartBeatProducingTime * usHeartBeatProducingRatio) / 100;
                if (lCycleTime != 0 && iMaxHeartBeatTime % lCycleTime != 0)
                {
                   iMaxHeartBeatTime = (int)(((iMaxHeartBeatTime + lCycleTime / 2) / lCycleTime) * lCycleTime);
                }

            }
            HeartbeatPropertiesForm form = new HeartbeatPropertiesForm();
            form.SetFormData(_heartbeatConsumer, bHeartBeatProducingEnabled ? usHeartBeatProducingNodeId : 0, bHeartBeatProducingEnabled ? iMaxHeartBeatTime : 0);
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // On OK the dialog's list replaces _heartbeatConsumer entirely. Position i in the
                // list maps to the parameter ID CAN_DEVICE_HEARTBEATCONSUMER1 + 16 * i.
                _heartbeatConsumer = form.GetFormData();
                this.SetProjectChange(sender, e);
            }

            // A change to the consumers can enable or release the node guarding group.
            this.UpdateHeartbeatNodeguarding();

            IParameter consumerParam;

            IConnector connector = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
            if (connector != null)
            {
                IParameterSet2 paramSet = null;
                IStringTable stringTable = null;
                try
                {
                    paramSet = (IParameterSet2)(connector.HostParameterSet);
                    stringTable = paramSet.StringTable;
                }
                catch { }

                IParameterSection2 sCANPar = null;
                IParameterSection2 heartbeatingSection = null;
                IParameterSection2 consumingSection = null;

                // The section path CAN-Parameter, Heartbeating, Heartbeat-Consuming is found or
                // created one level at a time. If any level is missing, consumingSection stays
                // null and only consumer parameters that already exist are updated.
                sCANPar = this.GetOrCreateSection(paramSet, null, "CAN-Parameter");
                if (sCANPar != null)
                {
                    heartbeatingSection = this.GetOrCreateSection(paramSet, sCANPar, "Heartbeating");
                    if (heartbeatingSection != null) consumingSection = this.GetOrCreateSection(paramSet, heartbeatingSection, "Heartbeat-Consuming");

                }

                for (int i = 0; i < _heartbeatConsumer.Count; i++)
                {
                    HeartbeatProperties heartbeatProperties = (HeartbeatProperties)_heartbeatConsumer[i];

                    consumerParam = null;
                    if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16))
                    {
                        consumerParam = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16);
                    }
                    else
                    {
                        if (consumingSection != null)
                        {
                            IStringRef descriptionRef;
                            IStringRef nameRef;
                            descriptionRef = stringTable.CreateStringRef("", "", "");
                            nameRef = stringTable.CreateStringRef("", "", "Heartbeat-Consuming" + i.ToString());
                            // New consumer parameters are read-only, typed as the local heartbeat
                            // structure and named Heartbeat-Consuming plus their list position;
                            // for example, Heartbeat-Consuming2 sits at ID offset 32.
                            consumerParam = paramSet.AddParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + i * 16, nameRef, descriptionRef,
                            AccessRight.ReadOnly, AccessRight.ReadOnly, ChannelType.std, "localTypes:" + CANConstants.CAN_STRUCT_HEARTBEAT, consumingSection);
                        }
                    }

                    if (consumerParam != null)
                    {
                        // A disabled consumer is stored with node ID 0 but keeps its time.
                        // LoadParameter treats a zero node ID as disabled, so the state survives a
                        // reload. Example: node 3 with time 500, disabled, is stored as 0 and 500.
                        uint iConsumerNodeID = heartbeatProperties.usNodeID;
                        if (heartbeatProperties.bEnabled == false)
                        {
                            iConsumerNodeID = 0;
                        }

                        consumerParam.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value = iConsumerNodeID.ToString();
                        consumerParam.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value = heartbeatProperties.usHeartbeatTime.ToString();
                    }
                }
            }

            // Overlaps check...
            _check.CheckData();
            _bReloadActive = false;
        }

        /// <summary>
        /// Shows or hides the expert-only controls. In expert mode the four setting groups and the
        /// optional-device, reset-node and no-init controls are shown. The SDO channel button also
        /// needs an EDS file, and auto configuration additionally needs EDS modules. Outside expert
        /// mode only the optional-device checkbox stays visible. The create-all-SDO and DCF-write
        /// checkboxes are hidden in both modes. The method ends by recomputing the node guarding
        /// and heartbeat lock.
        /// </summary>
        private void ShowExpertSettings()
        {
            if (_ckbExpert.Checked)
            {
                _grEmergency.Visible = true;
                _grHeartBeat.Visible = true;
                _grNodeGuard.Visible = true;
                _grCheckStartup.Visible = true;

                if (_edsHelper != null)
                {
                    _ckbCreateAllSDO.Visible = false;
                    _btSDOChannelProperties.Visible = true;
                    if (_edsHelper.HasModules())
                    {
                        _cbAutoConfig.Visible = true;
                    }
                }
                else
                {
                    _ckbCreateAllSDO.Visible = false;
                    _btSDOChannelProperties.Visible = false;
                    _cbAutoConfig.Visible = false;
                }

                _ckbOptionalDevice.Visible = true;
                _ckbResetNode.Visible = true;
                _cbResetSubIndex.Visible = true;
                // The subindex combo follows the reset checkbox whenever expert mode is shown.
                _cbResetSubIndex.Enabled = _ckbResetNode.Checked;

                _ckbWriteDXF.Visible = false;
                _ckkNoInit.Visible = true;
            }
            else
            {
                _grEmergency.Visible = false;
                _grHeartBeat.Visible = false;
                _grNodeGuard.Visible = false;
                _grCheckStartup.Visible = false;
                _ckbCreateAllSDO.Visible = false;
                _ckbOptionalDevice.Visible = true;
                _ckbResetNode.Visible = false;
                _cbResetSubIndex.Visible = false;
                _ckbWriteDXF.Visible = false;
                _ckkNoInit.Visible = false;
                _btSDOChannelProperties.Visible = false;
                _cbAutoConfig.Visible = false;
            }
            this.UpdateHeartbeatNodeguarding();
        }

        /// <summary>
        /// Stores the expert flag as "True" or "False" via bool.ToString, which LoadParameter reads
        /// back with bool.TryParse. A missing parameter is created as a NoAccess BOOL with its
        /// Download flag cleared. Visibility is updated even during reload.
        /// </summary>
        private void _ckbExpert_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    IParameter param = null;
                    if (conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS);
                    }
                    else
                    {
                        param = conn.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS, CANConstants.CAN_PARAMETER_EXPERTSETTINGS, AccessRight.NoAccess, AccessRight.NoAccess, ChannelType.std, "std:BOOL") as IParameter4;
                        if (param != null && param is PELTELOR.ElreVia.DeviceObject.IParameter4)
                        {
                            (param as PELTELOR.ElreVia.DeviceObject.IParameter4).SetDownload(false);
                        }
                    }
                    if (param != null)
                    {
                        param.Value = _ckbExpert.Checked.ToString();
                    }
                    this.SetProjectChange(sender, e);
                }
            }
            this.ShowExpertSettings();
        }

        /// <summary>
        /// Toggles bit 30 of the slave's SYNC COB-ID and then adjusts the CANopen manager. The
        /// COB-ID is read through the IEC converter and counts as 0 if unreadable. It is OR-ed with
        /// 1073741824 to set the bit or AND-ed with 3221225471 to clear only that bit, then written
        /// back as a U_DINT literal. Example: 128 becomes 1073741952 when checked and 128 again
        /// when unchecked.
        /// </summary>
        private void _ckbSyncProducer_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                _bChanged = true;
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn == null)
                {
                    return;
                }

                if (conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_SYNC))
                {
                    IParameter param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
                    if (param != null)
                    {
                        IConverterToIEC toIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Import);
                        IConverterFromIEC fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                        TypeClass typeUsed;
                        object oValue;

                        uint syncCobId = 0;
                        try
                        {
                            fromIEC.GetInteger(param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value, out oValue, out typeUsed);
                            syncCobId = Convert.ToUInt32(oValue);
                        }
                        catch
                        {
                        }

                        if (_ckbSyncProducer.Checked == true)
                        {
                            syncCobId |= 1073741824;
                        }
                        else
                        {
                            syncCobId &= 3221225471;
                        }

                        param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value = toIEC.GetInteger(syncCobId, TypeClass.U_DINT);
                    }
                }

                // Overlaps check...
                _check.CheckData();
                this.SetProjectChange(sender, e);

                // The manager is updated through its open editor when there is one, otherwise by
                // modifying the stored object directly.
                IDeviceObject canOpenManager = CANHelper.GetCanOpenManagerDevice(conn.GetDeviceObject());

                if (canOpenManager != null)
                {
                    IEditor[] allEditors = SystemInstances.Engine.EditorManager.GetEditors();

                    bool foundEditor = false;
                    IDeviceEditorFrame devFrame = null;
                    IDeviceObject canOpenManagerFromUI = null;
                    // If an editor with the manager's GUID is not an IDeviceEditorFrame, the
                    // search stops with foundEditor still false, so the direct-modification path
                    // runs.
                    foreach (IEditor editor in allEditors)
                    {
                        if (editor.ObjectGuid == canOpenManager.MetaObject.ObjectGuid)
                        {
                            devFrame = editor as IDeviceEditorFrame;
                            if (devFrame == null)
                            { // is canopen but not loaded, don't bother
                                break;
                            }
                            foundEditor = true;
                            break;
                        }
                    }

                    string sEnabled = string.Empty;

                    bool bSyncProducerEnabled = false;
                    if (foundEditor == false) // if the manager is not shown
                    { // modify obj directly
                        // Without an open editor, only checking the box has an effect. When the
                        // manager's SyncEnable value exists and is not "FALSE" in any case, its
                        // consumer flag is set to "True". The object is fetched for modification
                        // and handed back with SetObject in the finally block, and exceptions are
                        // swallowed.
                        if (_ckbSyncProducer.Checked == true)
                        {
                            IMetaObject managerMetaObject = null;
                            try
                            {
                                managerMetaObject = SystemInstances.ObjectMgr.GetObjectToModify(canOpenManager.MetaObject);

                                if (managerMetaObject != null && managerMetaObject.Object is IDeviceObject)
                                {
                                    canOpenManagerFromUI = managerMetaObject.Object as IDeviceObject;
                                    IConnector canOpenConnector = CANHelper.GetCANManagerConnector(canOpenManagerFromUI);
                                    if (canOpenConnector != null)
                                    {
                                        if (canOpenConnector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                                        {
                                            sEnabled = canOpenConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE).Value;

                                            if (sEnabled != null && sEnabled.Length > 0)
                                            {
                                                bSyncProducerEnabled = sEnabled.Equals("FALSE", StringComparison.OrdinalIgnoreCase) == false;
                                            }
                                        }

                                        if (bSyncProducerEnabled == true && canOpenConnector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                                        {
                                            canOpenConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER).Value = true.ToString();
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                            finally
                            {
                                if (managerMetaObject != null && managerMetaObject.IsToModify)
                                {
                                    SystemInstances.ObjectMgr.SetObject(managerMetaObject, true, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With an open editor the change goes through the editor's device object.
                        // The editor is reloaded whenever the manager has SYNC enabled and a
                        // consumer flag, even when the box was unchecked.
                        canOpenManagerFromUI = devFrame.GetDeviceObject(true);
                        IConnector canOpenConnector = CANHelper.GetCANManagerConnector(canOpenManagerFromUI);
                        if (canOpenConnector != null)
                        {
                            if (canOpenConnector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLE))
                            {
                                sEnabled = canOpenConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE).Value;

                                if (sEnabled != null && sEnabled.Length > 0)
                                {
                                    bSyncProducerEnabled = sEnabled.Equals("FALSE", StringComparison.OrdinalIgnoreCase) == false;
                                }
                            }

                            if (bSyncProducerEnabled == true)
                            {
                                if (canOpenConnector.HostParameterSet.Contains(CANConstants.CAN_SYNCENABLECONSUMER))
                                {
                                    if (_ckbSyncProducer.Checked == true)
                                    {
                                       canOpenConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER).Value = true.ToString();
                                    }

                                    // The DevDesc-Reload is done in the Editor... becasue now SyncEnable can be removed too...
                                    (devFrame as IEditorView).Editor.Reload();                                    
                                }

                                bSyncProducerEnabled = false;
                            }
                        }
                    }
                }
            }
        }

        private void _ckbCreateAllSDO_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_bReloadActive)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ObjectDictionary od = null;

                    IDeviceObject canManagerDevObj = _connEditorFrame.GetAssociatedDeviceObject(true);
                    if (canManagerDevObj == null)
                    {
                        return;
                    }
                    SDOHelper slaveSdoHelper = new SDOHelper(canManagerDevObj, true, true, false, _edsHelper);

                    if (_ckbCreateAllSDO.Checked)
                    {
                        // The existing user-range SDOs are indexed twice: by object index, and by
                        // index and subindex joined with an underscore; for example, index 9000
                        // with subindex 2 gives "9000_2".
                        HashSet<uint> setObjIndices = new HashSet<uint>();
                        HashSet<string> setObjIndicesSubIdx = new HashSet<string>();

                        if (_edsHelper != null)
                        {
                            od = _edsHelper.CreateObjectDirectory();
                        }

                        if (od == null)
                        {
                            return;
                        }

                        foreach (SDO sdo in slaveSdoHelper.SDOList)
                        {
                            if (sdo.uiIndex >= (uint)CANOpenCANopenObjectIndex.UserObjectStart)
                            {
                                setObjIndicesSubIdx.Add(sdo.uiIndex.ToString() + "_" + sdo.usSubIndex.ToString());
                                setObjIndices.Add(sdo.uiIndex);
                            }
                        }

                        // Each ObjectList entry holds the SDOs of one object, and its first entry
                        // decides. Below the user range the whole object is skipped; otherwise the
                        // object's index is looked up once in setObjIndices.
                        foreach (ArrayList al in od.ObjectList)
                        {
                            bool bIsUserObj = false;
                            bool bEntryInUserSDOList = false;
                            foreach (SDO sdo in al)
                            {
                                if (sdo.uiIndex < (uint)CANOpenCANopenObjectIndex.UserObjectStart)
                                {
                                    break;
                                }
                                else
                                {
                                    if (bIsUserObj == false)
                                    {
                                        bEntryInUserSDOList = setObjIndices.Contains(sdo.uiIndex);
                                        bIsUserObj = true;
                                    }

                                    if (sdo.bIsWritable == true
                                        && sdo.uiBitSize > 0
                                        && sdo.uiBitSize <= 32
                                        && !string.IsNullOrEmpty(sdo.sValue))
                                    {
                                        bool bAlreadyInSDOList = false;
                                        if (bEntryInUserSDOList == true)
                                        {
                                            // The subindex lookup runs only for objects already in
                                            // the SDO list; entries of other objects are always
                                            // new.
                                            bAlreadyInSDOList = setObjIndicesSubIdx.Contains(sdo.uiIndex.ToString() + "_" + sdo.usSubIndex.ToString());
                                        }
                                        if (bAlreadyInSDOList == false)
                                        {
                                            // The bit size is rounded up to whole bytes: 1 becomes
                                            // 8, 12 becomes 16 and 32 stays 32. Added entries are
                                            // tagged CreateAllSDO so that unchecking can find
                                            // them.
                                            sdo.uiBitSize = ((sdo.uiBitSize + 7) / 8) * 8;
                                            sdo.eSDOType = SDOType.CreateAllSDO;
                                            slaveSdoHelper.SDOList.Add(sdo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        bool bUseDCFAsDefaultValues = false;
                        System.Version v = CANConfigVersionManager.GetConfigVersion(CANHelper.GetCanOpenManagerDevice(canManagerDevObj));
                        List<SDO> sdoListFiltered = new List<SDO>();

                        if (v == new System.Version(3, 5, 0, 0))
                        {
                            foreach (SDO sdo in slaveSdoHelper.SDOList)
                            {
                                if (sdo.eSDOType == SDOType.CreateAllSDO)
                                {
                                    bUseDCFAsDefaultValues = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bUseDCFAsDefaultValues = true;
                        }

                        long lIndicesToDelete = 0;
                        if (bUseDCFAsDefaultValues == true)
                        {
                            foreach (SDO sdo in slaveSdoHelper.SDOList)
                            {
                                if (sdo.eSDOType != SDOType.CreateAllSDO)
                                {
                                    if (sdo.eSDOType == SDOType.UserSDO)
                                    {
                                        if (sdo.uiJumpLine != 0)
                                        {
                                            // A nonzero uiJumpLine is reduced by the number of
                                            // tagged entries removed before it in list order.
                                            // Example: with two tagged entries earlier in the
                                            // list, a jump line of 10 becomes 8.
                                            sdo.uiJumpLine = (uint)((long)sdo.uiJumpLine + lIndicesToDelete);
                                        }
                                    }
                                    sdoListFiltered.Add(sdo);
                                }
                                else
                                {
                                    lIndicesToDelete--;
                                }
                            }
                        }
                        else
                        {
                            if (_edsHelper != null)
                            {
                                od = _edsHelper.CreateObjectDirectory();
                            }

                            if (od == null)
                            {
                                return;
                            }

                            TypeClass typeClass;
                            object oDefaultValue;
                            object oSdoValue;

                            IConverterFromIEC fromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                            // Non-user SDOs are kept as they are. A user SDO is kept only if its
                            // value differs from the EDS default with the same index and subindex.
                            // The two are first compared as text, then as numbers after IEC
                            // literal parsing: signed int, REAL or unsigned int. A value that
                            // cannot be parsed or converted is kept.
                            foreach (SDO currentSdo in slaveSdoHelper.SDOList)
                            {
                                if (currentSdo.eSDOType != SDOType.UserSDO)
                                {
                                    sdoListFiltered.Add(currentSdo);       
                                }
                                else
                                {
                                    ArrayList objectList = od.GetObject((int)currentSdo.uiIndex);
                                    if (objectList != null)
                                    {
                                        foreach (SDO oldSDO in objectList)
                                        {
                                            if (oldSDO.usSubIndex == currentSdo.usSubIndex)
                                            {
                                                if (oldSDO.sDefault == currentSdo.sValue)
                                                {
                                                    break;
                                                }

                                                try
                                                {
                                                    fromIEC.GetLiteralValue(oldSDO.sDefault, out oDefaultValue, out typeClass);
                                                    fromIEC.GetLiteralValue(currentSdo.sValue, out oSdoValue, out typeClass);
                                                    // Example: default "16#0A" and value "10" differ as
                                                    // text; if both literals parse to 10, the SDO is
                                                    // dropped.
                                                    if (oldSDO.IsSignedType == true)
                                                    {
                                                        int iDefaultValue = Convert.ToInt32(oDefaultValue);
                                                        int iSdoValue = Convert.ToInt32(oSdoValue);

                                                        if (iDefaultValue != iSdoValue)
                                                        {
                                                            sdoListFiltered.Add(currentSdo);
                                                        }
                                                    }
                                                    else if (oldSDO.eDataType == TypeClass.REAL)
                                                    {
                                                        float fDefaultValue = Convert.ToSingle(oDefaultValue);
                                                        float fSdoValue = Convert.ToSingle(oSdoValue);

                                                        if (fDefaultValue != fSdoValue)
                                                        {
                                                            sdoListFiltered.Add(currentSdo);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        uint iDefaultValue = Convert.ToUInt32(oDefaultValue);
                                                        uint iSdoValue = Convert.ToUInt32(oSdoValue);

                                                        if (iDefaultValue != iSdoValue)
                                                        {
                                                            sdoListFiltered.Add(currentSdo);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    sdoListFiltered.Add(currentSdo);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The filtered list replaces the helper's list before the shared save
                        // below.
                        slaveSdoHelper.SDOList = sdoListFiltered;
                    }

                    slaveSdoHelper.SaveSDOToConfig();
                    this.SetProjectChange(sender, e);
                }
            }
            catch
            {
            }
            finally
            {
                // The wait cursor was set only when reloading was inactive, so the reset uses the
                // same condition.
                if (!_bReloadActive) Cursor.Current = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Each of the three startup-check handlers toggles only the Download flag of its parameter
        /// in the connector from GetConnector(..., true). A parameter that is missing or not an
        /// IParameter4 is skipped, but the change is still reported.
        /// </summary>
        private void _ckbVendor_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    IParameter4 param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKVENDORDID) as IParameter4;
                    if (param != null)
                    {
                        param.SetDownload(_ckbVendor.Checked);
                    }
                    this.SetProjectChange(sender, e);
                }
            }
        }

        private void _ckbProductNumber_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    IParameter4 param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER) as IParameter4;
                    if (param != null)
                    {
                        param.SetDownload(_ckbProductNumber.Checked);
                    }
                    this.SetProjectChange(sender, e);
                }
            }
        }

        private void _ckbRevisionNumber_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    IParameter4 param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER) as IParameter4;
                    if (param != null)
                    {
                        param.SetDownload(_ckbRevisionNumber.Checked);
                    }
                    this.SetProjectChange(sender, e);
                }
            }
        }

        /// <summary>
        /// Stores the selected reset subindex as a decimal string and creates a read-write USINT
        /// parameter in the CAN-Parameter section the first time. The number is parsed from the
        /// text after the CheckboxResetSubIndex prefix; for example, an item ending in "007" gives
        /// "7".
        /// </summary>
        private void _cbResetIndex_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    IParameter param = null;

                    if (conn.HostParameterSet.Contains(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX))
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX);
                    }
                    else
                    {
                        IParameterSet2 paramSet = null;
                        IStringTable stringTable = null;
                        try
                        {
                            paramSet = (IParameterSet2)(conn.HostParameterSet);
                            stringTable = paramSet.StringTable;
                        }
                        catch { }

                        IParameterSection2 sCANPar = GetOrCreateSection(paramSet, null, "CAN-Parameter");
                        if (sCANPar != null)
                        {
                            IStringRef hint = stringTable.CreateStringRef("", "", "SubIndex for reset node");
                            IStringRef name = stringTable.CreateStringRef("", "", "ResetSubIndex");
                            try
                            {
                                param = paramSet.AddParameter((long)CANConstants.CAN_DEVICE_RESETNODE_SUBINDEX, name, hint, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.std, "std:USINT", sCANPar);
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (param != null)
                    {
                        string sSelectedItem = _cbResetSubIndex.SelectedItem as string;
                        if (sSelectedItem != null)
                        {
                            int iValue;
                            int.TryParse(sSelectedItem.Substring(Strings.CheckboxResetSubIndex.Length), out iValue);
                            param.Value = iValue.ToString();
                        }
                    }
                    this.SetProjectChange(sender, e);
                }
            }
        }

        /// <summary>
        /// The combo box follows the checkbox even during reloading; this handler does not write
        /// the reset-node flag itself.
        /// </summary>
        private void _ckbResetNode_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                this.SetProjectChange(sender, e);
            }
            _cbResetSubIndex.Enabled = _ckbResetNode.Checked;
        }

        /// <summary>
        /// Linear search by exact name that returns the first match, or null when nothing matches
        /// or the array is empty.
        /// </summary>
        private IParameterSection2 FindSection(IParameterSection2[] sections, string stName)
        {
            foreach (IParameterSection2 section in sections)
                if (section.Name == stName)
                    return section;

            return null;
        }

        /// <summary>
        /// Looks for stName among the top-level sections when subsection is null, otherwise among
        /// the children of subsection. When it is missing and the set has a string table, the
        /// section is added there with an empty description. Returns null when the section is
        /// missing and there is no string table.
        /// </summary>
        private IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
        {
            IParameterSection2 ps = null;
            IParameterSection2[] psecs;
            if (subsection == null)
            {
                psecs = Array.ConvertAll(param.GetTopLevelSections(), section => (IParameterSection2)section);
            }
            else
            {
                psecs = subsection.SubSections;
            }
            ps = FindSection(psecs, stName);
            if (ps == null && param.StringTable != null)
            {
                IStringTable stringTable = param.StringTable;
                if (subsection == null)
                {
                    ps = (IParameterSection2)param.AddParameterSection(
                        stringTable.CreateStringRef("", "", stName),
                        stringTable.CreateStringRef("", "", ""), -1);
                }
                else
                {
                    ps = subsection.AddSubSection(
                        stringTable.CreateStringRef("", "", stName),
                        stringTable.CreateStringRef("", "", ""), -1);
                }
            }
            return ps;
        }

        /// <summary>
        /// Edits the extra SDO server channels of the device. Channel 1 is always listed first as a
        /// read-only, enabled entry for the device's own node ID. Further channels come from the
        /// EDS access-rights list: position i stands for channel i + 1 and stored byte i - 1, and
        /// entries with code 0 or 5 get no dialog row. Changes are stored as a length parameter
        /// plus a byte array of node IDs for channels 2 and up. Both parameters are removed when no
        /// channel above 1 remains enabled.
        /// </summary>
        private void _btSDOChannelProperties_Click(object sender, EventArgs e)
        {
            if (_edsHelper == null)
            {
                return;
            }
           SDOChannelForm form = new SDOChannelForm();

            List<SDOChannelProperties> ownSDOChannelList = new List<SDOChannelProperties>();
            IConnector conn = _connEditorFrame.GetConnector(_conn.ConnectorId, false);
            ICanEdsFile3 canEdsFile3 = _edsHelper.EDSFile as ICanEdsFile3;

            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            int iLength = 0;
            bool bContentChanged = false;
            IParameterSection2 canParamSection = null;

            SDOChannelProperties prop = new SDOChannelProperties();
            prop.bEnabled = true;
            prop.bReadOnly = true;
            prop.byChannel = 1;
            prop.usNodeID = (ushort)_uiNodeID;
            ownSDOChannelList.Add(prop);

            // Without a CanEdsFile3 or a connector only channel 1 is offered.
            if (canEdsFile3 != null && conn != null)
            {
                bool bDataFound = false;
                List<int> sdoServerAccessRights = canEdsFile3.GetSDOServerChannelAccessRights();
                byte[] arySDOServerConfig = null;

                if (conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH)
                    && conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                {
                    IParameter param = conn.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                    if (param != null)
                    {
                        TypeClass typeUsed;
                        string sValue = param.Value;
                        object oValue;

                        converter.GetInteger(sValue, out oValue, out typeUsed);
                        iLength = Convert.ToInt32(oValue);

                        bDataFound = true;
                    }

                    if (bDataFound == true)
                    {
                        param = conn.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                        if (param != null)
                        {
                            // The stored array is converted using the stored length. Both
                            // parameters must exist; otherwise every offered channel starts
                            // disabled.
                            arySDOServerConfig = ConvertHelper.ConvertStringToArray(param.Value, iLength);                            
                        }
                    }
                }

                if (bDataFound == true && arySDOServerConfig != null)
                {
                    for (int iLoop = 1; iLoop < sdoServerAccessRights.Count; iLoop++)
                    {
                        // Channels with access code 0 or 5 get no dialog entry; only their stored
                        // byte is inspected.
                        if (sdoServerAccessRights[iLoop] == 0 || sdoServerAccessRights[iLoop] == 5)
                        {
                            if (iLoop <= arySDOServerConfig.Length)
                            {// If there is a value for covered channel -> warning for lost config!
                                if (arySDOServerConfig[iLoop - 1] != 0)
                                {
                                    bContentChanged = true;
                                }
                            }
                        }
                        else
                        {
                            prop = new SDOChannelProperties();
                            prop.byChannel = (byte)(iLoop + 1);
                            prop.bReadOnly = false;
                            if (iLoop <= arySDOServerConfig.Length)
                            {
                                // Example: the stored array [5, 0, 9] gives channel 2 with node 5
                                // enabled, channel 3 disabled and channel 4 with node 9 enabled,
                                // provided those channels are offered.
                                prop.usNodeID = arySDOServerConfig[iLoop - 1];
                            }
                            else
                            {
                                prop.usNodeID = 0;
                            }
                            prop.bEnabled = (prop.usNodeID == 0) ? false : true;

                            ownSDOChannelList.Add(prop);
                        }
                    }
                    // If the EDS lists more channels above channel 1 than the stored array holds,
                    // the content counts as changed so the array is rewritten with the new length.
                    if (sdoServerAccessRights.Count - 1 > arySDOServerConfig.Length)
                    {// Length was changed, too!
                        bContentChanged = true;
                    }
                }
                else
                {
                    // With no stored configuration every offered channel starts disabled with node
                    // 0.
                    for (int iLoop = 1; iLoop < sdoServerAccessRights.Count; iLoop++)
                    {
                        if (sdoServerAccessRights[iLoop] != 0 && sdoServerAccessRights[iLoop] != 5)
                        {
                            prop = new SDOChannelProperties();
                            prop.byChannel = (byte)(iLoop + 1);
                            prop.bReadOnly = false;
                            prop.usNodeID = 0;
                            prop.bEnabled = false;

                            ownSDOChannelList.Add(prop);
                        }
                    }
                }
            }

            // --- Create File SDO Channels -------
            IDeviceObject canManager = CANHelper.GetCanOpenManagerDevice(_connEditorFrame.GetAssociatedDeviceObject(false));
            // The checker's free node IDs and duplicate node IDs are passed to the dialog for
            // choosing channel nodes.
            List<byte> availNodeIds = _check.GetFreeNodeIDs(canManager);

            SortedList slDoubleNodeIds = _check.DoubleNodeIdbyName;

            form.SetFormData(ownSDOChannelList, availNodeIds, slDoubleNodeIds);
            bool bChanged = false;

            if (form.ShowDialog(this) == DialogResult.OK)
            {
                ownSDOChannelList = form.GetFormData(out bChanged);
            }

            // Saving runs when the dialog reports a change or when the stored array no longer
            // matches the EDS, so even a cancelled dialog can rewrite the array.
            if (bChanged || bContentChanged)
            {// Save to Device!

                int iMaxChannel = 0;
                // Trailing disabled channels are dropped, then channel 1 is removed; the default
                // entry is enabled, so trimming always stops there. iMaxChannel becomes the
                // highest remaining channel minus 1, which is the array length. Example: channels
                // 2 (node 5), 3 (off), 4 (node 9) and 5 (off) leave 2, 3 and 4, giving length 3.
                // If only channel 1 was enabled, the list ends empty and iMaxChannel becomes -1.
                for (int iLoop = ownSDOChannelList.Count - 1; iLoop >= 0; iLoop--)
                {
                    if (ownSDOChannelList[iLoop].bEnabled == true)
                    {
                        break;
                    }
                    ownSDOChannelList.RemoveAt(iLoop);
                }
                ownSDOChannelList.RemoveAt(0); // Remove default Channel!

                foreach (SDOChannelProperties channelProperties in ownSDOChannelList)
                {
                    if (channelProperties.byChannel > iMaxChannel)
                    {
                        iMaxChannel = channelProperties.byChannel;
                    }
                }

                iMaxChannel--;

                conn = _connEditorFrame.GetConnector(_conn.ConnectorId, true);
                if (conn != null)
                {
                    if (iMaxChannel > 0)
                    {
                        IParameter param = null;
                        IParameterSet2 paramSet = conn.HostParameterSet as IParameterSet2;

                        // A change of length removes the old array parameter, so it is created
                        // again below with the new ARRAY type.
                        if (iMaxChannel != iLength)
                        {
                            if (conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                            {
                                conn.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                            }
                        }

                        // The length parameter goes into the CAN-Parameter section when the set
                        // supports sections and that section exists; otherwise the plain
                        // AddParameter overload is used.
                        if (!conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
                        {
                            if (paramSet != null && paramSet.StringTable != null)
                            {
                                IParameterSection[] paramSecs = paramSet.GetTopLevelSections();
                                foreach (IParameterSection paramSec in paramSecs)
                                {
                                    if (string.Equals(paramSec.Name, "CAN-Parameter"))
                                    {
                                        canParamSection = paramSec as IParameterSection2;
                                        break;
                                    }
                                }

                                PELTELOR.ElreVia.DeviceObject.IStringRef hint = paramSet.StringTable.CreateStringRef("", "", "");
                                PELTELOR.ElreVia.DeviceObject.IStringRef stLitName = paramSet.StringTable.CreateStringRef("", "", "SDOChannelConfigLength");

                                if (canParamSection != null)
                                {
                                    param = paramSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH, stLitName, hint, AccessRight.ReadOnly, AccessRight.ReadOnly,
                                            ChannelType.std, "std:USINT", canParamSection);
                                }
                            }
                            if (canParamSection == null)
                            {
                                param = conn.HostParameterSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH, "SDOChannelConfigLength", AccessRight.ReadOnly, AccessRight.ReadOnly,
                                    ChannelType.std, "std:USINT");    
                            }
                        }
                        else
                        {
                            param = conn.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                        }

                        if (param != null)
                        {
                            param.Value = iMaxChannel.ToString();
                        }

                        if (!conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                        {
                            // Example: iMaxChannel 3 gives the type "std:ARRAY[0..2] OF USINT".
                            string stDataType = "std:ARRAY[0.." + (iMaxChannel - 1).ToString() + "] OF USINT";

                            if (paramSet != null && paramSet.StringTable != null)
                            {
                                if(canParamSection == null)
                                {
                                    IParameterSection[] paramSecs = paramSet.GetTopLevelSections();
                                    foreach (IParameterSection paramSec in paramSecs)
                                    {
                                        if (string.Equals(paramSec.Name, "CAN-Parameter"))
                                        {
                                            canParamSection = paramSec as IParameterSection2;
                                            break;
                                        }
                                    }
                                }

                                PELTELOR.ElreVia.DeviceObject.IStringRef hint = paramSet.StringTable.CreateStringRef("", "", "");
                                PELTELOR.ElreVia.DeviceObject.IStringRef stLitName = paramSet.StringTable.CreateStringRef("", "", "SDOChannelConfig");

                                if (canParamSection != null)
                                {
                                    param = paramSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIG, stLitName, hint, AccessRight.NoAccess, AccessRight.NoAccess,
                                            ChannelType.std, stDataType, canParamSection);
                                }
                            }
                            if (canParamSection == null)
                            {
                                param = conn.HostParameterSet.AddParameter(CANConstants.CAN_SDOCHANNEL_CONFIG, "SDOChannelConfig", AccessRight.NoAccess, AccessRight.NoAccess,
                                    ChannelType.std, stDataType);
                            }
                        }
                        else
                        {
                            param = conn.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                        }

                        if (param != null)
                        {
                            // Slot iLoop stands for channel iLoop + 2. One running index walks the
                            // list, which expects ascending channel order as it was built.
                            // Disabled or missing channels store 0. For the example above the
                            // array is [5, 0, 9].
                            byte[] aryConfig = new byte[iMaxChannel];
                            int iIndex = 0;
                            for (int iLoop = 0; iLoop < iMaxChannel; iLoop++)
                            {
                                if (iIndex < ownSDOChannelList.Count && ownSDOChannelList[iIndex].byChannel == (iLoop + 2))
                                {
                                    aryConfig[iLoop] = (ownSDOChannelList[iIndex].bEnabled == true) ? (byte)ownSDOChannelList[iIndex].usNodeID : (byte)0;
                                    iIndex++;
                                }
                                else
                                {
                                    aryConfig[iLoop] = 0;
                                }
                            }

                            string sValueOfArray = ConvertHelper.ConvertArrayToString(aryConfig);
                            param.Value = sValueOfArray;
                        }
                    }
                    else
                    {
                        // With no channel above 1 enabled, both parameters are removed.
                        if (conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
                        {
                            conn.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
                        }
                        if (conn.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
                        {
                            conn.HostParameterSet.RemoveParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
                        }
                    }

                    // The overlap check runs again after the change is reported.
                    this.SetProjectChange(sender, e);
                    _check.CheckData();

                }
            }
        }

        /// <summary>
        /// Accepts only a node ID; paramType is not examined. The value is parsed as a decimal
        /// unsigned integer and stored only when it lies between 1 and 127. Non-numeric text, a
        /// negative number or any other value leaves _uiNodeID unchanged and adds an error message
        /// under the CANbus message category.
        /// </summary>
        public void SetCustomParameter(CustomParameterType paramType, string value)
        {
            #region NodeId zwischenspeichern
            bool bSuccess = false;
            try
            {
                uint uiNodeId = Convert.ToUInt32(value);

                if (uiNodeId > 0 && uiNodeId < 128)
                {
                    _uiNodeID = uiNodeId;
                    bSuccess = true;
                }
            }
            catch { }

            if (!bSuccess)
            {
                CANbusMessage msg = new CANbusMessage(Strings.Error_Value, Severity.Error);
                SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, msg);
            }
            #endregion
        }
	}
}
