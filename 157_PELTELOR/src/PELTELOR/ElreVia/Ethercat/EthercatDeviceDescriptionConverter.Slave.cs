/*
 * Turns one slave of a description file into the converter's ETCDevice record (CreateETCDevice),
 * then writes a device description for it through the description builder (CreateSlaveDevice).
 * CreateETCDevice stores vendor id, product code and revision as prefix-less hex digit strings,
 * and CreateSlaveDevice parses those strings back as hex, so the two methods must keep the same
 * format. CreateSlaveDevice adds its parts in order: identification, device info, a child
 * connector with general, Rx and Tx parameter sections, one I/O channel per PDO entry
 * (AddSlaveChannels), and the description file reference. It writes the stream only at the end.
 * AddSlaveParameter is the shared helper for the plain parameters, and AddSlaveChannels uses it
 * for its channel counts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EthercatDeviceDescriptionConverter
    {
        /// <summary>
        /// The slave of a description file as the converter keeps it: vendor id, product code and
        /// revision as hex digits without prefix (as GetDeviceIdString puts them together), the names
        /// and the description's device itself.
        /// </summary>
        internal static ETCDevice CreateETCDevice(ETCXmlDevice xmlDevice)
        {
            ETCDevice dev = new ETCDevice();
            EtherCATInfoDescriptionsDevice device = xmlDevice.Device;
            // The description's own device is kept so that CreateSlaveDevice can later read its
            // RxPdo and TxPdo arrays.
            dev.descriptionDevice = device;
            dev.sFileName = xmlDevice.sFileName;
            // Without a Vendor element, sID and sVendorName keep whatever ETCDevice starts them
            // with.
            if (xmlDevice.Vendor != null)
            {
                dev.sID = HexDigits(xmlDevice.Vendor.Id);
                if (xmlDevice.Vendor.Name != null && xmlDevice.Vendor.Name.Length > 0)
                    dev.sVendorName = xmlDevice.Vendor.Name[0].Value;
            }
            if (device.Type != null)
            {
                dev.sName = device.Type.Value;
                // A ProductCode of "#x0000000A" is stored as "A", because HexDigits drops the
                // prefix and the leading zeros.
                dev.sProductCode = HexDigits(device.Type.ProductCode);
                dev.sProductRevisionNo = HexDigits(device.Type.RevisionNo);
            }
            // Without a Name element, the full name falls back to the short type name, for example
            // "EL1008" for both.
            dev.sfullName = (device.Name != null && device.Name.Length > 0) ? device.Name[0].Value : dev.sName;
            dev.sdevicePhys = device.Physics;
            // A missing PDO array counts as zero PDOs, not as an error.
            dev.nNumberofRxPDOs = device.RxPdo == null ? 0 : device.RxPdo.Length;
            dev.nNumberofTxPDOs = device.TxPdo == null ? 0 : device.TxPdo.Length;
            return dev;
        }

        /// <summary>"#x1A2B" or "0x1A2B" give "1A2B", a decimal number its hex digits; null or nothing else gives "0".</summary>
        private static string HexDigits(string stValue)
        {
            uint ui;
            if (stValue != null && XMLFileHelper.GetHexValue(stValue, out ui))
                return ui.ToString("X");
            return "0";
        }

        /// <summary>
        /// Writes the device description of one slave to the stream: identification (vendor, product
        /// code and revision), device info, the slave connector under a master with the slave's
        /// identity and address, its Rx and Tx PDOs, and the description file itself.
        /// </summary>
        internal void CreateSlaveDevice(Stream stream, ETCDevice dev)
        {
            IBuilder3 builder = CreateBuilder();
            builder.SetStringsNamespace(PREFIX_LOCAL);
            builder.SetTypesNamespace(PREFIX_LOCAL_TYPES);
            builder.SetFilesNamespace(PREFIX_LOCAL);
            // The import version is set only on builders that implement IBuilder5; older builders
            // skip it.
            if (builder is IBuilder5)
                (builder as IBuilder5).SetImportPluginVersion(EthercatImportVersion);

            EtherCATInfoDescriptionsDevice device = dev.descriptionDevice;

            uint uiRevision;
            // If the digits do not parse, uiRevision stays 0 and the version becomes "0.0".
            uint.TryParse(dev.sProductRevisionNo, NumberStyles.HexNumber, null, out uiRevision);
            // The version shows the revision's high and low word, revision 16#00010002 gives "1.2".
            string stVersion = (uiRevision >> 16).ToString() + "." + (uiRevision & 0xFFFF).ToString();
            IBuilderDeviceIdentification deviceIdentification = builder.CreateDeviceIdentification(ETCConstants.SLAVE_TYPE, dev.GetDeviceIdString(), stVersion);

            IBuilderStringRef refDeviceName = builder.AddStringRef(ETCConstants.LANG_E, "devicename", dev.sfullName);
            IBuilderStringRef refInstanceName = builder.AddStringRef(ETCConstants.LANG_E, "instancename", BuildStringIdentifier(dev.sName));
            IBuilderStringRef refTypeDesc = builder.AddStringRef(ETCConstants.LANG_E, "typedevicedescription",
                "EtherCAT Slave imported from Slave XML: " + Path.GetFileName(dev.sFileName) + " Device: " + dev.sfullName);
            // This builds the key of the vendor string: spaces are removed and every other
            // non-alphanumeric character becomes 'a', so "Foo & Co." gives "FooaCoa".
            string strVendor = Regex.Replace(dev.sVendorName.Replace(" ", ""), "[^a-zA-Z0-9]", "a");
            IBuilderStringRef refVendor = builder.AddStringRef(ETCConstants.LANG_E, strVendor, dev.sVendorName);
            IBuilderDeviceInfo deviceInfo = builder.CreateDeviceInfo(refDeviceName, refTypeDesc, refVendor, dev.sName, null, null, refInstanceName);
            deviceInfo.AddCategory(ETCConstants.SLAVE_TYPE);

            // bHide from the ETCDevice decides whether the generated device is hidden.
            IBuilderDevice2 slave = builder.CreateDevice2(dev.bHide, deviceIdentification, deviceInfo);
            IBuilderSlotAdapter scanSlot = slave.CreateSlotAdapter(1, false);
            IBuilderConnector2 conSlave = (IBuilderConnector2)slave.AddConnector(ETCConstants.SLAVE_TYPE, INTERFACE_COMMON_ETHC, scanSlot);
            conSlave.SetConnectorRole(ConnectorRole.Child);
            conSlave.SetExplicit(false);
            conSlave.SetHostPath(-1);
            // Connector id 1 is the slave connector; all the sections and channels below are
            // attached to it.
            conSlave.SetConnectorId(1);
            conSlave.SetInterfaceName(builder.AddStringRef(ETCConstants.LANG_E, "EtherCATSlave", "EtherCAT"));

            // General: identity and address
            IBuilderParameterSection general = conSlave.AddParameterSection(builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_GENERAL, ETCConstants.ETC_PARAMETERSECTION_GENERAL));
            uint uiVendor, uiProduct;
            // The hex digit strings are parsed back to numbers and stored as decimal defaults: sID
            // "2" becomes "2" and sProductCode "A" becomes "10".
            uint.TryParse(dev.sID, NumberStyles.HexNumber, null, out uiVendor);
            uint.TryParse(dev.sProductCode, NumberStyles.HexNumber, null, out uiProduct);
            AddSlaveParameter(builder, general, ETCConstants.ETC_VENDORIDSLAVE, "VendorId", "Vendor id", PREFIX_STD_DWORD, uiVendor.ToString(), true);
            AddSlaveParameter(builder, general, ETCConstants.ETC_PRODUCTCODESLAVE, ETCConstants.ETC_PARAMETER_PRODUCTCODESLAVE, ETCConstants.ETC_NAME_PRODUCTCODESLAVE, PREFIX_STD_DWORD, uiProduct.ToString(), true);
            AddSlaveParameter(builder, general, ETCConstants.ETC_REVNUMBEROFSLAVE, ETCConstants.ETC_PARAMETER_REVNUMBEROFSLAVE, ETCConstants.ETC_NAME_REVNUMBEROFSLAVE, PREFIX_STD_DWORD, uiRevision.ToString(), true);
            // The addresses and the station alias start at 0 and are meant to be set later in the
            // project.
            AddSlaveParameter(builder, general, ETCConstants.ETC_PHYSADRPARAADR, "PhysicalAddress", "EtherCAT address", PREFIX_STD_UINT, "0", true);
            AddSlaveParameter(builder, general, ETCConstants.ETC_AUTOINCPARAADR, "AutoIncAddress", "Auto-increment address", PREFIX_STD_INT, "0", true);
            AddSlaveParameter(builder, general, ETCConstants.ETC_STATIONALIAS, "StationAlias", "Station alias", PREFIX_STD_UINT, "0", true);

            // The PDO structures are created once, before either the Rx or the Tx section is
            // filled.
            CreatePdoStructs(builder);

            // RxPDOs
            IBuilderParameterSection rxSection = conSlave.AddParameterSection(builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_RX, ETCConstants.ETC_PARAMETERSECTION_RX));
            // The count comes from CreateETCDevice, so it is 0 when the device has no RxPdo
            // element.
            AddSlaveParameter(builder, rxSection, ETCConstants.ETC_NORXPDO, "Parameter_NumberOfRx", "Number of RxPDOs of the Slave", PREFIX_STD_DWORD, dev.nNumberofRxPDOs.ToString(), true);
            if (device.RxPdo != null)
                FillPdoStructs(builder, conSlave, rxSection, device.RxPdo, ETCConstants.ETC_RXPDO_ENTRIES, ETCConstants.ETC_RXPDO_INFOENTRIES);

            // TxPDOs
            IBuilderParameterSection txSection = conSlave.AddParameterSection(builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_TX, ETCConstants.ETC_PARAMETERSECTION_TX));
            AddSlaveParameter(builder, txSection, ETCConstants.ETC_NOTXPDO, "Parameter_NumberOfTx", "Number of TxPDOs of the Slave", PREFIX_STD_DWORD, dev.nNumberofTxPDOs.ToString(), true);
            if (device.TxPdo != null)
                FillPdoStructs(builder, conSlave, txSection, device.TxPdo, ETCConstants.ETC_TXPDO_ENTRIES, ETCConstants.ETC_TXPDO_INFOENTRIES);

            // The I/O channels of the PDO entries: outputs of the RxPDOs, inputs of the TxPDOs
            AddSlaveChannels(builder, conSlave, device.RxPdo, true);
            // The Tx pass counts its channels again from ETC_INP, so input ids do not depend on
            // how many output channels the Rx pass made.
            AddSlaveChannels(builder, conSlave, device.TxPdo, false);
            // The extra editors are shown only on connectors that support IBuilderConnector4.
            if (conSlave is IBuilderConnector4)
            {
                (conSlave as IBuilderConnector4).AddShowEditor("DeviceInformation");
                (conSlave as IBuilderConnector4).AddShowEditor("IoMappingEditor");
            }

            // the description file, for the editors
            IBuilderFileRef fileRef = builder.AddFileRef(null, "local", "XMLFile", dev.sFileName);
            // The file reference goes under FILEKEY_COMMON_XML so that the editors can open the
            // slave's XML again.
            deviceInfo.AddFileRef(ETCConstants.FILEKEY_COMMON_XML, fileRef);

            // The stream is written only after every part has been added to the builder.
            builder.BuildDeviceDescription(stream);
        }

        /// <summary>
        /// One output (or input) channel for each entry of the PDOs, numbered from ETC_OUT (ETC_INP) + 1, and the channel counts, as
        /// LoadSavePDOData.SaveMappingToConfig keeps them: BOOL, FLOAT, REAL32 and REAL64 become BIT, REAL, REAL
        /// and LREAL, a BIT entry wider than one bit one BIT channel per bit; an entry without data type or with
        /// index 0 gets a type from its size and no access, as do the entries of an FSoE PDO.
        /// </summary>
        private static void AddSlaveChannels(IBuilder3 builder, IBuilderConnector2 connector, EtherCATModuleClass.PdoType[] pdos, bool bOutputs)
        {
            // Outputs and inputs use separate id ranges, and the first channel of each is base +
            // 1.
            int nBaseId = bOutputs ? ETCConstants.ETC_OUT : ETCConstants.ETC_INP;
            // nCount runs across all PDOs and all their entries, so channel ids stay consecutive
            // over PDO boundaries.
            int nCount = 0;
            foreach (EtherCATModuleClass.PdoType pdo in pdos ?? new EtherCATModuleClass.PdoType[0])
            {
                // A PDO counts as FSoE when its first name contains "fsoe" in any letter case, for
                // example "FSoE RxPDO".
                bool bFsoe = pdo.Name != null && pdo.Name.Length > 0 && (pdo.Name[0].Value ?? "").ToLowerInvariant().Contains("fsoe");
                foreach (EtherCATModuleClass.PdoTypeEntry entry in pdo.Entry ?? new EtherCATModuleClass.PdoTypeEntry[0])
                {
                    string stType = entry.DataType == null || entry.DataType.Value == null ? "" : entry.DataType.Value.ToUpperInvariant();
                    // Examples of the mapping: "BOOL" gives BIT, "REAL32" and "FLOAT" give REAL,
                    // "REAL64" gives LREAL, and "BIT2" gives BIT. Any other type is kept as
                    // written.
                    stType = stType == "BOOL" ? "BIT" : stType == "FLOAT" || stType == "REAL32" ? "REAL" : stType == "REAL64" ? "LREAL" : stType.StartsWith("BIT") ? "BIT" : stType;
                    // Only BIT entries are split: a BIT entry with BitLen 4 gives four channels,
                    // while a 16-bit UINT entry gives one channel.
                    int nLength = stType == "BIT" && entry.BitLen > 1 ? entry.BitLen : 1;
                    uint uiIndex;
                    bool bAccess = !bFsoe;
                    // Because of short-circuiting, the index is parsed only when a type is
                    // present. An unparseable index or index 0 also leads to the size-based
                    // fallback.
                    if (stType == "" || !XMLFileHelper.GetHexValue(entry.Index.Value, out uiIndex) || uiIndex == 0)
                    {
                        bAccess = false;
                        // The fallback type follows BitLen: 8 gives USINT, 16 gives INT, 32 gives
                        // DWORD, and any other width gives BIT with one channel per bit. BitLen 5
                        // makes five channels, and BitLen 0 makes none.
                        stType = entry.BitLen == 8 ? "USINT" : entry.BitLen == 16 ? "INT" : entry.BitLen == 32 ? "DWORD" : "BIT";
                        nLength = stType == "BIT" ? entry.BitLen : 1;
                    }
                    // Every bit channel split from one entry shares the entry's name.
                    string stName = entry.Name != null && entry.Name.Length > 0 ? entry.Name[0].Value : string.Empty;
                    for (int i = 0; i < nLength; i++)
                    {
                        // The counter is raised before use, so the first channel id is nBaseId + 1
                        // and nCount ends equal to the number of channels.
                        nCount++;
                        // The string id is the channel id in hex, so two channels with the same id
                        // would share one string key.
                        IBuilderStringRef refName = builder.AddStringRef(ETCConstants.LANG_E, "Channel" + (nBaseId + nCount).ToString("X"), stName);
                        IBuilderParameter parameter = connector.AddParameter(nBaseId + nCount, PREFIX_STD + ":" + stType, refName, builder.CreateValueType(PREFIX_STD + ":" + stType));
                        parameter.SetAttributeChannel(bOutputs ? ChannelType.Output : ChannelType.Input);
                        // Fallback entries and the entries of FSoE PDOs get no online or offline
                        // access; all other channels get read-write.
                        parameter.SetAttributeOnlineAccess(bAccess ? AccessRight.ReadWrite : AccessRight.None);
                        parameter.SetAttributeOfflineAccess(bAccess ? AccessRight.ReadWrite : AccessRight.None);
                    }
                }
            }
            if (bOutputs)
            {
                // The map count and the info count get the same value, and both are written even
                // when nCount is 0.
                AddSlaveParameter(builder, connector, ETCConstants.ETC_MAPNUMBEROFOUTPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFOUTPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFOUTPUTS, PREFIX_STD_DWORD, nCount.ToString(), true);
                AddSlaveParameter(builder, connector, ETCConstants.ETC_MAPNUMBEROFOUTPUTINFOS, ETCConstants.ETC_NAME_NUMBEROFOUTPUTINFO, ETCConstants.ETC_NAME_NUMBEROFOUTPUTINFO, PREFIX_STD_DWORD, nCount.ToString(), true);
            }
            else
            {
                AddSlaveParameter(builder, connector, ETCConstants.ETC_MAPNUMBEROFINPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFINPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFINPUTS, PREFIX_STD_DWORD, nCount.ToString(), true);
                AddSlaveParameter(builder, connector, ETCConstants.ETC_MAPNUMBEROFINPUTSINFOS, ETCConstants.ETC_NAME_NUMBEROFINPUTINFO, ETCConstants.ETC_NAME_NUMBEROFINPUTINFO, PREFIX_STD_DWORD, nCount.ToString(), true);
            }
        }

        /// <summary>
        /// Creates a parameter with a default value and offline read-write access; online access is
        /// not set here, and bDownload decides whether the parameter is downloaded.
        /// </summary>
        private static void AddSlaveParameter(IBuilder3 builder, IBuilderParameterSection section, int nId, string stIdentifier, string stName, string stType, string stDefault, bool bDownload)
        {
            IBuilderStringRef refName = builder.AddStringRef(ETCConstants.LANG_E, stIdentifier, stName);
            IBuilderValueType type = builder.CreateValueType(stType);
            type.SetDefaultValue(stDefault);
            IBuilderParameter parameter = section.AddParameter(nId, stType, refName, type);
            parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
            parameter.SetAttributeDownload(bDownload);
        }
    }
}
