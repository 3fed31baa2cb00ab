using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using System.Windows.Forms;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// This class allows the creation of DeviceScanner to scan CANopen device objects.
    /// </summary>
    [TypeGuid("{EFE7B717-27E9-452f-9C3D-FE965FFDA961}")]
    public class CANopenDeviceScannerFactory : IDeviceScannerFactory, IScanDevdescProvider, IScannerBusPositionIndependent
    {
        /// <summary>
        /// Checks if the selected device type is available for the given composition.
        /// </summary>
        /// <param name="iDeviceType">The deviceType to add.</param>
        public bool Enabled(int iDeviceType, out bool bMatch)
        {
            
            // Only the CANopen manager type matches. Scanning is refused only when exactly one
            // selected node reads as IDeviceObject2 and IsDeviceScanSupported returns false. No
            // project, no selection or several selected nodes all allow scanning.
            bMatch = false;
            if (iDeviceType == CANConstants.CANOPEN_MANAGER)
            {
                bMatch = true;

                //for ID based device scan, which needs to scan several devices of the same type
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project == null)
                    return true;
                ISVNode[] aSVNodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;
                if (aSVNodes == null || aSVNodes.Length != 1)
                    return true;
                IMetaObject deviceToRead = aSVNodes[0].GetObjectToRead();
                if (deviceToRead != null && deviceToRead.Object != null && deviceToRead.Object is IDeviceObject2)
                {
                    IDeviceObject2 model = deviceToRead.Object as IDeviceObject2;
                    return CANHelper.IsDeviceScanSupported(model);
                }
                return true;
            }
            return false;
        }

        public bool GetMatch(int iDeviceType)
        {
            // Inclusive range check, so it depends on the numeric order of the CAN_TYPE and
            // CAN_MODULE constants.
            if (iDeviceType >= CANConstants.CAN_TYPE && iDeviceType <= CANConstants.CAN_MODULE)

                return true;

            return false;
        }

        /// <summary>
        /// Checks the input into the additional Control to determine if empty input is allowable.
        /// </summary>
        /// <param name="Additionalparams">The Parameter to check.</param>
        /// <param name="stData">The input into the Control</param>
        /// <returns>true if empty input is allowable, otherwise false.</returns>
        public bool CheckInput(DeviceScanAdditionalParameters Additionalparams, string stData)
        {
            return true;
        }

        /// <summary>
        /// Retrieves a list of Controls which should be displayed in the LogicalObjectData form of the ScanPage.
        /// </summary>
        /// <param name="iDeviceType">The type of the device.</param>
        /// <returns>The list of controls.</returns>
        public List<Control> GetAdditionalControls(int iDeviceType)
        {
            return null;
        }

        /// <summary>
        /// This function returns all ParamterIds with initialisation values for which a devicescanner is registered.
        /// to be used for bus scan, creation of shortcuts or icons.
        /// </summary>
        /// <param name="iDeviceType">The type of the device.</param>
        /// <returns>A list with ParameterIds where the default element is the first element.</returns>
        public List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iDeviceType)
        {
            // Parameter ID 100 carries the node ID for remote devices and the module ID for
            // modules. ID 101 is the module position. SaveData, FindMatchingDevice and
            // FindMatchingDevdescs all rely on these IDs.
            if (iDeviceType == CANConstants.REMOTE_DEVICE)
            {
                List<DeviceScanAdditionalParameters> retList = new List<DeviceScanAdditionalParameters>();
                DeviceScanAdditionalParameters parameters = new DeviceScanAdditionalParameters();
                parameters.nColumnIndex = 2;
                // FindMatchingDevice tells a device from a module by this column name together
                // with ID 100.
                parameters.stColumnName = Strings.TreetableColumnNodeId;
                parameters.lParameterID = 100;
                parameters.wType = 4;   // must be as MAXVALUE is given upwards DEVICE_ADDRESS_PARAMETER_TYPE in XMLSerialiser
                parameters.factory = this;
                parameters.stValue = "";
                retList.Add(parameters);
                return retList;
            }
            else if (iDeviceType == CANConstants.CAN_MODULE)//for slave
            {
                List<DeviceScanAdditionalParameters> retList = new List<DeviceScanAdditionalParameters>();

                DeviceScanAdditionalParameters parameters = new DeviceScanAdditionalParameters();
                // Module parameters get no column and are hidden.
                parameters.nColumnIndex = -1;
                parameters.stColumnName = "ModuleID";
                parameters.lParameterID = 100;
                parameters.wType = 4;
                parameters.factory = this;
                parameters.stValue = "";
                parameters.bHidden = true;
                retList.Add(parameters);

                DeviceScanAdditionalParameters parameters2 = new DeviceScanAdditionalParameters();
                parameters2.nColumnIndex = -1;
                parameters2.stColumnName = "ModulePos";
                parameters2.lParameterID = 101;
                parameters2.wType = 4;
                parameters2.factory = this;
                parameters2.stValue = "";
                parameters2.bHidden = true;
                retList.Add(parameters2);
                return retList;
            }
            return null;
        }

        /// <summary>
        /// Saves the the data of the additional controls in the Device the scanned device was added to.
        /// </summary>
        /// <param name="paramlist">The List of Additional scan parameters.</param>
        /// <param name="device">the device object.</param>
        public bool SaveData(List<DeviceScanAdditionalParameters> paramlist, IDeviceObject device, IDeviceObject rootdevice)
        {
            // Returns false without a device or without connectors. An empty parameter list
            // returns true.
            if (device == null || device.Connectors.Count == 0)
                return false;
            // always add configuration before save is called!!!

            // save node id or module id and position
            byte byVal = 1;
            // Only parameter 100 is handled. A value that does not parse as a byte (0-255),
            // including empty text, fails the save. For module identifications the parsed value is
            // not stored. For other devices SetNodeID must succeed.
            foreach (DeviceScanAdditionalParameters additionalParam in paramlist)
            {
                long paramId = additionalParam.lParameterID;
                if (paramId == 100)
                {
                    byVal = 1;
                    if (Byte.TryParse(additionalParam.stValue, out byVal))
                    {
                        //Dynamic slave modules are not necessary an use node ids instead position ids
                        if (device.DeviceIdentification is IModuleIdentification || _configmanager.SetNodeID(device, byVal))
                            continue;
                        return false;
                    }
                    return false;
                }
            }
            return true;
        }

        public bool FilterData(List<DeviceScanAdditionalParameters> paramlist)
        {
            return true;
        }

        public void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist)
        {
        }

        /// <summary>
        /// Matching relies on node ID and module checks in FindMatchingDevice rather than on bus
        /// position.
        /// </summary>
        public bool BusPositionIndependent
        {
            get { return true; }
        }

        /// <summary>
        /// Checks if the ScannerDeviceItem in the new composition  is the same CANbus device as the object in the device tree
        /// </summary>
        /// <param name="scannerDeviceItem">The scannerDeviceItem in the existing composition.</param>
        /// <param name="nProjectHandle">Handle to the current project.</param>
        /// <param name="MatchingObjectGuids">List of objectguids.</param>
        /// <returns></returns>
        public Guid FindMatchingDevice(ScannerDeviceItem scannerDeviceItem, int nProjectHandle, Guid[] MatchingObjectGuids)
        {
            // Returns Guid.Empty when AdditionalParams is null or nothing matches.
            bool bIsDevice = false;
            if (scannerDeviceItem.AdditionalParams == null)
                return Guid.Empty;

            foreach (DeviceScanAdditionalParameters moduleid in scannerDeviceItem.AdditionalParams)
            {
                // Any parameter with ID 100 under the node ID column marks the item as a remote
                // device. Otherwise it is handled as a module.
                if (moduleid.lParameterID == 100 && moduleid.stColumnName.Equals(Strings.TreetableColumnNodeId))
                {
                    bIsDevice = true;
                    break;
                }
            }

            if (bIsDevice)
            {
                foreach (Guid guid in MatchingObjectGuids)
                {
                    IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
                    if (metaObj != null && metaObj.Object is IDeviceObject)
                    {
                        IDeviceObject configObj = metaObj.Object as IDeviceObject;
                        // Device type IDs are compared ignoring case.
                        if (configObj.DeviceIdentification.Id.ToUpperInvariant().Equals(scannerDeviceItem.DeviceType.ToUpperInvariant()))//first case is devicescan
                        {
                            // check node id as some boxes may be connected to the bus e.g.:
                            // master -> Coupler -> second bus master

                            IConnector connector = null;
                            IConnector matchingConnector=CANHelper.GetRemoteDeviceConnector(configObj);
                            if (matchingConnector != null && matchingConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                            {
                                connector = matchingConnector;
                            }

                            if (connector != null)
                            {
                                foreach (DeviceScanAdditionalParameters moduleid in scannerDeviceItem.AdditionalParams)
                                {
                                    // The node ID is an exact text comparison of the scanned value
                                    // with the connector's value, so different formatting of the
                                    // same number does not match.
                                    if (moduleid.lParameterID == 100 && moduleid.stValue.Equals(((IDataElement)connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID)).Value))
                                    {
                                        return guid;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // if node guid is 0 then search module position else we search module id...
                int nModulePos = 0;
                // nModulePos stays 0 when no parameter 101 parses, so such an item can only match
                // a module at index 0.
                foreach (DeviceScanAdditionalParameters moduleid in scannerDeviceItem.AdditionalParams)
                {
                    if (moduleid.lParameterID == 101)
                    {
                        if (int.TryParse(moduleid.stValue, out nModulePos))
                            break;
                    }
                }

                // check each existing match if this is the same module...
                foreach (Guid guid in MatchingObjectGuids)
                {
                    IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
                    if (metaObj != null && metaObj.Object is IDeviceObject)
                    {
                        IDeviceObject configObj = metaObj.Object as IDeviceObject;
                        // AdditionalParams[0] is taken as the module ID, following the order built
                        // in GetAdditionalParameters. After FindMatchingDevdescs it holds the
                        // EDS-derived position text that is also compared with ModuleId there.
                        IModuleIdentification moduleid = configObj.DeviceIdentification as IModuleIdentification;

                        // nModulePos must be identical to make this a match...
                        if (nModulePos == metaObj.Index
                             && moduleid != null
                             && moduleid.ModuleId.Equals(scannerDeviceItem.AdditionalParams[0].stValue))
                        {
                            return guid;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Determines if a value of a ScannerDeviceItemparameter is equal to the corresponding configObjectparameter.
        /// </summary>
        /// <param name="parameter">The parameter to check</param>
        /// <param name="nProjectHandle">Handle to the current project.</param>
        /// <param name="ConfigObjectGuid">The guid where the parameter shall be searched.</param>
        /// <returns></returns>
        public bool GetParameterEquality(DeviceScanAdditionalParameters parameter, int nProjectHandle, Guid ConfigObjectGuid)
        {
            return true;
        }

      
        /// <summary>
        /// One configuration manager is shared by all SaveData calls on this factory.
        /// </summary>
        private CANConfigurationManager _configmanager = new CANConfigurationManager();

        #region IScanDevdescProvider Members

        /// <summary>
        /// These fields cache the last matched remote device for the module lookups that follow it.
        /// Modules therefore have to be resolved after their parent device. The EDS file is opened
        /// once per parent.
        /// </summary>
        private ICanEdsFile4 _lastEDS = null;
        private IDeviceDescription _lastDevdesc = null;
        private string _strLastDeviceType;


        /// <summary>
        /// Determines all matching devdescs to a scanitem.
        /// </summary>
        /// <param name="scannerItem">The selected scanner item.</param>
        public List<IDeviceDescription> FindMatchingDevdescs(int scanIndex, ScannerDeviceItem scannerItem)
        {
            // Returns at most one description. An empty list means no match.
            IDeviceRepository repository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            List<IDeviceDescription> foundDevDescriptions = new List<IDeviceDescription>();

            IDeviceDescription devdescDefault = null;
            string strIdWithoutRev = string.Empty;

            // DeviceType is expected as hex vendor and product separated by '_', as built by
            // GetDeviceType.
            string[] strTypeSplit = scannerItem.DeviceType.Split('_');
            if (strTypeSplit.Length >= 2)
            {
                uint value1 = 0;
                uint value2 = 0;
                if (uint.TryParse(strTypeSplit[0], System.Globalization.NumberStyles.AllowHexSpecifier, null, out value1)
                   && uint.TryParse(strTypeSplit[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out value2))
                {
                    // Decimal vendor and product are concatenated without a separator. For example
                    // "1A_2F" becomes 26 and 47, giving "2647".
                    strIdWithoutRev = value1.ToString() + value2.ToString();//string form is wrong as device editor creates false values...
                }
            }

            // find all devices with the same name...
            if (scannerItem.iDeviceType == CANConstants.REMOTE_DEVICE
                || scannerItem.iDeviceType == CANConstants.SAFE_REMOTE_DEVICE)
            {
                // Only REMOTE_DEVICE descriptions are searched, also for safe remote devices. The
                // first ID starting with the scanned type wins at once.
                IDeviceCollection devicesWithSameName = repository.GetAllDevices();
                foreach (IDeviceDescription deviceDescription in devicesWithSameName)
                {
                    // find remote devices only
                    if (deviceDescription.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE)
                    {
                        // and find those with the correct name...
                        string strDescId = deviceDescription.DeviceIdentification.Id.ToUpperInvariant();
                        string strScanType = scannerItem.DeviceType.ToUpperInvariant();
                        if (strDescId.StartsWith(strScanType)
                            && (strDescId.Length == strScanType.Length || !Uri.IsHexDigit(strDescId[strScanType.Length])))
                        {
                            // The continue also skips the fallback check below for this entry.
                            if (deviceDescription.DeviceInfo.Description.ToUpperInvariant().Contains(".DCF"))
                                continue; //prefer eds over dcf for creating the symbol file name
                            //save last used devdesc so the modules can be found...
                            _strLastDeviceType = scannerItem.DeviceType;
                            _lastDevdesc = deviceDescription;
                            _lastEDS = null;

                            foundDevDescriptions.Add(deviceDescription);
                            return foundDevDescriptions;
                        }
                        // The fallback keeps the last non-DCF description whose ID starts with the
                        // decimal form.
                        if (!string.IsNullOrEmpty(strIdWithoutRev) && deviceDescription.DeviceIdentification.Id.ToUpperInvariant().StartsWith(strIdWithoutRev)
                            && !deviceDescription.DeviceInfo.Description.ToUpperInvariant().Contains(".DCF"))
                        {
                            devdescDefault = deviceDescription;
                        }
                    }
                }

                // On a fallback match the scanned item's DeviceType is rewritten to the decimal
                // form, and that form is cached for its modules.
                if (devdescDefault != null)
                {
                    scannerItem.DeviceType = strIdWithoutRev;
                    _strLastDeviceType = strIdWithoutRev;
                    _lastDevdesc = devdescDefault;
                    _lastEDS = null;

                    foundDevDescriptions.Add(devdescDefault);
                    return foundDevDescriptions;
                }
            

                // update last values, for further modules which will be created...
                _lastDevdesc = null;
                // With no match the cache is cleared, so modules that follow this device find
                // nothing.
                _lastEDS = null;
                _strLastDeviceType = String.Empty;
                    
            }
            //check if module is in eds file ....
            else if (scannerItem.iDeviceType == CANConstants.CAN_MODULE)
            {
                // A module with no preceding matched remote device returns an empty list.
                if (String.IsNullOrEmpty(_strLastDeviceType) || _lastDevdesc == null )
                {
                    return foundDevDescriptions;//dont do anything
                }
                else
                {
                    // When the parent was cached in decimal form, the module type is rewritten the
                    // same way so the prefix check compares like with like.
                    if (!_strLastDeviceType.Contains("_"))
                    {
                        scannerItem.DeviceType = strIdWithoutRev;
                    }
                    if (scannerItem.DeviceType.ToUpperInvariant().StartsWith(_strLastDeviceType.ToUpperInvariant()))
                    {
                        if (_lastEDS == null)
                        {
                            //read eds file
                            _lastEDS = EDSFileHelper.OpenEdsFile(_lastDevdesc);
                        }
                        // find the module id according to module position...
                        string strModulePos = string.Empty;
                        // Only the first parameter with ID 100 is considered.
                        foreach (DeviceScanAdditionalParameters parameter in scannerItem.AdditionalParams)
                        {
                            if (parameter.lParameterID == 100)
                            {
                                ushort moduleid = 0;
                                if (ushort.TryParse(parameter.stValue, out moduleid))
                                {
                                    // The ident number is looked up in the parent's EDS file. A
                                    // positive result n is stored as the text of n - 1; for
                                    // example 3 becomes "2".
                                    int modulePos = _lastEDS.GetModuleIdByIdentNr(moduleid);
                                    if (modulePos > 0)
                                    {
                                        // A lookup result of 0 or less leaves the text empty. It
                                        // is still written into the parameter and ends the search
                                        // below. Text that is not a ushort leaves the parameter
                                        // unchanged but also ends the search.
                                        strModulePos = (modulePos-1).ToString();
                                    }
                                    parameter.stValue = strModulePos;
                                }
                                break;
                            }
                        }

                        if (string.IsNullOrEmpty(strModulePos))
                        {
                            return foundDevDescriptions;
                        }

                        // find the module...
                        IDeviceCollection devicesWithSameParent = repository.GetAllDevices(_lastDevdesc.DeviceIdentification);
                        // Searches the modules of the cached parent description for a ModuleId
                        // equal to that text, ignoring case.
                        foreach (IDeviceDescription deviceDescription in devicesWithSameParent)
                        {
                            if (deviceDescription.DeviceIdentification is IModuleIdentification)
                            {
                                IModuleIdentification moduleId = (IModuleIdentification)deviceDescription.DeviceIdentification;
                                if (moduleId.ModuleId.ToUpperInvariant().Equals(strModulePos.ToUpperInvariant()))
                                {
                                    foundDevDescriptions.Add(deviceDescription);
                                    return foundDevDescriptions;
                                }
                            }
                        }
                    }
                }
            }
            return foundDevDescriptions;
        }

        /// <summary>
        /// Gets the Type of the device, which will be used to create a devicedescription.
        /// </summary>
        /// <param name="iDeviceType">The type of the device in the composition.</param>
        /// <param name="iVendorID">The VendorId in the composition.</param>
        /// <param name="iProductID">The ProductId in the composition.</param>
        /// <param name="iRevision">The Revision Number in the composition.</param>
        /// <param name="paramlist">The List of the composition parameters.</param>
        /// <returns>The Id to identify the device otherwise string.empty;</returns>
        public string GetDeviceType(int iDeviceType, int iVendorID, int iProductID, int iRevision, List<DeviceScanAdditionalParameters> paramlist)
        {
            string strID = String.Empty;
            // Format "X" gives uppercase hex without leading zeros; for example vendor 26 and
            // product 47 give "1A_2F". The revision and paramlist are not used.
            strID = iVendorID.ToString("X") + "_" + iProductID.ToString("X");  //all items shall be in HEX!!!
            return strID;
        }

        /// <summary>
        /// The converter which will be used to Upload the file and convert it to a DeviceDescription. Return null to use the default Converter.
        /// </summary>
        /// <returns>The converter.</returns>
        public IDeviceDescriptionConverterFactory GetConverter()
        {
            return null;
        }

        #endregion

        #region Not Used Functions.

        /// <summary>
        /// This corresponds with the Upload-Button in ScanPages Right Panel. Upload a description only if devdesc==null, otherwise reload an and overwrite the existing one.
        /// None in CAN!
        /// </summary>
        /// <param name="paramlist">the DeviceScanAdditionalparameters.</param>
        /// <param name="devdesc">The selected DeviceDescription</param>
        /// <returns>true if NominateButtonClicked, otherwise false.</returns>
        public bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return false;
        }

        /// <summary>
        /// This corresponds with the Identify-Button in ScanPages Right Panel. 
        /// None in CAN!
        /// </summary>
        /// <param name="paramlist">the DeviceScanAdditionalparameters.</param>
        /// <param name="devdesc">The selected DeviceDescription.</param>
        /// <returns>true if ok, otherwise false.</returns>
        public bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return false;
        }

        /// <summary>
        /// This corresponds with the Upload-Button in ScanPages Right Panel. Shows other Options than the Normal ones.
        /// None in CAN!
        /// </summary>
        /// <param name="paramlist">the DeviceScanAdditionalparameters.</param>
        /// <param name="devdesc">The selected DeviceDescription.</param>
        public void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
           
        }
        #endregion

        #region Not implemented

        public bool UploadDeviceDescriptionAvailable(int iDeviceType)
        {
            return false;
        }

        public bool IdentifyButtonAvailable(int iDeviceType)
        {
            return false;
        }

        public bool NominateButtonAvailable(int iDeviceType)
        {
            return false;
        }

        public string ConvertStringFromParameter(int iDeviceType, long lParameterID, Core.Online.IServiceTagReader str, ref bool bUseDefaultConverter)
        {
            return string.Empty;
        }

        public byte[] ConvertParameterToData(int iDeviceType, DeviceScanAdditionalParameters param, ref bool bUseDefaultConverter)
        {
            return null;
        }
        #endregion
    }
}
