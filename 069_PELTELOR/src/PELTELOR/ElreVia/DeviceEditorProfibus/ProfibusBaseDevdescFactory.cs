/*
 * Turns a DTM catalog entry for a PROFIBUS DP slave into a device description, and keeps the
 * station address consistent between the DTM parameter XML and the device object.
 * AddDtmToDeviceRepository drives the main path. CreateProfibusDevice finds or extracts the
 * device's GSD text, imports it and builds the description into a memory stream through a builder
 * component; that stream is then imported into the device repository and optionally copied to a
 * .devdesc.xml file. During the build, the GSD import stores a UserPrmDataFactory in an instance
 * field that the module and slave-parameter helpers read later in the same build. The other public
 * members answer protocol-support queries and read, check or rewrite the MasterSlaveBus busAddress
 * attribute and the StationAddress parameter, and most failures come back as an empty string, null
 * or false rather than an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

using PELTELOR.ElreVia.FdtCommunicationManager;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    /// <summary>
    /// Factory to create the device description for a device integrated by a communication-FDT-FrameApplication
    /// </summary>
    public class ProfibusBaseDevdescFactory
    {
        /// <summary>
        /// Class id handed to ComponentManager.CreateInstance by CreateBuilder; if the instance
        /// created for it does not implement IBuilder2, CreateBuilder returns null.
        /// </summary>
        private static readonly Guid GUID_DEVICEDESCRIPTIONBUILDER = new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}");

        /// <summary>
        /// For Profibus: A special Profibus bus address parameter should be created
        /// The standard bus address mechanism is not used because it creates the address parameter in the wrong hosting parameterset.
        /// </summary>
        public bool UsesStandardFdtBusAddressMechanism
        {
            // Constant answer, because this factory adds its own StationAddress parameter to the
            // DP slave frame connector, either in CreateProfibusSlaveParameters or in
            // CreateDeviceAddressParameter.
            get { return false; }
        }
        /// <summary>
        /// For Profibus: A special Profibus bus address parameter should be created and removed whenever the bus address changes.
        /// </summary>
        public bool ProvidesOwnBusAddressParameter
        {
            // The parameter this answer refers to is the StationAddress parameter that
            // SetBusAddressToDeviceObject writes and GetCurrentBusAddressFromDeviceObject reads.
            get { return true; }
        }
        /// <summary>
        /// The name of the bus specific address, which is not defined by the FDT/FF specification.
        /// For Profibus it is called "Station address".
        /// </summary>
        public string BusSpecificAddressName
        {
            get
            {
                // Localized display text taken from the resource class; nothing is computed here.
                return PELTELOR.ElreVia.DeviceEditorProfibus.Strings.BusAddressString_Profibus;
            }
        }
        /// <summary>
        /// Validates the station address passed. Any value that fits into a byte is valid.
        /// </summary>
        /// <param name="stBusAddress">Station address</param>
        /// <returns>true if the station address is valid. false otherwise</returns>
        public bool ValidateBusAddress(string stBusAddress)
        {
            // Only whether the conversion succeeds matters, and the converted byte is discarded.
            // "12" returns true; "256" and "-1" throw OverflowException and "abc" throws
            // FormatException, so each falls through to false. A null string converts to 0 without
            // throwing, so it counts as valid.
            try
            {
                //It is the DTMs responsibility to check the range
                System.Convert.ToByte(stBusAddress);
                return true;
            }
            catch {}

            return false;
        }
        /// <summary>
        /// The bus address was changed in the DTM, some post processing has to be done as well now.
        /// Interface function
        /// </summary>
        /// <param name="paramSet">The device object's ParameterSet containing the parameter to be changed</param>
        /// <param name="stBusAddress">the new bus address</param>
        public void SetBusAddressToDeviceObject(IParameterSet2 paramSet, string stBusAddress)
        {
            // Does nothing when there is no parameter set or the set lacks StationAddress. The
            // string is assigned unchanged with no range check, so checking the range is left to
            // whoever produced the value.
            if (paramSet != null && paramSet.Contains(SlaveParams.StationAddress.Id))
            {
                IParameter stationAddress = paramSet.GetParameter(SlaveParams.StationAddress.Id);
                stationAddress.Value = stBusAddress;
            }
        }

        /// <summary>
        /// Get the current value for the bus address as seen by the device object.
        /// </summary>
        /// <param name="nProjectHandle">The project handle</param>
        /// <param name="objectGuid">The guid of that object</param>
        /// <returns>The current bus address</returns>
        public string GetCurrentBusAddressFromDeviceObject(int nProjectHandle, Guid objectGuid)
        {
            //determine the bus address currently from the device object - not from the DTM
            try
            {
                // Opens the object for reading only. A missing object, an object that is not a
                // device, a search that finds no fitting connector, or any exception along the way
                // all end in the empty string returned at the end of the method.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                if (mo != null && mo.Object is IDeviceObject)
                {
                    IDeviceObject devObject = (IDeviceObject)mo.Object;

                    //Find the corresponding connector and the parameter
                    foreach (IConnector c in devObject.Connectors)
                    {
                        // Only connectors whose ModuleType equals 33 are searched. The first of
                        // them whose host parameter set holds a non-null StationAddress parameter
                        // decides the result, and later connectors are never looked at.
                        if (c.ModuleType == 33)
                        {
                            if (c.HostParameterSet != null)
                            {
                                if (c.HostParameterSet.Contains(SlaveParams.StationAddress.Id))
                                {
                                    IParameter sa = c.HostParameterSet.GetParameter(SlaveParams.StationAddress.Id);
                                    if (sa != null)
                                    {
                                        // For a device object whose init status is not yet set, a
                                        // free node id is looked up through a newly built
                                        // ProfibusUtil and GsdFileBuffer. A nonzero result
                                        // replaces the stored address; 0 means no replacement, and
                                        // the stored value is returned. If no IDeviceManager
                                        // system instance is registered, this lookup is skipped
                                        // completely.
                                        if (!DeviceInitStatus.CheckInitialized(mo))
                                        {
                                            //This is an "older" topology so check unused stationaddress first
                                            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName))
                                            {
                                                IDeviceManager deviceManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;
                                                ProfibusUtil profUtil = new ProfibusUtil(deviceManager, new GsdFileBuffer());
                                                byte nextAddress = profUtil.GetUnusedNodeId(devObject);
                                                if (nextAddress != 0)
                                                {
                                                    return nextAddress.ToString(); //One of the other devices uses this station address: Use next unused value
                                                }
                                            }
                                        }
                                        // The parameter's current string value is returned
                                        // unchanged. This is the path for initialized devices, and
                                        // for uninitialized ones when no free id was found.
                                        return sa.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return String.Empty; //return default = not set.
        }

        /// <summary>
        /// Parse the XML for bus address via XPath
        /// This function is called for every new device object that is created by the user.
        /// well, actually it is only called for DTMs that implement the FDT network extension (BusIdentDataElement element in the DTM Information File)
        /// </summary>
        /// <param name="dtmParameterXml">The XML from the DTM</param>
        /// <returns>The value from the parameter exported by a DTM as bus addres</returns>
        public string ParseBusAddressFromParameterXml(XmlDocument dtmParameterXml)
        {
            if (dtmParameterXml != null)
            {
                try
                {
                    // Exactly one MasterSlaveBus element must exist in the document, at any depth.
                    // Zero or several matches, or a match without a busAddress attribute, give the
                    // empty result. The match is on the element's name as written, prefix
                    // included.
                    XmlNodeList nodes = dtmParameterXml.GetElementsByTagName("MasterSlaveBus");
                    if (nodes != null && nodes.Count == 1)
                    {
                        XmlAttribute busAddressAttribute = nodes[0].Attributes["busAddress"];
                        if (busAddressAttribute != null)
                        {
                            return busAddressAttribute.Value;
                        }
                    }
                }
                catch { }
            }

            return string.Empty;
        }
        /// <summary>
        /// Add the DTM to the device repository with the specified path name
        /// </summary>
        /// <param name="info">parameter as expected as detzcribed in the interface comment</param>
        /// <param name="nIndex">Index into the OEMFDTContainer.Runtime.DTMCatalogData.DeviceTypeInfo[] currently create instance works only with the DTMInfo, the DeviceTypeInfo[] as parsed from the catalog provides now missing iformation</param>
        /// <param name="stPath">Targetpath as currently detected by the calling factory. The files are stored there in addition to the device repository.</param>
        /// <returns>The device identifiyer in case somebody wants to know, null otherwise</returns>
        public IDeviceIdentification AddDtmToDeviceRepository(object info, int nIndex, string stPath)
        {
            // Returns null when info is not a DTMInfo, or when an exception happens before
            // ImportDevice assigns devId. An exception after the import, during the file copy,
            // still returns the identification already obtained, and an error message is logged.
            IDeviceIdentification devId = null;
            OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo dtmInfo = null;

            if (info is OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo)
            {
                MemoryStream stream = new MemoryStream();

                dtmInfo = info as OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo;
                try
                {
                    // CreateProfibusDevice fills the stream and returns the directory of the GSD
                    // file it used. It returns an empty string when no GSD file was found or the
                    // build failed. That directory is then handed to ImportDevice as its third
                    // argument.
                    string stPathGsd = CreateProfibusDevice(stream, dtmInfo, nIndex, stPath);
                    // Building writes into the stream and moves its position to the end, so it is
                    // rewound so that ImportDevice reads the description from the start.
                    stream.Position = 0;
                    // The description is imported into the first source listed by the repository.
                    devId = DeviceRepository.ImportDevice(stream, DeviceRepository.Sources[0], stPathGsd); //Add new DTM to Profibus internal memory only 
                    // The extra copy is written only when a target path is given and the directory
                    // already exists; the directory is never created here.
                    if (stPath != null)
                    {
                        if (Directory.Exists(stPath))
                        {
                            stream.Position = 0;
                            // Forward and back slashes in the device type name become dots, so the
                            // name cannot add subdirectories. Example: ProgID "X.Dtm", name "A/B"
                            // and index 0 give "X.Dtm_Profibus_A.B_0.devdesc.xml" inside stPath.
                            // FileMode.Create overwrites an existing file of that name.
                            string stFilename = dtmInfo.DeviceTypes[nIndex].Name.Replace("/", ".");
                            stFilename = stFilename.Replace("\\", ".");
                            FileStream file = new FileStream(stPath + "\\" + dtmInfo.ProgID + "_Profibus_" + stFilename + "_" + nIndex.ToString() + ".devdesc.xml", FileMode.Create, FileAccess.ReadWrite);
                            // MemoryStream.WriteTo copies the whole buffer no matter where
                            // Position stands.
                            stream.WriteTo(file);
                            file.Close();
                            stream.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the import or the copy becomes an error message in the
                    // PROFIBUS message category, with the exception text appended. Nothing is
                    // rethrown.
                    SystemInstances.MessageStorage.AddMessage(ProfibusMessageCategory.Instance, 
                        new ProfibusMessage(Strings.Error_AddingDeviceToRepository + " (Exception: " + e.Message + ")", Severity.Error));
                }
            }

            return devId;
        }

        /// <summary>
        /// Modify the device parameters before they transferred to the DeviceObject
        /// interface function 
        /// </summary>
        /// <param name="xml">The device parameters created by ValueType.ExportXML</param>
        /// <param name="nProjectHandle">The project handle</param>
        /// <param name="ObjectGuid">The guid of that object</param>
        /// <param name="xmlProcessChannels">XML with the process channel items of the currently selected device</param>
        /// <returns>true: Successfully processed, false: do not external DTM parameter at all.</returns>
        public bool CreateDeviceParameters(XmlDocument xml, int nProjectHandle, Guid ObjectGuid, List<XmlDocument> xmlProcessChannels)
        {
            // The XML and process channels are left untouched, and true is returned
            // unconditionally.
            return true;
        }

        /// <summary>
        /// Check if we have a compatible protocol version supported
        /// </summary>
        /// <param name="info">The device info of the dtm. At the moment a array of OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo. Other than that the interface is not clearly defined</param>
        /// <returns>If yes then a FdtProtocolSupport.Supported value is returned otherwise a FdtProtocolSupport.NotSupported value</returns>
        public FdtProtocolSupport CheckRequiredProtocols(object info)
        {
            // Any argument that is not an array of ProtocolInfo makes the as-cast yield null, and
            // the method ends with NotSupported.
            OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo[] adevProps = info as OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo[];

            if (adevProps != null)
            {
                foreach (OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo pi in adevProps)
                {

                    // Protocol ids are compared case-insensitively as strings against the string
                    // form of the DPV1 and DPV0 ids, and the first match decides. A one-element
                    // array gives Supported; a longer array gives MaybeSupported. Example: [DPV1]
                    // is Supported, [another protocol, DPV0] is MaybeSupported, and [another
                    // protocol] is NotSupported.
                    if ((pi.ProtocolID.ToLowerInvariant() == ProfibusFdtHelper.PROTOCOL_ID_DPV1.ToString().ToLowerInvariant()) ||
                        (pi.ProtocolID.ToLowerInvariant() == ProfibusFdtHelper.PROTOCOL_ID_DPV0.ToString().ToLowerInvariant()))
                    {
                        if (adevProps.Length == 1)
                        {
                            return FdtProtocolSupport.Supported;
                        }
                        else
                        {
                            //prefer DPV0 over other protocols to get a nicer behaviour in single slave devices 
                            return FdtProtocolSupport.MaybeSupported;
                        }
                    }
                }
            }

            return FdtProtocolSupport.NotSupported;
        }

        /// <summary>
        /// Adapt the export XML of the DTM to set a new bus address
        /// </summary>
        /// <param name="dtmParameterXml">The parameter XML as currently exported from the DTM</param>
        /// <param name="stNewBusAddress">The new address</param>
        /// <returns>The XML with the new address. empty if setting the address fails</returns>
        public string GetXmlForSettingNewBusAddress(XmlDocument dtmParameterXml, string stNewBusAddress)
        {
            // Both arguments must be non-null. The busAddress attribute is changed inside the
            // caller's own XmlDocument, so the passed document keeps the new address after the
            // call, and the returned string is that document's complete OuterXml. Zero or several
            // MasterSlaveBus elements, or no busAddress attribute, leave the document unchanged
            // and return an empty string.
            if (dtmParameterXml != null && stNewBusAddress != null)
            {
                try
                {
                    XmlNodeList nodes = dtmParameterXml.GetElementsByTagName("MasterSlaveBus");
                    if (nodes != null && nodes.Count == 1)
                    {
                        XmlAttribute busAddressAttribute = nodes[0].Attributes["busAddress"];
                        if (busAddressAttribute != null)
                        {
                            busAddressAttribute.Value = stNewBusAddress;
                            return dtmParameterXml.OuterXml;
                        }
                    }
                }
                catch { }
            }
            return string.Empty;
        }

        #region COMPONENT INTERNALS

        /// <summary>
        /// Set by CreateProfibusDevice after each GSD import, and read through UsrPrmFactory by
        /// CreateGsdModuleDevice and CreateProfibusSlaveParameters. Every new device build
        /// overwrites it, so it belongs to the most recent import on this instance.
        /// </summary>
        private UserPrmDataFactory _usrPrmFactory;
        
        internal UserPrmDataFactory UsrPrmFactory
        {
            get { return _usrPrmFactory; }
        }

        /// <summary>
        /// Builds the description of device type nIndex of the DTM, in this order. It configures
        /// the builder namespaces, makes a file-safe name, finds the GSD file (from the path
        /// attribute, or from inline text written to a temp file) and imports it. It then adds
        /// strings, file references, the DP slave frame connector, parameters, modules and slot
        /// connectors, DTM attributes, optional gateway connectors and a trimmed copy of the DTM
        /// information, and finally serializes everything into stream. Any exception ends it with
        /// an empty result.
        /// </summary>
        private string CreateProfibusDevice(MemoryStream stream, OEMFDTContainer.Runtime.DTMCatalogData.DTMInfo info, int nIndex, string stTempPath)
        {
            try
            {
                // nIndex must be a valid index into info.DeviceTypes. An out-of-range index throws
                // here, the outer catch returns an empty string, and nothing is written to the
                // stream.
                OEMFDTContainer.Runtime.DTMCatalogData.DeviceTypeInfo deviceTypeInfo = info.DeviceTypes[nIndex];
                IBuilder2 builder = CreateBuilder();
                // All three namespaces use the same local prefix from
                // GsdDeviceDescriptionConverter, which also supplies the file ids, file keys and
                // interface names used below.
                builder.SetStringsNamespace(GsdDeviceDescriptionConverter.PREFIX_LOCAL);
                builder.SetTypesNamespace(GsdDeviceDescriptionConverter.PREFIX_LOCAL);
                builder.SetFilesNamespace(GsdDeviceDescriptionConverter.PREFIX_LOCAL);

                string stGsdFile = string.Empty;
                GsdFile gsdFile = null;
                System.IO.FileStream filestream = null;

                IBuilderDeviceIdentification deviceId = null;
                string stDeviceIdVersion = string.Empty;
                string stDeviceIdName = string.Empty;
                string stGsdDeviceName = deviceTypeInfo.Name;
                // The device type name goes into the temp GSD file name, the fallback device id
                // and the devicename string. For that reason every character that is invalid in a
                // file name or a path is replaced by an underscore. Example on Windows: "A/B:C"
                // becomes "A_B_C".
                foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                {
                    stGsdDeviceName = stGsdDeviceName.Replace(invalidFileNameChar.ToString(), "_");
                }
                foreach (char invalidPathChar in Path.GetInvalidPathChars())
                {
                    stGsdDeviceName = stGsdDeviceName.Replace(invalidPathChar.ToString(), "_");
                }

                try
                {
                    // Reads the value of the deviceTypeInformationPath attribute by plain string
                    // search rather than XML parsing. Example: for
                    // deviceTypeInformationPath="dev.gsd", the start moves just past the first
                    // quote after the keyword, and the length runs to the next quote, which yields
                    // dev.gsd. A keyword that is missing or sits at position 0 leaves stGsdFile
                    // empty; a missing closing quote makes Substring throw, and the exception is
                    // ignored.
                    int nIndexOfDeviceTypeInformationPath = deviceTypeInfo.FDTXml.IndexOf("deviceTypeInformationPath");
                    int nIndexEnd = 0;
                    if (nIndexOfDeviceTypeInformationPath > 0)
                    {
                        nIndexOfDeviceTypeInformationPath = nIndexOfDeviceTypeInformationPath + deviceTypeInfo.FDTXml.Substring(nIndexOfDeviceTypeInformationPath).IndexOf("\"") + 1;
                        nIndexEnd = deviceTypeInfo.FDTXml.Substring(nIndexOfDeviceTypeInformationPath).IndexOf("\"");
                        stGsdFile = deviceTypeInfo.FDTXml.Substring(nIndexOfDeviceTypeInformationPath, nIndexEnd);
                    }
                }
                catch { }

                // File.Exists is false for an empty path, so a missing attribute also reaches this
                // branch. Here the GSD text is taken from the deviceTypeInformation attribute of
                // the single fdt:DtmDeviceType element and written to a .gsd file named after the
                // sanitized device name.
                if (!File.Exists(stGsdFile))
                {
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(deviceTypeInfo.FDTXml);
                        XmlNodeList nodes = xmlDoc.GetElementsByTagName("fdt:DtmDeviceType");
                        if (nodes != null && nodes.Count == 1)
                        {
                            XmlAttribute nAttribute = nodes[0].Attributes["deviceTypeInformation"];
                            if (nAttribute != null)
                            {
                                // A null target path falls back to GetTempDirectory. A non-null
                                // path is used as given without checking that it exists; if
                                // creating the file fails, the failure is swallowed and the
                                // File.Exists check below decides what happens next.
                                if (stTempPath == null)
                                {
                                    stTempPath = GetTempDirectory();
                                }
                                stGsdFile = stTempPath + "\\" + stGsdDeviceName + ".gsd";

                                // File.Create overwrites an earlier file of the same name, and
                                // StreamWriter writes the attribute text as UTF-8.
                                FileStream fileStream = File.Create(stGsdFile);
                                StreamWriter streamWriter = new StreamWriter(fileStream);
                                streamWriter.Write(nAttribute.Value);
                                streamWriter.Close();
                            }
                        }
                    }
                    catch { }
                }

                // With a GSD file on disk, its import supplies the user parameter factory and a
                // device id built from the GSD ident number, file name and model name, plus a
                // version string derived from the GSD. A failure anywhere in this block falls back
                // to the DTM-based id instead.
                if (File.Exists(stGsdFile))
                {
                    try
                    {
                        filestream = File.OpenRead(stGsdFile);
                        gsdFile = new GsdFile(filestream, stGsdFile, ProfibusFdtHelper.ErrorLogger);
                        gsdFile.Import();
                        filestream.Close();

                        _usrPrmFactory = new UserPrmDataFactory(gsdFile, ProfibusFdtHelper.ErrorLogger);

                        stDeviceIdName = GsdDeviceDescriptionConverter.BuildDeviceId(gsdFile.IdentNumber, gsdFile.FileName, gsdFile.ModelName);
                        stDeviceIdVersion = GsdDeviceDescriptionConverter.BuildVersionString(gsdFile);

                        // All three identification paths in this method pass the same type value
                        // 33; only the name and the version differ between them.
                        deviceId = builder.CreateDeviceIdentification(33, stDeviceIdName, stDeviceIdVersion);
                    }
                    catch
                    {
                        // GsdFile or Import can throw while the file is still open, so the stream
                        // is closed before falling back.
                        if (filestream != null)
                        {
                            filestream.Close();
                        }
                        // Fallback id built from DTM data: the device type ID, a dot, the
                        // sanitized name, an underscore and the index, together with the DTM's
                        // version. Example: ID "7", name "Dev" and index 2 give "7.Dev_2".
                        stDeviceIdName = deviceTypeInfo.ID + "." + stGsdDeviceName + "_" + nIndex.ToString();
                        stDeviceIdVersion = info.Version;
                        deviceId = builder.CreateDeviceIdentification(33, stDeviceIdName, stDeviceIdVersion);
                    }
                }
                else //Just create a generic Profibus
                {
                    // Without a GSD file only a warning is logged, and a generic slave is
                    // described. It uses the same DTM-based id and later receives only the station
                    // address parameter, with no modules.
                    string stMessage = "[" + stGsdDeviceName + "] " + Strings.Error_MissingGsd;
                    ProfibusMessage message = new ProfibusMessage(stMessage, Severity.Warning);
                    SystemInstances.MessageStorage.AddMessage(ProfibusMessageCategory.Instance, message);

                    stDeviceIdName = deviceTypeInfo.ID + "." + stGsdDeviceName + "_" + nIndex.ToString();
                    stDeviceIdVersion = info.Version;
                    deviceId = builder.CreateDeviceIdentification(33, stDeviceIdName, stDeviceIdVersion);
                }

                // These string references are registered once and reused. The vendor reference is
                // passed to every module device as well, and the description joins a localized
                // prefix with the DTM name.
                IBuilderStringRef stringrefName = builder.AddStringRef(ProfibusFdtHelper.LANG_EN, "devicename", stGsdDeviceName);
                string stDescription = Strings.ImportedFromDTM + " " + info.Name;
                IBuilderStringRef stringrefDescription = builder.AddStringRef(ProfibusFdtHelper.LANG_EN, "typedevicedescription", stDescription);
                IBuilderStringRef stringrefVendorName = builder.AddStringRef(ProfibusFdtHelper.LANG_EN, "vendor", info.Vendor.Name);

                IBuilderFileRef filerefIcon = null;
                // Icon and operational-state bitmap file references are added only when the DTM
                // supplies a non-empty file name; otherwise null is passed on to CreateDeviceInfo.
                if (deviceTypeInfo.DeviceIcon != string.Empty)
                {
                    filerefIcon = builder.AddFileRef(string.Empty, "local", GsdDeviceDescriptionConverter.FILEID_DEVICEICON, deviceTypeInfo.DeviceIcon);
                }

                IBuilderFileRef filerefImage = null;
                if (deviceTypeInfo.DeviceBitmaps[OEMFDTContainer.Runtime.DTMDeviceState.OPER] != string.Empty)
                {
                    filerefImage = builder.AddFileRef(string.Empty, "local", GsdDeviceDescriptionConverter.FILEID_DEVICEIMAGE, deviceTypeInfo.DeviceBitmaps[OEMFDTContainer.Runtime.DTMDeviceState.OPER]);
                }

                IBuilderFileRef filerefGsd = null;
                // The GSD file reference exists only when a GsdFile object was created. It is
                // attached to the device info under the common DP file key further down, once the
                // device itself exists.
                if (gsdFile != null)
                {
                    filerefGsd = builder.AddFileRef(string.Empty, "local", GsdDeviceDescriptionConverter.FILEID_NATIVEDESCRIPTION, gsdFile.FileName);
                }

                IBuilderDeviceInfo deviceInfo = builder.CreateDeviceInfo(stringrefName, stringrefDescription, stringrefVendorName, string.Empty, filerefImage, filerefIcon);

                IBuilder2 builder2 = builder;

                IBuilderDevice2 device = builder2.CreateDevice2(false, deviceId, deviceInfo);
                // The slot adapter created here holds the DP slave frame connector that is added
                // next.
                IBuilderSlotAdapter sa = device.CreateSlotAdapter(1, false);

                if (filerefGsd != null)
                {
                    deviceInfo.AddFileRef(GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP, filerefGsd);
                }

                // FdtEditor: the parameterSet is created on the Connector, NOT on the DeviceDefinition!!
                IBuilderConnector3 connector = (IBuilderConnector3)device.AddConnector(ModuleTypeIds.DpSlave, GsdDeviceDescriptionConverter.INTERFACE_COMMON_DP, sa);
                // The frame connector added just above carries the DP interface name and gets id 1
                // and host path -1. Slot and module connectors added later use host path 1, the id
                // given here.
                IBuilderStringRef interfaceStringRef = builder.AddStringRef("", GsdDeviceDescriptionConverter.INTERFACEID_DP, GsdDeviceDescriptionConverter.INTERFACENAME_DP);
                connector.SetInterfaceName(interfaceStringRef);
                connector.SetConnectorRole(ConnectorRole.Frame);
                connector.SetExplicit(false);
                connector.SetConnectorId(1);
                connector.SetHostPath(-1);

                // Editor pages offered for this connector, passed as fixed names.
                connector.AddShowEditor("DtmMainEditorPage");
                connector.AddShowEditor("DtmEditorPage");
                connector.AddShowEditor("ParameterEditor");
                connector.AddShowEditor("IOMappingEditor");
                connector.AddShowEditor("DeviceInformation");
                connector.AddShowEditor("StatusPage");

                // With a GSD file, the full slave parameter set is created. Without one, only the
                // station address parameter is added, so the bus address members above find
                // StationAddress either way.
                if (gsdFile != null)
                {
                    CreateProfibusSlaveParameters(builder, connector, gsdFile);
                }
                else
                {
                    CreateDeviceAddressParameter(builder, connector);
                }

                // Module handling runs only when the GSD defines modules. Each GSD module first
                // gets a module device under stInterface, named by its list index. For a
                // non-modular station each of these is also wrapped in a fixed adapter, so
                // adapters is empty exactly when the station is modular.
                if (gsdFile != null && gsdFile.Modules.Count > 0)
                {
                    string stInterface = GsdDeviceDescriptionConverter.BuildModuleInterfaceId(stDeviceIdName, stDeviceIdVersion);
                    bool bModularStation = gsdFile.IsModularStation;
                    ArrayList adapters = new ArrayList(gsdFile.Modules.Count);
                    // Both icon references start as null. The first module that needs one fills
                    // it, and later modules reuse it through the ref parameters: one reference is
                    // for modules with F parameter data, the other for the rest.
                    IBuilderFileRef filerefIconF = null;
                    IBuilderFileRef filerefIcon2 = null;
                    string stDescModDev = "Profibus DP module for slave " + gsdFile.ModelName + " imported from ";
                    stDescModDev = stDescModDev + Path.GetFileName(gsdFile.FileName);
                    IBuilderStringRef stringrefModDevDescription = builder.AddStringRef(string.Empty, "Module.DeviceDescription", stDescModDev);

                    for (int i = 0; i < gsdFile.Modules.Count; i++)
                    {
                        Module module = gsdFile.Modules[i];
                        int nModuleIndex = i;
                        string stModuleInterface = CreateGsdModuleDevice(builder, stInterface, gsdFile.Culture, module, nModuleIndex, stringrefModDevDescription, stringrefVendorName, ref filerefIcon2, ref filerefIconF, gsdFile);
                        if (!bModularStation)
                        {
                            IBuilderModuleDevice moduledevice = device.CreateModuleDevice(stModuleInterface);
                            IBuilderModuleList modulelist = device.CreateModuleList(moduledevice);
                            IBuilderFixedAdapter fixedAdapter = device.CreateFixedAdapter(modulelist);
                            adapters.Add(fixedAdapter);
                        }
                    }

                    // Slot connector ids start at 2 because the frame connector uses 1. Each GSD
                    // slot gets its own set of module devices, whose interface and names are
                    // offset by nSlotConnectorId * 10000 to keep them apart from the index-named
                    // modules. For the first slot, the interface gets the suffix "10000", and a
                    // module with reference 7 is named "10007".
                    int nSlotConnectorId = 1;
                    foreach (Slot slot in gsdFile.Slots)
                    {
                        //Handle specified modules
                        long[] modules;
                        // A slot lists its allowed module references either explicitly or as an
                        // inclusive range. Example: lMin 3 and lMax 5 produce {3, 4, 5}.
                        if (slot.lValues != null)
                        {
                            modules = slot.lValues;
                        }
                        else //Specified by lMax/lMin range
                        {
                            modules = new long[slot.lMax - slot.lMin + 1];
                            for (long l = slot.lMin; l <= slot.lMax; l++)
                            {
                                modules[l - slot.lMin] = l;
                            }
                        }
                        foreach (long module in modules)
                        {
                            Module m = null;
                            int i = (int)module;
                            // Linear search for the module whose Reference equals the slot entry.
                            // Only the first match is used, and entries with no matching module
                            // are skipped.
                            for (int j = 0; j < gsdFile.Modules.Count; j++)
                            {
                                if (((Module)gsdFile.Modules[j]).Reference == i) { m = (Module)gsdFile.Modules[j]; break; }
                            }
                            if (m != null)
                            {
                                CreateGsdModuleDevice(builder, stInterface + (nSlotConnectorId * 10000).ToString(), gsdFile.Culture, m, i + (nSlotConnectorId * 10000), stringrefModDevDescription, stringrefVendorName, ref filerefIcon2, ref filerefIconF, gsdFile);
                            }
                        }
                        //Add the Slot
                        IBuilderSlotAdapter slot2 = device.CreateSlotAdapter(1, true);

                        //Add Module 0
                        IBuilderModuleDevice moduledevice0 = device.CreateModuleDevice((slot.lDefaultModule + (nSlotConnectorId * 10000)).ToString());
                        // The slot's default module is named with the same offset, so for the
                        // first slot a default reference of 7 names module device "10007". That
                        // device is created in the loop above when 7 is among the slot's allowed
                        // references.
                        IBuilderModuleList modulelist0 = device.CreateModuleList(moduledevice0);

                        slot2.SetModuleList(modulelist0);
                        // Each slot gets a DpModuleMaster host connector whose interface string
                        // equals the one given to that slot's module devices above.
                        connector = (IBuilderConnector3)device.AddConnector(ModuleTypeIds.DpModuleMaster, stInterface + (nSlotConnectorId * 10000).ToString(), slot2);
                        // The slot name, with spaces replaced by underscores, serves as the string
                        // id. If that throws, for example when the slot name is null, the generic
                        // DP module interface name is used instead.
                        try
                        {
                            //For backwards compatibility with objecttemplate
                            interfaceStringRef = builder.AddStringRef("", slot.stSlotName.Replace(" ", "_"), slot.stSlotName);
                        }
                        catch
                        {
                            interfaceStringRef = builder.AddStringRef("", GsdDeviceDescriptionConverter.INTERFACEID_DP_MODULE, GsdDeviceDescriptionConverter.INTERFACENAME_DP_MODULE);
                        }
                        connector.SetInterfaceName(interfaceStringRef);
                        connector.SetConnectorRole(ConnectorRole.Host);
                        connector.SetExplicit(false);
                        connector.SetConnectorId(nSlotConnectorId + 1);
                        connector.SetHostPath(1);
                        // After the loop, nSlotConnectorId equals the number of slots plus one.
                        // Example: two slots get connector ids 2 and 3, and nSlotConnectorId ends
                        // at 3.
                        nSlotConnectorId++;
                    }
                    // The final module connector uses the plain interface. For a modular station
                    // it gets a variable adapter whose maximum is MaxModules minus the number of
                    // slots: MaxModules 10 with two slots gives 10 - 3 + 1 = 8. Otherwise it takes
                    // the first fixed adapter at creation and the remaining ones through
                    // AddAdapter, in GSD module order.
                    if (bModularStation || adapters.Count == 0)
                    {
                        IBuilderVarAdapter va = device.CreateVarAdapter();
                        va.SetMax(gsdFile.MaxModules - nSlotConnectorId + 1);
                        connector = (IBuilderConnector3)device.AddConnector(ModuleTypeIds.DpModuleMaster, stInterface, va);
                    }
                    else
                    {
                        Debug.Assert(adapters.Count > 0);
                        connector = (IBuilderConnector3)device.AddConnector(ModuleTypeIds.DpModuleMaster, stInterface, (IBuilderFixedAdapter)adapters[0]);
                        adapters.RemoveAt(0);
                        foreach (IBuilderFixedAdapter fa in adapters)
                        {
                            connector.AddAdapter(fa);
                        }
                    }
                    interfaceStringRef = builder.AddStringRef("", GsdDeviceDescriptionConverter.INTERFACEID_DP_MODULE, GsdDeviceDescriptionConverter.INTERFACENAME_DP_MODULE);
                    connector.SetInterfaceName(interfaceStringRef);
                    connector.SetConnectorRole(ConnectorRole.Host);
                    connector.SetExplicit(false);
                    // Its id follows the slot connectors: with two slots it is 4, and with no
                    // slots it is 2.
                    connector.SetConnectorId(nSlotConnectorId + 1);
                    connector.SetHostPath(1);
                }

                // DTM identity is stored as functional attributes on the device, and two flags are
                // written as fixed upper-case strings.
                device.AddFunctionalAttribute("dtmName", info.Name);
                device.AddFunctionalAttribute("dtmVersion", info.Version);
                device.AddFunctionalAttribute("dtmVendor", info.Vendor.Name);
                device.AddFunctionalAttribute("dtmType", deviceTypeInfo.Type.Type);
                device.AddFunctionalAttribute("dtmProgID", info.ProgID);
                device.AddFunctionalAttribute("supportedFdtVersion", info.FDTVersion.ToString());
                device.AddFunctionalAttribute("ignoreDtmProcessChannels", "FALSE");
                device.AddFunctionalAttribute("dtmAllowRename", "TRUE");

                // Gateway DTMs get one host connector per supported protocol. Each has the
                // interface "Common.DTM." plus the protocol id, its own variable adapter, and an
                // id counting up from 2.
                if (deviceTypeInfo.DTMType == OEMFDTContainer.Runtime.DTMType.Gateway)
                {
                    int nSubprotocolId = 2;
                    foreach (OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo protocolInfo in deviceTypeInfo.SupportedProtocols)
                    {
                        IBuilderVarAdapter va = device.CreateVarAdapter();
                        connector = (IBuilderConnector3)device.AddConnector(ProfibusFdtHelper.DTM_PARENT_CONNECTOR_ID, "Common.DTM." + protocolInfo.ProtocolID, va);
                        connector.SetConnectorRole(ConnectorRole.Host);
                        connector.SetExplicit(false);
                        connector.SetConnectorId(nSubprotocolId++);
                    }
                }

                // Wraps the DTM's raw information XML in an FDT root with a DtmInfo element and
                // three schema namespace declarations. WriteRaw copies the text unescaped, so
                // info.FDTXml must be well-formed for the LoadXml below; if it is not, the whole
                // build ends in the outer catch.
                StringWriter stDeviceTypeInfo = new StringWriter();
                XmlTextWriter xmlWriter = new XmlTextWriter(stDeviceTypeInfo);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("FDT");
                xmlWriter.WriteAttributeString("xmlns", "x-schema:DTMInformationSchema.xml");
                xmlWriter.WriteAttributeString("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
                xmlWriter.WriteAttributeString("xmlns:fdtappid", "x-schema:FDTApplicationIdSchema.xml");
                xmlWriter.WriteStartElement("DtmInfo");
                xmlWriter.WriteRaw(info.FDTXml);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                StringWriter sw = new StringWriter();
                XmlTextWriter xmlWriter2 = new XmlTextWriter(sw);
                xmlWriter2.Formatting = Formatting.Indented;
                XmlDocument xmlDocumenttDtmDeviceTypes = new XmlDocument();
                xmlDocumenttDtmDeviceTypes.LoadXml(stDeviceTypeInfo.ToString());
                XmlNodeList xmlDtmDeviceTypes = xmlDocumenttDtmDeviceTypes.GetElementsByTagName("DtmDeviceTypes");
                // When the DTM declares several device types, every DtmDeviceTypes child except
                // the one at position nIndex is removed. The walk goes from last to first, so
                // removals never shift the position of the node that is kept. Example: with three
                // children and nIndex 1, child 2 is removed, child 1 is stepped over, and child 0
                // is removed.
                if (xmlDtmDeviceTypes != null && xmlDtmDeviceTypes[0].ChildNodes.Count > 1)
                {
                    XmlNode e = xmlDtmDeviceTypes[0].LastChild;
                    for (int nNodeNumber = xmlDtmDeviceTypes[0].ChildNodes.Count - 1; nNodeNumber > -1; nNodeNumber--)
                    {
                        if (nNodeNumber != nIndex && e != null)
                        {
                            XmlNode eTemp = e.PreviousSibling;
                            xmlDtmDeviceTypes[0].RemoveChild(e);
                            e = eTemp;
                        }
                        else
                        {
                            e = e.PreviousSibling;
                        }
                    }
                }
                xmlDocumenttDtmDeviceTypes.WriteTo(xmlWriter2);
                // The trimmed information is embedded as a CDATA section in the dtmDeviceTypeInfo
                // attribute, so its markup is kept as text.
                string stDtmDeviceTypeInfoCData = "<![CDATA[" + sw.ToString() + "]]>";
                device.AddFunctionalAttribute("dtmDeviceTypeInfo", stDtmDeviceTypeInfoCData);
                // Only at this point is the description serialized into the caller's stream; an
                // exception anywhere earlier leaves the stream without one.
                builder.BuildDeviceDescription(stream);

                if (stGsdFile != string.Empty)
                {
                    // Returns the directory part of the GSD path without a trailing backslash:
                    // dir\dev.gsd gives dir. A path with no backslash makes Substring throw, and
                    // the outer catch turns that into an empty result.
                    return stGsdFile.Substring(0, stGsdFile.LastIndexOf("\\"));
                }
            }
            catch { }

            return String.Empty;
        }

        /// <summary>
        /// Builds the system temp path plus ProductPathComponent plus FdtTemporaryFiles, and
        /// creates the directory when it is missing. If any step throws, for instance when the
        /// engine does not implement IEngine3, a fixed directory on drive C is used instead. A
        /// failure to create that directory is ignored and the path is still returned, so the
        /// result is never null.
        /// </summary>
        private string GetTempDirectory()
        {
            string stTempDir = null;
            try
            {
                stTempDir = System.IO.Path.GetTempPath();
                stTempDir = System.IO.Path.Combine(stTempDir, ((IEngine3)(PELTELOR.ElreVia.Core.SystemInstances.Engine)).OEMCustomization.ProductPathComponent);
                stTempDir = System.IO.Path.Combine(stTempDir, "FdtTemporaryFiles");
                if (!System.IO.Directory.Exists(stTempDir))
                {
                    System.IO.Directory.CreateDirectory(stTempDir);
                }
                return stTempDir;
            }
            catch { }
            stTempDir = "C:\\TempGsdFiles";
            if (!Directory.Exists(stTempDir))
            {
                try
                {
                    Directory.CreateDirectory(stTempDir);
                }
                catch { }
            }
            return stTempDir;
        }

        /// <summary>
        /// Adds one module device for a GSD module and returns its name, which is idx in decimal
        /// (idx 10007 gives "10007"); callers use that name to refer to the device. The module gets
        /// a DpModuleSlave frame connector with interface stInterface, id 1 and host path -1, plus
        /// ConfigData, ModuleIndex and SymbolicValues parameters. UsrPrmFactory must already hold
        /// the factory created for gsdFile.
        /// </summary>
        private string CreateGsdModuleDevice(IBuilder builder, string stInterface, string stCulture, Module module, int idx, IBuilderStringRef stringrefDescription, IBuilderStringRef stringrefVendorName, ref IBuilderFileRef filerefIcon, ref IBuilderFileRef filerefIconF, GsdFile gsdFile)
        {
            string stInterfaceModuleNumber = idx.ToString("d");

            byte[] fprmData = UsrPrmFactory.GetModuleFPrmData(module);
            byte[] usrpmData = UsrPrmFactory.GetModuleUsrPrmData(module);

            IBuilderStringRef stringrefModuleName = builder.AddStringRef("", stInterfaceModuleNumber + ".ModelName", module.Name);

            IBuilderFileRef filerefIconLocal = null;
            string slocalTempIconFile;
            // Modules with F parameter data use the F icon; the others use the standard icon. Each
            // icon file is created and turned into a reference only once per build, and the ref
            // parameter hands it back so later modules reuse it. The last BuildDeviceIcon argument
            // is true only for the F variant.
            if (fprmData != null)
            {
                if (filerefIconF == null)
                {
                    slocalTempIconFile = GsdDeviceDescriptionConverter.CreateDeviceIconFile(
                        SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBFModuleSmall.ico"),
                        "PBFModuleSmall.ico");
                    filerefIconF = GsdDeviceDescriptionConverter.BuildDeviceIcon(builder, slocalTempIconFile, true, true); //force the device icon
                }
                filerefIconLocal = filerefIconF;
            }
            else
            {
                if (filerefIcon == null)
                {
                    slocalTempIconFile = GsdDeviceDescriptionConverter.CreateDeviceIconFile(
                        SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBModuleSmall.ico"),
                        "PBModuleSmall.ico");
                    filerefIcon = GsdDeviceDescriptionConverter.BuildDeviceIcon(builder, slocalTempIconFile, true, false); //force the device icon
                }
                filerefIconLocal = filerefIcon;
            }

            // The module reuses the slave's vendor string and the shared module description, and
            // takes its order number from the GSD file.
            IBuilderDeviceInfo deviceInfo = builder.CreateDeviceInfo(stringrefModuleName, stringrefDescription, stringrefVendorName, gsdFile.OrderNumber, null, filerefIconLocal);
            if (fprmData != null)
            {
                // The category number depends only on whether F parameter data exists; the values
                // are passed as given.
                deviceInfo.AddCategory(101036);
            }
            else
            {
                deviceInfo.AddCategory(36);
            }

            // A separate file reference to the same GSD file is added for each module device, so
            // every module carries its own link under the common DP file key.
            IBuilderFileRef filerefGsd = builder.AddFileRef(string.Empty, "local", GsdDeviceDescriptionConverter.FILEID_NATIVEDESCRIPTION, gsdFile.FileName);
            deviceInfo.AddFileRef(GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP, filerefGsd);

            IBuilderModuleDevice module2 = builder.AddModuleDevice(stInterfaceModuleNumber, deviceInfo);
            IBuilderSlotAdapter sa = module2.CreateSlotAdapter(1, false);

            IBuilderConnector connector = module2.AddConnector(ModuleTypeIds.DpModuleSlave, stInterface, sa);
            IBuilderStringRef stringrefInterfaceName = builder.AddStringRef("", GsdDeviceDescriptionConverter.INTERFACEID_DP_MODULE, GsdDeviceDescriptionConverter.INTERFACENAME_DP_MODULE);

            connector.SetInterfaceName(stringrefInterfaceName);
            connector.SetConnectorRole(ConnectorRole.Frame);
            connector.SetExplicit(false);
            connector.SetConnectorId(1);
            connector.SetHostPath(-1);

            byte[] configData = module.Config;
            int nConfigDataLength = 0;
            if (configData != null)
            {
                nConfigDataLength = configData.Length;
            }
            // ConfigData is added only when the module has config bytes. Its type is a byte array
            // of exactly that length, and its default is those bytes as a byte string; three
            // config bytes, for example, give a three-element array type. The parameter is
            // downloaded but read-only.
            if (nConfigDataLength > 0)
            {
                string stConfigDatatype = StdTypes.BuildArrayType(BaseTypes.Byte, nConfigDataLength);
                IBuilderValueType value = builder.CreateValueType(stConfigDatatype);
                if (configData == null)
                {
                    value.SetDefaultValue(string.Empty);
                }
                else
                {
                    value.SetDefaultValue(ParameterUtil.ByteArrayToByteString(configData));
                }
                IBuilderParameter param = GsdDeviceDescriptionConverter.AddModuleParameter(builder, connector, ModuleParams.ConfigData, stConfigDatatype, value);
                GsdDeviceDescriptionConverter.SetDownloadParameter(param, AccessRight.ReadOnly);
            }

            // ModuleIndex defaults to the GSD module index in decimal and is not downloaded.
            IBuilderValueType configdat = builder.CreateValueType(ModuleParams.ModuleIndex.Type);
            configdat.SetDefaultValue(module.Index.ToString("d"));
            IBuilderParameter bp = GsdDeviceDescriptionConverter.AddModuleParameter(builder, connector, ModuleParams.ModuleIndex, configdat);
            GsdDeviceDescriptionConverter.SetNoDownloadParameter(bp);

            // SymbolicValues defaults to "TRUE" or "FALSE", depending on whether the module has
            // extended user parameter data. It is not downloaded and gets AccessRight.None.
            configdat = builder.CreateValueType(ModuleParams.SymbolicValues.Type);
            configdat.SetDefaultValue(module.HasExtUserPrmData.ToString().ToUpperInvariant());
            bp = GsdDeviceDescriptionConverter.AddModuleParameter(builder, connector, ModuleParams.SymbolicValues, configdat);
            GsdDeviceDescriptionConverter.SetNoDownloadParameter(bp, AccessRight.None);

            return stInterfaceModuleNumber;
        }

        /// <summary>
        /// Used only when no GSD file exists. The frame connector then carries only the station
        /// address, which defaults to "1" just as in CreateProfibusSlaveParameters.
        /// </summary>
        private void CreateDeviceAddressParameter(IBuilder2 builder, IBuilderConnector connector)
        {
            IBuilderValueType value = builder.CreateValueType(SlaveParams.StationAddress.Type);
            value.SetDefaultValue("1"); //Set default station address to 1 so that the devices do not clature others
            IBuilderParameter param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.StationAddress, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param);
        }

        /// <summary>
        /// Creates a struct type for the user parameter data, named from both lengths. It holds a
        /// userParameter byte array and an FParameter byte array, each only when its data is
        /// non-empty; 5 user bytes and no F data give a struct with a single 5-byte component. Null
        /// is returned when both inputs are null or empty, and the caller then leaves out the
        /// userPrmData component.
        /// </summary>
        private string AddUsrPrmDataType(IBuilder builder, byte[] data, byte[] dataF)
        {
            int nUsrPrmDataLength = 0;
            if (data != null)
            {
                nUsrPrmDataLength = data.Length;
            }
            int nFPrmDataLength = 0;
            if (dataF != null)
            {
                nFPrmDataLength = dataF.Length;
            }
            string stUsrPrmDataLength = null;

            if (nUsrPrmDataLength > 0 || nFPrmDataLength > 0)
            {
                stUsrPrmDataLength = GsdDeviceDescriptionConverter.BuildUsrPrmDataType(SlavePrmDataComponents.userPrmData.Type, nUsrPrmDataLength, nFPrmDataLength);
                IBuilderStructType usrPrmData = builder.AddStructType(stUsrPrmDataLength);

                if (nUsrPrmDataLength > 0)
                {
                    string st = StdTypes.BuildArrayType(BaseTypes.Byte, nUsrPrmDataLength);
                    GsdDeviceDescriptionConverter.AddComponent(builder, usrPrmData, UsrPrmDataComponents.userParameter, st);
                }
                if (nFPrmDataLength > 0)
                {
                    string st = StdTypes.BuildArrayType(BaseTypes.Byte, nFPrmDataLength);
                    GsdDeviceDescriptionConverter.AddComponent(builder, usrPrmData, UsrPrmDataComponents.FParameter, st);
                }
            }

            return stUsrPrmDataLength;
        }

        /// <summary>
        /// Builds the full DP slave parameter set on the frame connector, in this order: input and
        /// output counts (read-only, default 0), SlavePrmData, StationAddress, SlavePrmSet, then
        /// the diagnosis types and parameters. User and F parameter data come from UsrPrmFactory,
        /// so it must hold the factory for gsdFile.
        /// </summary>
        private void CreateProfibusSlaveParameters(IBuilder2 builder, IBuilderConnector connector, GsdFile gsdFile)
        {
            byte[] fData = UsrPrmFactory.GetFPrmData();
            byte[] usrPrmData = UsrPrmFactory.GetUsrPrmData();

            IBuilderValueType value = builder.CreateValueType(SlaveParams.NumberOfInputs.Type);
            value.SetDefaultValue("0");
            IBuilderParameter param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.NumberOfInputs, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param, AccessRight.ReadOnly);

            value = builder.CreateValueType(MasterParams.NumberOfOutputs.Type);
            value.SetDefaultValue("0");
            param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.NumberOfOutputs, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param, AccessRight.ReadOnly);

            //SlaveParams.SlavePrmData parameter is handled as specified in GSD Spec, Table 10

            //SlaveParams.SlavePrmData (8.x.x) -> SlavePrmDataComponents.userPrmData -> UsrPrmDataComponents.userParameter
            //SlaveParams.SlavePrmData (8.x.x) -> SlavePrmDataComponents.userPrmData -> UsrPrmDataComponents.FParameter

            string stUsrPrmDataType = AddUsrPrmDataType(builder, usrPrmData, fData);

            // The SlavePrmData struct always has six fixed components, followed by the optional
            // user data component.
            IBuilderStructType slArrPrmData = builder.AddStructType(SlaveParams.SlavePrmData.Type);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.stationStatus);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.wdFact1);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.wdFact2);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.minTsdr);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.identNumber);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.group);

            if (stUsrPrmDataType != null)
            {
                GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmData, SlavePrmDataComponents.userPrmData, stUsrPrmDataType);
            }

            value = BuildSlavePrmDataDefault(builder, usrPrmData, fData, gsdFile);
            param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.SlavePrmData, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param);

            value = builder.CreateValueType(SlaveParams.StationAddress.Type);
            value.SetDefaultValue("1"); //Set default station address to 1 so that the devices do not clature others
            param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.StationAddress, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param);

            // SlavePrmSet gets nine components. BuildeSlavePrmSetDefault gives values to seven of
            // them and leaves addSlFlag and reserved without explicit values.
            IBuilderStructType slArrPrmSet = builder.AddStructType(SlaveParams.SlavePrmSet.Type);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.slFlag);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.slaveType);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.maxDiagDataLen);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.maxAlarmLen);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.maxChannelDataLen);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.diagUpdDelay);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.alarmMode);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.addSlFlag);
            GsdDeviceDescriptionConverter.AddComponent(builder, slArrPrmSet, SlavePrmComponents.reserved);

            value = BuildeSlavePrmSetDefault(builder, gsdFile);
            param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.SlavePrmSet, value);
            GsdDeviceDescriptionConverter.SetDownloadParameter(param);

            // The diagnosis types and the SlaveDiag and SlaveDiagAcknowledge parameters are
            // created only when the builder returned an IBuilderParameter2 for SlavePrmSet. Each
            // of the sixteen status bits of Status1 and Status2 first gets an enum type whose two
            // values map to "false" and "true".
            if (param is IBuilderParameter2)
            {
                // Diag fields

                //Bit 0: Reset required in the slave (sent when bit 2 is sent to false). fatal error, start-up failed
                IBuilderEnumType enumTypeBit0 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit0.Type, SlaveDiatStatus1Bit0Enums.Status1Bit0_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit0, "Status1Bit0_0", SlaveDiatStatus1Bit0Enums.Status1Bit0_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit0, "Status1Bit0_1", SlaveDiatStatus1Bit0Enums.Status1Bit0_1, "true");

                //Bit 1: Parameter fault. Parameters are not understood by the slave.
                IBuilderEnumType enumTypeBit1 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit1.Type, SlaveDiatStatus1Bit1Enums.Status1Bit1_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit1, "Status1Bit1_0", SlaveDiatStatus1Bit1Enums.Status1Bit1_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit1, "Status1Bit1_1", SlaveDiatStatus1Bit1Enums.Status1Bit1_1, "true");

                //Bit 2: Parameter reset sycle (master -> slave)
                IBuilderEnumType enumTypeBit2 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit2.Type, SlaveDiatStatus1Bit2Enums.Status1Bit2_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit2, "Status1Bit2_0", SlaveDiatStatus1Bit2Enums.Status1Bit2_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit2, "Status1Bit2_1", SlaveDiatStatus1Bit2Enums.Status1Bit2_1, "true");

                //Bit 3: Configuration error. Slaves configuration is different than configured. Depends on slave documentation
                IBuilderEnumType enumTypeBit3 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit3.Type, SlaveDiatStatus1Bit3Enums.Status1Bit3_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit3, "Status1Bit3_0", SlaveDiatStatus1Bit3Enums.Status1Bit3_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit3, "Status1Bit3_1", SlaveDiatStatus1Bit3Enums.Status1Bit3_1, "true");

                //Bit 4: Extended diagnostics
                IBuilderEnumType extnumTypeBit4 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit4.Type, SlaveDiatStatus1Bit4Enums.Status1Bit4_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, extnumTypeBit4, "Status1Bit4_0", SlaveDiatStatus1Bit4Enums.Status1Bit4_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, extnumTypeBit4, "Status1Bit4_1", SlaveDiatStatus1Bit4Enums.Status1Bit4_1, "true");

                //Bit 5: Function disabled (e.g. reserved diagnsotics fields are set without Bit 7 set)
                IBuilderEnumType enumTypeBit5 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit5.Type, SlaveDiatStatus1Bit5Enums.Status1Bit5_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit5, "Status1Bit5_0", SlaveDiatStatus1Bit5Enums.Status1Bit5_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit5, "Status1Bit5_1", SlaveDiatStatus1Bit5Enums.Status1Bit5_1, "true");

                //Bit 6: Slave has the master address 127 assigned - Station address. (only returned from slaves, NOT from master as in GSD text stands)
                IBuilderEnumType enumTypeBit6 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit6.Type, SlaveDiatStatus1Bit6Enums.Status1Bit6_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit6, "Status1Bit6_0", SlaveDiatStatus1Bit6Enums.Status1Bit6_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit6, "Status1Bit6_1", SlaveDiatStatus1Bit6Enums.Status1Bit6_1, "true");

                //Bit 7: The slave is disabled as it does not react within watchdog-time.
                //Known Side effect: Without a real master connected, this bit cannot be reset. Master might have to be restarted or the entire communication stack reinitialized.
                IBuilderEnumType enumTypeBit7 = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit7.Type, SlaveDiatStatus1Bit7Enums.Status1Bit7_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit7, "Status1Bit7_0", SlaveDiatStatus1Bit7Enums.Status1Bit7_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit7, "Status1Bit7_1", SlaveDiatStatus1Bit7Enums.Status1Bit7_1, "true");

                //Status 2

                IBuilderEnumType enumTypeBit02 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit0.Type, SlaveDiatStatus2Bit0Enums.Status2Bit0_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit02, "Status2Bit0_0", SlaveDiatStatus2Bit0Enums.Status2Bit0_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit02, "Status2Bit0_1", SlaveDiatStatus2Bit0Enums.Status2Bit0_1, "true");

                IBuilderEnumType enumTypeBit12 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit1.Type, SlaveDiatStatus2Bit1Enums.Status2Bit1_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit12, "Status2Bit1_0", SlaveDiatStatus2Bit1Enums.Status2Bit1_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit12, "Status2Bit1_1", SlaveDiatStatus2Bit1Enums.Status2Bit1_1, "true");

                //Bit 2: Response monitoring active
                IBuilderEnumType enumTypeBit22 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit2.Type, SlaveDiatStatus2Bit2Enums.Status2Bit2_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit22, "Status2Bit2_0", SlaveDiatStatus2Bit2Enums.Status2Bit2_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit22, "Status2Bit2_1", SlaveDiatStatus2Bit2Enums.Status2Bit2_1, "true");

                IBuilderEnumType enumTypeBit32 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit3.Type, SlaveDiatStatus2Bit3Enums.Status2Bit3_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit32, "Status2Bit3_0", SlaveDiatStatus2Bit3Enums.Status2Bit3_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit32, "Status2Bit3_1", SlaveDiatStatus2Bit3Enums.Status2Bit3_1, "true");

                IBuilderEnumType enumTypeBit42 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit4.Type, SlaveDiatStatus2Bit4Enums.Status2Bit4_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit42, "Status2Bit4_0", SlaveDiatStatus2Bit4Enums.Status2Bit4_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit42, "Status2Bit4_1", SlaveDiatStatus2Bit4Enums.Status2Bit4_1, "true");

                //Bit 5: reserved = 0
                IBuilderEnumType enumTypeBit52 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit5.Type, SlaveDiatStatus2Bit5Enums.Status2Bit5_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit52, "Status2Bit5_0", SlaveDiatStatus2Bit5Enums.Status2Bit5_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit52, "Status2Bit5_1", SlaveDiatStatus2Bit5Enums.Status2Bit5_1, "true");

                //Bit 6: FDL Lock
                IBuilderEnumType enumTypeBit62 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit6.Type, SlaveDiatStatus2Bit6Enums.Status2Bit6_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit62, "Status2Bit6_0", SlaveDiatStatus2Bit6Enums.Status2Bit6_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit62, "Status2Bit6_1", SlaveDiatStatus2Bit6Enums.Status2Bit6_1, "true");

                //Bit 7: Prm_fault (only returned from slaves, NOT from master as in GSD text stands.)
                IBuilderEnumType enumTypeBit72 = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit7.Type, SlaveDiatStatus2Bit7Enums.Status2Bit7_1.Type);
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit72, "Status2Bit7_0", SlaveDiatStatus2Bit7Enums.Status2Bit7_0, "false");
                GsdDeviceDescriptionConverter.AddEnum(builder, enumTypeBit72, "Status2Bit7_1", SlaveDiatStatus2Bit7Enums.Status2Bit7_1, "true");

                // Status1, and Status2 below it, are bitfield types with eight components each,
                // and every bit defaults to "false".
                IBuilderBitfieldType slaveStatusBitfieldStatus1 = builder.AddBitfieldType(SlaveDiagStatus.Status1.Name, SlaveDiagStatus.Status1.Type);

                IBuilderValueType value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit0.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit0);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit1.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit1);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit2.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit2);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit3.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit3);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit4.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit4);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit5.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit5);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit6.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit6);

                value1 = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit7.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus1, value1, SlaveDiagStatus1Components.Status1_Bit7);

                IBuilderBitfieldType slaveStatusBitfieldStatus2 = builder.AddBitfieldType(SlaveDiagStatus.Status2.Name, SlaveDiagStatus.Status2.Type);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit0.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit0);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit1.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit1);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit2.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit2);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit3.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit3);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit4.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit4);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit5.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit5);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit6.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit6);

                value1 = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit7.Type);
                value1.SetDefaultValue("false");
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveStatusBitfieldStatus2, value1, SlaveDiagStatus2Components.Status2_Bit7);

                int nExtDiagDataLength = 0;
                // Length of the extended diagnosis part. When it is 0, the ExtDiagLen and ExtDiag
                // components are left out of the SlaveDiag struct below.
                string stExtDiagDataType = GetExtDiagType(gsdFile, out nExtDiagDataLength);

                // SlaveDiag always starts with six fixed components: Status1, Status2, Status3
                // (carrying a description), the master address and the two ident number halves.
                IBuilderStructType slaveDiagStruct = builder.AddStructType(SlaveParams.SlaveDiag.Type);
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.Status1);
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.Status2);

                IBuilderComponent componentStatus3;
                componentStatus3 = GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.Status3);
                IBuilderStringRef description_3_7_8 = builder.AddStringRef("", "Status3.Bit78", "If Bit 7 set then extended diagnosis overflow");
                componentStatus3.SetDescription(description_3_7_8);

                GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.MasterAddress);
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.IdentNumberHigh);
                GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.IdentNumberLow);
                if (nExtDiagDataLength > 0)
                {
                    GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.ExtDiagLen);
                    GsdDeviceDescriptionConverter.AddComponent(builder, slaveDiagStruct, SlaveDiagComponents.ExtDiag, stExtDiagDataType);
                }
                // The default is built for the same extended length, so the struct and its default
                // agree. SlaveDiag is registered as a state diagnosis parameter, read-only for
                // both access rights.
                value = GsdDeviceDescriptionConverter.BuildeSlaveDiagDefault(builder, nExtDiagDataLength);
                param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.SlaveDiag, value);
                GsdDeviceDescriptionConverter.SetDiagParameter(param, DiagType.State, AccessRight.ReadOnly, AccessRight.ReadOnly);

                // The acknowledge parameter defaults to 0. It differs from SlaveDiag in its
                // DiagType and in its second access right, which is ReadWrite.
                value = builder.CreateValueType(SlaveParams.SlaveDiagAcknowledge.Type);
                value.SetDefaultValue("0");
                param = GsdDeviceDescriptionConverter.AddParameter(builder, connector, SlaveParams.SlaveDiagAcknowledge, value);
                GsdDeviceDescriptionConverter.SetDiagParameter(param, DiagType.Acknowledge, AccessRight.ReadOnly, AccessRight.ReadWrite);
            }
        }

        /// <summary>
        /// Default value for SlavePrmData. The station status combines UseWd and
        /// DisableResponseMonitoring; wdFact1 and wdFact2 default to 10 and minTsdr to 11.
        /// identNumber is the GSD ident number made into two bytes by BuildMotorolaValue, and group
        /// gets no value here. userPrmData is added only when BuildUsrPrmDataDefault returns a
        /// value, matching the optional component in the type.
        /// </summary>
        internal static IBuilderValueType BuildSlavePrmDataDefault(IBuilder builder, byte[] data, byte[] dataF, GsdFile gsdFile)
        {
            IBuilderValueType valueSlavePrmData = builder.CreateValueType(SlaveParams.SlavePrmData.Type);
            int data0 = (int)SlStationStatus.UseWd | (int)SlStationStatus.DisableResponseMonitoring;

            valueSlavePrmData.AddElementValue(SlavePrmDataComponents.stationStatus.Name, data0.ToString("d"));
            valueSlavePrmData.AddElementValue(SlavePrmDataComponents.wdFact1.Name, "10");
            valueSlavePrmData.AddElementValue(SlavePrmDataComponents.wdFact2.Name, "10");
            valueSlavePrmData.AddElementValue(SlavePrmDataComponents.minTsdr.Name, "11");

            valueSlavePrmData.AddElementValue(SlavePrmDataComponents.identNumber.Name, ParameterUtil.ByteArrayToByteString(ParameterUtil.BuildMotorolaValue(gsdFile.IdentNumber, 2)));

            IBuilderValueType valueUsrPrmData = GsdDeviceDescriptionConverter.BuildUsrPrmDataDefault(builder, data, dataF);
            if (valueUsrPrmData != null)
            {
                valueSlavePrmData.AddElementValue(SlavePrmDataComponents.userPrmData.Name, valueUsrPrmData);
            }

            return valueSlavePrmData;
        }

        /// <summary>
        /// Fills seven of the nine SlavePrmSet components from the GSD file, with numbers written
        /// in decimal; slaveType is passed on without conversion.
        /// </summary>
        private IBuilderValueType BuildeSlavePrmSetDefault(IBuilder builder, GsdFile gsdFile)
        {
            IBuilderValueType valueSlavePrmSet = builder.CreateValueType(SlaveParams.SlavePrmSet.Type);
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.slFlag.Name, BuildSlFlagsDefault(gsdFile).ToString("d"));
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.slaveType.Name, gsdFile.SlaveType);
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.maxDiagDataLen.Name, gsdFile.MaxDiagLen.ToString("d"));
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.maxAlarmLen.Name, gsdFile.MaxAlarmLen.ToString("d"));
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.maxChannelDataLen.Name, gsdFile.MaxChannelDataLength.ToString("d"));
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.diagUpdDelay.Name, gsdFile.DiagUpdDelay.ToString("d"));
            valueSlavePrmSet.AddElementValue(SlavePrmComponents.alarmMode.Name, gsdFile.AlarmMode.ToString("d"));

            return valueSlavePrmSet;
        }

        /// <summary>
        /// Starts from Active and ORs in one flag per GSD capability. Example: a DPV1 slave with
        /// fail-safe support yields Active | DpV1Device | FailSafe. The cast keeps only the low
        /// eight bits of the combined value.
        /// </summary>
        private byte BuildSlFlagsDefault(GsdFile gsdFile)
        {
            SlFlagType eflag = SlFlagType.Active;

            if (gsdFile.Dpv1DataTypes)
            {
                eflag |= SlFlagType.DataTypesSupported;
            }
            if (gsdFile.IsDPV1Slave)
            {
                eflag |= SlFlagType.DpV1Device;
            }
            if (gsdFile.FailSafe)
            {
                eflag |= SlFlagType.FailSafe;
            }

            return (byte)eflag;
        }

        /// <summary>
        /// The extended diagnosis length is MaxDiagLen minus 6; MaxDiagLen 16 gives 10 and a
        /// 10-byte array type. If the result is 0 or less, a GSD that states a maximum gets 0 and
        /// null is returned, while a GSD that states none gets 238 bytes.
        /// </summary>
        private string GetExtDiagType(GsdFile gsdFile, out int nExtDiagLen)
        {
            nExtDiagLen = (int)gsdFile.MaxDiagLen - 6;
            if (nExtDiagLen <= 0)
            {
                if (gsdFile.HasMaxDiagLen)
                {
                    nExtDiagLen = 0; //No Ext_Diag_Data exchanged
                }
                else
                {
                    nExtDiagLen = 238; //No maximum given: use the default length
                }
            }
            if (nExtDiagLen > 0)
            {
                string stUsrPrmDataLength = StdTypes.BuildArrayType(BaseTypes.Byte, nExtDiagLen);
                return stUsrPrmDataLength;
            }
            return null;
        }


        /// <summary>
        /// The repository is looked up again on every access. The explicit cast throws if the
        /// registered instance does not implement IDeviceRepository.
        /// </summary>
        private static IDeviceRepository DeviceRepository
        {
            get
            {
                return (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            }
        }

        /// <summary>
        /// A new builder is created for each device description. The as-cast yields null for an
        /// instance that is not IBuilder2; CreateProfibusDevice then fails at its first builder
        /// call and returns an empty string.
        /// </summary>
        private IBuilder2 CreateBuilder()
        {
            return ComponentManager.Singleton.CreateInstance(GUID_DEVICEDESCRIPTIONBUILDER) as IBuilder2;
        }
        #endregion //COMPONENT INTERNALS
    }
}
