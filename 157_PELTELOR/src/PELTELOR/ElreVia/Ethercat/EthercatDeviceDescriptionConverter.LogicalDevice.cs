/*
 * Turns a parsed EtherCAT logical safety device into a device description written to a stream, and
 * hands out the queued descriptions by index. GetDeviceDescription picks the builder path from the
 * runtime type of each queued entry, and logical devices go to CreateLogicalDevice. That method
 * names the device, adds a parent connector with the FSoE master library and a General parameter
 * section, and then runs every discovered external converter. Each converter produces the safety
 * description file and parameter bytes, which become file references, a custom safety
 * configuration and an FSoE parameter section. The string-reference helpers prefer German names
 * and fall back to English ones.
 */
using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Ethercat.EtherCATModuleClass;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;
using PELTELOR.ElreVia.DeviceEditorEthercat.ExternalConverter;
using System.Linq;

namespace PELTELOR.ElreVia.Ethercat
{
	public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4, IDeviceDescriptionConverterMessages
	{
        #region programming interface
		//add logical device creation
		internal void CreateLogicalDevice(System.IO.Stream stream, ETCDevice dev)
		{
            // The namespaces are set on the builder before any string, type or file reference is
            // added, so every later reference uses the local prefixes.
            IBuilder2 builder = this.CreateBuilder() as IBuilder2;
            builder.SetStringsNamespace(PREFIX_LOCAL);
            builder.SetTypesNamespace(PREFIX_LOCAL_TYPES);
            builder.SetFilesNamespace(PREFIX_LOCAL);

            // The import plugin version is only recorded when the builder also supports IBuilder5.
            if (builder is IBuilder5)
            {
                (builder as IBuilder5).SetImportPluginVersion(this.EthercatImportVersion);
            }


			// The device name is the instance name plus " FSoE", plus the module CRC when the
			// module has a type and a CRC. For example, "Drive1" with CRC "1234ABCD" gives "Drive1
			// FSoE 1234ABCD".
			string name = dev.sInstanceName;
			EtherCATInfoDescriptionsModule safetymodule = ((ETCLogicalDevice)dev).SafetyModule;

            name += " FSoE";
            if (safetymodule != null && safetymodule.Type != null && !String.IsNullOrEmpty(safetymodule.Crc32))
            {
                name += " " + safetymodule.Crc32.ToString();
            }

			// The revision uses the IEC-style 16# hexadecimal prefix, so revision "00010002"
			// becomes "Revision=16#00010002".
			string sRev = "Revision=16#";
			sRev += dev.sProductRevisionNo;

            IBuilderFileRef iconFile = null;
            // If loading or building the icon throws, iconFile stays null and the device info is
            // created without an icon.
            try
            {
                string deviceIconPath = this.CreateDeviceIconFile(SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.Ethercat.Safety.Safety.ico"), "Safety.ico");
                iconFile = this.BuildDeviceIcon(builder, deviceIconPath, false, true);
            }
            catch { }

            IBuilderStringRef nameStrId = null;
            // A name from the safety module is used when one resolves. If the module has no German
            // or English entry, the English string falls back to the device's own name.
            if (safetymodule != null && safetymodule.Name != null)
            {
                nameStrId = this.CreateNameType(builder as IBuilder3, "devicename", String.Empty, safetymodule.Name);
            }
            if (nameStrId == null)
            {
                nameStrId = builder.AddStringRef(ETCConstants.LANG_E, "devicename", dev.sName);
            }
			string stDesc = "EtherCAT Slave imported from Slave XML: ";
			stDesc += Path.GetFileName(dev.sFileName);
			stDesc += " Device: ";
			stDesc += dev.sName;
			IBuilderStringRef descId = builder.AddStringRef(ETCConstants.LANG_E, "typedevicedescription", stDesc);
            // The vendor string id loses its spaces, and any other non-alphanumeric character
            // becomes 'a'. For example, "Foo-Bar Inc." becomes "FooaBarInca". The display text
            // keeps the original vendor name.
            string sVendor = dev.sVendorName.Replace(" ", "");
            sVendor = Regex.Replace(sVendor, "[^a-zA-Z0-9]", "a");
			IBuilderStringRef vendId = builder.AddStringRef(ETCConstants.LANG_E, sVendor, dev.sVendorName);

			// device identification
			IBuilderDeviceIdentification id = builder.CreateDeviceIdentification(ETCConstants.LOGICAL_TYPE, name, sRev);

			IBuilderDeviceInfo info = builder.CreateDeviceInfo(nameStrId, descId, vendId, "", null, iconFile);
			info.AddCategory(Category.module);
			IBuilderDevice2 device = builder.CreateDevice2(dev.bHide, id, info);
            /************************
             * SafetyModule
             */
            IBuilderSlotAdapter safetyadap = device.CreateSlotAdapter(1, false);
            // The connector gets id 1. This matches the ConnectorID of 1 written into the safety
            // configuration further down, so the two must change together.
            IBuilderConnector safetyconn = device.AddConnector(ETCConstants.LOGICAL_TYPE, "Common.LogicalIO", safetyadap);
            safetyconn.SetConnectorRole(PELTELOR.ElreVia.DeviceObject.ConnectorRole.Parent);
            safetyconn.SetConnectorId(1);
            safetyconn.SetHostPath(-1);
            // Set Interface-Name
            IBuilderStringRef interfaceName = builder.AddStringRef(ETCConstants.LANG_E, "EtherCAT", "EtherCAT");
            safetyconn.SetInterfaceName(interfaceName);

            // The driver info requires the SafetyFSoEMaster library. A function block instance is
            // declared whose name is the literal placeholder $(DeviceName).
            IBuilderExtendedDriverInfo3 edriver = (safetyconn as PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder.IBuilderConnector2).SetExtendedDriverInfo(false) as IBuilderExtendedDriverInfo3;
            IBuilderLib safetylib = edriver.AddRequiredLib("SafetyFSoEMaster", "System", "*", "SafetyFSoEMaster", "SafetyFSoEMaster");

            safetylib.AddFBInstance("FSoEMaster", "$(DeviceName)");



			/************************
			 * SafetyModule/Parameters/General
			 */
            IBuilderValueType vt_general;
            IBuilderParameter param_main;

            IBuilderStringRef shGeneral = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_GENERAL, ETCConstants.ETC_PARAMETERSECTION_GENERAL);
            IBuilderParameterSection generalSection = safetyconn.AddParameterSection(shGeneral);
            ulong prodcode;
            // The product code is parsed as hex. Input that is null or not hex leaves prodcode at
            // 0. For example, "1A" is stored as the decimal default "26".
            ulong.TryParse(dev.sProductCode, NumberStyles.HexNumber, null, out prodcode);
            vt_general = builder.CreateValueType(PREFIX_STD_DWORD);
            vt_general.SetDefaultValue(Convert.ToString(prodcode));
            // A null product code is pinned to "0" explicitly. This overrides the value that was
            // already set from the failed parse.
            if (dev.sProductCode == null)
                vt_general.SetDefaultValue("0");
            IBuilderStringRef shProductCode = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PRODUCTCODESLAVE, ETCConstants.ETC_NAME_PRODUCTCODESLAVE);
            param_main = generalSection.AddParameter(ETCConstants.ETC_PRODUCTCODESLAVE, PREFIX_STD_DWORD, shProductCode, vt_general);
            param_main.SetAttributeDownload(true);
            param_main.SetAttributeFunctional(false);
            param_main.AddCustomType("");
            param_main.SetDescription(shProductCode);

            IBuilderStringRef shRevNumdber = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_REVNUMBEROFSLAVE, ETCConstants.ETC_NAME_REVNUMBEROFSLAVE);
            vt_general = builder.CreateValueType(PREFIX_STD_DWORD);
            int revno;
            // The revision number is parsed as hex into an int. If parsing fails, the default
            // value is 0.
            int.TryParse(dev.sProductRevisionNo, NumberStyles.HexNumber, null, out revno);
            vt_general.SetDefaultValue(Convert.ToString(revno));

