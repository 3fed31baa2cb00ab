using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.DeviceEditorEthercat.ExternalConverter;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>Importer for Ethercat XML file into device description.</summary>
	/// <remarks>Importer for Ethercat XML file into device description.</remarks>
	public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4
	{
		
		public static readonly string MODULE_VERSION = "1.0.0.0";

		
		public static readonly string INTERFACE_ETHC = "Ethercat";

		
		public static readonly string PREFIX_COMMON = "Common";

		
		public static readonly string PREFIX_LOCAL = "local";

		
		public static readonly string PREFIX_LOCAL_TYPES = "localTypes";

		
		/// <summary>
		/// Gives "Common.Ethercat"; the module interface below gives "Common.Ethercat.Module".
		/// </summary>
		public static readonly string INTERFACE_COMMON_ETHC = PREFIX_COMMON + "." + INTERFACE_ETHC;

		
		public static readonly string INTERFACE_COMMON_ETHC_MODULE = PREFIX_COMMON + "." + INTERFACE_ETHC + ".Module";

		
		public static readonly string PREFIX_PHYSICALADDRESS = "physicalAddress";

		
		public static readonly string PREFIX_GLOBALSTARTADDR = "globstartadr";

		#region constants for files
		/// <summary>identifier for device image</summary>
		public static readonly string FILEID_DEVICEIMAGE = "DeviceImage";
		/// <summary>identifier for device icon</summary>
		public static readonly string FILEID_DEVICEICON = "DeviceIcon";
		#endregion

		/// <summary>Guid of the device description builder interface. Struct package currently resists on this interface.</summary>
		private static readonly Guid GUID_DEVICEDESCRIPTIONBUILDER = new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}");

		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD = "std";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_BIT = PREFIX_STD + ":BIT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_BOOL = PREFIX_STD + ":BOOL";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_INT = PREFIX_STD + ":INT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_SINT = PREFIX_STD + ":SINT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_DINT = PREFIX_STD + ":DINT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_UDINT = PREFIX_STD + ":UDINT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_UINT = PREFIX_STD + ":UINT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_USINT = PREFIX_STD + ":USINT";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_BYTE = PREFIX_STD + ":BYTE";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_WORD = PREFIX_STD + ":WORD";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_DWORD = PREFIX_STD + ":DWORD";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_STRING = PREFIX_STD + ":STRING";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_REAL = PREFIX_STD + ":REAL";
		/// <summary>prefix for standard types</summary>
		public static readonly string PREFIX_STD_LREAL = PREFIX_STD + ":LREAL";

		/// <summary>name of the array type</summary>
		public static readonly string Array = "ARRAY";
		/// <summary>name of the int type</summary>
		public static readonly string INT_TYPE = "INT";

		/// <summary>base types</summary>
		internal abstract class BaseTypes
		{
			/// <summary>
			/// Names without a prefix, used as element types inside built array types.
			/// </summary>
			public static readonly string UInt = "UINT";
			public static readonly string Array = "ARRAY";
		}

		/// <summary>standard types</summary>
		internal abstract class StdTypes
		{
			/// <summary>
			/// Unlike the outer PREFIX_STD, this prefix already ends with the colon.
			/// </summary>
			private static readonly string PREFIX_STD = "std:";
			public static readonly string UInt = PREFIX_STD + BaseTypes.UInt;
			public static readonly string Array = PREFIX_STD + BaseTypes.Array;

			/// <summary>Build an array type dynamically (8-bit index data type)</summary>
			/// <param name="stBaseType">Base type of the array</param>
			/// <param name="nLength">Number of elements</param>
			/// <returns>Array type</returns>
			public static string BuildArrayType(string stBaseType, int nLength)
			{
				if(nLength < 0)
				{
					throw new ArgumentOutOfRangeException("nLength", nLength, "Length has to be >= 0");
				}

				// StdTypes.Array is used here, so the result carries the std: prefix. ("UINT", 4)
				// gives "std:ARRAY[0..3] OF UINT". A length of 0 passes the check and gives
				// "[0..-1]".
				return string.Format("{0}[0..{1}] OF {2}", Array, nLength - 1, stBaseType);
			}
		}
		
		/// <summary>field for returing messages</summary>
		List<ConverterMessage> _messages = new List<ConverterMessage>();
		
		/// <summary>
		/// Returns an array with type id supported by this converter.
		/// </summary>
		/// <returns>An array with type id supported by this converter.</returns>
		public uint[] ResponsibleDeviceTypes
		{
			get
			{
				// A new array is returned on each call.
				return new uint[] { (uint)ETCConstants.SLAVE_TYPE, (uint)ETCConstants.MODULE_TYPE, (uint)ETCConstants.LOGICAL_TYPE };
			}
		}

		/// <summary>
		/// Get the converter plugin version
		/// This version is compared to the plugin version returned by CheckUpdateImportFile in ReImport process
		/// </summary>
		/// <param name="devdesc">device description that has been imported or re-imported</param>
		/// <returns>plugin version corresponding to the file format version</returns>
		public Version GetImportPluginVersion(IDeviceDescription devdesc)
		{
			// The same version is returned for every description, so all imported files share one
			// update threshold.
			return EthercatImportVersion;
		}

		/// <summary>
		/// Version hotfixed for Ethercat device description: device file and module file not up to date
		/// </summary>
		protected Version EthercatImportVersion = new Version(3, 5, 0, 0);

		/// <summary>
		/// Check if the import file of the devdesc has to be updated to use the new PLC feature
		/// </summary>
        /// <param name="PluginVersionInstalled">PluginVersion of the dd pragna run time plugin</param>
        /// <param name="devdesc">object containing the device description</param>
		/// <returns> true if the import file has to be updated, false otherwise</returns>
		public bool CheckUpdateImportFile(Version PluginVersionInstalled, IDeviceDescription devdesc)
		{
			if (devdesc != null && devdesc.DeviceIdentification != null) {
			    // Get only file with correct revision for Slave Device
			    if (devdesc.DeviceIdentification.Type == ETCConstants.SLAVE_TYPE && !(devdesc.DeviceIdentification.Version.StartsWith("Revision=16#")))
				    return false;
			    // Get only file with correct revision for Module  Device
			    if (devdesc.DeviceIdentification.Type == ETCConstants.MODULE_TYPE && devdesc.DeviceIdentification.Version != "0" )
				    return false;
			    if (devdesc.DeviceIdentification.Type == ETCConstants.LOGICAL_TYPE)
			    {
				    // Logical devices are considered only when the id contains TwinSAFE or FSoE.
				    if (!devdesc.DeviceIdentification.Id.Contains("TwinSAFE") && !devdesc.DeviceIdentification.Id.Contains("FSoE")) {
					    return false;
				    }

				    if (PluginVersionInstalled < EthercatImportVersion)
				    {
					    return true;
				    }			
			    }
			}

			// any device description addons needs new import
			if (devdesc is IDeviceDescription8 && ((IDeviceDescription8)devdesc as IDeviceDescription8).MatchingLogicalDevices.Length > 0
				&& ((IDeviceDescription8)devdesc).DependentDevices.Length == 0)
				return true;

			// A null description or one without identification reaches only this version check.
			if (PluginVersionInstalled < EthercatImportVersion)
				return true;

			return false;
		}

		/// <summary>Tell the device description converter that a reimport is in progress</summary>
		public void StartReImport()
		{
			_bReimportInProgress = true;
		}
		/// <summary>Tell the device description converter that a reimport is finished</summary>
		public void EndReImport()
		{
			_bReimportInProgress = false;
		}

		/// <summary>
		/// Reimport a DeviceDescription from xml
		/// </summary>
		/// <param name="stream">xml stream</param>
		/// <param name="stStreamName">xml stream name</param>
		/// <param name="devdesc">device description to update trough reimport</param>
		/// <returns>true if import succeeded, false otherwise</returns>
		public bool ReImport(Stream stream, string stStreamName, IDeviceDescription devdesc)
		{
			// Builders are cleared first, so the result reflects only this stream: true when at
			// least one builder was produced.
			_devdescbuilders.Clear();
			_stReimportDeviceId = devdesc.DeviceIdentification.Id;
			ReadEthercatXMLFile(stream, stStreamName);
			return _devdescbuilders.Count > 0;
		}

		protected string _stReimportDeviceId = string.Empty;


		public bool Import(Stream stream, string stStreamName, PELTELOR.ElreVia.DeviceObject.DeviceConverterNotificationHandler handler)
		{
			// The notification handler is not passed on.
			return Import(stream, stStreamName);
		}




		/// <summary>field for returing builders</summary>
		ArrayList _devdescbuilders = new ArrayList();	// of DeviceIdentificationAndBuilder

		/// <summary>
		/// Frees the resources of the converter.
		/// </summary>
		public void CleanUp()
		{
			if(!string.IsNullOrEmpty(_stTempPath))
			{
				try
				{
					// Deletes recursively. Any failure is swallowed so that cleanup never throws.
					Directory.Delete(_stTempPath, true);
				}
				catch
				{
					// do nothing
				}
			}
		}
		/// <summary>
		/// Gets the path for extracting all libraries at once.
		/// </summary>
        /// <returns>The path for extracting all libraries at once.</returns> 
		private string GetTempPath()
		{
			// The directory is created once per converter instance and reused on later calls. A
			// failed creation is ignored and the path is still returned.
			if(string.IsNullOrEmpty(_stTempPath))
			{
				StringBuilder sb = new StringBuilder(Path.GetTempPath());
				sb.Append(Guid.NewGuid().ToString());
				sb.Append(@"\"); // backslash for equality with extracted files
				_stTempPath = sb.ToString();
				try
				{
					Directory.CreateDirectory(_stTempPath);
				}
				catch
				{
					// do nothing
				}
			}
			return _stTempPath;
		}

		/// <summary>
		/// Check if the External Converter file needs to be updated with the new behavior of the device.
		/// </summary>
		/// <param name="PluginVersionInstalled">PluginVersion of the dd pragna run time plugin</param>
		/// <param name="devdesc">Device description that has just been imported (or reimported) to get information on the device dependency.</param>
		/// <returns>true if the external converter file has to be updated, false otherwise</returns>
		public bool CheckUpdateExternalConverterFile(Version PluginVersionInstalled, IDeviceDescription devdesc)
		{
			// A major version of 0 is handled apart from the version compare. For TwinSAFE or FSoE
			// ids it returns true as soon as any IExternalConverter plug-in is registered.
			if (PluginVersionInstalled.Major == 0) {
				if (!devdesc.DeviceIdentification.Id.Contains("TwinSAFE") && !devdesc.DeviceIdentification.Id.Contains("FSoE")) {
					return false;
				}
				IEnumerable<Guid> types = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IExternalConverter).FullName, null);
				foreach (Guid gplugin in types) {
					// take the first found
					return true;
				}
				return false;
			} else if (devdesc != null && devdesc.DeviceIdentification != null && devdesc.DeviceIdentification.Type == ETCConstants.LOGICAL_TYPE) {
				if (!devdesc.DeviceIdentification.Id.Contains("TwinSAFE") && !devdesc.DeviceIdentification.Id.Contains("FSoE")) {
					return false;
				}

				// Other installed versions need an update only for TwinSAFE or FSoE logical
				// devices below 3.5.2.0.
				if (PluginVersionInstalled < EthercatExternalImportVersion) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returned by GetExternalConverterPluginVersion and compared against the installed version
		/// in CheckUpdateExternalConverterFile.
		/// </summary>
		protected Version EthercatExternalImportVersion = new Version(3, 5, 2, 0);

		/// <summary>
		/// Get the external converter plugin version
		/// This version is compared to the plugin version returned by CheckUpdateExternalConverterFile in ReImport process
		/// </summary>
		/// <param name="devdesc">device description that has been imported or re-imported</param>
		/// <returns>plugin version corresponding to the external converter format version</returns>
		public Version GetExternalConverterPluginVersion(IDeviceDescription devdesc)
		{
			return EthercatExternalImportVersion;
		}

		/// <summary>helper for converting xml string to iec string</summary>
		public class XmlStrToIecStrConv
		{
			/// <summary>
			/// Parse a string to return an IEC96 notation.
			/// </summary>
			/// <param name="s">string to convert</param>
			/// <returns>converted string</returns>
			public static string HexParseString(string s)
			{
				StringBuilder sb = new StringBuilder();
				s = s.ToUpperInvariant();
				// Everything after the last X is taken as hex digits, so "0x1a" gives "16#1A" and
				// "#x10" gives "16#10". Input without an X is returned uppercased only.
				int iIndex = s.LastIndexOf("X");
				if (iIndex >= 0)
				{
					s = s.Substring(iIndex + 1);
					sb.Append("16#");
					sb.Append(s);
					return sb.ToString();
				}
				return s;
			}
		}

		/// <summary>
		/// helper for creating inout data types from xml representation
		/// </summary>
		public class InOutType
		{
			/// <summary>
			/// Convert EtherCATTypes into CmpBuilderTypes
			/// </summary>
			/// <param name="stype">Type of the process image</param>
			/// <returns>Converted type into the builder type</returns>
			public static string ConvertTypes(string stype)
			{
				string sType = string.Empty;

				// transform stype into valid IEC syntax
				string stNewValue = stype.ToUpperInvariant();
				// to know well the seen type (arrays for instance)

				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stNewValue, false, false, false, false);
				IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
				ICompiledType ctData = parser.ParseTypeDeclaration();
				// Elementary and array types the language model recognises are returned in
				// uppercase as given. BOOL and BIT become BIT. Text that does not parse, or parses
				// to another class, falls through to the name table below.
				if (ctData != null)
				{
					switch (ctData.Class)
					{
						case TypeClass.Bool:
						case TypeClass.Bit:
							return "BIT";
						case TypeClass.Byte:
						case TypeClass.Word:
						case TypeClass.DWord:
						case TypeClass.LWord:
						case TypeClass.SInt:
						case TypeClass.Int:
						case TypeClass.DInt:
						case TypeClass.LInt:
						case TypeClass.USInt:
						case TypeClass.UInt:
						case TypeClass.UDInt:
						case TypeClass.ULInt:
						case TypeClass.Real:
						case TypeClass.LReal:
						case TypeClass.Array:
							return stNewValue;
					}
				}

				switch (stNewValue)
				{
					case "BIT":
					case "BOOL":		sType = "BIT";	break;
					case "BYTE":		sType = "BYTE";	break;

					case "INT":
					case "INT16":		sType = "INT";	break;
					case "UINT":
					case "UINT16":		sType = "UINT";	break;
					case "USINT":
					case "UINT8":		sType = "USINT";	break;
					case "SINT":
					case "INT8":		sType = "SINT";	break;
					case "DINT":
					case "INT32":		sType = "DINT";	break;
					case "UDINT":
					case "UINT32":		sType = "UDINT";	break;
					case "DWORD":		sType = "DWORD";	break;
					case "WORD":		sType = "WORD";	break;

					case "REAL32":
					case "REAL":
					case "FLOAT":		sType = "REAL";	break;
					case "REAL64":
					case "LREAL":		sType = "LREAL";	break;

					case "LWORD":		sType = "LWORD";	break;
					case "LINT":		sType = "LINT";	break;
					case "ULINT":		sType = "ULINT";	break;
					// Unknown names starting with BIT become BIT, e.g. "BIT2". Everything else
					// becomes BYTE, including STRING types.
					default:
					{
						if (stype.ToUpperInvariant().StartsWith("BIT"))
						{
							sType = "BIT";
							break;
						}
						sType = "BYTE";
						break;
					}
				}
				return sType;
			}

			/// <summary>
			/// check if it is an array type
			/// </summary>
			/// <param name="stType">Type name to check.</param>
			/// <returns>true if stValue is an array type , false if not</returns>
			public static bool IsArrayType(string stType)
			{
				ICompiledType ctVar;
				return IsArrayType(stType, out ctVar);
			}

			/// <summary>
			/// check if it is an array type
			/// </summary>
			/// <param name="stType">Type name to check.</param>
			/// <param name="ctVar">Plain type without aliase type.</param>
			/// <returns>true if stValue is an array type , false if not</returns>
			public static bool IsArrayType(string stType, out ICompiledType ctVar)
			{
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false);
				IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
				// The parsed type is handed out so callers do not parse the text a second time.
				ctVar = parser.ParseTypeDeclaration();
				return (ctVar != null && ctVar.Class == TypeClass.Array);
			}

			/// <summary>
			/// Create the process image data type in the builder if it is not already present.
			/// </summary>
			/// <param name="stype">Name of the data type</param>
			/// <param name="builder">Device description builder.</param>
			/// <returns>Name of the created data type or empty, if type is no array</returns>
			public static string CreateArrayType(string stype, IBuilder builder)
			{
				ICompiledType ctVar;
				if (IsArrayType(stype, out ctVar))
				{
					IBuilder4 b = builder as IBuilder4;
					string stTypeIdent = EthercatDeviceDescriptionConverter.BuildIecIdentifier(stype);
					// An array type is added only once per identifier. When the identifier already
					// exists, it is returned without adding anything.
					if (!b.ContainsTypeName(stTypeIdent))
					{
						IArrayType at = ctVar as IArrayType;
						if (at != null)
						{
							// create array type with name stType as new type in the builder namespace
							switch (at.Dimensions.Length)
							{
								case 1:
									ILiteralExpression lexLower = at.Dimensions[0].LowerBorder as ILiteralExpression;
									ILiteralExpression lexUpper = at.Dimensions[0].UpperBorder as ILiteralExpression;
									// Only literal bounds are supported, for one to three
									// dimensions. Anything else throws, and the element type is
									// always placed in the std namespace.
									if (lexLower != null && lexUpper != null)
									{
										b.AddArrayType(stTypeIdent, EthercatDeviceDescriptionConverter.PREFIX_STD + ":" + ctVar.BaseType.BaseType, (int)lexLower.LongValue, (int)lexUpper.LongValue);
									}
									else
									{
										throw new Exception("unknown type " + stype);
									}
									break;
								case 2:
									lexLower = at.Dimensions[0].LowerBorder as ILiteralExpression;
									lexUpper = at.Dimensions[0].UpperBorder as ILiteralExpression;
									ILiteralExpression lexLower2 = at.Dimensions[1].LowerBorder as ILiteralExpression;
									ILiteralExpression lexUpper2 = at.Dimensions[1].UpperBorder as ILiteralExpression;
									if (lexLower != null && lexUpper != null && lexLower2 != null && lexUpper2 != null)
									{
										b.AddArrayType(stTypeIdent, EthercatDeviceDescriptionConverter.PREFIX_STD + ":" + ctVar.BaseType.BaseType, (int)lexLower.LongValue, (int)lexUpper.LongValue, (int)lexLower2.LongValue, (int)lexUpper2.LongValue);
									}
									else
									{
										throw new Exception("unknown type " + stype);
									}
									break;
								case 3:
									lexLower = at.Dimensions[0].LowerBorder as ILiteralExpression;
									lexUpper = at.Dimensions[0].UpperBorder as ILiteralExpression;
									lexLower2 = at.Dimensions[1].LowerBorder as ILiteralExpression;
									lexUpper2 = at.Dimensions[1].UpperBorder as ILiteralExpression;
									ILiteralExpression lexLower3 = at.Dimensions[2].LowerBorder as ILiteralExpression;
									ILiteralExpression lexUpper3 = at.Dimensions[2].UpperBorder as ILiteralExpression;
									if (lexLower != null && lexUpper != null && lexLower2 != null && lexUpper2 != null && lexLower3 != null && lexUpper3 != null)
									{
										b.AddArrayType(stTypeIdent, EthercatDeviceDescriptionConverter.PREFIX_STD + ":" + ctVar.BaseType.BaseType, (int)lexLower.LongValue, (int)lexUpper.LongValue, (int)lexLower2.LongValue, (int)lexUpper2.LongValue, (int)lexLower3.LongValue, (int)lexUpper3.LongValue);
									}
									else
									{
										throw new Exception("unknown type " + stype);
									}
									break;
								default:
									throw new Exception("unknown type " + stype);
							}
						}
					}
					return stTypeIdent;
				}
				else
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// Create the in and out process image data type in the builder .
			/// </summary>
			/// <param name="stype">Name of the data type</param>
			/// <param name="builder">Device description builder.</param>
			/// <param name="svalueType">out string containing the valueType for the data type</param>
			/// <returns>IBuilderValueType containing the type</returns>
			public static IBuilderValueType CreateInOutType(string stype, IBuilder builder, out string svalueType)
			{
				ICompiledType ctVar;
				if (IsArrayType(stype, out ctVar))
				{
					// Arrays live in the localTypes namespace of the builder, while other types
					// use std, e.g. "UINT16" gives "std:UINT".
					svalueType = EthercatDeviceDescriptionConverter.PREFIX_LOCAL_TYPES + ":" + InOutType.CreateArrayType(stype, builder);
				}
				else
				{
					svalueType = EthercatDeviceDescriptionConverter.PREFIX_STD + ":" + InOutType.ConvertTypes(stype);
				}
				return builder.CreateValueType(svalueType);
			}
		}

		internal partial class PortData
		{
			string _stPortLabel;
			int _iPortNumber;
		}

		/// <summary>
		/// Fills one parameter section per PDO. Each PDO gets a section RX1, RX2, … holding an
		/// optional exclude list, one subsection per entry and the PDO parameter itself. iPdoIds
		/// and iInfoPdoIds are the base ids for the first PDO; pdos must not be null.
		/// </summary>
		private void FillPdoStructs(IBuilder3 builder, IBuilderConnector2 connector, IBuilderParameterSection section, EtherCATModuleClass.PdoType[] pdos, int iPdoIds, int iInfoPdoIds)
		{

			IBuilderValueType ValueType;
			IBuilderParameter parameter;

			// StringRef fuer exclude
			IBuilderStringRef PdoExclude = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_EXCLUDE, ETCConstants.ETC_PARAMETER_PDO_EXCLUDE);

			// StringRef fuer RXTX
			IBuilderStringRef PdoRxTx = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX, ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX);

			// index fuer Sections
			int index = 1;

			foreach (EtherCATModuleClass.PdoType pdo in pdos)
			{

				IBuilderStringRef PdoRx = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_RX + index.ToString(), ETCConstants.ETC_PARAMETERSECTION_RX + index.ToString());
				IBuilderParameterSection rxSection = section.AddParameterSection(PdoRx);

				index++;

				// params fuer exclude
				string stArrayType = null;

				int iLen = 0;
				if (pdo.Exclude != null)
					iLen = pdo.Exclude.Length;
				if (iLen > 0)
				{
					// new arraytype for UINT, like e.g. ARRAY[0..3] OF UINT
					stArrayType = EthercatDeviceDescriptionConverter.StdTypes.BuildArrayType(
						EthercatDeviceDescriptionConverter.BaseTypes.UInt, iLen);

					// ValueType for Exclude
					ValueType = builder.CreateValueType(stArrayType);

					StringBuilder sb = new StringBuilder();
					sb.Append("[");
					// Commas go only between elements, so two excludes give "[a,b]".
					for (int i = 0; i < iLen; i++)
					{
						sb.Append(Convert.ToString(pdo.Exclude[i]));
						if (iLen > (i + 1))
							sb.Append(",");
					}
					sb.Append("]");

					ValueType.SetDefaultValue(sb.ToString());

					parameter = rxSection.AddParameter(iPdoIds + 1, stArrayType, PdoExclude, ValueType);
					parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
					// The exclude list is editable offline but not downloaded, whereas the entry
					// and PDO parameters are downloaded.
					parameter.SetAttributeDownload(false);
				}

				// params fuer entries
				int iEntryCount = 1;
				if (pdo.Entry != null)
				{
					foreach (EtherCATModuleClass.PdoTypeEntry entry in pdo.Entry)
					{

						// StringRef fuer PDO-Entry
						IBuilderStringRef BuilderStringRef;

						if (entry.Name != null && entry.Name.Length > 0 && entry.Name[0].Value != null)
						{
							StringBuilder sbEntryNameBuilder = new StringBuilder();
							sbEntryNameBuilder.Append(entry.Name[0].Value);
							// The running count is appended, so two entries with the same name in
							// one PDO still get distinct identifiers, e.g. "Status1" and
							// "Status2".
							sbEntryNameBuilder.Append(iEntryCount.ToString());
							string stEntryName = sbEntryNameBuilder.ToString();

							stEntryName = BuildStringIdentifier(stEntryName);

							// A name that reduces to nothing or to "_" gets "RX" plus the count,
							// e.g. "_RX3" for the third entry.
							if (string.IsNullOrEmpty(stEntryName) || stEntryName == "_")
							{
								// bad name replacement
								stEntryName = stEntryName + "RX" + iEntryCount.ToString();
							}
							BuilderStringRef = CreateNameType(builder, stEntryName, entry.Name);
						}
						else
						{
							// Entries without a usable name get the id
							// <ETC_PARAMETER_PDO_ENTRY>RX<n> but share the text of
							// ETC_PARAMETER_PDO_ENTRY.
							string sBase = ETCConstants.ETC_PARAMETER_PDO_ENTRY;
							string sName = sBase + "RX" + iEntryCount.ToString();
							BuilderStringRef = builder.AddStringRef(ETCConstants.LANG_E, sName, sBase);
						}


						// params fuer Entry
						IBuilderParameterSection entrySection = rxSection.AddParameterSection(BuilderStringRef);

						// ValueType value for PdoEntryInfo information
						ValueType = builder.CreateValueType(ETCConstants.ETC_PARAMETER_PDO_ENTRY);
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_INDEX, ConvertToIEC(entry.Index.Value));
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX, ConvertToIEC(entry.SubIndex));
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_SIZE, Convert.ToString(entry.BitLen));
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_OFFSET, string.Empty);

						if (entry.Index.DependOnSlotSpecified)
						{
							ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT, XmlConvert.ToString(entry.Index.DependOnSlot));
						}
						if (entry.Index.DependOnSlotGroupSpecified)
						{
							ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP, XmlConvert.ToString(entry.Index.DependOnSlotGroup));
						}

						// add PDO-Entry parameter
						parameter = entrySection.AddParameter(iPdoIds + iEntryCount + 1, ETCConstants.ETC_PARAMETER_PDO_ENTRY, BuilderStringRef, ValueType);
						parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
						parameter.SetAttributeDownload(true);

						// ValueType for Entry-Info
						ValueType = builder.CreateValueType(ETCConstants.ETC_PARAMETER_PDO_INFO);
						if (entry.Name != null && entry.Name.Length > 0)
							ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_NAME, '\'' + entry.Name[0].Value + '\'');
						if (entry.DataType != null && entry.DataType.Value != null)
						{
							// BITNNN -> BIT
							if (entry.DataType.Value.ToLowerInvariant().StartsWith("bit"))
							{
								ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE, "'BIT'");
							}
							else
							{
								ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE, '\'' + entry.DataType.Value + '\'');
							}
						}
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT, string.Empty);
						// A null comment also yields '', because concatenation treats null as
						// empty.
						ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_COMMENT, '\'' + entry.Comment + '\'');

						// add PdoEntryInformation parameter
						parameter = entrySection.AddParameter(iInfoPdoIds + iEntryCount + 1, ETCConstants.ETC_PARAMETER_PDO_INFO, BuilderStringRef, ValueType);
						parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
						parameter.SetAttributeDownload(false);

						// check overflow
						if ((iEntryCount & 0xFFFF) == 0xFE)
						{
							iEntryCount &= 0xFFFF00;
							iEntryCount += 0x0000010000;
						}

						// increment PDo-Entry counter
						iEntryCount++;

					}
				}

				// ValueType for PDO
				ValueType = builder.CreateValueType(ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX);
				if (pdo.Exclude != null)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES, Convert.ToString(pdo.Exclude.Length));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES, "0");
				if (pdo.Entry != null)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES, Convert.ToString(pdo.Entry.Length));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES, "0");
				ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_INDEX, ConvertToIEC(pdo.Index.Value));
				if (pdo.Name.Length > 0)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_NAME, '\'' + pdo.Name[0].Value + '\'');
				// Flags missing from the file default to FALSE, and Sm and Su default to 0, so
				// every PDO value carries the same set of elements.
				if (pdo.FixedSpecified)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_FIXED, Convert.ToString(pdo.Fixed));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_FIXED, "FALSE");
				if (pdo.MandatorySpecified)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_MANDATORY, Convert.ToString(pdo.Mandatory));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_MANDATORY, "FALSE");
				if (pdo.VirtualSpecified)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_VIRTUAL, Convert.ToString(pdo.Virtual));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_VIRTUAL, "FALSE");
				if (pdo.SmSpecified)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_SM, Convert.ToString(pdo.Sm));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_SM, Convert.ToString("0"));
				if (pdo.SuSpecified)
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_SU, Convert.ToString(pdo.Su));
				else
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_PDO_SU, Convert.ToString("0"));

				if (pdo.Index.DependOnSlotSpecified)
				{
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT, XmlConvert.ToString(pdo.Index.DependOnSlot));
				}
				if (pdo.Index.DependOnSlotGroupSpecified)
				{
					ValueType.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP, XmlConvert.ToString(pdo.Index.DependOnSlotGroup));
				}

				// add PDO parameter
				parameter = rxSection.AddParameter(iPdoIds, ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX, PdoRxTx, ValueType);
				parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
				parameter.SetAttributeDownload(true);

				// update index counters
				iPdoIds += (int)ETCConstants.ETX_RXPDO_INCREMENT;
				iInfoPdoIds += (int)ETCConstants.ETX_RXPDO_INCREMENT;
			}
		}

		#region Helper functions

		/// <summary>
		/// Replaces all #x by 16#
		/// </summary>
		private string ConvertToIEC(string stValue)
		{
			if (!string.IsNullOrEmpty(stValue))
			{
				// "#x1A00" becomes "16#1A00". Null or empty input gives an empty string.
				stValue = stValue.ToUpperInvariant().Replace(@"#X", @"16#");
				return stValue;
			}
			return string.Empty;
		}

		#endregion
	}
}
