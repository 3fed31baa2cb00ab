/*
 * Backs the communication tabs of the device editor for one device object. It builds either a
 * classic or a simple communication page, plus the applications, up/download, logger, options,
 * shell, user and rights pages, and passes Reload and Save on to some of them. Its main job is
 * SetActivePath: it turns a gateway and a typed identifier into a device address through
 * GetDeviceAddress, connects briefly to read the target identification, and prompts if the
 * identity does not match. After the optional safety dialog, it writes the address, gateway, scan
 * info and tracking mode into a writable device object. Two dictionaries per gateway track when a
 * scan began and how many devices it has reported; TrackGatewayStartScan must create an entry
 * before TrackGatewayDeviceFound counts anything for it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// Device communication editor, contains mainly the device identification related configuration
    /// </summary>
    public class DeviceCommunicationEditor : ICommunicationEditor
    {
        /// <summary>
        /// maximum length of data in node address object
        /// </summary>
        internal const int MAX_NODEADDR_LEN = 15;

        internal const ushort UDP_PORT = 1740;
        internal const ushort TCP_PORT = 11740;

        /// <summary>
        /// IsScanExpired compares the UTC time elapsed since TrackGatewayStartScan against this
        /// span, so a gateway counts as scanning until more than ten seconds have passed.
        /// </summary>
        internal readonly TimeSpan SCAN_TIME = new TimeSpan(0, 0, 0, 10); // 10 seconds for a full scan

        /// <summary>
        /// Page that contains Applications infromation of the corresponding PLC
        /// </summary>
        ApplicationsPage _applicationsPage = new ApplicationsPage();
        /// <summary>
        /// Gets or sets the applications editor page.
        /// </summary>
        /// <value> The applications editor page.</value>
        public ApplicationsPage ApplicationsPage
        {
            get { return _applicationsPage; }
            set { _applicationsPage = value; }
        }

        /// <summary>
        /// Page that contains Updown load informations to the corresponding PLC
        /// </summary>
        UpDownloadPage _upDownloadPage = new UpDownloadPage();

        /// <summary>
        /// Gets or sets the up down load editor page.
        /// </summary>
        /// <value> The up down load editor page.</value>
        public UpDownloadPage UpDownloadPage
        {
            get { return _upDownloadPage; }
            set { _upDownloadPage = value; }
        }

        /// <summary>
        /// Page that contains Logger interface
        /// </summary>
        LoggerPage _loggerEntries = new LoggerPage();

        /// <summary>
        /// Page that contains PLC options
        /// </summary>
        PLCOptionsPage _PLCoptionsPage = new PLCOptionsPage();
        /// <summary>
        /// Gets or sets PLC options editor page.
        /// </summary>
        /// <value> The PLC options editor page.</value>
        public PLCOptionsPage PlcOptionsPage
        {
            get { return this._PLCoptionsPage; }
            set { this._PLCoptionsPage = value; }
        }

        /// <summary>
        /// The user page and the rights page are built here as fields, so both exist when the
        /// constructor cross-links them.
        /// </summary>
        UserManagementPage _userManagementPage = new UserManagementPage();
        public UserManagementPage UserManagementPage
        {
            get { return this._userManagementPage; }
            set { this._userManagementPage = value; }
        }
        RightsManagementPage _rightsManagementPage = new RightsManagementPage();
        public RightsManagementPage RightsManagementPage
        {
            get { return this._rightsManagementPage; }
            set { this._rightsManagementPage = value; }
        }

        /// <summary>
        /// Page that contains PLC shell interface
        /// </summary>
        PLCShellPage _plcShellPage = new PLCShellPage();

        /// <summary>
        /// Holds the device count for each gateway. A name scan starts at 0, while a network scan
        /// starts at int.MaxValue, which means the scan has started but nothing has been found yet.
        /// </summary>
        private Dictionary<Guid, int> _dictNumDevicesFound = new Dictionary<Guid, int>();
        /// <summary>
        /// Holds the UTC start time of each gateway scan. A restart does not move this time; the
        /// entry leaves only when RefreshScanningGateways finds it expired.
        /// </summary>
        private Dictionary<Guid, DateTime> _dictScanningGateways = new Dictionary<Guid, DateTime>();

        /// <summary>
        /// initializes a new instance of the <see cref="DeviceCommunicationEditor" />-class
        /// </summary>
        /// <param name="deviceObject">the config object this editor is for</param>
        public DeviceCommunicationEditor(IDeviceObject deviceObject)
        {
            // decide whether to display simple or normal communication page (communication settings interfaces 5 and up required for simple communication page)
            if ((deviceObject.CommunicationSettings is ICommunicationSettings5 == false) || OptionsHelper.UseClassicComPage)
                _classicComPage = new CommunicationPage(this);
            else
                _simpleComPage = new SimpleComPage(this);

            // Each page gets this editor as its owner. Exactly one of the two communication pages
            // was created just above, depending on the settings interface and the option.
            _applicationsPage.Initialize(this);
            _upDownloadPage.Initialize(this);
            _loggerEntries.Initialize(this);
            _PLCoptionsPage.Initialize(this);
            // The user and rights pages each receive the other, so each can reach its partner
            // page.
            _userManagementPage.Initialize(this, _rightsManagementPage);
            _rightsManagementPage.Initialize(this, _userManagementPage);
            _plcShellPage.Initialize(this);
        }

        /// <summary>
        /// Set from outside after construction and null until then; GetDeviceObject returns null
        /// while it is unset.
        /// </summary>
        IDeviceEditorFrame _editorFrame;
        public IDeviceEditorFrame DeviceEditorFrame
        {
            get { return _editorFrame; }
            set { _editorFrame = value; }
        }

        public bool HideGenericEditor
        {
            get { return false; }
        }

        /// <summary>
        /// A new array is built on every call. With a device object there are eight pages with the
        /// communication page first; without one, only the communication page is returned.
        /// </summary>
        public IEditorPage[] Pages
        {
            get 
            {
                if (HasPlc == true)
                {
                    if (_classicComPage != null)
                        return new IEditorPage[] { _classicComPage, _applicationsPage, _upDownloadPage, _loggerEntries, _PLCoptionsPage, _plcShellPage, _userManagementPage, _rightsManagementPage };
                    else
                        return new IEditorPage[] { _simpleComPage, _applicationsPage, _upDownloadPage, _loggerEntries, _PLCoptionsPage, _plcShellPage, _userManagementPage, _rightsManagementPage };
                }

                if (_classicComPage != null)
                    return new IEditorPage[] { _classicComPage };
                else
                    return new IEditorPage[] { _simpleComPage };
            }
        }

        SimpleComPage _simpleComPage = null;
        public SimpleComPage SimpleComPage
        {
            get { return _simpleComPage; }
            set { this._simpleComPage = value; }
        }
        CommunicationPage _classicComPage = null;
        public CommunicationPage ClassicComPage
        {
            get { return _classicComPage; }
            set { this._classicComPage = value; }
        }

        /// <summary>
        /// Reloads only one communication page, preferring the simple one, then the user, rights
        /// and options pages. The applications, up/download, logger and shell pages are not
        /// reloaded here.
        /// </summary>
        public void Reload()
        {
            // reload all the pages
            if (_simpleComPage != null)
                _simpleComPage.Reload();
            else if (_classicComPage != null)
                _classicComPage.Reload();

            _userManagementPage.Reload();
            _rightsManagementPage.Reload();
            // The frame is set after construction, so the options page receives the current frame
            // just before its Reload.
            this._PLCoptionsPage.DeviceEditorFrame = this._editorFrame;
            this._PLCoptionsPage.Reload();
        }

        /// <summary>
        /// bCommit is passed unchanged to the user page, the rights page and the simple
        /// communication page. The classic page and the other pages are not saved here.
        /// </summary>
        public void Save(bool bCommit)
        {
            // save all ;
            _userManagementPage.Save(bCommit);
            _rightsManagementPage.Save(bCommit);
            if (_simpleComPage != null)
                _simpleComPage.Save(bCommit);
        }

        /// <summary>
        /// indicates whether connection parameters are available
        /// </summary>
        bool HasPlc
        {
            // True whenever the frame returns a device object for read-only access, whatever its
            // communication settings hold.
            get
            {
                IDeviceObject device = this._editorFrame.GetDeviceObject(false);
                if (device == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Any exception from the frame is swallowed and turns into a null result. bToModify goes
        /// straight to the frame: SetActivePath asks for read access to compare values and for
        /// write access to change them.
        /// </summary>
        internal IDeviceObject GetDeviceObject(bool bToModify)
        {
            IDeviceObject device = null;
            if (_editorFrame != null)
            {
                try
                {
                    device = _editorFrame.GetDeviceObject(bToModify);
                }
                catch { }
            }
            return device;
        }

        /// <summary>
        /// Parses gateway name and device identifier into their respective members
        /// Open communication channel 
        /// </summary>
        internal bool SetActivePath(Guid guidGateway, string stIdentifier, DeviceTrackingMode trackingMode, out Exception exception)
        {
            // Outcomes: true with a null exception when nothing needed to change, when the gateway
            // or settings interface is missing, or when the safety dialog declines. False with an
            // exception when the lookup throws or the user cancels the prompt. False with a null
            // exception when no address or writable device was obtained.
            exception = null;
            try
            {
                string stTempErr = string.Empty;
                // An unknown gateway skips all work, and the method still returns true.
                IGateway gateway = SystemInstances.OnlineMgr.GetGateway(guidGateway);
                if (gateway != null)
                {
                    string stNodeName = string.Empty;

                    // get device to set local info
                    IDeviceObject device = GetDeviceObject(false);
                    if (device != null && device.CommunicationSettings is ICommunicationSettings5)
                    {
                        bool bIsOverriddenDeviceID = false;
                        LocalScanInfo scaninfo = null;
                        IDeviceIdentification devid = null;

                        // An overriding identification takes precedence over the device's own
                        // identification. The flag stops GetDeviceAddress from reusing the
                        // device's existing online device.
                        IDeviceIdentification expectedDevIdent = DeviceCommunicationHelper.GetOverridenDeviceIdentification(device);
                        if (expectedDevIdent == null)
                        {
                            expectedDevIdent = device.DeviceIdentification;
                        }
                        else
                        {
                            bIsOverriddenDeviceID = true;
                        }

                        // Also fills in the scan info, the node name read from the target and the
                        // identification that the target reported.
                        IDeviceAddress devAdr = GetDeviceAddress(gateway, stIdentifier, trackingMode, bIsOverriddenDeviceID, out scaninfo, out stNodeName, out devid, out exception);
                        if (exception != null)
                            return false;

                        // Runs only when the target reported an identification. The prompt
                        // defaults to Ok; any other answer aborts with a silent cancellation
                        // exception.
                        if (devid != null && DeviceCommunicationHelper.CheckDeviceIdent(expectedDevIdent, devid) == false)
                        {
                            // point out device identity mismatch
                            if (PromptResult.Ok != SystemInstances.Engine.MessageService.Prompt(Strings.PromptWrongTargetID, PromptChoice.OkCancel, PromptResult.Ok))
                            {
                                exception = new Core.Objects.SilentOperationCancelledException(null);
                                return false;
                            }
                        }

                        // finally stuff up parameters to device object
                        if (devAdr != null)
                        {
                            // verify parameters, only mark as invalid if either paramters mismatch
                            if (device.CommunicationSettings.Address != null &&
                                device.CommunicationSettings.Gateway == guidGateway &&
                                ((ICommunicationSettings2)device.CommunicationSettings).Name == stNodeName &&
                                device.CommunicationSettings.Address.ToString().ToUpperInvariant() == devAdr.ToString().ToUpperInvariant() &&
                                ((ICommunicationSettings5)device.CommunicationSettings).TrackingMode == trackingMode)
                            {
                                // no changes required
                                return true;
                            }

                            // If the safety form is shown and declined, nothing is written, yet
                            // the method reaches the final return true.
                            if (EnsureSafeOperation()==true)
                            {
                                // The object is fetched again, this time writable, because the
                                // earlier read-only fetch is not meant for changes.
                                device = GetDeviceObject(true);
                                if (device == null)
                                    return false;
                                device.CommunicationSettings.Address = devAdr;
                                device.CommunicationSettings.Gateway = guidGateway;

                                // Writes the scan info and tracking mode from this lookup into the
                                // same writable device object.
                                DeviceCommunicationHelper.UpdateScanInfoAndTrackingMode(scaninfo, device, trackingMode, true);

                                // we need to communicate back the identifying properties to the actual device again for the login process to see that it has addressed
                                // the correct device
                                if (device.CommunicationSettings is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).IsFunctionAvailable("SetName"))
                                {
                                    // SetName( String )
                                    XmlDocument docInput = new XmlDocument();
                                    // Builds the function argument as <Input><value>node
                                    // name</value></Input>, with the node name read from the
                                    // target.
                                    docInput.AppendChild(docInput.CreateElement("Input"));
                                    docInput.DocumentElement.AppendChild(docInput.CreateElement("value"));
                                    docInput.DocumentElement["value"].InnerText = stNodeName;

                                    ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).CallFunction("SetName", docInput);
                                }

                                // Saves every open editor so that the new address and gateway are
                                // stored.
                                SystemInstances.Engine.EditorManager.SaveAllEditors(true);
                            }
                        }
                        else
                        {
                            // no address could be determined
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including one from the prompt or the save,
                // is returned to the caller instead of being thrown.
                exception = ex;
                return false;
            }

            return true;
        }

        internal IDeviceAddress GetDeviceAddress(IGateway gateway, string stIdentifier, DeviceTrackingMode addDeviceMode, bool bIsOverriddenDeviceID, out LocalScanInfo scaninfo, out string stNodeName, out IDeviceIdentification devid, out Exception exception)
        {
            // Tries the identifier in a fixed order: a system address (only in Permanent tracking
            // mode), then an IP address with port, then a device name. An identifier that fits
            // none of these returns null with a null exception.
            IDeviceAddress devAdr = null;
            IPAddress ip = null;
            ushort usPort = TCP_PORT;
            stNodeName = string.Empty;

            bool bParsedIp = false;
            scaninfo = null;
            devid = null;
            exception = null;

            if (gateway != null)
            {
                // try to establish a device address based on the given stIdentifier
                if (DeviceCommunicationHelper.IsValidSystemAddress(stIdentifier) && addDeviceMode == DeviceTrackingMode.Permanent)
                {
                    // Strips one pair of enclosing brackets: "[abc]" has length 5, so Substring(1,
                    // 3) gives "abc".
                    if (stIdentifier.StartsWith("[") && stIdentifier.EndsWith("]"))
                    {
                        stIdentifier = stIdentifier.Substring(1, stIdentifier.Length - 2);
                    }
                    // best case, valid address syntax, try to parse it into a device address object                    
                    devAdr = gateway.Driver.CreateDeviceAddress(stIdentifier);
                }
                else if (DeviceCommunicationHelper.IsValidIPAddress(stIdentifier, out ip, out usPort))
                {
                    // The flag makes the raw identifier go into the scan info as its IP string.
                    // Errors in this path are shown to the user and give a null address, not an
                    // exception.
                    devAdr = GetDeviceAddressForIpAddressString(gateway, ip, usPort);
                    bParsedIp = true;
                }
                else if (DeviceCommunicationHelper.IsValidName(stIdentifier))
                {
                    try
                    {
                        // Registers a name scan with a count of 0 before the lookup, so
                        // IsGatewayScanning reports true for this gateway for up to SCAN_TIME.
                        this.TrackGatewayStartScan(gateway.GatewayGuid, false);
                        // name, start scan
                        devAdr = GetDeviceAddressForName(gateway, stIdentifier);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        devAdr = null;
                    }
                }

                // With an address in hand, the code connects briefly to read the target
                // identification and node name.
                if (devAdr != null)
                {
                    // established valid address, connect to device to get identification
                    IOnlineDevice16 olDev = null;
                    IDeviceObject device = GetDeviceObject(false);
                    // Reuses the device's own online device only when no identification overrides
                    // it and the gateway and address string both match. This string compare is
                    // case-sensitive.
                    if (bIsOverriddenDeviceID == false && device != null &&
                        device.CommunicationSettings.Gateway == gateway.GatewayGuid &&
                        device.CommunicationSettings.Address != null &&
                        device.CommunicationSettings.Address.ToString() == devAdr.ToString())
                    {
                        // The "as" cast yields null for an online device that lacks this
                        // interface, and a new one is then created.
                        olDev = SystemInstances.OnlineMgr.GetOnlineDevice(((IObject)device).MetaObject.ObjectGuid) as IOnlineDevice16;
                        if (olDev == null)
                            olDev = SystemInstances.OnlineMgr.CreateOnlineDevice(gateway.Name, devAdr) as IOnlineDevice16;
                    }
                    else
                    {
                        olDev = SystemInstances.OnlineMgr.CreateOnlineDevice(gateway.Name, devAdr) as IOnlineDevice16;
                    }

                    // If no online device is available, the address is returned without
                    // identification. devid stays null, so SetActivePath skips the identity check.
                    if (olDev != null)
                    {
                        try
                        {
                            // If any step from Connect to Disconnect throws, the catch clears the
                            // address, so the caller gets null together with the exception.
                            olDev.Connect();
                            string stVendor = string.Empty;
                            string stDeviceName = string.Empty;
                            devid = olDev.GetTargetIdent(out stVendor, out stDeviceName, out stNodeName);
                            olDev.Disconnect();

                            if (devid != null)
                            {
                                string stIpAddress = string.Empty;
                                if (bParsedIp == true)
                                {
                                    stIpAddress = stIdentifier;
                                }

                                // Scan info is built only when an identification came back. The IP
                                // field stays empty unless the identifier was parsed as an IP
                                // address.
                                scaninfo = new LocalScanInfo(
                                    stNodeName, 
                                    stIpAddress, 
                                    devid.Id, 
                                    stVendor, 
                                    devid.Type.ToString(), 
                                    stDeviceName, 
                                    devid.Version);
                            }
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                            devAdr = null;
                        }
                    }
                }
            }
            return devAdr;
        }
        /// <summary>
        /// A new handler is created for each lookup, and its exceptions reach GetDeviceAddress,
        /// which catches them.
        /// </summary>
        private IDeviceAddress GetDeviceAddressForName(IGateway gateway, string stIdentifier)
        {
            IDeviceAddress devAdr = null;
            DeviceAddressHandler devHandle = new DeviceAddressHandler();
            devAdr = devHandle.GetDeviceAddressForName(stIdentifier, gateway);

            return devAdr;
        }

        /// <summary>
        /// Errors are shown through the message service, not thrown. A second scan while one is
        /// running gets its own message, and null is returned.
        /// </summary>
        private IDeviceAddress GetDeviceAddressForIpAddressString(IGateway gateway, IPAddress ip, ushort usPort)
        {
            IDeviceAddress devAdr = null;
            try
            {
                DeviceAddressHandler devHandle = new DeviceAddressHandler();
                devAdr = devHandle.GetDeviceAddressForIPAddress(ip, usPort, gateway);
            }
            catch (GWNumRequestsException)
            {
                // if the scan can not be executed because there is already a scan in progress
                SystemInstances.Engine.MessageService.Error(Strings.ErrorScanAlreadyInProgress);
            }   
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }

            return devAdr;
        }
        /// <summary>
        /// Copies scan information to result object
        /// </summary>
        internal void UpdateScanInformation(IScanInformation scaninfo, IDeviceIdentification devid, string stVendor, string stDeviceName, string stTargetName, string stIPAddressAndPort)
        {
            // Does nothing unless both the scan info and the identification are given. An
            // exception part way through is swallowed and can leave the scan info partly filled.
            if (scaninfo != null && devid != null)
            {
                try
                {
                    string stTargetIdentifier = devid.Id;
                    // Reformats a hex-prefixed ID: "16#12345678" (11 characters) becomes
                    // "12345678" and then "1234 5678". Any other ID is copied as it is.
                    if (stTargetIdentifier.Length == 11 && stTargetIdentifier.StartsWith("16#"))
                    {
                        stTargetIdentifier = stTargetIdentifier.Substring(3);
                        stTargetIdentifier = stTargetIdentifier.Insert(4, " ");
                    }
                    scaninfo.DeviceName = stDeviceName;
                    scaninfo.IPAddressAndPort = stIPAddressAndPort;
                    scaninfo.TargetType = devid.Type.ToString();
                    scaninfo.TargetID = stTargetIdentifier;
                    scaninfo.TargetName = stTargetName;
                    scaninfo.TargetVendor = stVendor;
                    scaninfo.TargetVersion = devid.Version;
                }
                catch { }
            }
        }

        private bool EnsureSafeOperation()
        {
            // Optional safety gate:
            // If a customization form is provided for ("OnlineConnection", "SafetyPopup"),
            // use its ShowDialog(); OK -> proceed, otherwise cancel.
            // Without such a form there is no check.

            if (SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
            {
                var form = ((PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("OnlineConnection", "SafetyPopup") as System.Windows.Forms.Form;
                if (form != null)
                {
                    try
                    {
                        // Shown modally. Closing the form with anything but OK stops the write in
                        // SetActivePath.
                        var result = form.ShowDialog();
                        if (result != System.Windows.Forms.DialogResult.OK)
                            return false; // abort operation
                    }
                    catch
                    {
                        // Ignore exceptions from custom code and proceed.
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// A network scan sets the count to int.MaxValue and a name scan sets it to 0, so each
        /// start resets the count. The start time is added only if the gateway has no entry, so an
        /// unexpired earlier start keeps its time.
        /// </summary>
        internal void TrackGatewayStartScan(Guid gwGuid, bool bIsNetworkScan)
        {
            int numDevices = 0;
            if (bIsNetworkScan)
                numDevices = int.MaxValue;

            if (this._dictNumDevicesFound.ContainsKey(gwGuid))
                this._dictNumDevicesFound[gwGuid] = numDevices;
            else
                this._dictNumDevicesFound.Add(gwGuid, numDevices);

            if (this._dictScanningGateways.ContainsKey(gwGuid) == false)
                this._dictScanningGateways.Add(gwGuid, DateTime.UtcNow);
        }

        /// <summary>
        /// Expired keys are collected first, because removing entries from a Dictionary while
        /// enumerating it throws InvalidOperationException.
        /// </summary>
        internal void RefreshScanningGateways()
        {
            List<Guid> completedScans = new List<Guid>();
            foreach (var item in this._dictScanningGateways)
            {
                if (IsScanExpired(item.Value))
                    completedScans.Add(item.Key);
            }
            foreach (var result in completedScans)
                this._dictScanningGateways.Remove(result);
        }

        /// <summary>
        /// An expired entry already reports false here, even before RefreshScanningGateways removes
        /// it.
        /// </summary>
        internal bool IsGatewayScanning(Guid gwGuid)
        {
            if (this._dictScanningGateways.ContainsKey(gwGuid) == false)
                return false;

            return this.IsScanExpired(this._dictScanningGateways[gwGuid]) == false;
        }

        private bool IsScanExpired(DateTime dtScanStart)
        {
            DateTime dtCurrent = DateTime.UtcNow;
            // The comparison is strict: exactly ten seconds after the start, the scan still counts
            // as running.
            return (dtCurrent - dtScanStart) > SCAN_TIME;
        }

        /// <summary>
        /// Example: a network scan goes from int.MaxValue to 1 to 2, and a name scan goes from 0 to
        /// 1. For an unknown gateway the assert fires only in debug builds, and nothing is counted.
        /// </summary>
        internal void TrackGatewayDeviceFound(Guid gwGuid)
        {
            System.Diagnostics.Debug.Assert(this._dictNumDevicesFound.ContainsKey(gwGuid), "Received a scan result for unknown gateway guid!");

            if (this._dictNumDevicesFound.ContainsKey(gwGuid))
            {
                if (this._dictNumDevicesFound[gwGuid] == int.MaxValue)
                    this._dictNumDevicesFound[gwGuid] = 1;
                else
                    this._dictNumDevicesFound[gwGuid]++;
            }
        }

        /// <summary>
        /// Returns -1 for a gateway that never started a scan. A network scan with no results yet
        /// returns int.MaxValue, not 0.
        /// </summary>
        internal int TrackGatewayGetDevicesFound(Guid gwGuid)
        {
            if (this._dictNumDevicesFound.ContainsKey(gwGuid))
                return _dictNumDevicesFound[gwGuid];
            else
                return -1;
        }
    }

    /// <summary>
    /// Lets the device editor pick this communication editor: a match score of 0 accepts a device
    /// object and -1 rejects it.
    /// </summary>
    [TypeGuid("{9b787fc7-e6d5-4af3-9317-ee531a45193e}")]
    public class CommunicationEditorFactory : IDeviceCommunicationEditorFactory
    {
        public int GetMatch(IDeviceObject deviceObject)
        {
            if (deviceObject.AllowsDirectCommunication)
                return 0;
            else
                return -1;
        }

        /// <summary>
        /// Builds a new editor for each call; the constructor picks its communication page from
        /// this device object.
        /// </summary>
        public ICommunicationEditor Create(IDeviceObject deviceObject)
        {
            return new DeviceCommunicationEditor(deviceObject);
        }
    }
}