            param_main = generalSection.AddParameter(ETCConstants.ETC_REVNUMBEROFSLAVE, PREFIX_STD_DWORD, shRevNumdber, vt_general);
            param_main.SetAttributeDownload(true);
            param_main.SetAttributeFunctional(false);
            param_main.AddCustomType("");
            param_main.SetDescription(shRevNumdber);

            EtherCATInfoDescriptionsModule safetyModule = (dev as ETCLogicalDevice).SafetyModule;

            // Without a safety module the method throws, and nothing is written to the stream.
            if (safetyModule != null)
            {
                List<IExternalConverter> convlist = new List<IExternalConverter>();

                // Every registered plugin type for IExternalConverter is instantiated. Types that
                // fail to create, or that do not yield the interface, are skipped silently.
                IEnumerable<System.Guid> iec_types = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IExternalConverter).FullName, null);

                foreach (var t in iec_types)
                {
                    try
                    {
                        var inst = ComponentManager.Singleton.CreateInstance(t) as IExternalConverter;

                        if (inst != null)
                        {
                            convlist.Add(inst);
                        }
                    }catch { }
                }

                // When no converter exists, the builder is flagged as missing an external
                // converter. The loop below then does nothing, so the description is built without
                // safety files or an FSoE section.
                if (convlist.Count == 0)
                {
                    // no converter available. Set external conv missing
                    if (builder is IBuilder6)
                    {
                        (builder as IBuilder6).SetExternalConverterMissing();
                    }
                }

                // The converter fills safeprm through the ref argument. Later steps read its
                // Length to size the FSoE parameter and its bit length.
                byte[] safeprm = null;

                // Each converter in the list runs in turn. Each one writes to the same temp file
                // names and adds its own file references, custom type and FSoE section.
                foreach (IExternalConverter conv in convlist)
                {
                    try
                    {
                        if (conv != null)
                        {
                            if (builder is IBuilder6)
                            {
                                (builder as IBuilder6).SetExternalConverterPluginVersion(this.EthercatExternalImportVersion);
                            }

                            // GetTempPath is called before _stTempPath is read for the temp file
                            // paths.
                            this.GetTempPath();
                            // For a source file "Device.xml", the outputs are "Device.sdd.xml" and
                            // "Device.sdd.xml.crc" in the temp folder.
                            string tempxml = Path.Combine(this._stTempPath, Path.GetFileNameWithoutExtension(dev.sFileName) + ".sdd.xml");
                            string tempcrc = Path.Combine(this._stTempPath, Path.GetFileNameWithoutExtension(dev.sFileName) + ".sdd.xml.crc");
                            conv.GenerateDevice(dev.sFileName, dev.sName, tempxml, safetyModule.Type.ModuleIdent, ref safeprm);

                            var sddXml = builder.AddFileRef(null, "local", "SafetyDescription", tempxml);
                            var sddCrc = builder.AddFileRef(null, "local", "SafetyDescriptionCRC", tempcrc);

                            // The same two files are registered under both the safety description
                            // keys and the safety mapping keys.
                            info.AddFileRef("Common.File.SafetyDescription", sddXml);
                            info.AddFileRef("Common.File.SafetyDescriptionCRC", sddCrc);
                            info.AddFileRef("Common.File.SafetyMapping", sddXml);
                            info.AddFileRef("Common.File.SafetyMappingCRC", sddCrc);


                            // The safety configuration is only attached when the device info
                            // supports custom types. Without that support, the FSoE parameter
                            // section is also skipped.
                            var addcustomtype_ref = info as IBuilderAddCustomType;
                            if (addcustomtype_ref != null)
                            {
                                var safetyconfig = new SafetyConfig();
                                safetyconfig.MappingParameter = new MappingParameter();
                                // The input and output mapping ID ranges are set here as fixed
                                // constants.
                                safetyconfig.MappingParameter.Inputs.StartID = 0x2000003L;
                                safetyconfig.MappingParameter.Inputs.EndID = 0x20000C8L;
                                safetyconfig.MappingParameter.Outputs.StartID = 0x1000003L;
                                safetyconfig.MappingParameter.Outputs.EndID = 0x10000C8L;
                                safetyconfig.ConnectorID = 1;

                                var prmdata = new SafetyConfigParameter();
                                prmdata.ParamID = ETCConstants.ETC_FSOE_SAFETYPARAM;

                                var component = new Component();
                                component.Path = "-";

                                var section = new Section();
                                // The section length is in bits, so 16 parameter bytes give a
                                // length of 128 at offset 0.
                                section.Length = (uint)safeprm.Length * 8;
                                section.Offset = 0;
                                component.Sections.Add(section);

                                prmdata.Components.Add(component);

                                safetyconfig.AddProtocolParameter(prmdata);


                                // The configuration object is wrapped in an ObjectNode and cast to
                                // an XmlElement, so it can be added as a custom type on the device
                                // info.
                                ObjectNode rg_safety = new ObjectNode(safetyconfig);
                                addcustomtype_ref.AddCustomType((XmlElement)rg_safety);


                                var sectionStr = builder.AddStringRef(ETCConstants.LANG_E, "FSoE", "FSoE");
                                var parameterSection = safetyconn.AddParameterSection(sectionStr);

                                var refstr = builder.AddStringRef(ETCConstants.LANG_E, "FSoeSafetyParameters", "FSoeSafetyParameters");
                                // The array type bounds come from the byte count, so 16 bytes give
                                // "std:ARRAY[0..15] OF BYTE". The same string is passed as the
                                // parameter type. The default value is the bytes rendered in hex.
                                var vt = builder.CreateValueType(String.Format("std:ARRAY[0..{0}] OF BYTE", safeprm.Length - 1));
                                var str = PrmDataUtil.ConvertArrayToString(safeprm, DisplayMode.Hex);
                                vt.SetDefaultValue(str);
                                var param = parameterSection.AddParameter(ETCConstants.ETC_FSOE_SAFETYPARAM, String.Format("std:ARRAY[0..{0}] OF BYTE", safeprm.Length - 1), refstr, vt);
                                // The safety parameters are downloaded. They are read-only online
                                // and editable offline.
                                param.SetAttributeDownload(true);
                                param.SetAttributeChannel(ChannelType.None);
                                param.SetAttributeOnlineAccess(AccessRight.Read);
                                param.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                                var desc = builder.AddStringRef(ETCConstants.LANG_E, "FSoeSafetyParametersDescr", "FSoe safety parameters");
                                param.SetDescription(desc);

                                // Only devices that support a safe CRC get the extra BOOL
                                // parameter. It defaults to FALSE, is not downloaded, and is
                                // read-only both online and offline.
                                if (dev.bSupportsSafeCRC)
                                {
                                    var crcValueType = builder.CreateValueType("std:BOOL");
                                    crcValueType.SetDefaultValue("FALSE");
                                    var crcName = builder.AddStringRef(ETCConstants.LANG_E, "FSoeSafeCRC", "FSoeSafeCRC");
                                    var crcParameter = parameterSection.AddParameter(ETCConstants.ETC_FSOE_SAVECRCVALUE, "std:BOOL", crcName, crcValueType);
                                    crcParameter.SetAttributeDownload(false);
                                    crcParameter.SetAttributeChannel(ChannelType.None);
                                    crcParameter.SetAttributeOnlineAccess(AccessRight.Read);
                                    crcParameter.SetAttributeOfflineAccess(AccessRight.Read);
                                }

                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A failing converter is logged as an error prefixed with the source file
                        // name and also shown to the user. The method then returns before
                        // BuildDeviceDescription, so nothing is written to the stream.
                        string message = String.Format("{0}: {1}", dev.sFileName, e.Message);
                        EtherCATMessage m = new EtherCATMessage(message, Severity.Error, System.Guid.Empty, 0L);
                        SystemInstances.MessageStorage.AddMessage(ESIMessageCategory.Instance,m);

                        ShowError(e.Message);
                        return;
                    }
                }
            }
            else
            {

                // no safety module found.
                throw new Exception("Safety Module not found");
            }

			/**************
			 * Files
			 */
			/*
			 * XML-File
			 */
			string sFile = Path.GetFileName(dev.sFileName);
            // The XML file reference holds only the file name, not the full source path.
            IBuilderFileRef fileXML = builder.AddFileRef(null, "local", "XMLFile", sFile);
			info.AddFileRef(ETCConstants.FILEKEY_COMMON_XML, fileXML);

            // Building is the last step, so every reference, parameter and custom type must
            // already have been added to the builder.
            builder.BuildDeviceDescription(stream);

            return;
		}


		#region IDeviceDescriptionConverter Member

		/// <summary>
		/// This is the number of queued entries; valid indices for GetDeviceDescription run from 0
		/// to Count - 1.
		/// </summary>
		public int DeviceDescriptionCount
		{
			get 
			{
				return _devdescbuilders.Count;
			}
		}

		/// <summary>
		/// Returns an empty string on every path; the description itself goes to the stream.
		/// </summary>
		public string GetDeviceDescription(int nIndex, System.IO.Stream stream)
		{
			if (nIndex < 0 || nIndex >= _devdescbuilders.Count)
				throw new ArgumentOutOfRangeException("nIndex", (object) nIndex, "Index out of range");
            // Logical devices are tested first and return early. ETCLogicalDevice is passed where
            // an ETCDevice is expected, so without the early return it would also match the
            // ETCDevice branch. An entry that matches none of the types writes nothing.
            if (_devdescbuilders[nIndex] is ETCLogicalDevice)
            {
                this.CreateLogicalDevice(stream, (ETCLogicalDevice)_devdescbuilders[nIndex]);
                return string.Empty;
            }
            if (_devdescbuilders[nIndex] is ETCDevice)
				this.CreateSlaveDevice(stream, (ETCDevice)_devdescbuilders[nIndex]);
			if (_devdescbuilders[nIndex] is ETCModule)
				this.CreateModuleDevice(stream, (ETCModule)_devdescbuilders[nIndex]);
			return "";

		}

		#endregion

        #endregion

        #region helper functions

        /// <summary>
        /// Delegates with an empty prefix.
        /// </summary>
        private IBuilderStringRef CreateNameType(IBuilder3 builder, string stIdentifier, EtherCATModuleClass.NameType[] names)
		{
            return CreateNameType(builder, stIdentifier, string.Empty, names);
		}

        /// <summary>
        /// Builds string references from localized names. LCID 1031 (German) gives the result and
        /// 1033 (English) gives the fallback. If the same language appears twice, the last entry
        /// wins. Null names, or names with neither language, return null.
        /// </summary>
        private IBuilderStringRef CreateNameType(IBuilder3 builder, string stIdentifier, string stPrefix, EtherCATModuleClass.NameType[] names)
        {
            IBuilderStringRef retval = null;
            IBuilderStringRef def = null;
            if (names != null)
            {
                foreach (EtherCATModuleClass.NameType name in names)
                {
                    if (name.LcId == "1033")
                        def = builder.AddStringRef(ETCConstants.LANG_E, stIdentifier, stPrefix + name.Value);
                    if (name.LcId == "1031")
                        retval = builder.AddStringRef(ETCConstants.LANG_DE, stIdentifier, stPrefix + name.Value);
                }
            }
            if (retval == null)
                retval = def;
            return retval;
        }

        /// <summary>
        /// Same selection as the EtherCATModuleClass overload, applied to EtherCATInfoClass name
        /// entries. A null result makes the caller fall back to its own name.
        /// </summary>
        private IBuilderStringRef CreateNameType(IBuilder3 builder, string stIdentifier, string stPrefix, EtherCATInfoClass.NameType[] names)
        {
            IBuilderStringRef retval = null;
            IBuilderStringRef def = null;
            if (names != null)
            {
                foreach (EtherCATInfoClass.NameType name in names)
                {
                    if (name.LcId == "1033")
                        def = builder.AddStringRef(ETCConstants.LANG_E, stIdentifier, stPrefix + name.Value);
                    if (name.LcId == "1031")
                        retval = builder.AddStringRef(ETCConstants.LANG_DE, stIdentifier, stPrefix + name.Value);
                }
            }
            if (retval == null)
                retval = def;
            return retval;
        }
	

		#endregion

	}
}
