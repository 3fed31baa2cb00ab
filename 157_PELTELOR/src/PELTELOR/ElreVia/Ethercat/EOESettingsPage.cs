/*
 * Loads the Ethernet-over-EtherCAT settings of one connector's host parameters into the page's
 * controls and writes them back on commit. Reload reads the enabled flag, virtual MAC, IP-port
 * choice, four IPv4 addresses and DNS name, falling back to a derived slave address and the device
 * name where values are missing. The change handlers set _bChanged through SetProjectChange, and
 * Save writes only when that flag is set, creating any missing parameter inside an "EoE" section.
 * _bReloadActive is held true while Reload fills the controls, so the events those assignments
 * raise are not counted as user edits. ConnectorEditorFrame and ConnectorId must be set before
 * Reload, Save or any handler runs, since each dereferences the frame.
 */
using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Ethercat
{
    [AssociatedOnlineHelpTopicAttribute("core_EtherCAT_Configuration_Editor.chm::/Ethernet_over_EtherCAT.htm")]
    public partial class EOESettingsPage : UserControl, IEditorPage, IEditorPageAppearance
    {
        /// <summary>
        /// Supplies the connector and the associated device object; Reload, Save and
        /// SetProjectChange all call into it without a null check.
        /// </summary>
        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;
        private EthercatSlaveConnectorEditor _editor;
        /// <summary>
        /// True only while Reload runs, so the CheckedChanged and TextChanged events raised by
        /// filling the controls do not mark the page as changed; the finally block resets it even
        /// when loading throws.
        /// </summary>
        private bool _bReloadActive = false;
        /// <summary>
        /// Set by SetProjectChange and gating Save: nothing is written unless a user edit happened
        /// since the last commit.
        /// </summary>
        private bool _bChanged = false;
        /// <summary>
        /// Used only by OnOffControls to build the low two bytes of a default virtual MAC.
        /// </summary>
        private int _iSlaveAddress;
        
        public EOESettingsPage()
        {
            InitializeComponent();
        }

        #region IEditorPage Members

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                _ParentFrame = value;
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

        internal EthercatSlaveConnectorEditor Editor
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
        /// Reads the connector's host parameters into the controls; a parameter that is absent or
        /// has an empty value leaves the control as it is. Any exception is swallowed and the
        /// reload simply stops at that point.
        /// </summary>
        public void Reload()
        {
            try
            {
                _bReloadActive = true;
                PELTELOR.ElreVia.DeviceObject.IConnector currentCon = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                Core.Objects.IMetaObject deviceMetaObject = ((PELTELOR.ElreVia.Core.Objects.IObject)ConnectorEditorFrame.GetAssociatedDeviceObject(false)).MetaObject;
                  
                string strAddress;
                IParameter paramAddress;
                // A missing or empty parameter leaves _iSlaveAddress at its previous value;
                // non-numeric text makes TryParse store 0, which then triggers the fallback below.
                if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_PHYSADRPARAADR))
                {
                    paramAddress = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_PHYSADRPARAADR);
                    strAddress = paramAddress.Value;
                    if (!string.IsNullOrEmpty(strAddress))
                    {
                        int.TryParse(strAddress, out _iSlaveAddress);
                    }
                }
                // Fallback address is the auto address plus 1001, e.g. an auto address of 5 gives
                // 1006.
                if (_iSlaveAddress == 0 && deviceMetaObject != null)
                {
                    _iSlaveAddress = ETCHelper.CalculateAutoAddress(deviceMetaObject.ObjectGuid, deviceMetaObject.ProjectHandle) + 1001;
                }
                IParameter param = null;
                // Unparsable text makes TryParse yield false, which unchecks the box. The Checked
                // change runs OnOffControls through the handler, but SetProjectChange ignores it
                // because _bReloadActive is set.
                if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_ENABLED))
                {
                    param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_ENABLED);
                    if (!string.IsNullOrEmpty(param.Value))
                    {
                        Boolean bTemp;
                        Boolean.TryParse(param.Value, out bTemp);
                        _ckbVirtualPort.Checked = bTemp;
                    }
                }
                // MAC and IP values are loaded only when the virtual port is enabled; otherwise
                // those controls keep whatever they showed before.
                if (_ckbVirtualPort.Checked)
                {
                    // If the parameter is absent or empty, the text shows whatever a new
                    // MacAddress formats to; OnOffControls at the end replaces it when both of its
                    // words are zero.
                    MacAddress mac = new MacAddress();

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_VIRTUALMACID))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_VIRTUALMACID);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            // The stored value is converted to six bytes; setting the text below
                            // raises _tbVirtualMACId_TextChanged, which validates it.
                            byte[] macAddress = PrmDataUtil.ConvertStringToArray(param.Value, 6);
                            mac.SetMacAddress(macAddress);
                        }
                    }
                    _tbVirtualMACId.Text = mac.GetDashedMacAddress();

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_IPPORTENABLED))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_IPPORTENABLED);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            Boolean bTemp;
                            Boolean.TryParse(param.Value, out bTemp);
                            // The designer starts with the switch-port button checked, so a stored
                            // true moves the selection to the IP port.
                            _rbIPPort.Checked = bTemp;
                        }
                    }

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_IPADDRESS))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_IPADDRESS);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            // Each address parameter is converted to four bytes, one per field of
                            // the address control.
                            byte[] arrValues = PrmDataUtil.ConvertStringToArray(param.Value, 4);
                            _IpAddress.SetAddressBytes(arrValues);
                        }
                    }

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_SUBNETMASK))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_SUBNETMASK);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            byte[] arrValues = PrmDataUtil.ConvertStringToArray(param.Value, 4);
                            _SubnetMask.SetAddressBytes(arrValues);
                        }
                    }

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_DEFAULTGATEWAY))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DEFAULTGATEWAY);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            byte[] arrValues = PrmDataUtil.ConvertStringToArray(param.Value, 4);
                            _DefaultGateway.SetAddressBytes(arrValues);
                        }
                    }

                    if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_DNSSERVER))
                    {
                        param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DNSSERVER);
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            byte[] arrValues = PrmDataUtil.ConvertStringToArray(param.Value, 4);
                            _DNSServer.SetAddressBytes(arrValues);
                        }
                    }
                }
                // The DNS name is read whether or not the virtual port is enabled. Single quotes
                // are stripped because Save stores the name wrapped in them.
                if (currentCon.HostParameterSet.Contains(ETCConstants.ETC_EOE_DNSNAME))
                {
                    param = currentCon.HostParameterSet.GetParameter(ETCConstants.ETC_EOE_DNSNAME);
                    if (!string.IsNullOrEmpty(param.Value))
                    {
                        _tbDNSName.Text = param.Value.Replace("'","");
                    }
                }
                // Falls back to the device name, cut to 31 characters to match the STRING(31) type
                // that Save declares; a 40-character name keeps its first 31.
                if (string.IsNullOrEmpty(_tbDNSName.Text) && deviceMetaObject != null)
                {
                    string sName = deviceMetaObject.Name;
                    if(sName.Length > 31)
                    {
                        sName = sName.Substring(0, 31);
                    }
                    _tbDNSName.Text = sName;
                }

                // Runs last so enabling and the default MAC are derived from the fully loaded
                // values, still under _bReloadActive.
                OnOffControls();
            }
            catch
            {

            }
            finally
            {
                _bReloadActive = false;
            }
        }

        /// <summary>
        /// Writes only when committing and after a user edit. For each of the eight values it looks
        /// up the parameter, creates it in the EoE section with its type and names if missing, then
        /// assigns the value as text.
        /// </summary>
        public void Save(Boolean bCommit)
        {
            if (bCommit && _bChanged)
            {
                // Cleared before writing, so a further Save without new edits does nothing.
                _bChanged = false;
                PELTELOR.ElreVia.DeviceObject.IConnector currentCon = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (currentCon != null)
                {
                    IParameterSection2 paramSection = null;
                    IParameterSet2 paramSetHost = null;
                    IStringTable strTable = null;
                    try
                    {
                        // If the cast fails, paramSetHost stays null and the write block below is
                        // skipped.
                        paramSetHost = (IParameterSet2)currentCon.HostParameterSet;
                        strTable = paramSetHost.StringTable;
                    }
                    catch { }

                    // The section is the parent for any parameter created below; existing
                    // parameters are updated where they are.
                    paramSection= SectionHelper.GetOrCreateSection(paramSetHost, null, "EoE");

                    if (paramSetHost != null)
                    {
                        IParameter param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_ENABLED);
                        
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE is enabled ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEEnabled");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_ENABLED, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:BOOL", paramSection);

                        }
                        
                        if (param != null)
                        {
                            // Boolean.ToString gives "True" or "False", which Boolean.TryParse in
                            // Reload reads back.
                            param.Value = _ckbVirtualPort.Checked.ToString();
                        }

                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_VIRTUALMACID);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE virtual Mac ID ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEVirtualMACID");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_VIRTUALMACID, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:ARRAY[0..5] OF BYTE", paramSection);
                        }

                        if (param != null)
                        {
                            // Text that does not form a valid MAC leaves the stored value
                            // unchanged.
                            MacAddress mac = new MacAddress(_tbVirtualMACId.Text);
                            if (mac.IsValid)
                            {
                                param.Value = PrmDataUtil.ConvertArrayToString(mac.GetMacAddressArray);
                            }

                        }
                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_IPPORTENABLED);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE IP Port is enabled ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEIPPortEnabled");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_IPPORTENABLED, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:BOOL", paramSection);
                          
                        }
                        if (param != null)
                        {
                            param.Value = _rbIPPort.Checked.ToString();
                        }

                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_IPADDRESS);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE IP address ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEIPAddress");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_IPADDRESS, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:ARRAY[0..3] OF BYTE", paramSection);
                            
                        }
                        if (param != null)
                        {
                            // The address bytes are written whether or not the virtual port is
                            // enabled, so a disabled page still stores the current field contents.
                            param.Value = PrmDataUtil.ConvertArrayToString(_IpAddress.GetAddressBytes());
                        }

                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_SUBNETMASK);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE Subnet mask ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoESubnetMask");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_SUBNETMASK, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:ARRAY[0..3] OF BYTE", paramSection);
                        }
                        if (param != null)
                        {
                            param.Value = PrmDataUtil.ConvertArrayToString(_SubnetMask.GetAddressBytes());
                        }

                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_DEFAULTGATEWAY);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE default gateway ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEDefaultGateway");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_DEFAULTGATEWAY, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:ARRAY[0..3] OF BYTE", paramSection);    
                        }
                        if (param != null)
                        {
                            param.Value = PrmDataUtil.ConvertArrayToString(_DefaultGateway.GetAddressBytes());
                        }
                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_DNSSERVER);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE DNS server ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEDNSServer");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_DNSSERVER, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:ARRAY[0..3] OF BYTE", paramSection);
                        }
                        if (param != null)
                        {
                            param.Value = PrmDataUtil.ConvertArrayToString(_DNSServer.GetAddressBytes());
                        }

                        param = paramSetHost.GetParameter(ETCConstants.ETC_EOE_DNSNAME);
                        if (param == null)
                        {
                            IStringRef strRef = strTable.CreateStringRef("", "", "EOE DNS name ");
                            IStringRef strShortRef = strTable.CreateStringRef("", "", "EoEDNSName");
                            param = paramSetHost.AddParameter(ETCConstants.ETC_EOE_DNSNAME, strShortRef, strRef,
                            AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:STRING(31)", paramSection);
                            
                        }

                        if (param != null)
                        {
                            // Wrapped in single quotes; Reload strips them again when reading.
                            param.Value = "'" + _tbDNSName.Text + "'";
                        }
                    }

                }

            }
        }

        /// <summary>
        /// The page itself is the control the editor frame hosts.
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public System.Drawing.Icon Icon
        {
            // No icon is supplied for this page.
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.EtherCATEoEPageName; }
        }
        #endregion
        #region IEditorPage Members
        /// <summary>
        /// Fixed identifier for this page, independent of the localised PageName.
        /// </summary>
        public string PageIdentifier
        {
            get { return "EthercatEoEEditorPage"; }
        }
        #endregion
        
        /// <summary>
        /// Both radio buttons raise CheckedChanged when the selection moves, so this and the
        /// switch-port handler each run once per change.
        /// </summary>
        private void _rbIPPort_CheckedChanged(object sender, EventArgs e)
        {
            OnOffControls();
            SetProjectChange();
        }

        private void _rbSwitchPort_CheckedChanged(object sender, EventArgs e)
        {
            OnOffControls();
            SetProjectChange();
        }

        /// <summary>
        /// Marks the change before updating the controls; OnOffControls then fills or clears the
        /// MAC text.
        /// </summary>
        private void _ckbVirtualPort_CheckedChanged(object sender, EventArgs e)
        {
            SetProjectChange();
            OnOffControls();
        }

        /// <summary>
        /// Invalid text only shows the error and does not mark a change. Valid text is rewritten in
        /// dashed form, which re-enters this handler with text already in that form.
        /// </summary>
        private void _tbVirtualMACId_TextChanged(Object sender, EventArgs e)
        {           
            MacAddress mac = new MacAddress(_tbVirtualMACId.Text);
            if (!mac.IsValid)
            {
                errorProvider1.SetError(_tbVirtualMACId, Strings.Wrong_MACAddress);
            }
            else
            {
                errorProvider1.SetError(_tbVirtualMACId, null);
                _tbVirtualMACId.Text = mac.GetDashedMacAddress();
                SetProjectChange();
            }         
        }

        private void _IpAddress_FieldChangedEvent(object sender, PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs e)
        {
            SetProjectChange();
        }

        private void _SubnetMask_FieldChangedEvent(object sender, PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs e)
        {
            SetProjectChange();
        }

        private void _DefaultGateway_FieldChangedEvent(object sender, PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs e)
        {
            SetProjectChange();
        }

        private void _DNSServer_FieldChangedEvent(object sender, PELTELOR.ElreVia.Controls.Controls.FieldChangedEventArgs e)
        {
            SetProjectChange();
        }

        private void _tbDNSName_TextChanged(object sender, EventArgs e)
        {
            SetProjectChange();
        }

        /// <summary>
        /// Set the change Property to true
        /// </summary>
        private void SetProjectChange()
        {
            // Edits during Reload are ignored; only user changes set _bChanged.
            if (!_bReloadActive)
            {
                PELTELOR.ElreVia.DeviceObject.IConnector currentCon = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                _bChanged = true;
            }
        }

        /// <summary>
        /// Derives control enabling from the virtual-port box, the IP-port choice and the device
        /// description, and fills the MAC text.
        /// </summary>
        private void OnOffControls()
        {
            _tbVirtualMACId.Enabled = _ckbVirtualPort.Checked;

            MacAddress mac = new MacAddress(_tbVirtualMACId.Text);
            
            if (_tbVirtualMACId.Enabled)
            {
                // An all-zero MAC is replaced by a fixed four-byte prefix followed by the slave
                // address, high byte first: 1001 (0x03E9) gives bytes 0x03 and 0xE9. Only the low
                // 16 bits survive, so 70000 (0x11170) gives 0x11 and 0x70.
                if (mac.FirstDWord == 0 && mac.SecondDWord == 0)
                {
                    byte[] macAddress = { 0x02, 0x01, 0x05, 0x10, 0x00, 0x00 };
                    macAddress[4] = (byte)(_iSlaveAddress >> 8);
                    macAddress[5] = (byte)(_iSlaveAddress & 0xFF);
                    mac.SetMacAddress(macAddress);
                }

            }
            else
            {
                // With the virtual port disabled the shown MAC is forced to all zeros.
                mac.SetMacAddress(new byte[6]);
            }
            // Setting the text raises _tbVirtualMACId_TextChanged; outside Reload a valid result
            // marks the page changed.
            _tbVirtualMACId.Text = mac.GetDashedMacAddress();

            Boolean bNeedsEoEIPAddress = false;
            // When the device description requires an EoE IP address, the port choice is locked
            // and forced to the IP port.
            if(_editor != null && _editor.XmlHelper.NeedsEoEIPAddress())
            {
                bNeedsEoEIPAddress = true;
            }
            _rbIPPort.Enabled = _ckbVirtualPort.Checked && !bNeedsEoEIPAddress;
            _rbSwitchPort.Enabled = _ckbVirtualPort.Checked && !bNeedsEoEIPAddress;
            if(bNeedsEoEIPAddress)
            {
                _rbIPPort.Checked = true;
            }
            // The IP group is editable only when the virtual port is on and the IP port is
            // selected.
            if (_ckbVirtualPort.Checked && _rbIPPort.Checked)
            {
                _grpIPSettings.Enabled = true;
            }
            else
            {
                _grpIPSettings.Enabled = false;
            }
            
        }

    }
}
