/*
 * Turns one device type of an FDT DTM catalog entry into a CANopen remote-device description and
 * writes it to a stream through a device description builder. CreateDtmCANopenDevice takes the EDS
 * file path out of the device type's FDT XML, reads identity numbers and numbered tool sections
 * from that EDS, and settles a device identification from the catalog identification XML or,
 * failing that, from the DTM's own data. It then builds the device with one child CANopen
 * connector, its required libraries and function block instances, CAN parameter sections, hidden
 * diagnosis parameters and SDO parameters from the tool sections. It also stores a pruned copy of
 * the DTM XML as a functional attribute, and returns the EDS folder or an empty string if any step
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Resources;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.CanEds;
using AccessType = PELTELOR.ElreVia.CanEds.AccessType;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3
    {
        /// <summary>
        /// nIndex picks the device type in info.DeviceTypes and is reused to choose the catalog
        /// identification and the one DtmDeviceTypes child kept in the stored XML. The outer catch
        /// swallows every exception and falls through to the empty-string return, so a caller only
        /// sees success as a non-empty folder path and cannot tell which step failed.
        /// </summary>
        public string CreateDtmCANopenDevice(System.IO.Stream stream, OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo info, int nIndex)
        {
            try
            {
                OEMFDTContainer.Runtime.DTMCatalogData.DeviceTypeInfo ci = info.DeviceTypes[nIndex];
                // The string, type and file namespaces are set on the fresh builder before any
                // reference is added below.
                IBuilder2 PluginBuilder = CreateBuilder();
                PluginBuilder.SetStringsNamespace(PREFIX_LOCAL);
                PluginBuilder.SetTypesNamespace(PREFIX_LOCAL_TYPES);
                PluginBuilder.SetFilesNamespace(PREFIX_LOCAL);

                String EdsFile = string.Empty;
                CanEdsFile CanFile = null;
                IBuilderDeviceIdentification DeviceIdentification = null;
                // Receives only tool sections that yield a valid AdditionalLibrary; a non-empty
                // list renames the CAN configuration FB instance and adds further required
                // libraries later.
                List<AdditionalLibrary> AdditionalLibs = new List<AdditionalLibrary>(1);
                // Receives every tool section found, whether or not it makes a valid library;
                // these sections later supply the send-before and send-after SDO lists and the SDO
                // timeout.
                List<IniSection> additionalSections = new List<IniSection>();

                string EdsDeviceVersion = string.Empty;
                string EdsVendorId = string.Empty;
                string EdsProductCode = string.Empty;
                string EdsProductRevision = string.Empty;
                // Each character invalid in a file name or a path is replaced by an underscore,
                // e.g. "A/B" becomes "A_B"; the cleaned name is used for messages, the display
                // name and the fallback ID.
                string DeviceName = ci.Name;
                foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
                {
                    DeviceName = DeviceName.Replace(invalidChar.ToString(), "_");
                }
                foreach (char invalidChar in System.IO.Path.GetInvalidPathChars())
                {
                    DeviceName = DeviceName.Replace(invalidChar.ToString(), "_");
                }

                // read AdditionalLibrary[] from EDs File
                try
                {
                    // The EDS is read twice: as a CanEdsFile for identity numbers and object data,
                    // and as a plain INI file for the tool sections.
                    IniFile edsFile = new IniFile();

                    // The EDS path is the first double-quoted value after the text
                    // deviceTypeInformation, e.g. deviceTypeInformation="dir\dev.eds" yields
                    // dir\dev.eds. The test is greater than 0, so no match, or a match at position
                    // 0, leaves EdsFile empty and CanFile null.
                    int Index = ci.FDTXml.IndexOf("deviceTypeInformation");
                    if (Index > 0)
                    {
                        UInt32 uiRevision;
                        // Index moves just past the first quote after the keyword, and Length is
                        // the distance to the next quote; with no closing quote Length is -1,
                        // Substring throws and the catch below handles it.
                        Index = Index + (ci.FDTXml.Substring(Index).IndexOf("\"") + 1);
                        int Length = ci.FDTXml.Substring(Index).IndexOf("\"");
                        EdsFile = ci.FDTXml.Substring(Index, Length);
                        CanFile = new CanEdsFile(EdsFile);
                        EdsDeviceVersion = CanFile.DeviceVersion;
                        // One UInt32 out variable serves revision, vendor and product number in
                        // turn, each converted to its decimal string before the next call.
                        CanFile.GetProductRevision(out uiRevision);
                        EdsProductRevision = uiRevision.ToString();
                        CanFile.GetVendorNumber(out uiRevision);
                        EdsVendorId = uiRevision.ToString();
                        CanFile.GetProductNumber(out uiRevision);
                        EdsProductCode = uiRevision.ToString();
                        
                        edsFile.Load(EdsFile);
                        IniSection iniSectionTools = null;
                        int ToolItems = 0;
                        // The items entry of the tools section gives how many sections tool1,
                        // tool2, ... to read, e.g. items=2 reads tool1 and tool2; a missing
                        // section or entry, or a non-numeric value, keeps the count at 0.
                        if ((iniSectionTools = edsFile.ReadSection("tools")) != null)
                        {
                            IniSectionEntry item = iniSectionTools.GetSectionEntry("items");
                            if (item != null)
                                int.TryParse(item.GetValue(), out ToolItems);
                        }
                        for (int i = 0; i < ToolItems; ++i)
                        {
                            // A listed toolN section that is absent is skipped without any
                            // message.
                            if ((iniSectionTools = edsFile.ReadSection("tool" + (i + 1).ToString())) != null)
                            {
                                additionalSections.Add(iniSectionTools);
                                AdditionalLibrary newLib = new AdditionalLibrary(iniSectionTools);
                                if (newLib.IsValid)
                                {
                                    AdditionalLibs.Add(newLib);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is reported only when the EDS path names an existing
                    // file; a missing or empty path is reported by the check just below instead,
                    // so it is not warned about twice.
                    if (File.Exists(EdsFile))
                    {
                        string loadMessage = "[" + DeviceName + "] " + ex.Message;
                        CANbusMessage loadCanMessage = new CANbusMessage(loadMessage, Severity.Warning);
                        SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, loadCanMessage);
                    }
                }

                // 1. check the EDS file from the FDTXml
                if (!File.Exists(EdsFile))
                {
                    string message = "[" + DeviceName + "] " + Strings.Error_MissingEds;
                    CANbusMessage canMessage = new CANbusMessage(message, Severity.Warning);
                    SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, canMessage);
                }

                // read device identification from DtmDeviceTypeIdentification
                bool SuccessfullyIdentified = false;
                // Attempted only when the catalog supplies identifications; any exception inside
                // is swallowed and leaves SuccessfullyIdentified false, so the fallback below
                // builds the identification.
                if (ci.CatalogDeviceIdentifications != null)
                {
                    try
                    {
                        int iIndex = nIndex;
                        // A single identification entry serves every device type; with several,
                        // the entry at nIndex is taken.
                        if (ci.CatalogDeviceIdentifications.Length == 1)
                            iIndex = 0;
                        string SchemaPrefix = string.Empty;
                        string DeviceId = string.Empty;
                        XmlDocument doc = new XmlDocument();
                        // With no resolver the parser fetches no external resources while loading
                        // the identification XML.
                        doc.XmlResolver = null;
                        doc.LoadXml(ci.CatalogDeviceIdentifications[iIndex].FDTXML);
                        XmlNodeList nl = doc.GetElementsByTagName("FDT");
                        // If the FDT element declares a prefix for the DTM identification schema,
                        // attributes are looked up as prefix:name, e.g. "ns:value"; otherwise the
                        // plain attribute name is used.
                        SchemaPrefix = nl[0].GetPrefixOfNamespace("x-schema:DTMIdentSchema.xml");
                        if (SchemaPrefix != string.Empty)
                            SchemaPrefix += ":";

                        nl = doc.GetElementsByTagName("IdManufacturer");
                        // The manufacturer value starts the ID and the product code value is
                        // appended as text, e.g. "12" and "345" give "12345".
                        DeviceId = nl[0].Attributes[SchemaPrefix + "value"].Value;

                        nl = doc.GetElementsByTagName("IdValue");
                        foreach (XmlNode nlNode in nl)
                        {
                            XmlAttribute ProtSpecName = nlNode.Attributes[SchemaPrefix + "protocolSpecificName"];
                            if (ProtSpecName != null)
                            {
                                if (ProtSpecName.Value.ToUpperInvariant() == "PRODUCT CODE")
                                {
                                    DeviceId += nlNode.Attributes[SchemaPrefix + "value"].Value;
                                    // check if the identification is numeric
                                    Convert.ToUInt64(DeviceId);
                                    // Reached only if Convert.ToUInt64 accepted the joined ID; a
                                    // non-numeric or overflowing ID throws before this line and
                                    // ends the whole identification block.
                                    SuccessfullyIdentified = true;
                                }
                                else if (EdsDeviceVersion == string.Empty && ProtSpecName.Value.ToUpperInvariant() == "REVISION NUMBER")
                                {
                                    // The catalog revision number is taken only while the EDS has
                                    // supplied no device version.
                                    XmlAttribute attrValue = nlNode.Attributes[SchemaPrefix + "value"];
                                    if (attrValue != null)
                                        EdsDeviceVersion = "Revision=" + attrValue.Value;
                                }
                            }
                        }
                        // Version text priority: EDS DeviceVersion, then "Revision=<value>", then
                        // the catalog software and hardware revisions, e.g. "SoftwareVersion=1.0
                        // HardwareVersion=2".
                        if (EdsDeviceVersion == string.Empty)
                            EdsDeviceVersion = "SoftwareVersion=" + ci.CatalogDeviceIdentifications[iIndex].SoftwareRevision.Value +
                            " HardwareVersion=" + ci.CatalogDeviceIdentifications[iIndex].HardwareRevision.Value;

                        // Also runs when no PRODUCT CODE entry exists; then SuccessfullyIdentified
                        // stays false and the fallback replaces this identification.
                        DeviceIdentification = PluginBuilder.CreateDeviceIdentification(CANConstants.REMOTE_DEVICE,
                        CANConstants.REMOTE_DEVICE + "-" + DeviceId, EdsDeviceVersion);
                    }
                    catch { }
                }

                // fall back to the DTM information
                if (!SuccessfullyIdentified)
                {
                    // The DTM version fills the version text only if still empty; the ID uses the
                    // catalog ID, or the device name when that ID is empty.
                    if (EdsDeviceVersion == string.Empty)
                        EdsDeviceVersion = info.Version;
                    if (ci.ID == string.Empty)
                    {
                        string Id2 = DeviceName;
                        // Text from " (" onward is cut when it starts after position 1, e.g.
                        // "Drive X (rev 2)" gives "Drive X"; a " (" at position 0 or 1 leaves the
                        // name whole.
                        int signPos = Id2.IndexOf(" (");
                        if (signPos > 1)
                            Id2 = Id2.Substring(0, signPos);
                        Id2 = CANConstants.REMOTE_DEVICE + "-" + Id2;
                        DeviceIdentification = PluginBuilder.CreateDeviceIdentification(CANConstants.REMOTE_DEVICE, Id2, EdsDeviceVersion);
                    }
                    else
                        DeviceIdentification = PluginBuilder.CreateDeviceIdentification(CANConstants.REMOTE_DEVICE, CANConstants.REMOTE_DEVICE + "-" + ci.ID, EdsDeviceVersion);
                }

                // Display strings are registered for English only.
                IBuilderStringRef DeviceName_SR = PluginBuilder.AddStringRef(LANG_EN, "devicename", DeviceName);
                string typedevicedescription = "CANopen device imported from DTM: " + info.Name;

                IBuilderStringRef DeviceDescription_SR = PluginBuilder.AddStringRef(LANG_EN, "typedevicedescription", typedevicedescription);

                IBuilderStringRef DeviceVendor_SR = PluginBuilder.AddStringRef(LANG_EN, "vendor", info.Vendor.Name);
                IBuilderFileRef DeviceIcon_FR = null;
                // Icon and image references stay null when the catalog gives an empty string and
                // are passed to CreateDeviceInfo as they are; the image is the bitmap for the
                // operational device state.
                if (ci.DeviceIcon != string.Empty)
                    DeviceIcon_FR = PluginBuilder.AddFileRef(LANG_EN, "local", "DeviceIcon", ci.DeviceIcon);

                IBuilderFileRef DeviceImage_FR = null;
                if (ci.DeviceBitmaps[OEMFDTContainer.Runtime.DTMDeviceState.DTMDeviceOperational] != string.Empty)
                    DeviceImage_FR = PluginBuilder.AddFileRef(LANG_EN, "local", "DeviceImage",
                    ci.DeviceBitmaps[OEMFDTContainer.Runtime.DTMDeviceState.DTMDeviceOperational]);

                IBuilderFileRef EDSFile_FR = null;
                if (CanFile != null)
                    EDSFile_FR = PluginBuilder.AddFileRef(LANG_EN, "local", "EDSFile", CanFile.GetFileName());

                IBuilderDeviceInfo DeviceInformation = PluginBuilder.CreateDeviceInfo(DeviceName_SR, DeviceDescription_SR, DeviceVendor_SR, string.Empty, DeviceImage_FR, DeviceIcon_FR);
                // The device gets one slot adapter, and the child CANopen connector below is bound
                // to it.
                IBuilderDevice2 CANopen_Device = PluginBuilder.CreateDevice2(false, DeviceIdentification, DeviceInformation);

                IBuilderSlotAdapter slotAdapter = CANopen_Device.CreateSlotAdapter(1, false);
                if (EDSFile_FR != null)
                    DeviceInformation.AddFileRef(CANConstants.FILEKEY_COMMON_EDS, EDSFile_FR);

                // add a connector to the device which identifies the type of communication
                IBuilderConnector3 connector = (IBuilderConnector3)CANopen_Device.AddConnector(CANConstants.REMOTE_DEVICE, "Common.CANopen", slotAdapter);
                // Child connector ID 1 is fixed here; parent connectors for hardware DTMs are
                // numbered from 2 onward further down.
                connector.SetConnectorRole(ConnectorRole.Child);
                connector.SetExplicit(false);
                connector.SetHostPath(-1);
                connector.SetConnectorId(1);
                IBuilderStringRef inter_name = PluginBuilder.AddStringRef(LANG_EN, "interfaceName", "CANopen");
                connector.SetInterfaceName(inter_name);

                // add the name of the parent FB
                string parentRemDev = CANConstants.REMOTEDEVICE_FB_BASENAME;
                // With any valid additional library, the CAN configuration FB instance takes the
                // base name plus "_RemoteDevice", leaving the plain base name to additional
                // library FBs that give no instance name.
                if (AdditionalLibs.Count > 0)
                {
                    parentRemDev = CANConstants.REMOTEDEVICE_FB_BASENAME + "_RemoteDevice";
                }

                // check dependencies to the libraries
                // define extended driver info with required lib
                IBuilderExtendedDriverInfo3 edi = (IBuilderExtendedDriverInfo3)connector.SetExtendedDriverInfo(false);
                // The CAN configuration library and its FB instance with the constant init method
                // are always added first; additional libraries follow in tool-section order.
                IBuilderLib library = edi.AddRequiredLib(CANConstants.REQUIREDLIB_CANCONFIG, CANConstants.REQUIREDLIB_VENDOR_3S, CANConstants.REQUIREDLIB_CANCONFIG_VERSION,
                    CANConstants.REQUIREDLIB_CANCONFIG, CANConstants.REQUIREDLIB_CANCONFIG);
                IBuilderFB funcblck = library.AddFBInstance(CANConstants.REMOTEDEVICE_FB_NAME, parentRemDev);
                funcblck.SetInitialize(CANConstants.REMOTEDEVICE_FB_INITIALIZE_METHOD);

                foreach (AdditionalLibrary AddLib in AdditionalLibs)
                {
                    // An empty placeholder selects the AddRequiredLib overload without the
                    // placeholder argument.
                    if (AddLib.LibPlaceholder == string.Empty)
                        library = edi.AddRequiredLib(AddLib.LibName, AddLib.LibVendor, AddLib.LibVersion, AddLib.LibIdentifier);
                    else
                        library = edi.AddRequiredLib(AddLib.LibName, AddLib.LibVendor, AddLib.LibVersion, AddLib.LibIdentifier, AddLib.LibPlaceholder);

                    if (AddLib.FbInstanceName == string.Empty)
                        funcblck = library.AddFBInstance(AddLib.FbName, CANConstants.REMOTEDEVICE_FB_BASENAME);
                    else
                        funcblck = library.AddFBInstance(AddLib.FbName, AddLib.FbInstanceName);

                    // An FB instance from an additional library gets an initialize method only
                    // when its tool section names one.
                    if (AddLib.FbInitMethod != string.Empty)
                        funcblck.SetInitialize(AddLib.FbInitMethod);
                }

                // Called after the libraries are set and before any parameter section or parameter
                // is created.
                CreateCANopenTypes(PluginBuilder);

                IBuilderParameterSection conn = connector;

                // create a parameter section for the CAN-Parameters
                IBuilderParameterSection DeviceAddressParam = conn.AddParameterSection(PluginBuilder.AddStringRef(LANG_EN, "CANParameter", "CAN-Parameter"));
                // The node address is parameter 1, typed by the node ID range type with default 1;
                // it is downloaded, editable offline and not functional.
                IBuilderStringRef str_param = PluginBuilder.AddStringRef(LANG_EN, "DeviceAddress", "DeviceAddress");
                IBuilderValueType param_type = PluginBuilder.CreateValueType(CANConstants.CAN_RANGETYPE_NODEID);
                param_type.SetDefaultValue((1).ToString());
                IBuilderParameter2 param = (IBuilderParameter2)DeviceAddressParam.AddParameter(1, CANConstants.CAN_RANGETYPE_NODEID, str_param, param_type);
                param.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                param.SetAttributeDownload(true);
                param.SetAttributeFunctional(false); //  avoid writing the parameter at each time of a new transitional state
                param.SetDescription(str_param);

                // General Option Bits
                str_param = PluginBuilder.AddStringRef(LANG_EN, "GeneralOptions", "General Options");
                // All five option flags start FALSE in one FLAGS_Options value; the parameter ID
                // is CAN_DEVICE_GENERALOPTIONS and online access is read-only.
                IBuilderValueType par_type = PluginBuilder.CreateValueType("localTypes:FLAGS_Options");
                par_type.AddElementValue("FLAG_DCF_Write", "FALSE");
                par_type.AddElementValue("FLAG_CreateAllSDOs", "FALSE");
                par_type.AddElementValue("FLAG_Optional", "FALSE");
                par_type.AddElementValue("FLAG_NotInitialize", "FALSE");
                par_type.AddElementValue("FLAG_ResetNode", "FALSE");
                param = (IBuilderParameter2)DeviceAddressParam.AddParameter((int)CANConstants.CAN_DEVICE_GENERALOPTIONS, "localTypes:FLAGS_Options", str_param, par_type);
                param.SetAttributeOnlineAccess(AccessRight.ReadOnly);

                // create a parameter section for Supported Functions
                if (CanFile != null && (CanFile.SupportedFunctions & CANOpen_SupportedModes.MultipleSDOChannels) == CANOpen_SupportedModes.MultipleSDOChannels)
                {
                    // Created only when the EDS flags MultipleSDOChannels; its single bitfield
                    // element starts FALSE, is read-only online and offline, and is not
                    // downloaded.
                    IBuilderParameterSection SupportedFunctionsParam = conn.AddParameterSection(PluginBuilder.AddStringRef(LANG_EN, "SupportedFunctions", "Supported Functions"));
                    str_param = PluginBuilder.AddStringRef(LANG_EN, "SupportedFunctions", "Supported Functions");
                    param_type = PluginBuilder.CreateValueType(CANConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS);
                    param_type.AddElementValue(CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS, "FALSE");
                    param = (IBuilderParameter2)SupportedFunctionsParam.AddParameter(0,
                        CANConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS, str_param, param_type);
                    param.SetAttributeOfflineAccess(AccessRight.ReadOnly);
                    param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    param.SetAttributeDownload(false);
                    param.SetAttributeFunctional(false);
                    param.SetDescription(str_param);
                }

                // create hidden parameters to verify if EDS-File corresponds to the slave
                // Vendor ID
                UInt32 res_uint32 = 0;
                // The vendor ID default is written as uppercase IEC hex, e.g. 305 gives "16#131";
                // text that does not parse as UInt32 adds no parameter.
                if ((EdsVendorId != string.Empty) && UInt32.TryParse(EdsVendorId, out res_uint32))
                {
                    str_param = PluginBuilder.AddStringRef(LANG_EN, "Vendor_id", "Vendor ID");
                    param_type = PluginBuilder.CreateValueType("std:DWORD");
                    param_type.SetDefaultValue("16#" + Convert.ToString(res_uint32, 16).ToUpperInvariant());
                    param = (IBuilderParameter2)DeviceAddressParam.AddParameter((int)CANConstants.CAN_DEVICE_CHECKVENDORDID, "std:DWORD", str_param, param_type);
                    param.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    param.SetAttributeDownload(true);
                    param.SetDescription(str_param);
                }
                // Product code and revision keep their decimal text, are skipped when empty or
                // "0", and unlike the vendor ID are not downloaded.
                if ((EdsProductCode != string.Empty) && (EdsProductCode != "0"))
                {
                    str_param = PluginBuilder.AddStringRef(LANG_EN, "Product_code", "Product Code");
                    param_type = PluginBuilder.CreateValueType("std:DWORD");
                    param_type.SetDefaultValue(EdsProductCode);
                    param = (IBuilderParameter2)DeviceAddressParam.AddParameter((int)CANConstants.CAN_DEVICE_CHECKPRODUCTNUMBER, "std:DWORD", str_param, param_type);
                    param.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    param.SetAttributeDownload(false);
                    param.SetDescription(str_param);
                }
                if ((EdsProductRevision != string.Empty) && (EdsProductRevision != "0"))
                {
                    str_param = PluginBuilder.AddStringRef(LANG_EN, "Product_revision", "Product Revision");
                    param_type = PluginBuilder.CreateValueType("std:DWORD");
                    param_type.SetDefaultValue(EdsProductRevision);
                    param = (IBuilderParameter2)DeviceAddressParam.AddParameter((int)CANConstants.CAN_DEVICE_CHECKREVISIONNUMBER, "std:DWORD", str_param, param_type);
                    param.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                    param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    param.SetAttributeDownload(false);
                    param.SetDescription(str_param);
                }

                // create 5 hidden parameters used for reserved for SDOStruct usages
                str_param = null;
                // IDs 6 to 10 get names DummyParameter1 to DummyParameter5, e.g. i = 6 gives
                // DummyParameter1; each sits on the connector itself with default 0, is downloaded
                // and has no access online or offline.
                for (int i = 6; i <= 10; ++i)
                {
                    string strParameterName = "DummyParameter" + Convert.ToString(i - 5);
                    str_param = PluginBuilder.AddStringRef(null, strParameterName, strParameterName);
                    param_type = PluginBuilder.CreateValueType("std:DWORD");
                    param_type.SetDefaultValue((0).ToString());
                    param = (IBuilderParameter2)conn.AddParameter(i, "std:DWORD", str_param, param_type);
                    param.SetAttributeDownload(true);
                    param.SetAttributeOnlineAccess(AccessRight.NoAccess);
                    param.SetAttributeOfflineAccess(AccessRight.NoAccess);
                }

                // The diagnosis string sits directly on the connector with ID 0x50100, read-only
                // online and hidden offline; its acknowledge flag uses 0x50101 inside the CAN
                // parameter section.
                IBuilderStringRef str_diagstring = PluginBuilder.AddStringRef(null, "DiagString", "Diag String");
                IBuilderValueType diag_string_type = PluginBuilder.CreateValueType("std:STRING(255)");
                diag_string_type.SetDefaultValue("");
                IBuilderParameter2 diag_string_param = (IBuilderParameter2)conn.AddParameter(0x50100,
                                                                "std:STRING(255)", str_diagstring, diag_string_type);
                // hide it
                diag_string_param.SetAttributeOfflineAccess(AccessRight.NoAccess);
                diag_string_param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                diag_string_param.SetAttributeDownload(true);
                diag_string_param.SetAttributeFunctional(false); // otherwise this param is checked for copying new values
                diag_string_param.AddCustomType("");             // not in device dialog
                diag_string_param.SetAttributeDiag(DiagType.PLCBaseDemandDialog);
                diag_string_param.SetDescription(str_diagstring);

                IBuilderStringRef str_diagack = PluginBuilder.AddStringRef(null, "DiagAck", "Diag Acknowledge");
                IBuilderValueType diag_ack_type = PluginBuilder.CreateValueType("std:BOOL");
                diag_ack_type.SetDefaultValue("FALSE");
                IBuilderParameter2 diag_ack_param = (IBuilderParameter2)DeviceAddressParam.AddParameter(0x50101,
                                                                "std:BOOL", str_diagack, diag_ack_type);
                // hide it
                diag_ack_param.SetAttributeOfflineAccess(AccessRight.NoAccess);
                // Unlike the diagnosis string, the acknowledge flag has no online access either
                // and uses the echo diag type.
                diag_ack_param.SetAttributeOnlineAccess(AccessRight.NoAccess);
                diag_ack_param.SetAttributeDownload(true);
                diag_ack_param.SetAttributeFunctional(false); // otherwise this param is checked for copying new values
                diag_ack_param.AddCustomType("");             // not in device dialog
                diag_ack_param.SetAttributeDiag(DiagType.PLCBaseEcho);
                diag_ack_param.SetDescription(str_diagack);

                // Create SDOs
                IBuilderParameterSection SdoParameterSec = conn.AddParameterSection(PluginBuilder.AddStringRef(null, "SDOs", "SDOs"));

                // SDO requests from all tool sections are gathered first, send-before and
                // send-after kept apart, and become parameters only after this loop.
                List<string> strSendBeforeList = new List<string>();
                List<string> strSendAfterList = new List<string>();
                int iSendBeforeCount = 0;
                int iSendAfterCount = 0;
                string EntryType = string.Empty;
                bool bSdoTimeoutAdded = false;

                foreach (IniSection section in additionalSections)
                {
                    string entryName = "sendbefore";
                    IniSectionEntry value = section.GetSectionEntry(entryName);
                    if (value != null)
                    {
                        int.TryParse(value.GetValue(), out iSendBeforeCount);
                    }
                    if (iSendBeforeCount > 0)
                    {
                        // A count of N reads sendbeforeconfig1 to sendbeforeconfigN, e.g.
                        // sendbefore=2 reads sendbeforeconfig1 and sendbeforeconfig2; a missing
                        // numbered entry is skipped.
                        for (int iIndex = 1; iIndex <= iSendBeforeCount; ++iIndex)
                        {
                            entryName = "sendbeforeconfig" + iIndex.ToString();
                            value = section.GetSectionEntry(entryName);
                            if (value != null)
                            {
                                string strValue = value.GetValue();
                                strSendBeforeList.Add(strValue);
                            }
                        }
                    }
                    entryName = "sendafter";
                    value = section.GetSectionEntry(entryName);
                    if (value != null)
                    {
                        int.TryParse(value.GetValue(), out iSendAfterCount);
                    }
                    if (iSendAfterCount > 0)
                    {
                        // Same scheme for sendafterconfig1 to sendafterconfigN, collected into the
                        // send-after list.
                        for (int iIndex = 1; iIndex <= iSendAfterCount; ++iIndex)
                        {
                            entryName = "sendafterconfig" + iIndex.ToString();
                            value = section.GetSectionEntry(entryName);
                            if (value != null)
                            {
                                string strValue = value.GetValue();
                                strSendAfterList.Add(strValue);
                            }
                        }
                    }
                    entryName = "sdotimeoutus";
                    value = section.GetSectionEntry(entryName);
                    if (value != null)
                    {
                        UInt32 res_uint = 0;
                        UInt32.TryParse(value.GetValue(), out res_uint);
                        // Only the first tool section with a positive timeout creates SDO
                        // parameter 17, with unit us; a later timeout, zero or non-numeric text
                        // adds nothing.
                        if ((SdoParameterSec != null) && (res_uint > 0) && !bSdoTimeoutAdded)
                        {
                            // SDO Timeout
                            bSdoTimeoutAdded = true;
                            EntryType = "std:UDINT";
                            param_type = PluginBuilder.CreateValueType(EntryType);
                            param_type.SetDefaultValue(res_uint.ToString());
                            IBuilderStringRef timeoutName = PluginBuilder.AddStringRef(null, "SDO_Timeout", "SDO Timeout");
                            IBuilderParameter2 timeoutParam = (IBuilderParameter2)SdoParameterSec.AddParameter(17, EntryType, timeoutName, param_type);
                            IBuilderStringRef timeoutUnit = PluginBuilder.AddStringRef(null, "unit_us", "us");
                            timeoutParam.SetUnit(timeoutUnit);
                            timeoutParam.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                            timeoutParam.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                        }
                    }
                }
                    // Runs only when at least one tool section was found; such sections are
                    // collected only after CanFile was built, so CanFile is set whenever this
                    // block runs.
                    if (SdoParameterSec != null && additionalSections.Count > 0)
                    {
                        int iParameterCount = 0;
                        // Phase 0 handles the send-before list and phase 1 the send-after list;
                        // both share iParameterCount, so parameter IDs continue from one list into
                        // the next.
                        for (int iPhase = 0; iPhase < 2; ++iPhase)
                        {
                            List<string> strSendList = null;
                            if (iPhase == 0)
                            {
                                strSendList = strSendBeforeList;
                            }
                            else
                            {
                                strSendList = strSendAfterList;
                            }
                            foreach (string strValue in strSendList)
                            {
                                int iSdoIndex = 0;
                                int iSdoSubIndex = 0;
                                // An entry like "1018sub2" becomes "1018,2" and is read as hex
                                // index 0x1018, subindex 2; text that does not split into exactly
                                // two parts leaves index and subindex 0.
                                if (strValue.Contains("sub"))
                                {
                                    char[] charSeparator = new char[] { ',' };
                                    string strIndexSubIndex = strValue.Replace("sub", ",");
                                    string[] pieces = strIndexSubIndex.Split(charSeparator);
                                    if (pieces.Length == 2)
                                    {
                                        int.TryParse(pieces[0], NumberStyles.AllowHexSpecifier, null, out iSdoIndex);
                                        int.TryParse(pieces[1], NumberStyles.AllowHexSpecifier, null, out iSdoSubIndex);
                                    }
                                }
                                else
                                {
                                    // Without "sub" the whole text is the hex index, e.g. "6000"
                                    // gives 0x6000.
                                    int.TryParse(strValue, NumberStyles.AllowHexSpecifier, null, out iSdoIndex);
                                    iSdoSubIndex = -1;  // sdo(01-ffeh) for entire object
                                }
                                // check SDOs exist in the EDS file
                                if (CanFile.HasObject(iSdoIndex, iSdoSubIndex))
                                {
                                    AccessType access = (AccessType)(int)CanFile.GetAccessType(iSdoIndex, iSdoSubIndex);
                                    if ((access != AccessType.Const) && (access != AccessType.Constant))
                                    {
                                        // The EDS value is lowercased and a 0x prefix becomes 16#,
                                        // e.g. "0x1F" gives "16#1f".
                                        string strDefaultValue = CanFile.GetValue(iSdoIndex, iSdoSubIndex).ToLowerInvariant();
                                        string strObjectName = CanFile.GetObjectName(iSdoIndex, iSdoSubIndex);
                                        if (strDefaultValue.Contains("0x"))
                                        {
                                            strDefaultValue = strDefaultValue.Replace("0x", "16#");
                                        }
                                        int DataType = CanFile.GetDataTypeIndex(iSdoIndex, iSdoSubIndex);
                                        int DataSize = 0;
                                        // Data type index to bit size: 1 gives 1, 2 and 5 give 8,
                                        // 3 and 6 give 16, 4, 7 and 8 give 32; any other index
                                        // leaves 0 and the entry adds no parameter.
                                        switch (DataType)
                                        {
                                            case 1: DataSize = 1; break;
                                            case 2: case 5: DataSize = 8; break;
                                            case 3: case 6: DataSize = 16; break;
                                            case 4: case 7: case 8: DataSize = 32; break;
                                        }
                                        if (DataSize > 0 && DataSize <= 32)
                                        {
                                            // define data type
                                            string strDataType = "localTypes:Struct_SDOParameters";
                                            // Each accepted SDO gets ID 0x20001000 plus the
                                            // running count, e.g. the third one gets 0x20001002.
                                            int iParameterId = 0x20001000 + iParameterCount;
                                            param_type = PluginBuilder.CreateValueType(strDataType);
                                            param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_INDEX, "16#" + iSdoIndex.ToString("x"));
                                            // A whole-object request (subindex -1) is written with
                                            // subindex 16#0.
                                            if (iSdoSubIndex == -1)
                                                param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_SUBINDEX, "16#0");
                                            else
                                                param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_SUBINDEX, "16#" + iSdoSubIndex.ToString("x"));
                                            // The shown name is the EDS object name; the key
                                            // AutomapSDO<n> counts from 1 across both phases.
                                            IBuilderStringRef str_param1 = PluginBuilder.AddStringRef(null, "AutomapSDO" + (iParameterCount + 1), strObjectName);
                                            if (DataType == 8)          // Float, different output as integer depending on the value
                                            {
                                                // On this path the struct value is "0" and the real
                                                // default goes to a separate REAL parameter 0x10000
                                                // above the struct ID, e.g. 0x20011002 for
                                                // 0x20001002, with a decimal comma turned into a
                                                // point, so "1,5" becomes "1.5".
                                                param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_VALUE, "0");
                                                IBuilderValueType param_type_2 = PluginBuilder.CreateValueType("std:REAL");
                                                strDefaultValue = strDefaultValue.Replace(',', '.');          // point as separator
                                                param_type_2.SetDefaultValue(strDefaultValue);
                                                SdoParameterSec.AddParameter(iParameterId + 0x00010000, "std:REAL", str_param1, param_type_2);
                                            }
                                            else
                                                param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_VALUE, strDefaultValue);
                                            param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_SIZE, DataSize.ToString());
                                            param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_ABORTIFERROR, "FALSE");
                                            param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_JUMPTOLINE, "FALSE");
                                            param_type.AddElementValue(CANConstants.CAN_PARAMETER_SDO_LINE, "16#0");
                                            param = (IBuilderParameter2)SdoParameterSec.AddParameter(iParameterId, strDataType, str_param1, param_type);
                                            param.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                                            // The custom type tag records which list the entry
                                            // came from.
                                            if (iPhase == 0)
                                                param.AddCustomType("SendBeforeConfig");
                                            else
                                                param.AddCustomType("SendAfterConfig");
                                            iParameterCount++;
                                        }
                                    }
                                }
                            }
                        }
                        // Number of Sdos
                        EntryType = "std:UINT";
                        // The SDO count parameter 0x20000000 holds how many SDO parameters were
                        // really added, skipped entries excluded; it is created even when that
                        // count is 0, as long as one tool section exists.
                        param_type = PluginBuilder.CreateValueType(EntryType);
                        param_type.SetDefaultValue(iParameterCount.ToString());
                        IBuilderStringRef str_param10 = PluginBuilder.AddStringRef(null, "NumberOfSDOParameters", "Number of SDO");
                        int sdoCountParameterId = 0x20000000;
                        IBuilderParameter2 param10 = (IBuilderParameter2)SdoParameterSec.AddParameter(sdoCountParameterId, EntryType, str_param10, param_type);
                        param10.SetAttributeOnlineAccess(AccessRight.ReadOnly);
                    }

                // define editor dialog pages
                connector.AddShowEditor("DtmMainEditorPage");
                connector.AddShowEditor("DtmEditorPage");
                connector.AddShowEditor("ParameterEditor");
                connector.AddShowEditor("IOMappingEditor");
                connector.AddShowEditor("DeviceInformation");
                connector.AddShowEditor("StatusPage");

                // Values come straight from the catalog data; the last two attributes are fixed
                // strings.
                CANopen_Device.AddFunctionalAttribute("dtmName", info.Name);
                CANopen_Device.AddFunctionalAttribute("dtmVersion", info.Version);
                CANopen_Device.AddFunctionalAttribute("dtmVendor", info.Vendor.Name);
                CANopen_Device.AddFunctionalAttribute("dtmType", ci.Type.Type);
                CANopen_Device.AddFunctionalAttribute("dtmProgID", info.ProgID);
                CANopen_Device.AddFunctionalAttribute("supportedFdtVersion", info.FDTVersion.ToString());
                CANopen_Device.AddFunctionalAttribute("ignoreDtmProcessChannels", "FALSE");
                CANopen_Device.AddFunctionalAttribute("dtmAllowRename", "TRUE");

                // Only hardware DTMs get parent connectors: one per supported protocol, each on
                // its own var adapter, with host path 1 and IDs counting up from 2.
                if (ci.DTMType == OEMFDTContainer.Runtime.DTMType.Hardware)
                {
                    int iConnectorIndex = 2;
                    foreach (OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo ProtInfo in ci.SupportedProtocols)
                    {
                        IBuilderVarAdapter varAdapter = CANopen_Device.CreateVarAdapter();
                        IBuilderConnector3 ParentCom = (IBuilderConnector3)CANopen_Device.AddConnector(DTM_PARENT_CONNECTOR_ID, "Common.DTM." + ProtInfo.ProtocolID, varAdapter);
                        ParentCom.SetConnectorRole(ConnectorRole.Parent);
                        ParentCom.SetExplicit(false);
                        ParentCom.SetConnectorId(iConnectorIndex++);
                        ParentCom.SetHostPath(1);
                    }
                }

                // The DTM's FDT XML is written raw inside FDT/DtmInfo under the DTM schema
                // namespaces, then parsed again so the other device types can be removed.
                StringWriter stwXmlWriter = new StringWriter();
                XmlTextWriter xtwXmlWriter = new XmlTextWriter(stwXmlWriter);
                xtwXmlWriter.Formatting = Formatting.Indented;

                xtwXmlWriter.WriteStartDocument();
                xtwXmlWriter.WriteStartElement("FDT");
                xtwXmlWriter.WriteAttributeString("xmlns", "x-schema:DTMInformationSchema.xml");
                xtwXmlWriter.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                xtwXmlWriter.WriteAttributeString("xmlns:fdtappid", "x-schema:FDTApplicationIdSchema.xml");
                xtwXmlWriter.WriteStartElement("DtmInfo");
                xtwXmlWriter.WriteRaw(info.FDTXml);
                xtwXmlWriter.WriteEndElement();
                xtwXmlWriter.WriteEndElement();
                xtwXmlWriter.WriteEndDocument();

                StringWriter stwFDTXmlWriter = new StringWriter();
                XmlTextWriter xtwFDTXmlWriter = new XmlTextWriter(stwFDTXmlWriter);
                xtwFDTXmlWriter.Formatting = Formatting.Indented;
                XmlDocument failDoc = new XmlDocument();
                failDoc.XmlResolver = null;
                failDoc.LoadXml(stwXmlWriter.ToString());
                XmlNodeList Nodes = failDoc.GetElementsByTagName("DtmDeviceTypes");
                // Pruning runs only when DtmDeviceTypes has more than one child; walking back from
                // the last child, each child not at position nIndex is removed, e.g. with three
                // children and nIndex 1, child 2 goes, child 1 stays, child 0 goes.
                if (Nodes != null && Nodes[0].ChildNodes.Count > 1)
                {
                    XmlNode firstNode = Nodes[0].LastChild;
                    for (int i = Nodes[0].ChildNodes.Count - 1; i > -1; --i)
                    {
                        if (i != nIndex && firstNode != null)
                        {
                            XmlNode u = firstNode.PreviousSibling;
                            Nodes[0].RemoveChild(firstNode);
                            firstNode = u;
                        }
                        else
                        {
                            firstNode = firstNode.PreviousSibling;
                        }
                    }
                }
                failDoc.WriteTo(xtwFDTXmlWriter);

                // The pruned XML is wrapped in a CDATA block and stored as the dtmDeviceTypeInfo
                // attribute.
                string sValue = "<![CDATA[" + stwFDTXmlWriter.ToString() + "]]>";
                CANopen_Device.AddFunctionalAttribute("dtmDeviceTypeInfo", sValue);

                // The stream is handed to the builder only here, so an exception in any earlier
                // step means this method writes nothing to it.
                PluginBuilder.BuildDeviceDescription(stream);

                // Returns the path up to its last backslash, e.g. "dir\dev.eds" gives "dir"; a
                // path with no backslash makes Substring throw and the outer catch returns an
                // empty string.
                if(!EdsFile.Equals(String.Empty))
                    return EdsFile.Substring(0, EdsFile.LastIndexOf("\\"));
            }
            catch { }
            return String.Empty;
        }
    }
}
