/*
 * Implements the PROFINET IO plug-in behind a device scan dialog. It describes the extra columns
 * shown for each scanned device, checks and converts edited values between text and raw bytes, and
 * decides which device description and existing project object each scan hit maps to. GetInstance
 * creates a working factory and wires it to a MenuController whose ScanData it shares. ReadResult
 * fills the ScanResult state, which ScanDevicesToTree and FindMatchingDevdescs later read, so
 * ReadResult has to run first. Lookups of existing configuration go through ConfigController, and
 * device descriptions come from the system device repository.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.ProfinetIO.Util;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Online;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;


namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
    [TypeGuid("{3ABF5ACD-9882-4453-8DB0-DF53866F9F8D}")]
    internal class DevicePNIOScanFactory : IDeviceScannerFactory4, IDisposable, IScannerBusPositionIndependent, IScanResultProvider, IScanDevdescProvider, IDeviceScannerTree
    {
        /// <summary>
        /// Cached controls for the dialog, filled lazily by GetAdditionalControls and rebuilt once
        /// the cached toolbar has been disposed.
        /// </summary>
        private List<Control> _controlslist = new List<Control>();
        /// <summary>
        /// Project-level scan state (master config, existing slaves, ident number switch), shared
        /// with menuController when the factory comes from the three-argument GetInstance.
        /// </summary>
        private ScanData scanData;
        /// <summary>
        /// Owns the toolbar and the show-unnamed-only switch. Only the three-argument GetInstance
        /// assigns it, and GetAdditionalControls, FilterData and Dispose read it.
        /// </summary>
        MenuController menuController;
        private SortedDictionary<int, List<IDeviceDescription>> devdescs = new SortedDictionary<int, List<IDeviceDescription>>();
        /// <summary>
        /// Holds the scanned slaves and their matched descriptions between ReadResult and the tree
        /// and devdesc queries.
        /// </summary>
        private ScanResult scanResult = new ScanResult();

        public DevicePNIOScanFactory()
        {
        }

        /// <summary>
        /// bMatch reports whether this factory scans the type at all, while the return value
        /// enables the dialog only for the controller type. For a device or module type the result
        /// is bMatch true with a return of false.
        /// </summary>
        public bool Enabled(int iType, out bool bMatch)
        {
            //Called when the dialog is opened
            bMatch = GetMatch(iType);
            if (iType == DeviceExplorerModelInfo.PNIOControllerType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the factory scans for the specified type.
        /// </summary>
        /// <param name="iType">Device type (PNIOControllerType, PNIODeviceType or PNIOType)</param>
        /// <returns>true if the factory scans for the specified type</returns>
        public bool GetMatch(int iType)
        {
            //Called when the scan button is pressed
            if (iType == DeviceExplorerModelInfo.PNIOControllerType || 
                iType == DeviceExplorerModelInfo.PNIODeviceType ||
                iType == DeviceExplorerModelInfo.PNIOType)
            {
                // Accepts the controller, device and module types, so a single factory serves all
                // three levels of the PROFINET tree.
                return true;
            }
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


        /// <summary>
        /// Assigned by GetInstance right after construction. Every member that calls into it
        /// assumes it is non-null.
        /// </summary>
        internal ScanData ScanData
        {
            get { return scanData; }
            set { scanData = value; }
        }

        /// <summary>
        /// Builds a fresh factory with its own ScanData for the given project and root. This
        /// overload creates no MenuController.
        /// </summary>
        public IDeviceScannerFactory3 GetInstance(int projectHandle, Guid rootGuid)
        {
            DevicePNIOScanFactory profinetScannerFactory = new DevicePNIOScanFactory();
            profinetScannerFactory.ScanData = new ScanData(projectHandle, rootGuid);
            return profinetScannerFactory;
        }

        /// <summary>
        /// Linear search that returns the first parameter whose ID matches, or null when the list
        /// holds none. If a list has duplicate IDs, only the earliest one is seen.
        /// </summary>
        internal static DeviceScanAdditionalParameters FindAdditionalParam(List<DeviceScanAdditionalParameters> paramlist, long paramID)
        {
            foreach (DeviceScanAdditionalParameters p in paramlist)
            {
                if (p.lParameterID == paramID)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Normally asks for StationName
        /// </summary>
        /// <returns>cancelled or not</returns>
        public bool NominateButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            // Reports success when a station name is already present. Otherwise the user is asked
            // whether to use a default name. Answering No keeps ok true with no name set, while
            // accepting a default that comes back empty shows a warning and reports failure.
            bool ok = true;
            string stationname = string.Empty;
            DeviceScanAdditionalParameters para = FindAdditionalParam(paramlist, (long)SlaveModelInfo.ParamId.StationName);
            if (null != para)
            {
                stationname = para.stValue;
            }

            if (string.IsNullOrEmpty(stationname))
            {
                PromptResult answer = SystemInstances.Engine.MessageService.Prompt(
                    Strings.MessageStationNameDefault,
                    PromptChoice.YesNo,
                    PromptResult.Yes);
                if (answer == PromptResult.Yes)
                {
                    // The default name is derived from the device description chosen for this row.
                    // On success it is written back into the station name parameter so the dialog
                    // shows it.
                    stationname = ScanData.GetDefaultStationname(devdesc);
                    if (string.IsNullOrEmpty(stationname))
                    {
                        SystemInstances.Engine.MessageService.Warning(Strings.ErrorStationNameEmpty);
                        ok = false;
                    }
                    else
                    {
                        para.stValue = stationname;
                        ok = true;
                    }
                }
            }
            return ok;
        }

        public bool IdentifyButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
            return false;
        }

        public void UploadButtonClicked(List<DeviceScanAdditionalParameters> paramlist, IDeviceDescription devdesc)
        {
        }

        public bool UploadDeviceDescriptionAvailable(int iDeviceType)
        {
            return iDeviceType == DeviceExplorerModelInfo.PNIODeviceType && false;
        }

        /// <summary>
        /// Resolves the converter factory from the component manager through a fixed type GUID. The
        /// cast fails with an exception if the created component has a different type.
        /// </summary>
        public IDeviceDescriptionConverterFactory GetConverter()
        {
            Guid id = new Guid("{6066AEF4-F19A-41ac-A249-721BDAE32D40}");
            return (IDeviceDescriptionConverterFactory)ComponentManager.Singleton.CreateInstance(id);
        }

        public List<DeviceScanAdditionalParameters> GetAdditionalParameters(int iType)
        {
            // Only device and module rows get extra columns. Every other type receives an empty
            // list, never null.
            if (iType == DeviceExplorerModelInfo.PNIODeviceType || 
                iType == DeviceExplorerModelInfo.PNIOType)
            {
                DeviceScanAdditionalParameters paramStationName = CreateStationNameParam();
                DeviceScanAdditionalParameters paramMAC = CreateMacParam();
                DeviceScanAdditionalParameters paramIP = CreateIPParam();
                DeviceScanAdditionalParameters paramSubnetMask = CreateSubnetMaskParam();
                DeviceScanAdditionalParameters paramIdentNrParam = CreateIdentNumberParam();
                DeviceScanAdditionalParameters paramItemRef = CreateScanItemRefParam();

                List<DeviceScanAdditionalParameters> paramlist = new List<DeviceScanAdditionalParameters>();
                paramlist.Add(paramStationName);
                // The ident number column is present only while ScanData has ident numbers
                // enabled. When it is absent, every later entry shifts one list position, but each
                // entry keeps its own nIndex, so nIndex rather than list position identifies the
                // parameter.
                if (ScanData.IsIdentNrEnabled)
                {
                    paramlist.Add(paramIdentNrParam);
                }
                paramlist.Add(paramMAC);
                paramlist.Add(paramIP);
                paramlist.Add(paramSubnetMask);
                // The item reference comes last and is a hidden column. ScanDevicesToTree reads it
                // to find the module descriptions.
                paramlist.Add(paramItemRef);

                return paramlist;
            }
            return new List<DeviceScanAdditionalParameters>();
        }

        /// <summary>
        /// Grid column positions of the extra parameters. They run upward from 2 in the same order
        /// as ParamIndex.
        /// </summary>
        internal static class ColumnIndex
        {
            internal const int StationName = 2;
            internal const int IdentNr = 3;
            internal const int Mac = 4;
            internal const int IP = 5;
            internal const int SubnetMask = 6;
            internal const int ItemRef = 7;
        }

        /// <summary>
        /// Logical parameter indices stored in nIndex. CheckInput switches on these values, so
        /// changing them changes how input is validated.
        /// </summary>
        internal static class ParamIndex
        {
            internal const int StationName = 0;
            internal const int IdentNr = 1;
            internal const int Mac = 2;
            internal const int IP = 3;
            internal const int SubnetMask = 4;
            internal const int ItemRef = 5;
        }

        /// <summary>
        /// Station name is editable free text. CheckIsSlave treats its editable flag as the marker
        /// for a slave row.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateStationNameParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = Online.ScanRes.ColumnStationName,
                bEditable = true,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.StationName,
                nColumnIndex = ColumnIndex.StationName,
                lParameterID = (long)SlaveModelInfo.ParamId.StationName,
                wType = (int)SSDevice.SS_VT_LPSTR
            };
        }

        /// <summary>
        /// The MAC is shown read-only as text. Its text form is turned back into bytes by
        /// ConvertParameterToData.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateMacParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = Online.ScanRes.ColumnMAC,
                bEditable = false,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.Mac,
                nColumnIndex = ColumnIndex.Mac,
                lParameterID = (long)SlaveModelInfo.ParamId.Mac,
                wType = (int)SSDevice.SS_VT_DSTR
            };
        }

        /// <summary>
        /// IP address is editable through the IP cell editor and stored as text.
        /// ConvertParameterToData turns it into four bytes.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateIPParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = Online.ScanRes.ColumnIP,
                bEditable = true,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.IP,
                nColumnIndex = ColumnIndex.IP,
                lParameterID = (long)SlaveModelInfo.ParamId.IP,
                editor = new IPAddressCellEditor(),
                wType = (int)SSDevice.SS_VT_DSTR
            };
        }

        /// <summary>
        /// Subnet mask is handled like the IP address: editable with the IP cell editor, text in
        /// the grid and four bytes on the wire.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateSubnetMaskParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = Online.ScanRes.ColumnSubnetMask,
                bEditable = true,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.SubnetMask,
                nColumnIndex = ColumnIndex.SubnetMask,
                lParameterID = (long)SlaveModelInfo.ParamId.SubnetMask,
                editor = new IPAddressCellEditor(),
                wType = (int)SSDevice.SS_VT_DSTR
            };
        }

        /// <summary>
        /// The ident number is read-only and typed as an unsigned long. FilterData may overwrite
        /// its text with an error string when the slave is outside the master's network.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateIdentNumberParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = Online.ScanRes.ColumnIdentNr,
                bEditable = false,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.IdentNr,
                nColumnIndex = ColumnIndex.IdentNr,
                lParameterID = (long)SlaveModelInfo.ParamId.IdentNr,
                wType = (int)SSDevice.SS_VT_ULONG
            };
        }

        /// <summary>
        /// A hidden column with a fixed caption that carries the module reference used to look up
        /// matching module descriptions.
        /// </summary>
        internal DeviceScanAdditionalParameters CreateScanItemRefParam()
        {
            return new DeviceScanAdditionalParameters
            {
                stColumnName = "ModuleRef",
                bEditable = false,
                alignment = HorizontalAlignment.Left,
                nIndex = (int)ParamIndex.ItemRef,
                nColumnIndex = ColumnIndex.ItemRef,
                lParameterID = (long)SlaveModelInfo.ParamId.ItemRef,
                wType = (int)SSDevice.SS_VT_LPSTR,
                bHidden = true
            };
        }

        public List<Control> GetAdditionalControls(int iDeviceType)
        {
            if (iDeviceType == DeviceExplorerModelInfo.PNIODeviceType)
            {
                // The toolbar list is rebuilt when it is empty or when its first control has been
                // disposed, for example after an earlier dialog closed. Otherwise the same list
                // instance is returned again. Every type other than the device type gets null.
                if (_controlslist.Count == 0 || _controlslist[0].IsDisposed)
                {
                    _controlslist.Clear();
                    _controlslist.Add(this.menuController.ToolBar);
                }
                return _controlslist;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        ///  check the param and change the value on switch of show unnamed only
        /// </summary>
        /// <returns>if the param to be filtered</returns>
        public bool FilterData(List<DeviceScanAdditionalParameters> paramlist)
        {
            if (ScanData.IsIdentNrEnabled)
            {
                try
                {
                    // Parameters are indexed by ID, so a later entry with a repeated ID replaces
                    // an earlier one.
                    Dictionary<int, DeviceScanAdditionalParameters> map = new Dictionary<int, DeviceScanAdditionalParameters>();
                    foreach (DeviceScanAdditionalParameters p in paramlist)
                    {
                        map[(int)p.lParameterID] = p;
                    }

                    if (map.ContainsKey((int)SlaveModelInfo.ParamId.IdentNr) &&
                        string.IsNullOrEmpty(map[(int)SlaveModelInfo.ParamId.IdentNr].stValue))
                    {
                        // The IP and subnet mask entries are read through the map indexer. If
                        // either one is missing, the lookup exception ends the check and is
                        // swallowed by the catch below.
                        byte[] ipAddress = ConverterHelper.ConvertStringToArray(map[(int)SlaveModelInfo.ParamId.IP].stValue, 4);
                        byte[] subnetMask = ConverterHelper.ConvertStringToArray(map[(int)SlaveModelInfo.ParamId.SubnetMask].stValue, 4);
                        uint masterIP = IPTool.ConvertIPBytes(ScanData.MasterConfig.IPAddress);
                        uint maskMaster = IPTool.ConvertIPBytes(ScanData.MasterConfig.DefaultSlaveSubnetMask);
                        uint networkMaster = masterIP & maskMaster;
                        uint slaveIP = IPTool.ConvertIPBytes(ipAddress);
                        uint maskSlave = IPTool.ConvertIPBytes(subnetMask);
                        uint networkSlave = slaveIP & maskSlave;
                        if (slaveIP == 0 || networkMaster != networkSlave)
                        {
                            map[(int)SlaveModelInfo.ParamId.IdentNr].stValue = Strings.ErrorScanIdentNr;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // With show-unnamed-only active, a row is kept only when its station name parameter
            // exists and is null or empty. A named row, a row with no station name parameter or a
            // null list is filtered out. With the switch off, every row is kept.
            if (menuController.ShowUnnnamedOnly)
            {
                if (paramlist != null)
                {
                    foreach (DeviceScanAdditionalParameters p in paramlist)
                    {
                        if (p.lParameterID == (long)SlaveModelInfo.ParamId.StationName)
                        {
                            if (null != p.stValue && p.stValue != string.Empty)
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// check the data of input, returns true if the input is not valid
        /// </summary>
        public bool CheckInput(DeviceScanAdditionalParameters param, string stData)
        {
            // A return of true means the input is rejected. Cases follow ParamIndex: 0 is the
            // station name, 1 is the ident number (always rejected), and 2 to 4 are MAC, IP and
            // subnet mask, each checked as a dotted four-byte address. Any other index is
            // accepted.
            bool bReturn = false;
            switch (param.nIndex)
            {
                case 0:
                    if (!CheckStationName(stData))
                    {
                        bReturn = true;
                    }
                    else
                    {
                        // An accepted station name gets its value type reset to a string type
                        // before it is stored.
                        param.wType = (int)SSDevice.SS_VT_LPSTR;
                    }
                    break;
                case 1:
                    bReturn = true;
                    break;
                case 2:
                case 3:
                case 4:
                    if (!CheckIPAddress(stData))
                    {
                        bReturn = true;
                    }
                    break;
                default:
                    break;
            }
            return bReturn;
        }

        /// <summary>
        /// save data
        /// </summary>
        public bool SaveData(List<DeviceScanAdditionalParameters> paramslist,
           IDeviceObject device,
           IDeviceObject rootdevice)
        {
            // Returns false without saving when the target device is null or has no connectors.
            // Otherwise ScanData performs the save.
            if (null == device || device.Connectors.Count == 0)
            {
                return false;
            }

            return ScanData.SaveData(paramslist, device, rootdevice);
        }

        /// <summary>
        /// converts byte format of the response to the corresponding string
        /// </summary>
        public string ConvertStringFromParameter(
            int iDeviceType,
            long lParameterID,
            IServiceTagReader str,
            ref bool bUseDefaultConverter)
        {
            // Turns raw scan response bytes into display text, and only for the device type. For
            // any other type it returns an empty string with bUseDefaultConverter left false, so
            // no conversion happens.
            string stResult = string.Empty;
            bUseDefaultConverter = false;
            if (iDeviceType == DeviceExplorerModelInfo.PNIODeviceType)
            {
                switch (lParameterID)
                {
                    case (long)SlaveModelInfo.ParamId.Mac:
                        {
                            // The MAC and IP readers consume a fixed number of bytes from the tag
                            // reader, so the reader must be positioned at the start of that
                            // parameter's data.
                            byte[] mac = str.ReadBytes(Consts.MacAddressLength);
                            stResult = FormatUtil.CreateMac(mac);
                        }
                        break;

                    case (long)SlaveModelInfo.ParamId.IP:
                    case (long)SlaveModelInfo.ParamId.SubnetMask:
                        {
                            byte[] ipAddr = str.ReadBytes(Consts.IPAddressLength);
                            stResult = FormatUtil.CreateIP(ipAddr);
                        }
                        break;

                    case (long)SlaveModelInfo.ParamId.IdentNr:
                        {
                            uint identNr = str.ReadUInt();
                            // An ident number of 0 is shown as the default ident text instead of
                            // being formatted as a number.
                            if (identNr != 0)
                            {
                                stResult = FormatUtil.CreateIdentNr(identNr);
                            }
                            else
                            {
                                stResult = Consts.DefaultIdentNrString;
                            }
                        }
                        break;

                    // Any parameter not handled here, such as the station name, is passed back to
                    // the caller's default converter.
                    default:
                        bUseDefaultConverter = true;
                        break;
                }
            }
            return stResult;
        }

        /// <summary>
        /// converts string to the correponding byte-format
        /// </summary>
        public byte[] ConvertParameterToData(
            int iDeviceType,
            DeviceScanAdditionalParameters param,
            ref bool bUseDefaultConverter)
        {
            // Inverse of ConvertStringFromParameter for the parameters written back to a device:
            // the MAC becomes its fixed-length byte array, and the IP and mask each become four
            // bytes. Any other type returns null with bUseDefaultConverter false.
            byte[] byted = null;
            bUseDefaultConverter = false;
            if (iDeviceType == DeviceExplorerModelInfo.PNIODeviceType)
            {
                switch (param.lParameterID)
                {
                    case (long)SlaveModelInfo.ParamId.Mac:
                        byted = FormatUtil.ConvertMACAddressToArray(param.stValue, Consts.MacAddressLength);
                        break;

                    case (long)SlaveModelInfo.ParamId.IP:
                    case (long)SlaveModelInfo.ParamId.SubnetMask:
                        byted = ConverterHelper.ConvertStringToArray(param.stValue, Consts.IPAddressLength);
                        break;

                    default:
                        bUseDefaultConverter = true;
                        break;
                }
            }
            return byted;
        }

        /// <param name="iVendorID">The Vendor ID</param>
        /// <param name="iProductID">The Product ID</param>
        /// <param name="paramlist">Further parameters (and IdentNumber)</param>
        /// <returns>DeviceID for Lookup in devicerepository</returns>
        public string GetDeviceType(int iDeviceType, int iVendorID,
            int iProductID, int iRevision,
            List<DeviceScanAdditionalParameters> paramlist)
        {
            // With ident numbers enabled, the ident number text selects among descriptions that
            // share a vendor and product ID. An empty value is passed on as 0 with hasIdentNr
            // still true, and only a missing parameter yields the no-ident error string. With
            // ident numbers disabled, only the vendor and product IDs are used.
            if (ScanData.IsIdentNrEnabled)
            {
                uint identNr = 0;
                DeviceScanAdditionalParameters param = paramlist.Find(delegate(DeviceScanAdditionalParameters match) { return match.lParameterID == (long)SlaveModelInfo.ParamId.IdentNr; });
                if (null != param && !String.IsNullOrEmpty(param.stValue))
                {
                    identNr = 0;
                    ConvertIEC.TryParseNumeric(param.stValue, out identNr);
                }
                return CreateDeviceID2(iVendorID, iProductID, identNr, param != null);
            }
            else
            {
                return CreateDeviceID(iVendorID, iProductID);
            }
        }

        internal static string CreateDeviceID(int iVendorID, int iProductID)
        {
            string vendorID = string.Empty;
            // Vendor and product are printed as hex with at least four digits. For example, vendor
            // 42 and product 26 give "0x002A_0x001A".
            vendorID = string.Format("0x{0:X4}_0x{1:X4}", iVendorID, iProductID);
            return vendorID;
        }

        internal static string CreateDeviceID2(int iVendorID, int iProductID, uint identNr, bool hasIdentNr)
        {
            string vendorID = CreateDeviceID(iVendorID, iProductID);
            List<IDeviceDescription> list = new List<IDeviceDescription>();
            // We call the Device Repository through the provided device class id because IDeviceRepository is a system instance.
            IDeviceRepository devrepo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            if (devrepo != null)
            {
                list = ScanDialogController.GetMatchingDevdescs(devrepo, iVendorID, iProductID);
            }

            // With no repository or no matching descriptions, the plain vendor and product ID
            // string is returned, the same as when ident numbers are disabled.
            if (list.Count == 0)
            {
                return vendorID;
            }

            if (hasIdentNr)
            {
                IDeviceDescription result = null;
                // Among the descriptions whose ident number equals the scanned one, the winner is
                // the one whose version string sorts highest under String.Compare. The comparison
                // is textual, not numeric.
                foreach (IDeviceDescription d in list)
                {
                    uint identNrDevDesc = ScanDialogController.GetIdentNr(d);
                    if (identNrDevDesc == identNr)
                    {
                        if (result == null || String.Compare(result.DeviceIdentification.Version, d.DeviceIdentification.Version) < 0)
                        {
                            result = d;
                        }
                    }
                }
                if (result != null)
                {
                    return result.DeviceIdentification.Id;
                }
                else
                {
                    // When no description matches, a brace-wrapped error text is returned in place
                    // of a device ID, and callers receive it as a device type string.
                    return "{Error: No matching IdentNr}";
                }
            }
            else
            {
                return "{Error: No IdentNr. supplied}";
            }
        }


        /// <summary>
        /// called when the Device selection is changed.
        /// </summary>        
        public void DeviceSelectChanged(List<DeviceScanAdditionalParameters> paramlist)
        {
        }


        /// <summary>
        /// check IP address is valide
        /// </summary>
        private static bool CheckIPAddress(string adr)
        {
            try
            {
                string[] strArray = adr.Split(new char[] { '.' });
                if (strArray.Length != 4)
                {
                    return false;
                }
                foreach (string t in strArray)
                {
                    byte.Parse(t);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// check whether the stationname is valid
        /// </summary>
        /// <param name="name">the station name</param>
        /// <returns>
        ///		true if succeeded.
        ///		false otherwise
        /// </returns>
        private static bool CheckStationName(string name)
        {
            // An empty name counts as valid so the user can clear the station name. Any other name
            // goes through the identification model's rules.
            if (name.Length == 0)
            {
                return true;
            }
            return IdentificationModel.CheckStationName(name);
        }

        /// <summary>
        /// If this slaveScannerItem has to be downloaded to this type this method will return the import file name.
        /// Return null or string.Empty
        /// </summary>
        public string GetImportName(ScannerDeviceItem scannerDeviceItem)
        {
            // An empty string tells the caller that no import file applies to any scanned item.
            return string.Empty;
        }


        #region DeviceScanner3 interface

        public IDeviceScannerFactory4 GetInstance(int projectHandle, Guid rootGuid, IScanDialogService dialogService)
        {
            // The order of these steps matters. The MenuController creates the ScanData, the
            // factory takes that same instance, and both back-references are set, so the menu and
            // the factory act on shared state.
            DevicePNIOScanFactory profinetScannerFactory = new DevicePNIOScanFactory();            
            profinetScannerFactory.menuController = new MenuController(projectHandle, rootGuid);
            profinetScannerFactory.ScanData = profinetScannerFactory.menuController.ScanData;
            profinetScannerFactory.menuController.ScanFactory = profinetScannerFactory;
            profinetScannerFactory.menuController.DialogService = dialogService;            
            return profinetScannerFactory;
        }

        /// <summary>
        /// Free all resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes only the menu controller. A factory built by the two-argument GetInstance
            // has none.
            menuController.Dispose();
        }

        #endregion

        #region IScannerBusPositionIndependent Members

        /// <summary>
        /// An item counts as a slave when it carries a station name parameter that is editable.
        /// </summary>
        internal static bool CheckIsSlave(ScannerDeviceItem item)
        {
            DeviceScanAdditionalParameters p = FindAdditionalParam(item.AdditionalParams, (long)SlaveModelInfo.ParamId.StationName);
            return (p != null && p.bEditable); // the station name is read/write only for slaves
        }

        public bool BusPositionIndependent
        {
            get
            {
                // Matching goes by station name, ident number and slot rather than by bus address,
                // as FindMatchingDevice shows.
                return true;
            }
        }

        /// <summary>
        /// Ty to find an existing device with matching scanner data
        /// </summary>
        public Guid FindMatchingDevice(ScannerDeviceItem scannerDeviceItem, int nProjectHandle, Guid[] MatchingDeviceGuids)
        {
            // Slave rows match the first candidate whose stored station name equals the scanned
            // one exactly, with case significant. Other rows are matched against modules of
            // existing slaves. Guid.Empty means no match was found.
            if (CheckIsSlave(scannerDeviceItem))
            {
                SlaveIdentification slaveIdentification = new SlaveIdentification();
                ScanData.InitSlaveData(slaveIdentification, scannerDeviceItem.AdditionalParams);

                if (ConfigController.GetInstance() != null)
                {
                    ConfigManager conf = ConfigController.GetInstance().ConfigManager;
                    foreach (Guid id in MatchingDeviceGuids)
                    {
                        IDeviceManagerInfo info = conf.DeviceManager.CreateInfo(nProjectHandle, id);
                        SlaveConfig slave = conf.LoadSlaveConfig(info);
                        if (slave != null && string.Equals(slave.slaveCom.StationName, slaveIdentification.StationName))
                        {
                            return id;
                        }
                    }
                }
            }
            else
            {
                List<Guid> ListCopy = new List<Guid>(MatchingDeviceGuids);

                foreach (SlaveConfig slave in ScanData.ExistingSlaves)
                {
                    int index = 0;
                    foreach (ModuleConfig module in slave.moduleDevices)
                    {
                        int existingIndex = ListCopy.IndexOf(module.Guid);
                        // A module matches when it is among the candidates and sits at the scanned
                        // slot's position, where slot 1 is position 0, and its ident number equals
                        // the scanned one.
                        if (existingIndex >= 0 && index == scannerDeviceItem.iSlotnumber - 1)
                        {
                            DeviceScanAdditionalParameters identNrParam = scannerDeviceItem.AdditionalParams.Find(delegate(DeviceScanAdditionalParameters match) { return match.lParameterID == (long)SlaveModelInfo.ParamId.IdentNr; });
                            uint identNr = 0;
                            ConvertIEC.TryParseNumeric(identNrParam.stValue, out identNr);

                            if (identNr == module.module.identNr)
                            {
                                return module.guid;
                            }
                        }
                        index++;
                    }
                }
            }
            return Guid.Empty;
        }

        public bool GetParameterEquality(DeviceScanAdditionalParameters parameter, int nProjectHandle, Guid ConfigObjectGuid)
        {
            // The object is first loaded as a slave, and if that works the result comes from the
            // slave switch alone. Otherwise it is tried as a module, where only the ident number
            // is compared. Every other combination returns false.
            if (ConfigController.GetInstance() != null)
            {
                ConfigManager conf = ConfigController.GetInstance().ConfigManager;
                IDeviceManagerInfo info = conf.DeviceManager.CreateInfo(nProjectHandle, ConfigObjectGuid);
                SlaveConfig slave = conf.LoadSlaveConfig(info);
                if (slave != null)
                {
                    switch (parameter.lParameterID)
                    {
                        case (long)SlaveModelInfo.ParamId.StationName:
                            return String.Equals(slave.slaveCom.StationName, parameter.stValue);
                        case (long)SlaveModelInfo.ParamId.Mac:
                            byte[] mac = FormatUtil.ConvertMACAddressToArray(parameter.stValue, Consts.MacAddressLength);
                            // Text values are converted to their byte form before comparing, so
                            // different spellings of the same address compare as equal.
                            return ScanData.IsEqual(mac, slave.slaveCom.Mac);
                        case (long)SlaveModelInfo.ParamId.IP:
                            byte[] ip = ConverterHelper.ConvertStringToArray(parameter.stValue, Consts.IPAddressLength);
                            return ScanData.IsEqual(ip, slave.slaveCom.IPAddress);
                        case (long)SlaveModelInfo.ParamId.SubnetMask:
                            byte[] subMask = ConverterHelper.ConvertStringToArray(parameter.stValue, Consts.IPAddressLength);
                            return ScanData.IsEqual(subMask, slave.slaveCom.SubnetMask);
                        case (long)SlaveModelInfo.ParamId.IdentNr:
                            uint identNr = 0;
                            ConvertIEC.TryParseNumeric(parameter.stValue, out identNr);
                            return (identNr == slave.module.identNr);
                        default:
                            return false;
                    }
                }
                ModuleConfig module = conf.LoadModule(info);
                if (module != null)
                {
                    switch (parameter.lParameterID)
                    {
                        case (long)SlaveModelInfo.ParamId.IdentNr:
                            uint identNr = 0;
                            ConvertIEC.TryParseNumeric(parameter.stValue, out identNr);
                            return (identNr == module.module.identNr);
                       default:
                            break;
                    }
                }

            }
            return false;
        }

        internal ScanResult ScanResult
        {
            get { return scanResult; }
            set { scanResult = value; }
        }

        public List<ScannerDeviceItem> ReadResult(List<IScanConnector> connectors)
        {
            // Init has to run before CreateScannerItems, and the ScannedSlaves it produces are
            // read later by ScanDevicesToTree in the same order.
            ScanResult.Init(this, connectors);
            return ScanResult.CreateScannerItems();
        }

        public List<IScannedDevice> ScanDevicesToTree(List<IScannedDevice> scannedDevices)
        {
            // The input is flat: each device entry is followed by its module entries. Only devices
            // go into the returned list, and each module is attached to the device before it.
            // Module entries that come before any device are skipped.
            List<IScannedDevice> processedDevices = new List<IScannedDevice>();
            IScannedDevice scannedDevice = null;
            int scanIndex = 0;
            int index = 0;
            int slaveIndex = 0;
            PNScanInfo scanInfo = null;
            foreach (IScannedDevice sd in scannedDevices)
            {
                if (sd.DeviceType == DeviceExplorerModelInfo.PNIODeviceType)
                {
                    scannedDevice = sd;
                    // scanIndex counts device entries only, so the n-th device entry is paired
                    // with ScannedSlaves[n]. The two sequences must line up.
                    scanInfo = ScanResult.ScannedSlaves[scanIndex];
                    if (scanInfo.Devdesc != null)
                    {
                        List<IDeviceDescription> descriptions = new List<IDeviceDescription>();
                        descriptions.Add(scanInfo.Devdesc);
                        scannedDevice.AddMultiDevDesc(descriptions);
                        scannedDevice.DeviceID = scanInfo.Devdesc.DeviceIdentification.Id;
                        scannedDevice.DeviceTypeName = scanInfo.Devdesc.DeviceInfo.Name;
                        if (!string.IsNullOrEmpty(scanInfo.StationName))
                        {
                            scannedDevice.DeviceName = sd.BuildIecIdentifier(scanInfo.StationName);
                        }
                        else
                        {
                            scannedDevice.DeviceName = sd.BuildIecIdentifier(scanInfo.StationType);
                        }
                    }
                    else
                    {
                        scannedDevice.AddMultiDevDesc(new List<IDeviceDescription>());
                        // Without a description, the IDs are shown as eight-digit hex. For
                        // example, vendor 42 becomes "Vendor-ID: 0x0000002A". The entry is also
                        // flagged as an error.
                        scannedDevice.DeviceTypeName = string.Format("Vendor-ID: 0x{0:X8}, Product-ID: 0x{1:X8}", scannedDevice.VendorId, scannedDevice.ProductID);
                        scannedDevice.DeviceName = Strings.ErrorDevdescNotFound;
                        scannedDevice.DeviceError = true;
                    }

                    // A named device that matches an existing slave reuses that slave's position.
                    // Any other device is placed after the existing ones. For example, with 3
                    // existing slaves, two new unnamed devices get indices 3 and 4.
                    int existingIndex = GetSlaveIndex(scanInfo.StationName);
                    if (existingIndex >= 0 && !string.IsNullOrEmpty(scanInfo.StationName))
                    {
                        scannedDevice.Index = existingIndex;
                    }
                    else
                    {
                        scannedDevice.Index = ScanData.ExistingSlaves.Count + slaveIndex;
                        slaveIndex++;
                    }

                    processedDevices.Add(scannedDevice);
                    scanIndex++;
                    // Module numbering restarts at 0 for each device and is used both for the
                    // module's index and for its name suffix.
                    index = 0;
                }
                else if (sd.DeviceType == DeviceExplorerModelInfo.PNIOType && scannedDevice != null)
                {
                    scannedDevice.AddSubDevice(sd);
                    if (scanInfo.Devdesc != null)
                    {
                        // Module descriptions are looked up only when the parent device has one,
                        // using the hidden item reference parameter. When several are found, the
                        // first one is taken.
                        DeviceScanAdditionalParameters paramIdentNr = FindAdditionalParam(sd.AdditionalParams, (long)SlaveModelInfo.ParamId.ItemRef);
                        List<IDeviceDescription> devdescs = scanResult.FindMatchingDevdescs(paramIdentNr);
                        sd.AddMultiDevDesc(devdescs);
                        if (devdescs.Count > 0)
                        {
                            int pos = 0;
                            sd.DeviceID = devdescs[pos].DeviceIdentification.Id;
                            sd.DeviceTypeName = devdescs[pos].DeviceInfo.Name;
                            sd.DeviceType = DeviceExplorerModelInfo.PNIOType;
                        }
                    }
                    if (!string.IsNullOrEmpty(scanInfo.StationName))
                    {
                        // Module names are built from the parent's station name, or from its
                        // station type when unnamed, plus the position. For example, station "io1"
                        // gives "io1_0", "io1_1" and so on, passed through the IEC identifier
                        // builder.
                        sd.DeviceName = sd.BuildIecIdentifier(scanInfo.StationName + "_" + index);
                    }
                    else
                    {
                        sd.DeviceName = sd.BuildIecIdentifier(scanInfo.StationType + "_" + index);
                    }
                    sd.Index = index;
                    index++;
                }
            }
            return processedDevices;
        }

        private int GetSlaveIndex(string stationName)
        {
            // Returns -1 when no existing slave has this name. Because a null name can match a
            // slave with a null name, the caller also requires a non-empty name.
            return ScanData.ExistingSlaves.FindIndex(delegate(SlaveConfig match) { return match.slaveCom.StationName == stationName; });
        }

        public List<IDeviceDescription> FindMatchingDevdescs(int scanIndex, ScannerDeviceItem scannerItem)
        {
            // Reads the same ScanResult that ReadResult filled, so it is only meaningful after
            // ReadResult has run.
            return ScanResult.FindMatchingDevdescs(scanIndex, scannerItem);
        }

        #endregion
    }
}
