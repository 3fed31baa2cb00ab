using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Ethercat;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// Adds the alias column and the alias-write button to the scan dialog, and arranges the
    /// scanned devices into a tree from their port status.
    /// </summary>
    [global::PELTELOR.ElreVia.Core.Components.TypeGuid("{22322356-DEF0-4f19-9298-98C81345039B}")]
    internal class EthercatScanFactory : IDeviceScannerFactory, IDeviceScannerTree
	{
        #region IDeviceScannerFactory Members                       
        //Allgemeine Methoden:
        //Übergabeparameter:  iDeviceType:    Maske für den gesuchten Gerätetyp.
        //Rückgabeparameter:  bool: Die Klasse kann auf das gewünschte Gerät reagieren.
        //                    out bool:     -- kann auf das gesuchte Gerät zugreifen
        public bool Enabled(int iDeviceType, out bool bMatch)
		{ 
            // bMatch covers slave, master and module types, but the factory enables itself only
            // for the master type.
            bMatch = this.GetMatch(iDeviceType);
            if (iDeviceType == ETCConstants.MASTER_TYPE)
            {
                return true;
            }
            return false;
        }
        
        //Allgemeine Methoden:
        //Übergabeparameter:  iDeviceType:    gesuchter Gerätetyp.
        //Rückgabeparameter:  bool: EthercatScanFactory kann auf das gesuchte Gerät reagieren.
        public bool GetMatch(int iDeviceType)
        {
            //kann jedes Slave, Master und Modul
            if (iDeviceType == ETCConstants.SLAVE_TYPE || iDeviceType == ETCConstants.MASTER_TYPE || iDeviceType == ETCConstants.MODULE_TYPE)
            {
                return true;
            }
            return false;
        }
        
        //Allg. Methoden:
        //wird beim Verlassen des Displays aufgerufen
        //Übergabeparameter:  Additionalparams:       ein Slave der Scann-Liste
        //                      stData:                übergebene String
        //Rückgabeparameter:  bool:                   konnte verarbeitet werden?
        public bool CheckInput(DeviceScanAdditionalParameters Additionalparams, string stData)
        {
            UInt16 result;

            // Only a value from 1 to 65535 is taken as the new alias, and it is consumed by
            // returning false. Anything else, including 0, returns true so it is handled further,
            // and the last accepted alias remains stored.
            if (UInt16.TryParse(stData, out result) && result > 0) 
            {
                _stAliasAddr = stData;
                return false;
            }
            return true;    //kann weitergegeben werden
        }

        //Additional-Methoden:
        private List<Control> _controlslist = new List<Control>();
        ETCServices _service = new ETCServices();
        System.Windows.Forms.Button _btAssignAddress;
        DeviceScanAdditionalParameters _tableAliasAddr;
        DeviceScanAdditionalParameters _tableAutoIncAddr;
        DeviceScanAdditionalParameters _tablePortStatus;
        string _stAliasAddr = string.Empty;
        string _stAutoIncAddr = string.Empty;


        // Vergabe der Aliasaddress.
        // diese Function schreibt direkt im Slave in das SlaveEEProm -> gibt mit unten stehender Function Feedback, wenn Service endet
        private void btAssignAddress_MouseClick(object sender, EventArgs e)
        {
            try
            {
                UInt16 uiNewAddr;
                UInt16 uiAutoIncAddr;
                // The new alias must be 1 to 65534, and the selected row's auto-increment address
                // must parse. Otherwise the click does nothing.
                if (UInt16.TryParse(_stAliasAddr, out uiNewAddr) && UInt16.TryParse(_stAutoIncAddr, out uiAutoIncAddr) && uiNewAddr > 0 && uiNewAddr < 65535)
                {
                    IProject prim = SystemInstances.Engine.Projects.PrimaryProject;
                    if (prim == null) return;
                    ISVNode[] nodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;
                    // Exactly one node must be selected; with none or several nothing is sent.
                    if (nodes == null || nodes.Length != 1) return;
                    IMetaObjectStub masterStub = nodes[0].GetMetaObjectStub();

                    if (masterStub != null)
                    {
                        _service.MasterGuid = masterStub.ObjectGuid;
                        // The slave is addressed by the auto-increment address from the hidden
                        // column, not by its alias. The single selected node is used as the
                        // master.
                        _service.SlaveAddress = uiAutoIncAddr;

                        ETCAliasAddressCommand cmd = new ETCAliasAddressCommand(uiNewAddr, true);
                        // If the send is refused, the service is closed at once and the UI stays
                        // enabled.
                        if (!_service.SendAliasAddressService(cmd, new AsyncCallback(ServiceFinished)))
                            _service.CloseService();
                        else
                        {
                            // Waits 10 000 ms. If no completion arrives within 10 s, watchdog_Tick
                            // reports the error and releases the UI.
                            _watchdogTimer.Interval = 10000;
                            // Removing before adding keeps a single handler when the button is
                            // clicked again, since watchdog_Tick detaches itself only when it
                            // fires.
                            _watchdogTimer.Tick -= new EventHandler(watchdog_Tick);
                            _watchdogTimer.Tick += new EventHandler(watchdog_Tick);
                            _watchdogTimer.Start();
                            Control ctr = _btAssignAddress;
                            while (ctr.Parent != null) ctr = ctr.Parent; //Button is not in modal dialog of scan preferences, but in mainform !?
                            // The whole top-level window stays disabled until ServiceFinished
                            // runs, either from the service callback or from the watchdog.
                            ctr.Enabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception closes the service. Disabling the window is the last step, so an
                // earlier exception leaves the UI enabled.
                _service.CloseService();
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }

        }

        private readonly Timer _watchdogTimer = new Timer ();


        private void watchdog_Tick (object sender, EventArgs e)
        {
            Timer timer = sender as Timer;
            if (timer != null)
            {
                // Stopping and detaching first makes the timeout fire only once per write.
                timer.Stop ();
                timer.Tick -= watchdog_Tick;
                SystemInstances.Engine.MessageService.Error(Strings.MessageWriteEEpromWatchdogExpired);
                // Passing null skips the success message but still re-enables the window and
                // closes the service.
                ServiceFinished (null);
            }
        }

        public void ServiceFinished(IAsyncResult result)
        {
            // Stopping the timer keeps a timeout error from appearing after the write has already
            // finished.
            _watchdogTimer.Stop();
            Control ctr = _btAssignAddress;
            while (ctr.Parent != null) ctr = ctr.Parent; //Button is not in modal dialog of scan preferences, but in mainform !?
            ctr.Enabled = true;
            // Success is reported only when the callback's state is an ETCOnlineService; the
            // watchdog path passes null.
            if (result != null)
            {
                ETCOnlineService etcService = result.AsyncState as ETCOnlineService;

                if (etcService != null)
                {
                    SystemInstances.Engine.MessageService.Information(Strings.MessageWriteEEprom);
                }
            }
            if (_service != null)
            {
                _service.CloseService();
            }
        }

        private bool ScanAliasEnabled()
        {
            IProject prim = SystemInstances.Engine.Projects.PrimaryProject;
            if (prim == null) return false;
            ISVNode[] nodes = prim.SelectedSVNodes;
            if (nodes == null || nodes.Length == 0) return false;
            // Only the first selected node is checked.
            IMetaObject masterObject = SystemInstances.ObjectMgr.GetObjectToRead(nodes[0].ProjectHandle, nodes[0].ObjectGuid);
            IDeviceObject mastdevice;
            if (masterObject != null && masterObject.Object is IDeviceObject)
            {
                mastdevice = masterObject.Object as IDeviceObject;
                //zwingend notwendig, diese Scannerfunktionalität nur anzubieten, wenn alle Bedingungen erfüllt sind
                //ScanAlias = true
                foreach (IConnector ic in mastdevice.Connectors)
                {
                    // The first connector whose scan-alias parameter parses as true enables the
                    // feature. A missing, empty or non-boolean value counts as false.
                    if (ic.HostParameterSet.Contains(ETCConstants.ETC_MASTER_SCANALIASADDRESS))
                    {
                        bool bScanAlias = false;
                        IParameter para = ic.HostParameterSet.GetParameter(ETCConstants.ETC_MASTER_SCANALIASADDRESS);
                        if (para != null && !string.IsNullOrEmpty(para.Value))
                            bool.TryParse(para.Value, out bScanAlias);
                        if (bScanAlias) return true;
                    }
                }
            }
            return false;
        }
        //Übergabeparameter:    bool:   Device der Scannerliste;
        //Rückgabeparameter:  List<Control>:   Controls, die auf dem Scann-Interface Angezeigt werden sollen.
        //                    Control.    Alias-Address ScanButton.    enabled = false aber sichtbar
        public List<Control> GetAdditionalControls(int iDeviceType)
        {
            if (!ScanAliasEnabled())
                return null;

            if (iDeviceType == ETCConstants.SLAVE_TYPE)
            {
                // One button is built and reused across calls. It is rebuilt only after the
                // previous one has been disposed.
                if (_controlslist.Count == 0 || _controlslist[0].IsDisposed)
                {
                    _controlslist.Clear();
                    //_btAssignAddress
                    _btAssignAddress = new System.Windows.Forms.Button();
                    _btAssignAddress.Name = "_btAssignAddress";
                    _btAssignAddress.Size = new System.Drawing.Size(133, 24);
                    _btAssignAddress.TabIndex = 2;
                    _btAssignAddress.Text = Strings.ButtonScanAssignAddress;
                    _btAssignAddress.UseVisualStyleBackColor = true;
                    _btAssignAddress.MouseClick += new MouseEventHandler(btAssignAddress_MouseClick);
                    // The button stays disabled until DeviceSelectChanged receives a non-empty
                    // row.
                    _btAssignAddress.Enabled = false;

                    _controlslist.Add(_btAssignAddress);
                }
                return _controlslist;
            }
            return null;
        }

        //Übergabe: int devicetype
        //Rückgabe:  Anzeige-Params auf dem Tree:   StationAlias, AutoIncParam, PortStatus
        public List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iDeviceType)
        {
            if (!ScanAliasEnabled())
                return null;

            if (iDeviceType == ETCConstants.SLAVE_TYPE)
            {
                //Erste Spalte ist sichtbar und editierbar
                _tableAliasAddr = new DeviceScanAdditionalParameters();
                // The descriptors are rebuilt on each call and kept in fields, because
                // DeviceSelectChanged matches row values against their parameter IDs. The two
                // hidden columns carry the auto-increment address and port status used by the
                // click handler and the tree builder.
                _tableAliasAddr.stColumnName = Strings.ColumnScanAliasAddress;
                _tableAliasAddr.bEditable = true;
                _tableAliasAddr.alignment = HorizontalAlignment.Left;
                _tableAliasAddr.nIndex = 0;
                _tableAliasAddr.nColumnIndex = 2;
                _tableAliasAddr.lParameterID = ETCConstants.ETC_STATIONALIAS;

                //Autoinc - Adressaddr ist nicht sichtbar und nicht editierbar
                _tableAutoIncAddr = new DeviceScanAdditionalParameters();
                _tableAutoIncAddr.stColumnName = string.Empty;
                _tableAutoIncAddr.bEditable = false;
                _tableAutoIncAddr.bHidden = true;
                _tableAutoIncAddr.alignment = HorizontalAlignment.Left;
                _tableAutoIncAddr.nIndex = 0;
                _tableAutoIncAddr.nColumnIndex = 3;
                _tableAutoIncAddr.lParameterID = ETCConstants.ETC_AUTOINCPARAADR;

                //PortStatus - Regs sind nicht sichtbar und nicht editierbar
                _tablePortStatus = new DeviceScanAdditionalParameters();
                _tablePortStatus.stColumnName = string.Empty;
                _tablePortStatus.bEditable = false;
                _tablePortStatus.bHidden = true;
                _tablePortStatus.alignment = HorizontalAlignment.Left;
                _tablePortStatus.nIndex = 0;
                _tablePortStatus.nColumnIndex = 4;
                _tablePortStatus.lParameterID = ETCConstants.ETC_PORTSTATUS;

                List<DeviceScanAdditionalParameters> list = new List<DeviceScanAdditionalParameters>();
                list.Add(_tableAliasAddr);
                list.Add(_tableAutoIncAddr);
                list.Add(_tablePortStatus);

                // A fresh column set means no row is selected yet.
                if (_btAssignAddress != null)
                    _btAssignAddress.Enabled = false;

                return list;
            }
            return null;
        }


        //Übergabeparameter:    List<DeviceScanAdditionalParameters>:       Slave der Scannerliste
        //                      IDeviceObject:                              Zu scannendes Slave
        //Rückgabeparameter:    bool:                                       Daten verarbeitet
        //Die Aliasaddressparameter, die in der Scanliste bearbeitet worden sind, werden auf den entsprechenden Slave in den Tree kopiert
        public bool SaveData(List<DeviceScanAdditionalParameters> paramlist, IDeviceObject device, IDeviceObject rootdevice)
        {
            if (device == null || device.Connectors.Count == 0) return false;
            IParameter para;
            IParameterSection2 ipsec;
            IParameterSet2 parameterset;
            IStringTable stringtable;
            IStringRef namestr;
            IStringRef helpstr;

            foreach (DeviceScanAdditionalParameters val in paramlist)
            {
                if (val.lParameterID == ETCConstants.ETC_STATIONALIAS)
                {
                    foreach (IConnector ic in device.Connectors)
                    {
                        if (ic.ConnectorRole != ConnectorRole.child)
                        {
                            para = null;
                            if (ic != null)
                            {
                                 // The alias is written on every connector that is not a child
                                 // connector. If the parameter is missing, it is created as a
                                 // readWrite std:WORD in the "General" section.
                                 if (ic.HostParameterSet.Contains(ETCConstants.ETC_STATIONALIAS))
                                    para = ic.HostParameterSet.GetParameter(ETCConstants.ETC_STATIONALIAS);
                                 else
                                 {
                                     ipsec = null;
                                     parameterset = null;
                                     stringtable = null;

                                     //Create ParameterSet
                                     try
                                     {
                                         parameterset = (IParameterSet2)ic.HostParameterSet;
                                         stringtable = parameterset.StringTable;
                                     }
                                     catch
                                     {
                                     }
                                     ipsec = SectionHelper.GetOrCreateSection(parameterset, null, "General");

                                     if (ipsec != null)
                                     {
                                         namestr = stringtable.CreateStringRef(string.Empty, string.Empty, string.Empty);
                                         helpstr = stringtable.CreateStringRef(string.Empty, string.Empty, ETCConstants.ETC_DESCR_STATIONALIAS);

                                         para = parameterset.AddParameter(
                                        (int)ETCConstants.ETC_STATIONALIAS,                                          // ID
                                        helpstr,													                                // hint     name in Stringtable
                                        namestr,													                                // name     string ID for description (helptext)
                                        AccessRight.readWrite,
                                        AccessRight.readWrite,
                                        ChannelType.NotAChannel,  					                                // parameter canbe used in Channelmapping
                                        "std:WORD",												                                // Datatype
                                        ipsec);														                                // section where this parameter should placed in
                                     }
                                 }

                                 if (para != null)
                                 {
                                     // The value is copied as the text entered in the scan list.
                                     para.Value = val.stValue;
                                 }
                            }
                        }
                    }
                }
            }
			return false;
        }
		
		
		//Brauchen wir nicht
        //Übergabeparameter:    List<DeviceScanAdditionalParameters>:       Slave der Scannerliste
        //Rückgabeparameter:    bool:                                       Daten verarbeitet
		public bool FilterData(List<DeviceScanAdditionalParameters> paramlist) 
		{
			return true; 
		}
		
		
		//wenn selektion wechselt
        //Übergabeparameter:    List<DeviceScanAdditionalParameters>:      ausdem Tree ausgesuchtes Slave
        //Rückgabeparameter: keinen
        public void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist)
        {
            // A null list leaves the stored alias, the stored address and the button state
            // unchanged.
            if (paramlist != null)
            {
                foreach (DeviceScanAdditionalParameters val in paramlist)
                {
                    if (_tableAliasAddr != null && _tableAliasAddr.lParameterID == val.lParameterID)
                        _stAliasAddr = val.stValue;

                    if (_tableAutoIncAddr != null && _tableAutoIncAddr.lParameterID == val.lParameterID)
                        _stAutoIncAddr = val.stValue;
                }
                if (_btAssignAddress != null)
                    _btAssignAddress.Enabled = (paramlist.Count > 0);
            }
        }
		
		
		//Brauchen wir nicht,da diese Buttons nicht sichtbar sind 
        //wird ggf. benötigt, wenn Button von DScan genutzt werden soll. 
        //Übergabeparameter: Devicetype
        //Rückgabeparameter: bool: sind diese Buttons aktuell?
		public bool IdentifyButtonAvailable(int iDeviceType) 
		{ 
            return false; 
		}

        public bool NominateButtonAvailable(int iDeviceType) { return false; }

        public bool UploadDeviceDescriptionAvailable(int iDeviceType) { return false; }


        //Converter sind nicht notwendig, benötigen wir nicht, grundfunktionalität im _devscan wird verwendet
        //wird nur von Profibus verwendet
        //wenn daten vom Device per svc gelesen werden, wird diese Function durch den DScan aufgerufen
        //Übergabeparameter:    int:                        dev type
        //                      long:                       lParameterID aliasaddr, autoincaddr, portstatus
        //                      IServiceTagReader:          word-inhalt      
        //                      ref bool:                   zurückgeben, ob im converter währenddessen aufgerufen wurde
        //Rückgabeparameter     string.Empty                somit ist es nicht im Converter
		public string ConvertStringFromParameter(int iDeviceType, long lParameterID, IServiceTagReader str, ref bool bUseDefaultConverter)
        {
            // Setting the flag hands conversion to the default converter.
            bUseDefaultConverter = true;
            return string.Empty;
        }

        public byte[] ConvertParameterToData(int iDeviceType, DeviceScanAdditionalParameters param, ref bool bUseDefaultConverter)
        {
            bUseDefaultConverter = true;
            return null;
        }

        //Übergabeparameter: int       devicetype
        //                   int       vendorid
        //                   int       prodid
        //                   int       revision
        //                   List<DeviceScanAdditionalParameters>: scann-param
        //Rückgabeparameter: string    Attribut des Devices nach erfolgreichem Scan von plcName
        public string GetDeviceType(int iDeviceType, int iVendorID, int iProductID, int iRevision,
                          List<DeviceScanAdditionalParameters> paramlist)
        {
            return string.Empty;
        }
		
		
		//Brauchen wir nicht
        public IDeviceDescriptionConverterFactory GetConverter() 
		{ 
			return null; 
		}


        //nicht verwendet.
        public bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {            
            return true;
        }

        //nicht verwendet.
        public bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {            
            return false;
        }


        //nicht notwendig, da mvc nicht im Devscan supported wird
        public void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return;
        }

        #endregion
        #region IDeviceScannerTree Members

        #region struct EthercatDevice
        //um neue Devices in die Liste einzubauen. Port-Connectoren mitscannen
        public class EthercatDevice
        {
            /// <summary>
            /// Wraps a scanned device with the port state decoded from its port status.
            /// uiSubDeviceCount numbers ordinary children, and uiActualPort counts the ports walked
            /// in AddScanDevice.
            /// </summary>
            public uint uiPortStatus = 0;
            public uint uiMaxPorts = 0;
            public uint uiActualPort = 0;
            public bool bPort1 = false;
            public bool bPort2 = false;
            public bool bPort3 = false;
            public bool bPort4 = false;
            public uint uiSubDeviceCount = 0;

            public IScannedDevice device;
        }
        #endregion

        #region AddScanDevice
        internal void AddScanDevice(Object parentdevice, List<EthercatDevice> liEtcDevices, IConnector parentCon)
        {

            // The list is consumed from the front, and each recursive call gets the same list. A
            // child port therefore takes the entries that directly follow its parent, depth first.
            while (liEtcDevices.Count > 0)
            {
                EthercatDevice etcDev = liEtcDevices[0];
                // The entry is removed before any check. An entry without a description, or a
                // module, 162 or 163 entry, is dropped here without being placed; those types were
                // already attached as sub-devices in ScanDevicesToTree.
                liEtcDevices.Remove(liEtcDevices[0]);

                //Device und Portconnectoren einbauen
                if (etcDev.device.DevDesc != null &&
                    etcDev.device.DeviceType != ETCConstants.MODULE_TYPE &&
                    etcDev.device.DeviceType != 162 &&
                    etcDev.device.DeviceType != 163)
                {
                    #region Geräteadressen
                    //add ScannedDevice
                    bool bFixedAdress = false;
                    if (parentdevice is EthercatDevice)
                    {
                        (parentdevice as EthercatDevice).device.AddSubDevice(etcDev.device);
                        if (parentCon != null && parentCon.IsExplicit)
                            etcDev.device.ExplicitConnectorID = parentCon.ConnectorId;
                        //SubDevices und evt. UpLinks bekommen eine Geräteadresse zugewiesen.

                        //Explizite Geräte (SubDevice an Parent Anschluss)
                        bFixedAdress = false;
                        foreach (IAdapter parAdapter in parentCon.Adapters)
                        {
                            if (parAdapter is IFixedAdapter)
                            {
                                // The count depends only on the parent's description, so every
                                // device on a fixed adapter gets the same index: the number of the
                                // parent's explicit connectors that are not parent connectors.
                                int explicitcount = 0; //alle explizit connectoren durchlaufen und zählen
                                foreach (IConnector con in (parentdevice as EthercatDevice).device.DevDesc.Connectors)
                                {
                                    if (con.ConnectorRole != ConnectorRole.parent &&
                                        con.IsExplicit)
                                    {
                                        ++explicitcount;
                                    }
                                }
                                etcDev.device.Index = explicitcount;
                                bFixedAdress = true;
                            }
                        }

                        //Normale Geräte bekommen ihre Geräteadresse nach der Reihenfolge ihres auftretens zugewiesen.
                        if (!bFixedAdress)
                        {
                            // Post-increment: the first ordinary device under a parent gets index
                            // 0, the next 1, and so on.
                            etcDev.device.Index = (int)((parentdevice as EthercatDevice).uiSubDeviceCount++);
                        }
                    }

                    if (parentdevice is List<EthercatDevice>)
                    {
                        List<EthercatDevice> liScan = parentdevice as List<EthercatDevice>;
                        // At top level the index is the position in devicestree. That list already
                        // holds the unmatched devices from step 1, so matched devices are numbered
                        // after them.
                        etcDev.device.Index = liScan.Count;
                        liScan.Add(etcDev);
                    }
                    #endregion


                    #region Portconnectoren
                    // Keys are port numbers. A SLAVE_TYPE connector goes under 2, one with a port
                    // number parameter under that number, and the explicit modular connector with
                    // ID 100 under 3. A later connector overwrites an earlier one with the same
                    // key, and a port number that does not parse is stored under 0, which none of
                    // the checks below reads.
                    Dictionary<int, IConnector> dConnectors = new Dictionary<int, IConnector>();
                    foreach (IConnector con in etcDev.device.DevDesc.Connectors)
                    {
                        if (con.ConnectorRole != ConnectorRole.parent)
                        {
                            //Upstream Connectoren sind immer Port0
                            if (con.ModuleType == ETCConstants.SLAVE_TYPE)
                                dConnectors[2] = con;

                            //Downstream haben die Paramater Portnumber []
                            if (con.HostParameterSet.Contains(ETCConstants.ETC_PORTNUMBER))
                            {
                                string sPort = (con.HostParameterSet.GetParameter(ETCConstants.ETC_PORTNUMBER)).Value;
                                if (!string.IsNullOrEmpty(sPort))
                                {
                                    int iPort;
                                    int.TryParse(sPort, out iPort);
                                    dConnectors[iPort] = con;
                                }
                            }
                            else if (con.ModuleType == ETCConstants.MODULE_TYPE_PARENT && con.ConnectorId == 100)  // Explicite Devices (modulare Geräte)
                            {
                                dConnectors[3] = con;
                            }
                        }
                    }

                    //neue variable einführen, da mehr als 4 Ports sein können durch SubDeviceBus z.B. bis zu 14 PDO-Ports 
                    etcDev.uiActualPort = 1; //immer Upstream - Port 0, danach alle anderen

                    //actual Port, max 4. Falls ein Slave SubDevices hat und evt. ports nicht zugewiesen wurden oder
                    //die Anzahl der Ports des Slaves kleiner als Subdevices ist so können bis zu 14 Ports an einem Slave hängen sodass
                    //jeder port - auch die leeren ports - gescannt werden muss.
                    if (etcDev.bPort4 && dConnectors.ContainsKey(4))
                    {
                        // Ports are walked in the order 4, 2, 3. Each recursion takes the next
                        // entries of the list, so this order decides which following devices end
                        // up behind which port. uiActualPort starts at 1 for the upstream port and
                        // grows by one per port walked.
                        ++etcDev.uiActualPort;
                        AddScanDevice(etcDev, liEtcDevices, dConnectors[4]);
                    }
                    if (etcDev.bPort2 && dConnectors.ContainsKey(2))
                    {
                        ++etcDev.uiActualPort;
                        AddScanDevice(etcDev, liEtcDevices, dConnectors[2]);
                    }
                    if (etcDev.bPort3 && dConnectors.ContainsKey(3))
                    {
                        ++etcDev.uiActualPort;
                        AddScanDevice(etcDev, liEtcDevices, dConnectors[3]);
                    }
                    // Example: uiMaxPorts 2 (ports 1 and 2 open), so after port 2 uiActualPort is
                    // 2 and this level ends, and the caller goes on with its own next port.
                    // Without the return, the loop takes the next entry as a further device under
                    // the same parent and connector.
                    if (etcDev.uiActualPort >= etcDev.uiMaxPorts)
                        return;
                    #endregion
                }
            }
        }
        #endregion

        #region ScanDevice To Tree

        //wird direkt nach dem Scan aufgerufen, List<PELTELOR.ElreVia.DeviceScan.IScannedDevice> sind die entsprechenden gescannten Devices
        public List<PELTELOR.ElreVia.DeviceScan.IScannedDevice> ScanDevicesToTree(List<PELTELOR.ElreVia.DeviceScan.IScannedDevice> scannedDevices)
        {
            // Without a device repository the result is null, not the unchanged input list.
            IDeviceRepository repository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (repository == null) return null;
            IDeviceCollection alldevices = repository.GetAllDevices();

            List<EthercatDevice> scanDevices = new List<EthercatDevice>();
            foreach(IScannedDevice dev in scannedDevices)
            {
                EthercatDevice etcDevice = new EthercatDevice();
                etcDevice.device = dev;
                scanDevices.Add(etcDevice);
            }

        
            List<EthercatDevice> devicestree = new List<EthercatDevice>();  
            //1. geladenes Device in Tree zuweisen (mit allen DevDesc-Infos) via Gerätename
            foreach (EthercatDevice dev in scanDevices)
            {
                List<IDeviceDescription> descList = new List<IDeviceDescription>();
                //sichtbare, editierbare Stationaddr übernehmen
                foreach (DeviceScanAdditionalParameters addparam in dev.device.AdditionalParams)
                {
                    // The alias column is made editable on every scanned device, whatever the
                    // scanner delivered.
                    if (addparam.lParameterID == ETCConstants.ETC_STATIONALIAS)
                        addparam.bEditable = true; 
                }

                bool bIsInRepository = false;
                IDeviceDescription firstDevDesc = null;
                foreach (IDeviceDescription objdev in alldevices)
                {
                    // A description matches when its Id starts with the scanned type name,
                    // ignoring case, and its type is equal. All matches are handed over with
                    // AddMultiDevDesc.
                    if (objdev.DeviceIdentification.Id.ToUpperInvariant().StartsWith(dev.device.DeviceTypeName.ToUpperInvariant())
                        && objdev.DeviceIdentification.Type == dev.device.DeviceType)
                    {
                        firstDevDesc = objdev;//das erste gefundene Device wird initial zugewiesen.
                        descList.Add(objdev);
                        bIsInRepository = true;
                    }
                }

                #region Set DeviceProperties of repository device
                if (bIsInRepository)
                {
                    if (firstDevDesc != null) //sollte nie null sein
                    {
                        dev.device.DeviceTypeName = firstDevDesc.DeviceInfo.Name;
                        dev.device.DeviceID = firstDevDesc.DeviceIdentification.Id;
                        dev.device.DeviceType = firstDevDesc.DeviceIdentification.Type;
                        dev.device.AddMultiDevDesc(descList);

                        string name = dev.device.BuildIecIdentifier(firstDevDesc.DeviceInfo.Name);
                        if (firstDevDesc.DeviceInfo is IDeviceInfo2)
                        {
                            string defInstName = (firstDevDesc.DeviceInfo as IDeviceInfo2).DefaultInstanceName;
                            if (!string.IsNullOrEmpty(defInstName))
                                name = dev.device.BuildIecIdentifier(defInstName);
                        }
                        dev.device.DeviceName = name;
                    }
                }
                else
                {
                    //im Repository nicht gefunden, kein DevDesc in DevDescCollection
                    dev.device.DeviceTypeName = string.Format("Vendorcode: 0x{0}, Productcode: 0x{1}, Revision: 0x{2}",
                    dev.device.VendorId.ToString("X"),
                    dev.device.ProductID.ToString("X"),
                    dev.device.Revision.ToString("X"));
                    // The type name set above shows the IDs as unpadded hex; for example, vendor 2
                    // and product 255 give "0x2" and "0xFF".
                    dev.device.DeviceName = Strings.DeviceAttention; //(noch) nicht vorhanden
                    dev.device.DeviceError = true;      //Error-Zeichen darstellen
                    dev.device.DeviceType = dev.device.DeviceType;

                    // Unmatched devices go into the result before any matched device is placed.
                    devicestree.Add(dev);           //dem auch ohne DevDesc ein ScanDevice zuordnen.
                }
                #endregion
            }
        
            //2. Scanliste (mit Portinformations-Parameter) nach connectoren durchsuchen=parentless
            EthercatDevice parentlessDevice = null;
            int i = 0;

            //2.1 Herausfinden wie die Ports belegt werden durch PortStatus-Register
            foreach (EthercatDevice dev in scanDevices)
            {
                foreach (DeviceScanAdditionalParameters portpara in dev.device.AdditionalParams)
                {
                    if (portpara.lParameterID == ETCConstants.ETC_PORTSTATUS)
                        uint.TryParse(portpara.stValue, out dev.uiPortStatus);
                }
                // Each port has a two-bit field in bits 8 to 15 of the port status, and a port
                // counts only when its field is binary 10. Example: 0x0A00 sets bPort1 and bPort2
                // and gives uiMaxPorts 2, while 0x0400 sets nothing.
                if ((dev.uiPortStatus & 0x0300u) == 0x0200u) { ++dev.uiMaxPorts; dev.bPort1 = true; }
                if ((dev.uiPortStatus & 0x0C00u) == 0x0800u) { ++dev.uiMaxPorts; dev.bPort2 = true; }
                if ((dev.uiPortStatus & 0x3000u) == 0x2000u) { ++dev.uiMaxPorts; dev.bPort3 = true; }
                if ((dev.uiPortStatus & 0xC000u) == 0x8000u) { ++dev.uiMaxPorts; dev.bPort4 = true; }

                // Module entries and types 162 and 163 are hung under the nearest preceding other
                // device and numbered 0, 1, 2 in scan order. This relies on scannedDevices
                // arriving in bus order.
                if (dev.device.DeviceType == ETCConstants.MODULE_TYPE)
                {
                    dev.device.Index = i++;
                    parentlessDevice.device.AddSubDevice(dev.device);
                }
                //Hutschienensysteme
                else
                    if (dev.device.DeviceType == 162 || dev.device.DeviceType == 163)
                {
                    dev.device.Index = i++;
                    parentlessDevice.device.AddSubDevice(dev.device);
                }
                else
                {
                    // Each other device restarts the numbering for the module entries that follow
                    // it.
                    i = 0;
                    parentlessDevice = dev;//falls dieses Device weitere Ports hat, dann hält es dafür her.
                }
            }


            //3. ScanDevices zuordnen - Tree geht danach erst auf
            while (scanDevices.Count > 0)
            {
                // AddScanDevice returns from its outermost call as soon as a top-level device has
                // used up its open ports. That can leave entries in scanDevices, so this loop
                // calls it again until every entry has been consumed.
                AddScanDevice(devicestree, scanDevices, null);
            }
            List<IScannedDevice> iscanDevices = new List<IScannedDevice>();
            foreach (EthercatDevice etcDev in devicestree)
                iscanDevices.Add(etcDev.device);
            return iscanDevices;
        }
        #endregion



        //Aufbau des ScanTree
        /* 
         * 
         * Die notwendigen Informationen um die max. ports auf einem Slave zu erhalten (Portstatus) sind 
         * erst nach dem ScannDurchlauf verfügbar, wenn alle Slaves durchlaufen wurden. Dazu werden alle Slaves in die
         * ScanDevices-Liste kopiert und nach dem Scan die USART Register ausgelesen.
         * AutoIncrement-Address von vorherigen ScanDevice Teilnehmern sind ebenfalls notwendig
         * um die Device-Adresse für die nachfolgenden Slaves zu bilden.
         * 
         * Wird ein Slave gescannt welcher auf mehr als einen Parentconnector aufsetzt,
         * dann wird dieses CoE als ScanDevice ebenfalls in den Tree gecopiert und dort ScanDevices zugewiesen
         * und die Anzahl der gefundenen Ports geprüft, damit wird eine Austiefungsebene eingefügt.
         * 
         * falls slaves mit USART Register 0 mehrfach oder nicht direkt aufeinander folgend kommen, so tritt ein Gerätescan-Fehler auf
         * der erste der beiden Slaves als Parentless-Device wird im Dialog nicht angelegt und der Scan springt ohne Fehler zum nächsten 
         * Slave 
         * 
         * Die Portinformation einer SlaveZeile entspricht der ScanPortnummerBeziehung darunter, die Portstatus nur der Taille des unteren Zeilentripletts
         * (das SDO in der Darunter liegenden Zeile ist in eckigen Klammern und ist das, das gelesen wird.)
         * Beispiel: 
         * Scan-portnummer      Port1       Port2       Port3
         * K2                   true        true        true    0
         * EK1100               false       false       false   512
         * ->   1                true        false       false   1024
         * EM1004               false       false       false   0
         * EM1001               false       false       false   512
         * EK1110               false       false       false   1022
         * ...                  desgl.      ...         ..
         *  
         */
        #endregion
    }
}
