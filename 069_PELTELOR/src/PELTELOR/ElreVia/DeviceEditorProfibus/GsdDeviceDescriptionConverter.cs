/*
 * Turns a GSD device-description stream into device descriptions that a builder component creates.
 * Import resets the shared state, loads external converter plug-ins, parses and checks the GSD
 * file and builds the user-parameter factory. CreateGsdDevices then dispatches on station_type to
 * the master path or the slave path. The slave path also adds one module device per GSD module and
 * the slot and module connectors. Through CreateLogicalDevice it adds one extra builder for each
 * module for which an external converter supplies files. Every builder goes into _devdescbuilders,
 * which DeviceDescriptionCount and GetDeviceDescription read, so both need a completed Import.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter;
using PELTELOR.ElreVia.Ethercat;

namespace PELTELOR.ElreVia.DeviceEditorProfibus {
	[TypeGuid("{C250D992-E487-4b8d-9B38-1CC94C504684}")]
	public class GsdDeviceDescriptionConverter : IDeviceDescriptionConverter3, IDeviceDescriptionConverter2, IDeviceDescriptionConverter, IDeviceDescriptionConverterMessages {

		/// <summary>
		/// Prefix of module interface IDs; BuildModuleInterfaceId and the newImport scheme both
		/// start with it, e.g. "DP-Module.00A5".
		/// </summary>
		public static readonly string PREFIX_DPMODULE = "DP-Module";
		public static readonly string PREFIX_COMMON = "Common";
		/// <summary>
		/// Namespace given to every AddStringRef and AddFileRef call and set as the strings, types
		/// and files namespace of every builder created here.
		/// </summary>
		public static readonly string PREFIX_LOCAL = "local";
		public static readonly string INTERFACE_DP = "DP";
		public static readonly string INTERFACE_PCI = "PCI";
		public static readonly string INTERFACE_DP_MODULE = "DP-Module";
		/// <summary>
		/// Evaluates to "Common.DP", the interface type of the DP connector on both masters and
		/// slaves.
		/// </summary>
		public static readonly string INTERFACE_COMMON_DP = PREFIX_COMMON + "." + INTERFACE_DP;
		/// <summary>
		/// Evaluates to "Common.PCI", the interface type of the master's host connector.
		/// </summary>
		public static readonly string INTERFACE_COMMON_PCI = PREFIX_COMMON + "." + INTERFACE_PCI;

		/// <summary>
		/// String-ref IDs under which the connector interface names below are registered in the
		/// local namespace.
		/// </summary>
		public static readonly string INTERFACEID_DP = INTERFACE_DP;
		public static readonly string INTERFACEID_PCI = INTERFACE_PCI;
		public static readonly string INTERFACEID_DP_MODULE = INTERFACE_DP_MODULE;

		/// <summary>
		/// Visible interface names paired with the IDs above; the DP-Module name is identical to
		/// its ID.
		/// </summary>
		public static readonly string INTERFACENAME_DP = "Profibus DP";
		public static readonly string INTERFACENAME_PCI = "PCI-Bus";
		public static readonly string INTERFACENAME_DP_MODULE = INTERFACE_DP_MODULE;

		/// <summary>
		/// File IDs passed to AddFileRef. Module-level safety files append "." plus the module ID
		/// so that several modules' files stay distinct inside one builder.
		/// </summary>
		public static readonly string FILEID_NATIVEDESCRIPTION = "NativeDescription";
		public static readonly string FILEID_SAFETYIPARDESCRIPTION = "SafetyIParDescription";
		public static readonly string FILEID_SAFETYIPARDESCRIPTION_CRC = "SafetyIParDescriptionCRC";
		public static readonly string FILEID_DEVICEIMAGE = "DeviceImage";
		public static readonly string FILEID_DEVICEICON = "DeviceIcon";

		/// <summary>
		/// Prefix "Common.File." for device-info file keys; CreateLogicalDevice appends each
		/// external converter key directly to it.
		/// </summary>
		public static readonly string FILEKEY_COMMON_FILE = PREFIX_COMMON + ".File.";
		/// <summary>
		/// Evaluates to "Common.File.DP.NativeDescription", the key under which the GSD file itself
		/// is attached to every master, slave and module.
		/// </summary>
		public static readonly string FILEKEY_COMMON_DP = FILEKEY_COMMON_FILE + INTERFACE_DP + "." + FILEID_NATIVEDESCRIPTION;
		/// <summary>
		/// Keys for the iPar SDD file and its checksum file, "Common.File.SafetyIParDescription"
		/// and "Common.File.SafetyIParDescriptionCRC".
		/// </summary>
		public static readonly string FILEKEY_COMMON_SAFETYIPAR = FILEKEY_COMMON_FILE + FILEID_SAFETYIPARDESCRIPTION;
		public static readonly string FILEKEY_COMMON_SAFETYIPAR_CRC = FILEKEY_COMMON_FILE + FILEID_SAFETYIPARDESCRIPTION_CRC;

		/// <summary>
		/// Component GUID that CreateBuilder passes to ComponentManager to get a fresh builder
		/// instance.
		/// </summary>
		private static readonly Guid GUID_DEVICEDESCRIPTIONBUILDER = new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}");

		private const UInt32 SDDTAG_LIST_DATA_CONST = 286382796;
		private const UInt32 SDDTAG_LIST_DATA_REF = 286382847;
		private const UInt32 SDDTAG_DATA_CONST = 572709580;
		private const UInt32 SDDTAG_DATA_REF = 572709631;
		private const UInt32 SDDTAG_DATA_DATA = 572709498;

		/// <summary>
		/// BitVector32 sections over one length byte: CreateSection(63) covers bits 0-5, the next
		/// section bit 6 and the last bit 7. For byte 0x47 the IOLEN section reads 7 and the WORDS
		/// section reads 1, so CreateGsdModuleChannels computes (7 + 1) * 2 = 16 bytes of
		/// word-consistent data.
		/// </summary>
		private static readonly BitVector32.Section CFGSPECIAL_IOLEN = BitVector32.CreateSection(63);
		private static readonly BitVector32.Section CFGSPECIAL_WORDS = BitVector32.CreateSection(1, CFGSPECIAL_IOLEN);
		private static readonly BitVector32.Section CFGSPECIAL_CONSISTENCY = BitVector32.CreateSection(1, CFGSPECIAL_WORDS);

		/// <summary>
		/// Extensions used to name SDD parameter files next to the GSD file. A device uses
		/// "&lt;base&gt;.ipar.sdd.xml" and a module "&lt;base&gt;.&lt;module&gt;.ipar.sdd.xml",
		/// each with ".crc" appended for its checksum file.
		/// </summary>
		internal static readonly string EXT_SDDXML = "sdd.xml";
		internal static readonly string EXT_CRC = "crc";
		internal static readonly string EXT_IPARSDDXML = "ipar.sdd.xml";

		/// <summary>
		/// Per-import state: the error log, parsed GSD file, stream name, timing-defaults helper
		/// and user-parameter factory. Import clears or replaces them, and the creation helpers
		/// read them afterwards.
		/// </summary>
		private ErrorLog			_errorlog = new ErrorLog();
		private GsdFile				_gsdfile = null;
		private string				_streamName = null;
		private GsdDefaultsUtility	_gsdutil = null;
		private UserPrmDataFactory	_usrPrmFactory = null;

		/// <summary>
		/// Holds IBuilder4 instances in creation order; the index given to GetDeviceDescription is
		/// a position in this list. The master or slave builder comes first, and logical-device
		/// builders follow it.
		/// </summary>
		private ArrayList					_devdescbuilders = new ArrayList();
		/// <summary>
		/// External converters instantiated by Import. CreateLogicalDevice asks each of them to
		/// generate files, and CleanUp forwards to each.
		/// </summary>
		private List<IExternalConverter>	_externalConverters = new List<IExternalConverter>();
		/// <summary>
		/// Returned by the Messages property.
		/// </summary>
		private List<ConverterMessage>		_messages = new List<ConverterMessage>();

		public GsdDeviceDescriptionConverter() {}

		/// <summary>
		/// Chooses the ID scheme. When true, slaves are stamped with import3500, and device, module
		/// and slot IDs are built from the hex ident number and module references, with one
		/// bracketed interface per slot. When false, the file-name based IDs and the per-slot
		/// module copies are used.
		/// </summary>
		private bool newImport = true;
		/// <summary>
		/// Version 3.5.0.0. It is written into slave builders when newImport is set, returned by
		/// GetImportPluginVersion and compared in CheckUpdateImportFile.
		/// </summary>
		private Version import3500 = new Version(3, 5, 0, 0);

		/// <summary>
		/// Factory created during Import; it is null until an Import reaches that step. The slave
		/// and module paths read it for F-parameter and user-parameter bytes.
		/// </summary>
		internal UserPrmDataFactory UsrPrmFactory {
			get { return _usrPrmFactory; }
		}

/************************************************************************************/
	#region IDeviceDescriptionConverter Members
		/// <summary>
		/// Clean up
		/// </summary>
		public void CleanUp() {

			// Only the converters loaded by the most recent Import are reached, because Import
			// empties the list before loading new ones.
			foreach(IExternalConverter converter in _externalConverters) {
				converter.CleanUp();
			}
		}


		/// <summary>
		/// Import device description via stream
		/// </summary>
		/// <param name="stream">stream to be read</param>
		/// <param name="stStreamName">file name</param>
		/// <returns>false if an error has occured during import</returns>
		public bool Import(Stream stream, string stStreamName) {
			// Without a handler, a GSD error is visible only through the false return value.
			return Import(stream, stStreamName, null);
		}
		public bool Import(System.IO.Stream stream, string stStreamName, DeviceConverterNotificationHandler handler) {
			// Clearing first keeps the results of a previous import out of DeviceDescriptionCount
			// and GetDeviceDescription.
			_errorlog.Clear();
			_devdescbuilders.Clear();
			_externalConverters.Clear();
			// The GsdFile writes into the shared _errorlog and is given this converter as its
			// DevdescConverterMessages target.
			_gsdfile = new GsdFile(stream, stStreamName, _errorlog);
			_gsdfile.DevdescConverterMessages = this;
			_streamName = stStreamName;

			// Plug-in types implementing IExternalConverter are looked up by the interface's full
			// name. A type that fails to instantiate or does not implement the interface is
			// skipped without an error, so the import goes on without it.
			IEnumerable<Guid> extconverters = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IExternalConverter).FullName, null);
			IExternalConverter converter = null;
			foreach(Guid guid in extconverters) {
				try {
					converter = ComponentManager.Singleton.CreateInstance(guid) as IExternalConverter;
					if(converter != null) {
						_externalConverters.Add(converter);
					}
				}
				catch {}
			}

			// Order matters: parsing must finish before the defaults helper and GsdCheck read the
			// file. The factory must exist before CreateGsdDevices, whose slave and module paths
			// call UsrPrmFactory.
			try {
				_gsdfile.Import();
				_gsdutil = new GsdDefaultsUtility(_gsdfile);
				GsdCheck check = new GsdCheck(_gsdfile, _errorlog);
				check.Check();
				_usrPrmFactory = new UserPrmDataFactory(_gsdfile, _errorlog);

				CreateGsdDevices();
			}
			catch(GsdException e) {
				// A GsdException becomes a notification carrying the stream name and the message
				// prefixed by Strings.InvalidGSD. Builders added before the exception stay in
				// _devdescbuilders.
				string stError = Strings.InvalidGSD + e.Message;
				DeviceConverterNotificationEventArgs notification = new DeviceConverterNotificationEventArgs(stStreamName, stError);
				if(handler != null) {
					handler(this, notification);
				}
				return false;
			}
			catch(Exception ex) {
				// Any other exception propagates to the caller.
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Get device description count; must be called after Import().
		/// </summary>
		public int DeviceDescriptionCount {
			// Counts the master or slave builder plus one builder for each logical device that
			// CreateLogicalDevice produced.
			get { return _devdescbuilders.Count; }
		}

		/// <summary>
		/// Get device description that has been evaluated via Import()
		/// </summary>
		/// <param name="nIndex">index of the device description</param>
		/// <param name="stream">stream to write</param>
		/// <returns>null if no error has occured during getting</returns>
		public string GetDeviceDescription(int nIndex, Stream stream) {
			// Negative indexes and indexes at or past the list size throw.
			if(nIndex < 0 || nIndex >= _devdescbuilders.Count) {
				throw new ArgumentOutOfRangeException("nIndex", nIndex, "Index out of range");
			}
			// The builder writes its description into the caller's stream, and the method reports
			// success by returning null.
			IBuilder builder = _devdescbuilders[nIndex] as IBuilder;
			builder.BuildDeviceDescription(stream);
			return null;
		}
		#endregion
/************************************************************************************/
		#region Device creation

		internal static string BuildDeviceId(long lIdentNumber, string gsdFileName, string gsdFileModelName)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("{0:D}.", lIdentNumber);
			builder.Append(Path.GetFileNameWithoutExtension(gsdFileName).Replace(".", " . "));
			builder.Append(".");
			builder.Append(gsdFileModelName.Replace(".", " . "));
			return builder.ToString();
		}

		/// <summary>
		/// Same format as the static overload, taking the file and model names from the current
		/// _gsdfile.
		/// </summary>
		private string BuildDeviceId(long lIdentNumber) {
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("{0:D}.", lIdentNumber);
			builder.Append(Path.GetFileNameWithoutExtension(_gsdfile.FileName).Replace(".", " . "));
			builder.Append(".");
			builder.Append(_gsdfile.ModelName.Replace(".", " . "));
			return builder.ToString();
		}

		/// <summary>
		/// Gives "&lt;parent&gt;.&lt;idx&gt;.&lt;name&gt;" with the dots in the name spaced out;
		/// parent "P", index 3 and name "A.B" give "P.3.A . B". The parent goes through
		/// AppendFormat as a format string, so braces in it are read as format items.
		/// </summary>
		private string BuildModuleId(string stParentId, int idx, string stModuleName) {
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(stParentId);
			sb.AppendFormat(".{0:D}.", idx);
			sb.Append(stModuleName.Replace(".", " . "));
			return sb.ToString();
		}

		internal static string BuildVersionString(GsdFile gsdfile) {
			// Builds "Revision=<rev>#<no>, HW=<hw>, SW=<sw>". Any '=' inside the values is spaced
			// as " = ", and the revision number is padded to two digits. Revision "V1", number 2,
			// HW "1" and SW "2" give "Revision=V1#02, HW=1, SW=2".
			long lRevisionNo = gsdfile.RevisionNumber;
			string revision = gsdfile.Revision.Replace("=", " = ");
			string swrelease = gsdfile.SWRelease.Replace("=", " = ");
			string hwrelease = gsdfile.HWRelease.Replace("=", " = ");

			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("Revision={0}#{1:d2}, ", revision, lRevisionNo);
			builder.AppendFormat("HW={0}, SW={1}", hwrelease, swrelease);
			return builder.ToString();
		}

		private string BuildVersionString() {

			return BuildVersionString(_gsdfile);
		}

		internal static string BuildModuleInterfaceId(string stDeviceId, string stVersion) {
			// Prefixes the device ID with "DP-Module." and appends the version with its dots
			// spaced out. In the file-name scheme this is the interface that a slave's module
			// connectors share with its module devices.
			return PREFIX_DPMODULE + "." + stDeviceId + "." + stVersion.Replace(".", " . ");
		}

		private void CreateGsdDevices() {
			// Picks the version string and validates the two keywords that steer creation before
			// any builder is made.
			string stCulture = _gsdfile.Culture;
			string stVersion = this.BuildVersionString();
			if (newImport) {
				string filename = Path.GetFileName(_gsdfile.FileName);
				string hwsw = string.Format("(HW={0}  SW={1})", _gsdfile.HWRelease, _gsdfile.SWRelease);
				stVersion = string.Format("{0} - {1} {2}", filename, _gsdfile.Revision, hwsw);
			}
			object objIdentNumber = _gsdfile.IdentNumber;
			// ident_number must be present; the unboxing cast below also requires GsdFile to box
			// it as a long.
			if(objIdentNumber == null) {
				throw _gsdfile.CreateErrorMissingKeyword("ident_number");
			}
			long lIdentNumber = (long)objIdentNumber;
			// The ident number must fit in 16 bits (0 to 0xFFFF); the slave path later formats it
			// as four hex digits through a ushort cast.
			if(lIdentNumber < 0 || lIdentNumber > 0xFFFF) {
				throw _gsdfile.CreateErrorInvalidValue("ident_number", lIdentNumber.ToString());
			}
			object objStationType = _gsdfile.StationType;
			if(objStationType == null) {
				throw _gsdfile.CreateErrorMissingKeyword("station_type");
			}
			long lStationType = (long)objStationType;
			// station_type 0 builds a slave and 1 builds a master; any other value raises an
			// invalid-value error before any builder exists.
			if(lStationType == 0L) {
				CreateGsdSlaveDevice(stVersion, lIdentNumber, stCulture);
			}
			else
				if(lStationType == 1L) {
					CreateGsdMasterDevice(stVersion, lIdentNumber, stCulture);
				}
				else {
					throw _gsdfile.CreateErrorInvalidValue("station_type", objStationType.ToString());
				}
		}
/************************************************************************************/
		private void CreateGsdMasterDevice(string stVersion, long lIdentNumber, string stCulture) {
			// The builder is listed before it is filled, so it takes index 0 of the freshly
			// cleared _devdescbuilders.
			IBuilder builder = CreateBuilder();
			_devdescbuilders.Add(builder);
			// All three namespaces are "local", matching the namespace passed to every
			// AddStringRef and AddFileRef below.
			builder.SetStringsNamespace(PREFIX_LOCAL);
			builder.SetTypesNamespace(PREFIX_LOCAL);
			builder.SetFilesNamespace(PREFIX_LOCAL);
			string stDevId = BuildDeviceId(lIdentNumber);

			IBuilderDeviceIdentification builderDeviceIdentification = builder.CreateDeviceIdentification(ModuleTypeIds.DpMaster, stDevId, stVersion);
			// The description text and the model, vendor and description string refs feed
			// CreateDeviceInfo, together with the order number, an image ref that may be null and
			// the master icon.
			string moduleDefDescriptionText = CreateDeviceInfoDescriptionText(ModuleTypeIds.DpMaster, _gsdfile);
			IBuilderStringRef builderStringrefModelname = builder.AddStringRef(PREFIX_LOCAL, "ModelName", _gsdfile.ModelName);
			IBuilderStringRef builderStringrefDescription = builder.AddStringRef(PREFIX_LOCAL, "DeviceDescription", moduleDefDescriptionText);
			IBuilderStringRef builderStringrefVendorname = builder.AddStringRef(PREFIX_LOCAL, "VendorName", _gsdfile.VendorName);
			IBuilderFileRef builderFilerefImage = BuildDeviceImage(builder);
			// BuildDeviceIcon takes a file path, so the embedded icon is first saved to a temp
			// file. A failed save yields a null path and therefore no icon ref.
			Icon icon0 = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBMasterSmall.ico");
			string stIcon0 = CreateDeviceIconFile(icon0, "PBMasterSmall.ico");
			IBuilderFileRef builderFilerefIcon = BuildDeviceIcon(builder, stIcon0, false, false);
			IBuilderDeviceInfo builderDeviceInfo = builder.CreateDeviceInfo(builderStringrefModelname, builderStringrefDescription,
					builderStringrefVendorname, _gsdfile.OrderNumber, builderFilerefImage, builderFilerefIcon);
			// The GSD file itself is attached under the Common.File.DP.NativeDescription key.
			IBuilderFileRef builderFileref = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_NATIVEDESCRIPTION, _gsdfile.FileName);
			builderDeviceInfo.AddFileRef(FILEKEY_COMMON_DP, builderFileref);

			IBuilderDevice builderDevice = builder.CreateDevice(builderDeviceIdentification, builderDeviceInfo);

			// Connector 1 is the host-role PCI connector with host path -1 and a single-slot
			// adapter. Connector 2 below is the device-role DP connector, hosted through host path
			// 1.
			IBuilderSlotAdapter builderSlotAdapterPCI = builderDevice.CreateSlotAdapter(1, false);
			IBuilderConnector builderConnectorPCI = builderDevice.AddConnector(ModuleTypeIds.PciSlave, INTERFACE_COMMON_PCI, builderSlotAdapterPCI);
			IBuilderStringRef builderInterfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_PCI, INTERFACENAME_PCI);
			builderConnectorPCI.SetInterfaceName(builderInterfacename);
			builderConnectorPCI.SetConnectorRole(ConnectorRole.Host);
			builderConnectorPCI.SetExplicit(false);
			builderConnectorPCI.SetConnectorId(1);
			builderConnectorPCI.SetHostPath(-1);

			// The DP side takes a variable number of children. The maximum is set only when
			// MaxSlavesSupported is positive; otherwise the adapter keeps the builder's default.
			IBuilderVarAdapter builderVarAdapter = builderDevice.CreateVarAdapter();
			int maxSlaves = _gsdfile.MaxSlavesSupported;
			if(maxSlaves > 0) {
				builderVarAdapter.SetMax(maxSlaves);
			}
			builderConnectorPCI = builderDevice.AddConnector(ModuleTypeIds.DpMaster, INTERFACE_COMMON_DP, builderVarAdapter);

			builderInterfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP, INTERFACENAME_DP);
			builderConnectorPCI.SetInterfaceName(builderInterfacename);
			builderConnectorPCI.SetConnectorRole(ConnectorRole.Device);
			builderConnectorPCI.SetExplicit(false);
			builderConnectorPCI.SetConnectorId(2);
			builderConnectorPCI.SetHostPath(1);
			// The connector returned by AddConnector must implement IBuilderSetExtendedDriverInfo,
			// because the result of the as-cast is used directly.
			IBuilderSetExtendedDriverInfo builderExtDriverInfo = builderConnectorPCI as IBuilderSetExtendedDriverInfo;
			builderExtDriverInfo.SetExtendedDriverInfo(true);

			// The input and output counts start at 0 and are downloaded with read-only access both
			// offline and online, which the two-argument SetDownloadParameter overload gives.
			IBuilderValueType builderValue = builder.CreateValueType(MasterParams.NumberOfInputs.Type);
			builderValue.SetDefaultValue("0");
			IBuilderParameter builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.NumberOfInputs, builderValue);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			builderValue = builder.CreateValueType(MasterParams.NumberOfOutputs.Type);
			builderValue.SetDefaultValue("0");
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.NumberOfOutputs, builderValue);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			// The struct's component order is the order of these calls, and
			// BuildMasterPrmSetDefault fills the defaults by component name.
			IBuilderStructType mPSet = builder.AddStructType(MasterParams.MasterPrmSet.Type);
			AddComponent(builder, mPSet, MasterPrmComponents.busParaLen);
			AddComponent(builder, mPSet, MasterPrmComponents.fdlAdd);
			AddComponent(builder, mPSet, MasterPrmComponents.baudrate);
			AddComponent(builder, mPSet, MasterPrmComponents.tSlot);
			AddComponent(builder, mPSet, MasterPrmComponents.minTsdr);
			AddComponent(builder, mPSet, MasterPrmComponents.maxTsdr);
			AddComponent(builder, mPSet, MasterPrmComponents.tQui);
			AddComponent(builder, mPSet, MasterPrmComponents.tSetup);
			AddComponent(builder, mPSet, MasterPrmComponents.ttr);
			AddComponent(builder, mPSet, MasterPrmComponents.g);
			AddComponent(builder, mPSet, MasterPrmComponents.hsa);
			AddComponent(builder, mPSet, MasterPrmComponents.maxRetryLimit);
			AddComponent(builder, mPSet, MasterPrmComponents.bpFlag);
			AddComponent(builder, mPSet, MasterPrmComponents.minSlaveInterval);
			AddComponent(builder, mPSet, MasterPrmComponents.pollTimeout);
			AddComponent(builder, mPSet, MasterPrmComponents.dataControlTime);
			// The default is null when the GSD file has no default baudrate, which leaves the
			// parameter without a default value.
			builderValue = BuildMasterPrmSetDefault(builder);
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.MasterPrmSet, builderValue);
			SetDownloadParameter(builderParameter);

			// The ident number, vendor and model are downloaded read-only. Vendor and model pass
			// through ParameterUtil.BuildIECString before they become defaults.
			builderValue = builder.CreateValueType(MasterParams.IdentNumber.Type);
			builderValue.SetDefaultValue(_gsdfile.IdentNumber.ToString());
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.IdentNumber, builderValue);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			builderValue = builder.CreateValueType(MasterParams.Vendor.Type);
			builderValue.SetDefaultValue(ParameterUtil.BuildIECString(_gsdfile.VendorName));
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.Vendor, builderValue);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			builderValue = builder.CreateValueType(MasterParams.ModelName.Type);
			builderValue.SetDefaultValue(ParameterUtil.BuildIECString(_gsdfile.ModelName));
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.ModelName, builderValue);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			// Declares the SupportedBaudrates struct and the five per-baudrate defaults structs
			// used by the next six parameters. Each struct has one component per entry of
			// GsdFile.Baudrates.
			AddBaudrateDefaultTypes(builder);
			builderValue = builder.CreateValueType(MasterParams.SupportedBaudrates.Type);
			IList baudrates = _gsdfile.SupportedBaudrates;
			IList allBaudrates = GsdFile.Baudrates;
			// Every known baudrate gets an element: TRUE when the GSD lists it and FALSE
			// otherwise. bool.ToString gives "True", which is upper-cased to "TRUE".
			foreach(BaudrateType baudrate in allBaudrates) {
				bool bSupported = baudrates.IndexOf(baudrate) >= 0;
				builderValue.AddElementValue(BuildBaudrateComponent(baudrate), bSupported.ToString().ToUpperInvariant());
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.SupportedBaudrates, builderValue);
			SetNoDownloadParameter(builderParameter);

			builderValue = builder.CreateValueType(MasterParams.DefaultsMaxTsdr.Type);
			// Timing defaults per baudrate. GsdFile returns a negative value for a baudrate
			// without an entry, and that element is left out. None of these five parameters is
			// downloaded.
			foreach(BaudrateType baudrate in allBaudrates) {
				int nMaxTsdr = _gsdfile.GetMaxTsdr(baudrate);
				if(nMaxTsdr >= 0) {
					builderValue.AddElementValue(BuildBaudrateComponent(baudrate), nMaxTsdr.ToString());
				}
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultsMaxTsdr, builderValue);
			SetNoDownloadParameter(builderParameter);

			builderValue = builder.CreateValueType(MasterParams.DefaultsTqui.Type);
			foreach(BaudrateType baudrate in allBaudrates) {
				int nTqui = _gsdfile.GetTqui(baudrate);
				if(nTqui >= 0) {
					builderValue.AddElementValue(BuildBaudrateComponent(baudrate), nTqui.ToString());
				}
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultsTqui, builderValue);
			SetNoDownloadParameter(builderParameter);

			builderValue = builder.CreateValueType(MasterParams.DefaultsTrdy.Type);
			foreach(BaudrateType baudrate in allBaudrates) {
				int nTrdy = _gsdfile.GetTrdy(baudrate);
				if(nTrdy >= 0) {
					builderValue.AddElementValue(BuildBaudrateComponent(baudrate), nTrdy.ToString());
				}
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultsTrdy, builderValue);
			SetNoDownloadParameter(builderParameter);

			builderValue = builder.CreateValueType(MasterParams.DefaultsTsdi.Type);
			foreach(BaudrateType baudrate in allBaudrates) {
				int nTsdi = _gsdfile.GetTsdi(baudrate);
				if(nTsdi >= 0) {
					builderValue.AddElementValue(BuildBaudrateComponent(baudrate), nTsdi.ToString());
				}
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultsTsdi, builderValue);
			SetNoDownloadParameter(builderParameter);

			builderValue = builder.CreateValueType(MasterParams.DefaultsTset.Type);
			foreach(BaudrateType baudrate in allBaudrates) {
				int nTset = _gsdfile.GetTset(baudrate);
				if(nTset >= 0) {
					builderValue.AddElementValue(BuildBaudrateComponent(baudrate), nTset.ToString());
				}
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultsTset, builderValue);
			SetNoDownloadParameter(builderParameter);

			// A negative MinPollTimeout means none was given; the parameter is still added, with a
			// null default.
			if(_gsdfile.MinPollTimeout >= 0) {
				builderValue = builder.CreateValueType(MasterParams.DefaultPollTime.Type);
				builderValue.SetDefaultValue(_gsdfile.MinPollTimeout.ToString("d"));
			}
			else {
				builderValue = null;
			}
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.DefaultPollTime, builderValue);
			SetNoDownloadParameter(builderParameter);

			// UseDefaults defaults to TRUE and has NoAccess both offline and online, since
			// SetNoDownloadParameter always sets online access to NoAccess.
			builderValue = builder.CreateValueType(MasterParams.UseDefaults.Type);
			builderValue.SetDefaultValue(true.ToString().ToUpperInvariant());
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.UseDefaults, builderValue);
			SetNoDownloadParameter(builderParameter, AccessRight.NoAccess);

			// AutoStart defaults to TRUE and is downloaded with read-write offline access.
			builderValue = builder.CreateValueType(MasterParams.AutoStart.Type);
			builderValue.SetDefaultValue(true.ToString().ToUpperInvariant());
			builderParameter = AddParameter(builder, builderConnectorPCI, MasterParams.AutoStart, builderValue);
			SetDownloadParameter(builderParameter);
		}

		internal static void AddSafetyLibs(IBuilderConnector connector, bool bSafe) {
			 // Requires the connector to implement IBuilderConnector2 and
			 // SetExtendedDriverInfo(false) to return an IBuilderExtendedDriverInfo3; neither cast
			 // result is checked for null.
			 IBuilderConnector2 connector2 = connector as IBuilderConnector2;

			 IBuilderExtendedDriverInfo3 edri3 = (connector2.SetExtendedDriverInfo(false) as IBuilderExtendedDriverInfo3);
			 string stNamespaceSystem = "System";
			 string stLibName = "SafetySystemIO";
			 // SafetySystemIO is always required, with version "*". The safe case adds
			 // SafetyProfisafeHost with a ProfisafeHost instance; the non-safe case puts a
			 // NonSafeIO instance on SafetySystemIO. Both instances are named "$(DeviceName)".
			 IBuilderLib lib = edri3.AddRequiredLibEx(stLibName, stNamespaceSystem, "*", string.Empty, string.Empty, stLibName);

			 if(bSafe) {
				 string stHostLibName = "SafetyProfisafeHost";
				 IBuilderLib libHost = edri3.AddRequiredLibEx(stHostLibName, stNamespaceSystem, "*", string.Empty, string.Empty, stHostLibName);
				 libHost.AddFBInstance("ProfisafeHost", "$(DeviceName)");
			 }
			 else {
				 lib.AddFBInstance("NonSafeIO", "$(DeviceName)");
			 }
		}

		private void CreateGsdSlaveDevice(string stVersion, long lIdentNumber, string stCulture) {
			// Builds the slave description into a new builder. It stamps import3500 when newImport
			// is set and the builder implements IBuilder5.
			IBuilder4 builder = CreateBuilder();
			if (newImport && builder is IBuilder5) 
				((builder as IBuilder5)).SetImportPluginVersion(import3500);
			// Listed before it is filled; logical-device builders made during module creation are
			// appended after it.
			_devdescbuilders.Add(builder);
			builder.SetStringsNamespace(PREFIX_LOCAL);
			builder.SetTypesNamespace(PREFIX_LOCAL);
			builder.SetFilesNamespace(PREFIX_LOCAL);
			string stDevId = BuildDeviceId(lIdentNumber);
			// In the newImport scheme the ID is the ident number as four hex digits plus the model
			// name: ident 165 and model "X" give "00A5 X".
			if (newImport)
				stDevId = string.Format("{0:X4} {1}", (ushort)lIdentNumber, _gsdfile.ModelName);
			IBuilderDeviceIdentification builderDeviceIdentification = builder.CreateDeviceIdentification(ModuleTypeIds.DpSlave, stDevId, stVersion);

			// data holds the factory's F-parameter bytes and dataF its user-parameter bytes. A
			// non-null data marks the slave as a safety device, which selects the icon, category
			// 101033 and the safety libraries below.
			byte[] data = UsrPrmFactory.GetFPrmData();
			byte[] dataF = UsrPrmFactory.GetUsrPrmData();

			string stDeviceDefDescriptionText = CreateDeviceInfoDescriptionText(ModuleTypeIds.DpSlave, _gsdfile);
			IBuilderStringRef stringrefModelname = builder.AddStringRef(PREFIX_LOCAL, "ModelName", _gsdfile.ModelName);
			IBuilderStringRef stringrefDescription = builder.AddStringRef(PREFIX_LOCAL, "DeviceDescription", stDeviceDefDescriptionText);
			IBuilderStringRef stringrefVendorname = builder.AddStringRef(PREFIX_LOCAL, "VendorName", _gsdfile.VendorName);
			IBuilderFileRef builderFilerefImage = BuildDeviceImage(builder);
			IBuilderFileRef builderFilerefSafetyIPar = null;
			string stIcon = null;
			if(data != null) {
				Icon icon0 = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBFSlaveSmall.ico");
				stIcon = CreateDeviceIconFile(icon0, "PBFSlaveSmall.ico");
			}
			else {
				Icon icon1 = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBSlaveSmall.ico");
				stIcon = CreateDeviceIconFile(icon1, "PBSlaveSmall.ico");
			}
			// This ref holds the chosen device icon and is passed as CreateDeviceInfo's icon
			// argument.
			builderFilerefSafetyIPar = BuildDeviceIcon(builder, stIcon, false, false);
			IBuilderDeviceInfo builderDeviceInfo = builder.CreateDeviceInfo(stringrefModelname, stringrefDescription,
					stringrefVendorname, _gsdfile.OrderNumber, builderFilerefImage, builderFilerefSafetyIPar);
			if(data != null)
				builderDeviceInfo.AddCategory(101033);
			IBuilderFileRef builderFileref = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_NATIVEDESCRIPTION, _gsdfile.FileName);
			builderDeviceInfo.AddFileRef(FILEKEY_COMMON_DP, builderFileref);
			// A device-level SDD parameter file is searched for in the GSD file's directory: for
			// "C:\dev\abc.gsd" that is "C:\dev\abc.ipar.sdd.xml" plus
			// "C:\dev\abc.ipar.sdd.xml.crc". Both must exist, and the file refs then record only
			// the file names, not the paths.
			string stSddFile = Path.GetFileNameWithoutExtension(_gsdfile.FileName) + "." + EXT_IPARSDDXML;
			string stSddCrcFile = stSddFile + "." + EXT_CRC;
			string stSddDir = Path.GetDirectoryName(_gsdfile.FileName);
			if(!stSddDir.EndsWith("\\")) {
				stSddDir += "\\";
			}
			string stSdd = stSddDir + stSddFile;
			string stSddCrc = stSdd + "." + EXT_CRC;
			if(File.Exists(stSdd) && File.Exists(stSddCrc)) {
				IBuilderFileRef builderFilerefSafetyIPar1 = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_SAFETYIPARDESCRIPTION, stSddFile);
				builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR, builderFilerefSafetyIPar1);
				IBuilderFileRef builderFilerefSafetyIParCrc = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_SAFETYIPARDESCRIPTION_CRC, stSddCrcFile);
				builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR_CRC, builderFilerefSafetyIParCrc);
			}

			IBuilderDevice builderDevice = builder.CreateDevice(builderDeviceIdentification, builderDeviceInfo);

			// Connector 1 is the host-role DP connector with host path -1; the module connectors
			// added later use host path 1.
			IBuilderSlotAdapter builderSlotAdapter = builderDevice.CreateSlotAdapter(1, false);
			IBuilderConnector builderConnector = builderDevice.AddConnector(ModuleTypeIds.DpSlave, INTERFACE_COMMON_DP, builderSlotAdapter);
			IBuilderStringRef builderInterfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP, INTERFACENAME_DP);
			builderConnector.SetInterfaceName(builderInterfacename);
			builderConnector.SetConnectorRole(ConnectorRole.Host);
			builderConnector.SetExplicit(false);
			builderConnector.SetConnectorId(1);
			builderConnector.SetHostPath(-1);

			// Safety libraries are added only for safety slaves, so the call passes true whenever
			// it runs here.
			bool bSafe = false;
			if(data != null) bSafe = true;
			if(bSafe)
				AddSafetyLibs(builderConnector, bSafe);

			// The input and output counts default to 0 and are read-only downloaded parameters.
			IBuilderValueType builderValues = builder.CreateValueType(SlaveParams.NumberOfInputs.Type);
			builderValues.SetDefaultValue("0");
			IBuilderParameter builderParameter = AddParameter(builder, builderConnector, SlaveParams.NumberOfInputs, builderValues);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			builderValues = builder.CreateValueType(MasterParams.NumberOfOutputs.Type);
			builderValues.SetDefaultValue("0");
			builderParameter = AddParameter(builder, builderConnector, SlaveParams.NumberOfOutputs, builderValues);
			SetDownloadParameter(builderParameter, AccessRight.Read);

			// Declares the user-parameter struct, named from both byte lengths. The name is null
			// when both are empty, and SlavePrmData then has no userPrmData component.
			string stUsrPrmDataType = AddUsrPrmDataType(builder, dataF, data);

			// The component order here fixes the struct layout that BuildSlavePrmDataDefault fills
			// by name.
			IBuilderStructType sPDataSet = builder.AddStructType(SlaveParams.SlavePrmData.Type);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.stationStatus);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.wdFact1);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.wdFact2);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.minTsdr);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.identNumber);
			AddComponent(builder, sPDataSet, SlavePrmDataComponents.group);
			if(stUsrPrmDataType != null) {
				AddComponent(builder, sPDataSet, SlavePrmDataComponents.userPrmData, stUsrPrmDataType);
			}
			builderValues = BuildSlavePrmDataDefault(builder, dataF, data);
			builderParameter = AddParameter(builder, builderConnector, SlaveParams.SlavePrmData, builderValues);
			SetDownloadParameter(builderParameter);

			// The station address defaults to 1 and is downloaded read-write.
			builderValues = builder.CreateValueType(SlaveParams.StationAddress.Type);
			builderValues.SetDefaultValue("1");
			builderParameter = AddParameter(builder, builderConnector, SlaveParams.StationAddress, builderValues);
			SetDownloadParameter(builderParameter);

			// SlavePrmSet components. BuildeSlavePrmSetDefault gives defaults to all of them
			// except addSlFlag and reserved.
			IBuilderStructType sPSet = builder.AddStructType(SlaveParams.SlavePrmSet.Type);
			AddComponent(builder, sPSet, SlavePrmComponents.slFlag);
			AddComponent(builder, sPSet, SlavePrmComponents.slaveType);
			AddComponent(builder, sPSet, SlavePrmComponents.maxDiagDataLen);
			AddComponent(builder, sPSet, SlavePrmComponents.maxAlarmLen);
			AddComponent(builder, sPSet, SlavePrmComponents.maxChannelDataLen);
			AddComponent(builder, sPSet, SlavePrmComponents.diagUpdDelay);
			AddComponent(builder, sPSet, SlavePrmComponents.alarmMode);
			AddComponent(builder, sPSet, SlavePrmComponents.addSlFlag);
			AddComponent(builder, sPSet, SlavePrmComponents.reserved);
			builderValues = BuildeSlavePrmSetDefault(builder);
			builderParameter = AddParameter(builder, builderConnector, SlaveParams.SlavePrmSet, builderValues);
			SetDownloadParameter(builderParameter);
			// The diagnosis types and parameters are built only when the parameter implementation
			// supports IBuilderParameter2, because SetDiagParameter throws otherwise.
			if(builderParameter is IBuilderParameter2) {
				IBuilderEnumType enumtype;
				IBuilderBitfieldType bitfieldtype;
				IBuilderValueType bitval;
				
				// Sixteen enum types, one per bit of Status1 and Status2, each with a "false" and
				// a "true" entry. Each type's base type is taken from its _1 entry.
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit0.Type, SlaveDiatStatus1Bit0Enums.Status1Bit0_1.Type);
				AddEnum(builder, enumtype, "Status1Bit0_0", SlaveDiatStatus1Bit0Enums.Status1Bit0_0, "false");
				AddEnum(builder, enumtype, "Status1Bit0_1", SlaveDiatStatus1Bit0Enums.Status1Bit0_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit1.Type, SlaveDiatStatus1Bit1Enums.Status1Bit1_1.Type);
				AddEnum(builder, enumtype, "Status1Bit1_0", SlaveDiatStatus1Bit1Enums.Status1Bit1_0, "false");
				AddEnum(builder, enumtype, "Status1Bit1_1", SlaveDiatStatus1Bit1Enums.Status1Bit1_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit2.Type, SlaveDiatStatus1Bit2Enums.Status1Bit2_1.Type);
				AddEnum(builder, enumtype, "Status1Bit2_0", SlaveDiatStatus1Bit2Enums.Status1Bit2_0, "false");
				AddEnum(builder, enumtype, "Status1Bit2_1", SlaveDiatStatus1Bit2Enums.Status1Bit2_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit3.Type, SlaveDiatStatus1Bit3Enums.Status1Bit3_1.Type);
				AddEnum(builder, enumtype, "Status1Bit3_0", SlaveDiatStatus1Bit3Enums.Status1Bit3_0, "false");
				AddEnum(builder, enumtype, "Status1Bit3_1", SlaveDiatStatus1Bit3Enums.Status1Bit3_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit4.Type, SlaveDiatStatus1Bit4Enums.Status1Bit4_1.Type);
				AddEnum(builder, enumtype, "Status1Bit4_0", SlaveDiatStatus1Bit4Enums.Status1Bit4_0, "false");
				AddEnum(builder, enumtype, "Status1Bit4_1", SlaveDiatStatus1Bit4Enums.Status1Bit4_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit5.Type, SlaveDiatStatus1Bit5Enums.Status1Bit5_1.Type);
				AddEnum(builder, enumtype, "Status1Bit5_0", SlaveDiatStatus1Bit5Enums.Status1Bit5_0, "false");
				AddEnum(builder, enumtype, "Status1Bit5_1", SlaveDiatStatus1Bit5Enums.Status1Bit5_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit6.Type, SlaveDiatStatus1Bit6Enums.Status1Bit6_1.Type);
				AddEnum(builder, enumtype, "Status1Bit6_0", SlaveDiatStatus1Bit6Enums.Status1Bit6_0, "false");
				AddEnum(builder, enumtype, "Status1Bit6_1", SlaveDiatStatus1Bit6Enums.Status1Bit6_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus1Components.Status1_Bit7.Type, SlaveDiatStatus1Bit7Enums.Status1Bit7_1.Type);
				AddEnum(builder, enumtype, "Status1Bit7_0", SlaveDiatStatus1Bit7Enums.Status1Bit7_0, "false");
				AddEnum(builder, enumtype, "Status1Bit7_1", SlaveDiatStatus1Bit7Enums.Status1Bit7_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit0.Type, SlaveDiatStatus2Bit0Enums.Status2Bit0_1.Type);
				AddEnum(builder, enumtype, "Status2Bit0_0", SlaveDiatStatus2Bit0Enums.Status2Bit0_0, "false");
				AddEnum(builder, enumtype, "Status2Bit0_1", SlaveDiatStatus2Bit0Enums.Status2Bit0_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit1.Type, SlaveDiatStatus2Bit1Enums.Status2Bit1_1.Type);
				AddEnum(builder, enumtype, "Status2Bit1_0", SlaveDiatStatus2Bit1Enums.Status2Bit1_0, "false");
				AddEnum(builder, enumtype, "Status2Bit1_1", SlaveDiatStatus2Bit1Enums.Status2Bit1_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit2.Type, SlaveDiatStatus2Bit2Enums.Status2Bit2_1.Type);
				AddEnum(builder, enumtype, "Status2Bit2_0", SlaveDiatStatus2Bit2Enums.Status2Bit2_0, "false");
				AddEnum(builder, enumtype, "Status2Bit2_1", SlaveDiatStatus2Bit2Enums.Status2Bit2_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit3.Type, SlaveDiatStatus2Bit3Enums.Status2Bit3_1.Type);
				AddEnum(builder, enumtype, "Status2Bit3_0", SlaveDiatStatus2Bit3Enums.Status2Bit3_0, "false");
				AddEnum(builder, enumtype, "Status2Bit3_1", SlaveDiatStatus2Bit3Enums.Status2Bit3_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit4.Type, SlaveDiatStatus2Bit4Enums.Status2Bit4_1.Type);
				AddEnum(builder, enumtype, "Status2Bit4_0", SlaveDiatStatus2Bit4Enums.Status2Bit4_0, "false");
				AddEnum(builder, enumtype, "Status2Bit4_1", SlaveDiatStatus2Bit4Enums.Status2Bit4_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit5.Type, SlaveDiatStatus2Bit5Enums.Status2Bit5_1.Type);
				AddEnum(builder, enumtype, "Status2Bit5_0", SlaveDiatStatus2Bit5Enums.Status2Bit5_0, "false");
				AddEnum(builder, enumtype, "Status2Bit5_1", SlaveDiatStatus2Bit5Enums.Status2Bit5_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit6.Type, SlaveDiatStatus2Bit6Enums.Status2Bit6_1.Type);
				AddEnum(builder, enumtype, "Status2Bit6_0", SlaveDiatStatus2Bit6Enums.Status2Bit6_0, "false");
				AddEnum(builder, enumtype, "Status2Bit6_1", SlaveDiatStatus2Bit6Enums.Status2Bit6_1, "true");
				enumtype = builder.AddEnumType(SlaveDiagStatus2Components.Status2_Bit7.Type, SlaveDiatStatus2Bit7Enums.Status2Bit7_1.Type);
				AddEnum(builder, enumtype, "Status2Bit7_0", SlaveDiatStatus2Bit7Enums.Status2Bit7_0, "false");
				AddEnum(builder, enumtype, "Status2Bit7_1", SlaveDiatStatus2Bit7Enums.Status2Bit7_1, "true");

				// Two bitfield types, Status1 and Status2, each with eight components that default
				// to false and are typed by the enum types above.
				bitfieldtype = builder.AddBitfieldType(SlaveDiagStatus.Status1.Name, SlaveDiagStatus.Status1.Type);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit0.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit0);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit1.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit1);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit2.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit2);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit3.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit3);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit4.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit4);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit5.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit5);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit6.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit6);
				bitval = builder.CreateValueType(SlaveDiagStatus1Components.Status1_Bit7.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus1Components.Status1_Bit7);

				bitfieldtype = builder.AddBitfieldType(SlaveDiagStatus.Status2.Name, SlaveDiagStatus.Status2.Type);

				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit0.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit0);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit1.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit1);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit2.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit2);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit3.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit3);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit4.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit4);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit5.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit5);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit6.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit6);
				bitval = builder.CreateValueType(SlaveDiagStatus2Components.Status2_Bit7.Type);
				bitval.SetDefaultValue("false");
				AddComponent(builder, bitfieldtype, bitval, SlaveDiagStatus2Components.Status2_Bit7);

				// The extended diagnosis length comes from MaxDiagLen; see GetExtDiagType for how
				// it is derived.
				int nExtdiagLen = 0;
				string stExtDiagType = GetExtDiagType(out nExtdiagLen);

				IBuilderStructType dgSet = builder.AddStructType(SlaveParams.SlaveDiag.Type);
				AddComponent(builder, dgSet, SlaveDiagComponents.Status1);
				AddComponent(builder, dgSet, SlaveDiagComponents.Status2);
				// Status3 also carries a description string.
				IBuilderComponent comp = AddComponent(builder, dgSet, SlaveDiagComponents.Status3);
				IBuilderStringRef stringref0 = builder.AddStringRef(PREFIX_LOCAL, "Status3.Bit78", "If Bit 7 set then extended diagnosis overflow");
				comp.SetDescription(stringref0);
				AddComponent(builder, dgSet, SlaveDiagComponents.MasterAddress);
				AddComponent(builder, dgSet, SlaveDiagComponents.IdentNumberHigh);
				AddComponent(builder, dgSet, SlaveDiagComponents.IdentNumberLow);
				// ExtDiagLen and the ExtDiag byte array exist only when the extended length is
				// positive; BuildeSlaveDiagDefault applies the same condition to the defaults.
				if(nExtdiagLen > 0) {
					AddComponent(builder, dgSet, SlaveDiagComponents.ExtDiagLen);
					AddComponent(builder, dgSet, SlaveDiagComponents.ExtDiag, stExtDiagType);
				}
				builderValues = BuildeSlaveDiagDefault(builder, nExtdiagLen);
				builderParameter = AddParameter(builder, builderConnector, SlaveParams.SlaveDiag, builderValues);
				// SlaveDiag is a read-notification diagnosis parameter, readable offline and
				// online.
				SetDiagParameter(builderParameter, DiagType.ReadNotification, AccessRight.Read, AccessRight.Read);

				// The acknowledge parameter defaults to 0 and is a write diagnosis parameter,
				// read-write online.
				builderValues = builder.CreateValueType(SlaveParams.SlaveDiagAcknowledge.Type);
				builderValues.SetDefaultValue("0");
				builderParameter = AddParameter(builder, builderConnector, SlaveParams.SlaveDiagAcknowledge, builderValues);
				SetDiagParameter(builderParameter, DiagType.Write, AccessRight.Read, AccessRight.ReadWrite);
			}
			// SymbolicValues is TRUE when the GSD has extended user-parameter data. It is not
			// downloaded and has NoAccess offline.
			builderValues = builder.CreateValueType(SlaveParams.SymbolicValues.Type);
			builderValues.SetDefaultValue(_gsdfile.HasExtUserPrmData.ToString().ToUpperInvariant());
			builderParameter = AddParameter(builder, builderConnector, SlaveParams.SymbolicValues, builderValues);
			SetNoDownloadParameter(builderParameter, AccessRight.NoAccess);

			// Module handling runs only when the GSD file lists modules; a slave without modules
			// gets no DP-Module connector.
			if(_gsdfile.Modules.Count > 0) {
				// Interface ID that the slave's module connectors share with its module devices.
				// With newImport it is "DP-Module.<hex ident>", e.g. "DP-Module.00A5".
				string stModuleIdGSD = BuildModuleInterfaceId(stDevId, stVersion);
				if (newImport)
					stModuleIdGSD = PREFIX_DPMODULE + "." + string.Format("{0:X4}", _gsdfile.IdentNumber);
				// Compact stations collect one fixed adapter per module in moduleConnectors;
				// modular stations only pre-place modules marked preset.
				bool modularStation = _gsdfile.IsModularStation;
				ArrayList moduleConnectors = new ArrayList(_gsdfile.Modules.Count);
				// The icon refs start null, are filled by the first module that needs them and are
				// then shared by ref across all modules of this slave.
				IBuilderFileRef filerefIcon = null;
				IBuilderFileRef filerefIconF = null;
				string stVendor = "Profibus DP module for slave " + _gsdfile.ModelName + " imported from ";
				stVendor += Path.GetFileName(_gsdfile.FileName);
				IBuilderStringRef stringrefVendor = builder.AddStringRef(PREFIX_LOCAL, "Module.DeviceDescription", stVendor);
				// nConnectorCount counts the connectors used so far, starting at 1 for the DP host
				// connector; each new connector takes ID nConnectorCount + 1.
				int nConnectorCount = 1;
				IBuilderConnector connectorMaster = null;
				for(int mod = 0; mod < _gsdfile.Modules.Count; mod++) {
					Module module = _gsdfile.Modules[mod];
					int modindex = mod;
					IBuilderStringRef mystringrefVendor = stringrefVendor;
					// A module's info_text, when present, becomes its own description with the
					// shared text in parentheses. That description goes under a string-ref ID
					// suffixed with the module index; otherwise the shared ref is used.
					string stDesc = module.GetProperty("info_text", string.Empty) as string;
					if (!String.IsNullOrEmpty(stDesc)) {
						string ss = stDesc + "\r\n(" + stVendor + ")";
						mystringrefVendor = builder.AddStringRef(PREFIX_LOCAL, "Module.DeviceDescription." + modindex, ss);
					}
					// Returns the module device ID, which serves below as the module type of the
					// fixed adapters.
					string interfaceType = CreateGsdModuleDevice(builder, stModuleIdGSD, stCulture, module, modindex, 
						mystringrefVendor, stringrefVendorname, ref filerefIconF, ref filerefIcon);
					// Compact station: each module becomes a one-module fixed adapter, attached
					// later to the final DP-Module connector in list order.
					if(!modularStation) {
						IBuilderModule mdev = builderDevice.CreateModuleDevice(interfaceType);
						IBuilderModuleList mlist = builderDevice.CreateModuleList(mdev);
						IBuilderFixedAdapter fadapter = builderDevice.CreateFixedAdapter(mlist);
						moduleConnectors.Add(fadapter);
					}
					else {
						bool bAdd = true;
						// Modular station: only modules whose "preset" property is true are
						// pre-placed. The first creates a device-role DP-Module connector, and
						// later ones become extra adapters on that same connector.
						bool bPreset = (bool)module.GetProperty("preset", false);
						if(bPreset) {
							if(bAdd) {
								IBuilderModule mdev = builderDevice.CreateModuleDevice(interfaceType);
								IBuilderModuleList mlist = builderDevice.CreateModuleList(mdev);
								IBuilderFixedAdapter fadapter = builderDevice.CreateFixedAdapter(mlist);
								if(connectorMaster == null) {
									connectorMaster = builderDevice.AddConnector(ModuleTypeIds.DpModuleMaster, stModuleIdGSD, fadapter);
									nConnectorCount++;
									IBuilderStringRef idr = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
									connectorMaster.SetInterfaceName(idr);
									connectorMaster.SetConnectorRole(ConnectorRole.Device);
									connectorMaster.SetExplicit(false);
									connectorMaster.SetConnectorId(nConnectorCount);
									connectorMaster.SetHostPath(1);
								}
								else {
									connectorMaster.AddAdapter(fadapter);
								}
							}
						}
					}
				}
				// File-name scheme: each slot gets its own copy of every module it allows, with
				// the interface and module ID offset by nConnectorCount * 10000. With
				// nConnectorCount 2 and module 5, the copy has ID "20005" and interface
				// stModuleIdGSD + "20000".
				if(!newImport) {
					Slot[] slots = _gsdfile.Slots;
					foreach(Slot slot in slots) {
						List<long> m = slot.GetPossibleModules();
						foreach(long idxl in m) {
							Module module = null;
							int idx = (int)idxl;
							// Searches the module list for the module whose Reference equals the
							// allowed index.
							for(int mod = 0; mod < _gsdfile.Modules.Count; mod++) {
								module = _gsdfile.Modules[mod];
								if(module.Reference == idx) {
									break;
								}
							}
							if(module != null) {
								CreateGsdModuleDevice(builder, stModuleIdGSD + (nConnectorCount * 10000).ToString(), stCulture, 
									module, idx + nConnectorCount * 10000, 
									stringrefVendor, stringrefVendorname, ref filerefIconF, ref filerefIcon);
							}
						}
						// The slot connector gets a single-slot adapter whose default module is
						// the slot's default module, offset the same way.
						IBuilderSlotAdapter mallads = builderDevice.CreateSlotAdapter(1, false);
						IBuilderModule mdev = builderDevice.CreateModuleDevice((slot.lDefaultModule + nConnectorCount * 10000).ToString());
						IBuilderModuleList mlist = builderDevice.CreateModuleList(mdev);
						mallads.SetModuleList(mlist);
						connectorMaster = builderDevice.AddConnector(ModuleTypeIds.DpModuleMaster, stModuleIdGSD + (nConnectorCount * 10000).ToString(), mallads);
						IBuilderStringRef sref;
						// The slot name becomes a string-ref ID with spaces replaced by
						// underscores. If adding that ref throws, the generic DP-Module interface
						// name is used instead.
						try {
							sref = builder.AddStringRef(PREFIX_LOCAL, slot.stSlotName.Replace(" ", "_"), slot.stSlotName);
						}
						catch {
							sref = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
						}
						connectorMaster.SetInterfaceName(sref);
						connectorMaster.SetConnectorRole(ConnectorRole.Device);
						connectorMaster.SetExplicit(false);
						connectorMaster.SetConnectorId(nConnectorCount + 1);
						connectorMaster.SetHostPath(1);
						nConnectorCount++;
					}
				}
				else {
					// newImport scheme: one single-slot connector per slot, with interface
					// "<stModuleIdGSD>[<slot number>]" and default module "<hex ident>_<default
					// module>", e.g. "DP-Module.00A5[3]" and "00A5_7". Modules declare the same
					// bracketed interface for each slot that lists them, which ties each slot to
					// its allowed modules.
					foreach(Slot slot in _gsdfile.Slots) {
						IBuilderSlotAdapter mallads = builderDevice.CreateSlotAdapter(1, false);
						string sid = string.Format("{0:X4}_{1}", _gsdfile.IdentNumber, slot.lDefaultModule);
						IBuilderModule mdev = builderDevice.CreateModuleDevice(sid);
						IBuilderModuleList mlist = builderDevice.CreateModuleList(mdev);
						mallads.SetModuleList(mlist);
						connectorMaster = builderDevice.AddConnector(ModuleTypeIds.DpModuleMaster, stModuleIdGSD + "[" + slot.lNumber + "]", mallads);
						IBuilderStringRef sref;
						// BuildIecIdentifier turns the slot name into a string-ref ID. An empty
						// name makes it throw, and the catch then falls back to the generic
						// DP-Module name.
						try {
							string iecid = BuildIecIdentifier(slot.stSlotName);
							sref = builder.AddStringRef(PREFIX_LOCAL, iecid, slot.stSlotName);
						}
						catch {
							sref = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
						}
						connectorMaster.SetInterfaceName(sref);
						connectorMaster.SetConnectorRole(ConnectorRole.Device);
						connectorMaster.SetExplicit(false);
						connectorMaster.SetConnectorId(nConnectorCount + 1);
						connectorMaster.SetHostPath(1);
						// When the connector implements IBuilderConnector3, each slot connector
						// also gets the file-name scheme interface with the nConnectorCount *
						// 10000 suffix.
						string stGsdId = BuildDeviceId(lIdentNumber);
						string stSlotVersion = this.BuildVersionString();
						string stInterfaceType = BuildModuleInterfaceId(stGsdId, stSlotVersion);
						stInterfaceType += (nConnectorCount * 10000).ToString();
						IBuilderConnector3 connector3 = connectorMaster as IBuilderConnector3;
						if (connector3 != null)
							connector3.AddAdditionalInterface(stInterfaceType);
						nConnectorCount++;
					}
				}
				// The final DP-Module connector. Modular stations and stations without fixed
				// adapters get a variable adapter capped at MaxModules - nConnectorCount + 1:
				// MaxModules 10 after two slot connectors (count 3) gives 8. Compact stations get
				// all their fixed adapters on one connector, in module order.
				if(modularStation || moduleConnectors.Count == 0) {
					IBuilderVarAdapter varadapt = builderDevice.CreateVarAdapter();
					varadapt.SetMax(_gsdfile.MaxModules - nConnectorCount + 1);
					connectorMaster = builderDevice.AddConnector(ModuleTypeIds.DpModuleMaster, stModuleIdGSD, varadapt);
				}
				else {
					connectorMaster = builderDevice.AddConnector(ModuleTypeIds.DpModuleMaster, stModuleIdGSD, moduleConnectors[0] as IBuilderFixedAdapter);
					moduleConnectors.RemoveAt(0);
					foreach(IBuilderFixedAdapter fa in moduleConnectors) {
						connectorMaster.AddAdapter(fa);
					}
				}
				// Whichever branch ran, connectorMaster now refers to the final connector. It gets
				// the DP-Module name, the device role and the next ID, hosted through host path 1.
				IBuilderStringRef interfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
				connectorMaster.SetInterfaceName(interfacename);
				connectorMaster.SetConnectorRole(ConnectorRole.Device);
				connectorMaster.SetExplicit(false);
				connectorMaster.SetConnectorId(nConnectorCount + 1);
				connectorMaster.SetHostPath(1);
			}
		}

		public static string BuildIecIdentifier(string stBase)
		{
			// Letters and digits are kept, and each run of other characters becomes one
			// underscore. A leading digit gets a leading underscore, and a trailing underscore is
			// dropped, so "1st Slot #2" gives "_1st_Slot_2". stBase must be non-empty, since
			// stBase[0] is read first.
			bool bHasUnderscore = false;
			StringBuilder builder = new StringBuilder();
			if("0123456789".IndexOf(stBase[0]) >= 0) {
				builder.Append('_');
				bHasUnderscore = true;
			}
			for(int i = 0; i < stBase.Length; i++) {
				char cc = stBase[i];
				if((cc >= '0' && cc <= '9') ||
					(cc >= 'a' && cc <= 'z') ||
					(cc >= 'A' && cc <= 'Z')) {
					builder.Append(cc);
					bHasUnderscore = false;
				}
				else {
					if(!bHasUnderscore) {
						builder.Append('_');
						bHasUnderscore = true;
					}
				}
			}
			string s = builder.ToString();
			if(s.EndsWith("_")) {
				s = s.Substring(0, s.Length - 1);
			}
			// The scanner checks the result: if its first token is not an identifier, an
			// underscore is appended.
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(s, false, false, false, false);
			IToken token;
			scanner.GetNext(out token);
			if(token.Type != TokenType.identifier) {
				return s + '_';
			}
			return s;
		}

		private string CreateDeviceInfoDescriptionText(int moduleType, GsdFile gsdfile) {
			// For a slave the text is "Profibus DP Slave imported from abc.gsd". It becomes
			// "Remote IO\r\n(Profibus DP Slave imported from abc.gsd)" when the file's info_text
			// is "Remote IO". Other module types start from the bare file name.
			string moduleDefDescriptionText = string.Empty;
			if(moduleType == ModuleTypeIds.DpSlave) {
				moduleDefDescriptionText = "Profibus DP Slave imported from ";
			}
			else
				if(moduleType == ModuleTypeIds.DpMaster) {
					moduleDefDescriptionText = "Profibus DP Master imported from ";
				}
			moduleDefDescriptionText += Path.GetFileName(gsdfile.FileName);
			if(gsdfile.HasProperty("info_text")) {
				string stDesc = gsdfile.GetProperty("info_text", string.Empty) as string;
				if (!String.IsNullOrEmpty(stDesc)) {
					moduleDefDescriptionText = stDesc + "\r\n(" + moduleDefDescriptionText + ")";
				}
			}
			return moduleDefDescriptionText;
		}

		private string CreateGsdModuleDevice(IBuilder4 builder, string stInterface, string stCulture, Module module,
				int idx, IBuilderStringRef stringrefDescription, IBuilderStringRef stringrefVendorName,
				ref IBuilderFileRef filerefIcon, ref IBuilderFileRef filerefIconF) {
			// The module device ID is the index in decimal, or, with newImport and a non-negative
			// Reference, "<hex ident>_<reference>", e.g. "00A5_7". The caller uses the returned ID
			// as an interface type.
			string id = idx.ToString("d");
			if (newImport && module.Reference >= 0) 
				id = string.Format("{0:X4}_{1}", _gsdfile.IdentNumber, module.Reference);
			// data is the module's F-parameter bytes and dataF its user-parameter bytes. A
			// non-null data selects the safety icon, category 101036, insert auto-index 0 and
			// safety output channels.
			byte[] data = UsrPrmFactory.GetModuleFPrmData(module);
			byte[] dataF = UsrPrmFactory.GetModuleUsrPrmData(module);

			IBuilderStringRef stringrefModelname = builder.AddStringRef(PREFIX_LOCAL, id + ".ModelName", module.Name);
			IBuilderFileRef builderFilerefImage = null;
			// Icons are created once per slave through the ref parameters: each branch builds its
			// file ref only while the matching ref is still null.
			if(data != null) {
				if(filerefIconF == null) {
					Icon icon0 = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBFModuleSmall.ico");
					string stIcon0 = CreateDeviceIconFile(icon0, "PBFModuleSmall.ico");
					filerefIconF = BuildDeviceIcon(builder, stIcon0, true, true);
				}
				builderFilerefImage = filerefIconF;
			}
			else {
				if(filerefIcon == null) {
					Icon icon1 = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBModuleSmall.ico");
					string stIcon1 = CreateDeviceIconFile(icon1, "PBModuleSmall.ico");
					filerefIcon = BuildDeviceIcon(builder, stIcon1, true, false);
				}
				builderFilerefImage = filerefIcon;
			}
			// Modules get no device image; the chosen icon fills the icon argument.
			IBuilderDeviceInfo builderDeviceInfo = builder.CreateDeviceInfo(stringrefModelname, stringrefDescription, stringrefVendorName,
					_gsdfile.OrderNumber, null, builderFilerefImage);
			if(data != null) {
				builderDeviceInfo.AddCategory(101036);
			}
			else {
				builderDeviceInfo.AddCategory(36);
			}
			IBuilderFileRef builderFileref = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_NATIVEDESCRIPTION, _gsdfile.FileName);
			builderDeviceInfo.AddFileRef(FILEKEY_COMMON_DP, builderFileref);
			// stModuleId prefers the module's Reference over the index and names the per-module
			// SDD file, e.g. "abc.7.ipar.sdd.xml". The file IDs get the same suffix, so several
			// modules' files can coexist in the slave's builder.
			string stModuleId = idx.ToString("d");
			if (module.Reference >= 0L) {
				long number = module.Reference;
				stModuleId = number.ToString("d");
			}
			string stSddFile = Path.GetFileNameWithoutExtension(_gsdfile.FileName) + "." + stModuleId + "." + EXT_IPARSDDXML;
			string stSddCrcFile = stSddFile + "." + EXT_CRC;
			string stSddDir = Path.GetDirectoryName(_gsdfile.FileName);
			if(!stSddDir.EndsWith("\\")) {
				stSddDir += "\\";
			}
			string stSdd = stSddDir + stSddFile;
			string stSddCrc = stSdd + "." + EXT_CRC;
			if(File.Exists(stSdd) && File.Exists(stSddCrc)) {
				IBuilderFileRef builderFilerefSafetyIPar1 = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, 
					FILEID_SAFETYIPARDESCRIPTION + "." + stModuleId, stSddFile);
				builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR, builderFilerefSafetyIPar1);
				IBuilderFileRef builderFilerefSafetyIParCrc = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL,
					FILEID_SAFETYIPARDESCRIPTION_CRC + "." + stModuleId, stSddCrcFile);
				builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR_CRC, builderFilerefSafetyIParCrc);
			}

			// The module device is added to the slave's builder, not to a separate one.
			IBuilderModuleDevice builderModule = builder.AddModuleDevice(id, builderDeviceInfo);

			// The module connector is host-role with ID 1 and host path -1. It is typed by
			// stInterface, so it matches the slave's DP-Module connectors.
			IBuilderSlotAdapter builderSlotAdapter = builderModule.CreateSlotAdapter(1, false);
			IBuilderConnector builderConnector = builderModule.AddConnector(ModuleTypeIds.DpModuleSlave, stInterface, builderSlotAdapter);
			IBuilderStringRef builderInterfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
			builderConnector.SetInterfaceName(builderInterfacename);
			builderConnector.SetConnectorRole(ConnectorRole.Host);
			builderConnector.SetExplicit(false);
			builderConnector.SetConnectorId(1);
			builderConnector.SetHostPath(-1);
			// With newImport the connector also declares "<stInterface>[<slot number>]" for every
			// slot whose possible modules include this module's Reference, matching the per-slot
			// connectors of the slave.
			if (newImport) {
				IBuilderConnector3 connector3 = builderConnector as IBuilderConnector3;
				foreach (Slot slot in _gsdfile.Slots) {
					if (slot.GetPossibleModules().Contains(module.Reference))
						connector3.AddAdditionalInterface(stInterface + "[" + slot.lNumber + "]");
				}
			}
			bool bSafe = data != null;
			// A failure while creating the logical device is recorded in _errorlog as a
			// GsdException; it does not stop the module from being built.
			try
			{
				// Argument order: dataF (user bytes) goes to usrdata, and data (F bytes) goes to
				// usrdataF.
				var logDev = CreateLogicalDevice(_gsdfile, stModuleId, module, dataF, data);
				if (logDev != null)
				{
					IBuilderAddLogicalDevice icon = builderModule as IBuilderAddLogicalDevice;
					if (icon != null)
					{
						// When a logical device was produced, the module refers to it as a
						// matching logical device and, where supported, as a dependent device.
						// Safety modules also get insert auto-index 0.
						IBuilderLogicalDevice ld = icon.AddLogicalDevice();
						if (bSafe)
						{
							ld.SetInsertAutoIndex(0);
						}
						ld.AddMatchingLogicalDevice(logDev.type, logDev.id, logDev.version);

						if (builderModule is IBuilderDependentDevice)
						{
							IBuilderDeviceIdentification depId = builder.CreateDeviceIdentification(logDev.type, logDev.id, logDev.version);
							(builderModule as IBuilderDependentDevice).AddDependentDevice(depId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				string stError = "Error creating logical device for module " + module.Name + ":\n" + ex.Message;
				_errorlog.AddError(_gsdfile, new GsdException(stError));
			}

			// The config bytes become a read-only byte-array parameter of exactly that length, so
			// 3 bytes give a 3-element byte array. No parameter is added when the config is null
			// or empty.
			byte[] configdata = module.Config;
			int nConfigDataLen = 0;
			if(configdata != null) {
				nConfigDataLen = configdata.Length;
			}
			if(nConfigDataLen > 0) {
				string stType = StdTypes.BuildArrayType(BaseTypes.Byte, nConfigDataLen);
				IBuilderValueType builderValue = builder.CreateValueType(stType);
				if(configdata == null) {
					builderValue.SetDefaultValue("");
				}
				else {
					builderValue.SetDefaultValue(ParameterUtil.ByteArrayToByteString(configdata));
				}
				IBuilderParameter builderParameter = AddModuleParameter(builder, builderConnector, ModuleParams.ConfigData, stType, builderValue);
				SetDownloadParameter(builderParameter, AccessRight.Read);
			}

			// ExtPrmData exists only when user or F-parameter bytes exist; its type and default
			// both come from the same pair of lengths.
			string stUsrPrmDataType = AddUsrPrmDataType(builder, dataF, data);
			if(stUsrPrmDataType != null) {
				IBuilderValueType builderValue = BuildUsrPrmDataDefault(builder, dataF, data);
				IBuilderParameter builderParameter = AddModuleParameter(builder, builderConnector, ModuleParams.ExtPrmData, stUsrPrmDataType, builderValue);
				SetDownloadParameter(builderParameter);
			}

			// The module index and the SymbolicValues flag are stored on the module but not
			// downloaded.
			IBuilderValueType defaultValue = builder.CreateValueType(ModuleParams.ModuleIndex.Type);
			defaultValue.SetDefaultValue(module.Index.ToString("d"));
			IBuilderParameter parameter = AddModuleParameter(builder, builderConnector, ModuleParams.ModuleIndex, defaultValue);
			SetNoDownloadParameter(parameter);
			defaultValue = builder.CreateValueType(ModuleParams.SymbolicValues.Type);
			defaultValue.SetDefaultValue(module.HasExtUserPrmData.ToString().ToUpperInvariant());
			parameter = AddModuleParameter(builder, builderConnector, ModuleParams.SymbolicValues, defaultValue);
			SetNoDownloadParameter(parameter, AccessRight.NoAccess);

			// Channel parameters and the input and output counts are derived from the config
			// bytes.
			CreateGsdModuleChannels(builder, builderConnector, module, data);
			return id;
		}

		/// <summary>
		/// Type, ID and version of a generated logical device. CreateLogicalDevice returns it, and
		/// the module's matching and dependent device references are built from it.
		/// </summary>
		private class DeviceID
		{
			internal string id;
			internal string version;
			internal int type;
		}

		private DeviceID CreateLogicalDevice(GsdFile gsdfile, string stModuleIdGSD, Module module, byte[] usrdata, byte[] usrdataF)
		{
			// Each external converter may fill strfiles with file-key-to-path pairs; strfiles
			// starts null and is passed by ref. When no converter supplies a file, there is no
			// logical device and null is returned.
			Dictionary<string, string> strfiles = null;
			string filename = Path.GetFileName(_gsdfile.FileName);
			IGSDData gSDData = ExternalConverter.GSDData.GSDDataFactory.CreateData(gsdfile, module, usrdata, usrdataF);
			foreach (IExternalConverter extcon in _externalConverters)
			{
				if (extcon != null)
					extcon.GenerateDevice(filename, module.Name, stModuleIdGSD, 
						gSDData, ref strfiles);
			}
			if (strfiles == null || strfiles.Count < 1)
				return null;

			// bSafe depends on usrdataF, which the caller fills with the module's F-parameter
			// bytes.
			bool bSafe = usrdataF != null;
			byte[] usrdatasafe = null;
			// The logical device gets its own builder, which is appended to _devdescbuilders only
			// after it is complete. An exception before that point leaves the list unchanged.
			IBuilder4 builder = CreateBuilder();
			builder.SetStringsNamespace(PREFIX_LOCAL);
			builder.SetTypesNamespace(PREFIX_LOCAL);
			builder.SetFilesNamespace(PREFIX_LOCAL);
			var vendor = "Profibus DP module for slave " + gsdfile.ModelName + " imported from ";
			vendor += Path.GetFileName(_gsdfile.FileName);
			IBuilderStringRef stringrefModelname = builder.AddStringRef(PREFIX_LOCAL, stModuleIdGSD + ".ModelName", module.Name);
			IBuilderStringRef stringrefDescription = builder.AddStringRef(PREFIX_LOCAL, "Module.DeviceDescription", vendor);
			IBuilderStringRef stringrefVendorname = builder.AddStringRef(PREFIX_LOCAL, "VendorName", gsdfile.VendorName);

			Icon icon = null;
			string stIcon;
			if (bSafe)
			{
				icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBFModuleSmall.ico");
				stIcon = CreateDeviceIconFile(icon, "PBFModuleSmall.ico");
			}
			else
			{
				icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DeviceEditorProfibus.Resources.PBModuleSmall.ico");
				stIcon = CreateDeviceIconFile(icon, "PBModuleSmall.ico");
			}
			IBuilderFileRef builderFilerefIcon = BuildDeviceIcon(builder, stIcon, true, true);
			IBuilderDeviceInfo builderDeviceInfo = builder.CreateDeviceInfo(stringrefModelname,
				stringrefDescription, stringrefVendorname,
				gsdfile.OrderNumber, null, builderFilerefIcon);
			if (bSafe)
				builderDeviceInfo.AddCategory(101036);
			
			// File refs are shared per path: two keys that name the same file reuse one file ref,
			// while each key is still attached under "Common.File.<key>".
			Dictionary<string, IBuilderFileRef> cachedFileRefs = new Dictionary<string, IBuilderFileRef>();
			foreach (var kvp in strfiles)
			{
				IBuilderFileRef filerefBridgeFPar = null;
				if (!cachedFileRefs.TryGetValue(kvp.Value, out filerefBridgeFPar))
				{
					filerefBridgeFPar = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, kvp.Key, kvp.Value);
					cachedFileRefs.Add(kvp.Value, filerefBridgeFPar);
				}
				builderDeviceInfo.AddFileRef(FILEKEY_COMMON_FILE + kvp.Key, filerefBridgeFPar);
			}

			// An iparameterfile property matters only for safety modules. Its path is resolved
			// against the GSD directory unless it is rooted. Both it and "<path>.crc" must exist;
			// otherwise the exception reaches the catch in CreateGsdModuleDevice.
			string IParameterFile = module.GetProperty("iparameterfile", null) as string;
			bool usesIParameterFile = !String.IsNullOrEmpty(IParameterFile);
			uint crc = 0;

			string stCRCPath;
			string stSddDir;
			string stSdd;
			IBuilderFileRef builderFilerefSafetyIPar1;
			IBuilderFileRef builderFilerefSafetyIParCrc;

			if (usesIParameterFile)
			{
				if (bSafe)
				{
					stSddDir = Path.GetDirectoryName(_gsdfile.FileName);
					stSdd = Path.IsPathRooted(IParameterFile) ? IParameterFile : Path.Combine(stSddDir, IParameterFile);
					if (!File.Exists(stSdd))
						throw new Exception(String.Format("Referenced IPar-File \"{0}\" not found !", IParameterFile));
					stCRCPath = stSdd + ".crc";
					if (!File.Exists(stCRCPath))
						throw new Exception(String.Format("CRC File for \"{0}\" not found !", IParameterFile));
					// The CRC file's first four bytes become crc for the hash below. usrdatasafe
					// is set only on this path, so user bytes count toward the iPar size only when
					// an iPar file is used.
					crc = ReadCRC(stCRCPath);

					builderFilerefSafetyIPar1 = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_SAFETYIPARDESCRIPTION, stSdd);
					builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR, builderFilerefSafetyIPar1);
					builderFilerefSafetyIParCrc = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_SAFETYIPARDESCRIPTION_CRC, stSdd + ".crc");
					builderDeviceInfo.AddFileRef(FILEKEY_COMMON_SAFETYIPAR_CRC, builderFilerefSafetyIParCrc);
					usrdatasafe = usrdata;
				}
			}
			// Sizes are in bits. With 3 user bytes under an iPar file and 10 F bytes, lenIPar is
			// 24 + 80 = 104. Without an iPar file, the user bytes are not counted in lenIPar but
			// shift the offset instead, so 3 user bytes give lenIPARoffset 24.
			uint lenIPar = 0;
			if (usrdatasafe != null)
				lenIPar += (uint)usrdatasafe.Length * 8;
			if (usrdataF != null)
				lenIPar += (uint)usrdataF.Length * 8;
			uint lenIPARoffset = 0;
			if (!usesIParameterFile && usrdata != null)
				lenIPARoffset += (uint)usrdata.Length * 8;
			string md5 = String.Empty;
			string headermd5 = String.Empty;
			List<byte> md5bytes;
			ushort fprmCRC;
			uint dummy;
			// The safety hash covers the config bytes, the 4-byte offset, the F bytes and the
			// 2-byte F-parameter description CRC. When an iPar file is used, 4 zero bytes and the
			// iPar CRC follow. BitConverter writes these values in machine byte order. Non-safety
			// modules hash only their config bytes.
			if (bSafe)
			{
				md5bytes = new List<byte>(module.Config);
				md5bytes.AddRange(BitConverter.GetBytes(lenIPARoffset));
				md5bytes.AddRange(usrdataF);
				fprmCRC = gSDData.GetFParameterInfo().GetParameterDescCRC();
				md5bytes.AddRange(BitConverter.GetBytes(fprmCRC));
				headermd5 += "Fpar";
				if (usesIParameterFile)
				{
					dummy = 0u;
					md5bytes.AddRange(BitConverter.GetBytes(dummy));
					md5bytes.AddRange(BitConverter.GetBytes(crc));
					headermd5 += " Ipar";
				}
				byte[] dbytes = md5bytes.ToArray();
				md5 = CreateMD5String(dbytes);
			}
			else
			{
				md5 = CreateMD5String(module.Config);
			}
			string stsafe = bSafe ? "PROFISAFE" : "PROFIBUS";
			string declarations = String.IsNullOrEmpty(headermd5) ? String.Empty : String.Format(" {0}", headermd5);
			// ID layout: "0000 PROFISAFE Fpar Ipar <32 hex digits> - 00A5 <module>" for a safety
			// module with an iPar file, and "0000 PROFIBUS <hash> - 00A5 <module>" for a
			// non-safety module. Identical data, ident number and module name give identical IDs.
			var id = String.Format("0000 {0}{1} {2} - {3} {4}", stsafe, declarations, md5, String.Format("{0:X4}", _gsdfile.IdentNumber), module.Name);
			var version = "3.4.2.0";
			DeviceID devid = new DeviceID();
			devid.id = id;
			devid.type = 151;
			devid.version = version;
			var builderDeviceIdentification = builder.CreateDeviceIdentification(151, id, version);
			var builderDevice = builder.CreateDevice(builderDeviceIdentification, builderDeviceInfo);
			var builderSlotAdapter = builderDevice.CreateSlotAdapter(1, false);

			// A single device-role connector "Common.LogicalIO" with ID 1; the safety config below
			// refers to this same ID.
			var builderConnector = builderDevice.AddConnector(151, "Common.LogicalIO", builderSlotAdapter);
			IBuilderStringRef builderInterfacename = builder.AddStringRef(PREFIX_LOCAL, INTERFACEID_DP_MODULE, INTERFACENAME_DP_MODULE);
			builderConnector.SetInterfaceName(builderInterfacename);
			builderConnector.SetConnectorRole(ConnectorRole.Device);
			builderConnector.SetExplicit(false);
			builderConnector.SetConnectorId(1);
			builderConnector.SetHostPath(-1);
			// Libraries are added for safety and non-safety modules alike; bSafe chooses between
			// the host instance and the non-safe instance.
			AddSafetyLibs(builderConnector, bSafe);
			// This argument order matches AddUsrPrmDataType's parameters, so userParameter holds
			// the user bytes and FParameter holds the F bytes.
			string stDataType = AddUsrPrmDataType(builder, usrdata, usrdataF);
			if (stDataType != null)
			{
				var builderValue = BuildUsrPrmDataDefault(builder, usrdata, usrdataF);
				var builderParameter = AddModuleParameter(builder, builderConnector, ModuleParams.ExtPrmData, stDataType, builderValue);
				// When supported, the parameter is marked logical and mapped as lenIPar bits
				// starting at lenIPARoffset bits.
				if (builderParameter is IBuilderParameter4)
				{
					var parameter4 = builderParameter as IBuilderParameter4;
					parameter4.SetLogicalParameter(true);
					parameter4.SetMapSize(lenIPar);
					parameter4.SetMapOffset(lenIPARoffset);
				}
				SetDownloadParameter(builderParameter);
			}
			// When the device info supports custom types, safety modules carry a SafetyConfig
			// custom type describing the user and F-parameter sections.
			if (bSafe)
			{
				IBuilderAddCustomType customtypes = builderDeviceInfo as IBuilderAddCustomType;
				if (customtypes != null)
				{
					SafetyConfig cfg = CreateSafetyConfig(usrdatasafe, usrdataF);
					cfg.ConnectorID = 1;
					ObjectNode node = new ObjectNode(cfg);
					customtypes.AddCustomType(node);
				}
			}

			_devdescbuilders.Add(builder);
			return devid;
		}

		private uint ReadCRC(string filename) {
			// Reads the first four bytes as a little-endian UInt32; a shorter file throws
			// EndOfStreamException.
			using(FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
				using(BinaryReader reader = new BinaryReader(f)) {
					uint crc = reader.ReadUInt32();
					reader.Close();
					return crc;
				}
			}
		}

		internal static string CreateMD5String(byte[] bytes) {
			// Returns the MD5 digest as 32 upper-case hex digits, two per byte.
			MD5 md5 = MD5.Create();
			byte[] hashBytes = md5.ComputeHash(bytes);
			StringBuilder sb = new StringBuilder();
			foreach(byte b in hashBytes) {
				sb.AppendFormat("{0:X2}", b);
			}
			return sb.ToString();
		}

		private SafetyConfig CreateSafetyConfig(byte[] data, byte[] dataF) {
			// Adds a device-parameter entry for the user bytes and a protocol-parameter entry for
			// the F bytes. Both sit on ExtPrmData with one section at offset 0 whose length is in
			// bits, so 4 bytes give 32. With both arrays null or empty, the config stays empty.
			SafetyConfig cfg = new SafetyConfig();
			uint lendata = 0;
			if (data != null)
				lendata = (uint)data.Length;
			uint lendataF = 0;
			if (dataF != null)
				lendataF = (uint)dataF.Length;
			if (lendata > 0 || lendataF > 0)
			{
				if (lendata > 0)
				{
					SafetyConfigParameter sparam = new SafetyConfigParameter();
					sparam.ParamID = ModuleParams.ExtPrmData.Id;
					Component comp = new Component();
					comp.Path = UsrPrmDataComponents.userParameter.Name;
					Section s1 = new Section();
					s1.Length = lendata * 8;
					s1.Offset = 0;
					comp.Sections.Add(s1);
					sparam.Components.Add(comp);
					cfg.AddDeviceParameter(sparam);
				}
				if (lendataF > 0)
				{
					SafetyConfigParameter sparam = new SafetyConfigParameter();
					sparam.ParamID = ModuleParams.ExtPrmData.Id;
					Component comp = new Component();
					comp.Path = UsrPrmDataComponents.FParameter.Name;
					Section s1 = new Section();
					s1.Length = lendataF * 8;
					s1.Offset = 0;
					comp.Sections.Add(s1);
					sparam.Components.Add(comp);
					cfg.AddProtocolParameter(sparam);
				}
			}
			return cfg;
		}

		private void CreateGsdModuleChannels(IBuilder4 builder, IBuilderConnector connector, Module module, byte[] dataF) {
			// Walks the module's identifier bytes and adds one channel parameter per input or
			// output. When bit 4 or bit 5 is set, bits 0-3 hold the length minus one, bit 6
			// selects words, bit 4 adds an input and bit 5 an output, so 0x23 yields one output of
			// type "TChannel4Byte". Otherwise bits 7 and 6 announce an output and an input length
			// byte. Bits 0-3 then count trailing bytes, which are skipped when below 15.
			int numInput = 0;
			int numOutput = 0;
			byte[] abyConfig = module.Config;
			ChannelType outputChannelType = ChannelType.Output;
			// Outputs of modules with F-parameter bytes are typed OutputSafety; inputs are never
			// changed.
			if(dataF != null) {
				outputChannelType = ChannelType.OutputSafety;
			}
			for(int i = 0; i < abyConfig.Length; i++) {
				byte byDataSpec = abyConfig[i];
				int nChannelLen = byDataSpec & 0x0F;
				if((byDataSpec & 0x30) == 0) {
					// Safety path: the length bytes give byte counts, doubled for word
					// consistency. The trailing bytes are read as data-type codes that build
					// struct channel types.
					if(dataF != null) {
						int nOutputLen = 0;
						bool bOutputConsistency = false;
						int nInputLen = 0;
						bool bInputConsistency = false;
						// specific configuration or word consitency
						if((byDataSpec & 0x80) == 0x80) {
							// Example: 0x47 after the identifier gives (7 + 1) * 2 = 16 output
							// bytes.
							i++;
							BitVector32 dataSpecOutput = new BitVector32((int)abyConfig[i]);
							nOutputLen = dataSpecOutput[CFGSPECIAL_IOLEN] + 1;
							bOutputConsistency = dataSpecOutput[CFGSPECIAL_WORDS] == 1;
							if(bOutputConsistency) {
								nOutputLen *= 2;
							}
						}
						if((byDataSpec & 0x40) == 0x40) {
							i++;
							BitVector32 dataSpecInput = new BitVector32((int)abyConfig[i]);
							nInputLen = dataSpecInput[CFGSPECIAL_IOLEN] + 1;
							bInputConsistency = dataSpecInput[CFGSPECIAL_WORDS] == 1;
							if(bInputConsistency) {
								nInputLen *= 2;
							}
						}
						// asymetric configuration
						while(nOutputLen > 0) {
							// Each pass consumes data-type codes until the output length is
							// covered and adds one output channel per resulting struct type.
							// nChannelLen shrinks by the bytes consumed, and an empty result at
							// the end of the array stops the loop.
							int offset = i;
							string stChanneltype = string.Empty;
							int nReadOutputLen;
							nReadOutputLen = AddModuleChannelType(builder, abyConfig, ref i, nOutputLen, out stChanneltype);
							if(nReadOutputLen == 0 && String.IsNullOrEmpty(stChanneltype))
								break;
							nOutputLen -= nReadOutputLen;
							IBuilderParameter builderParameter = AddChannelParameter(builder, connector,
								ModuleParams.Output, numOutput, stChanneltype, null);
							SetChannelParameter(builderParameter, ChannelType.Output);
							numOutput++;
							nChannelLen -= (i - offset);
						}
						// If output bytes remain uncovered, two fallback channels use data-type
						// code 10: one output for the remainder and one input for the whole input
						// length. The input codes are then not parsed.
						if(nOutputLen > 0) {
							string stChanneltype;
							AddModuleChannelType(builder, 10, nOutputLen, out stChanneltype);
							IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Output, numOutput, stChanneltype);
							SetChannelParameter(builderParameter, outputChannelType);
							numOutput++;
							if(nInputLen > 0) {
								AddModuleChannelType(builder, 10, nInputLen, out stChanneltype);
								builderParameter = AddChannelParameter(builder, connector, ModuleParams.Input, numInput, stChanneltype);
								SetChannelParameter(builderParameter, ChannelType.Input);
								numInput++;
							}
						}
						else {
							// Otherwise the input length is covered the same way from the
							// following codes, with a code 10 fallback for any remainder.
							while(nInputLen > 0) {
								/* asymetric configuration */
								int offset = i;
								string stChanneltype = string.Empty;
								int nReadInputLen;
								nReadInputLen = AddModuleChannelType(builder, abyConfig, ref i, nInputLen, out stChanneltype);
								if(nReadInputLen == 0 && String.IsNullOrEmpty(stChanneltype))
									break;
								nInputLen -= nReadInputLen;
								IBuilderParameter builderParameter = AddChannelParameter(builder, connector,
									ModuleParams.Input, numInput, stChanneltype, null);
								SetChannelParameter(builderParameter, ChannelType.Input);
								numInput++;
								nChannelLen -= (i - offset);
							}
							if(nInputLen > 0) {
								string stChanneltype;
								AddModuleChannelType(builder, 10, nInputLen, out stChanneltype);
								IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Input,
									numInput, stChanneltype);
								SetChannelParameter(builderParameter, ChannelType.Input);
								numInput++;
							}
						}
						// Trailing bytes that were not consumed as type codes are skipped when
						// their count is below 15.
						if(nChannelLen < 15) {
							i += nChannelLen;
						}
					}
					else {
						// specific configuration or word consitency
						if((byDataSpec & 0x80) == 0x80) {
							// Non-safety special format: each length byte becomes one bitfield
							// channel. Identifier 0xC1 with length bytes 0x47 and 0x83 gives an
							// 8-word output "TChannel8Word" and a 4-byte input "TChannel4Byte".
							// One trailing byte is then skipped.
							i++;
							BitVector32 dataSpecOutput = new BitVector32((int)abyConfig[i]);
							string stChanneltype = AddModuleChannelType(builder, 
								dataSpecOutput[CFGSPECIAL_WORDS] == 1, dataSpecOutput[CFGSPECIAL_IOLEN] + 1,
								dataF, module);
							IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Output, 
								numOutput, stChanneltype);
							SetChannelParameter(builderParameter, outputChannelType);
							numOutput++;
						}
						if((byDataSpec & 0x40) == 0x40) {
							i++;
							BitVector32 dataSpecInput = new BitVector32((int)abyConfig[i]);
							string stChanneltype = AddModuleChannelType(builder, 
								dataSpecInput[CFGSPECIAL_WORDS] == 1, dataSpecInput[CFGSPECIAL_IOLEN] + 1,
								dataF, module);
							IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Input,
								numInput, stChanneltype);
							SetChannelParameter(builderParameter, ChannelType.Input);
							numInput++;
						}
						if(nChannelLen < 15) {
							i += nChannelLen;
						}
					}
				}
				else {
					// General format: nChannelLen + 1 units, bytes or, with bit 6, words. One type
					// is shared by the input and the output channel when both bits 4 and 5 are
					// set, so 0x71 gives input and output "TChannel2Word".
					string stChanneltype = AddModuleChannelType(builder, ((byDataSpec & 0x40) == 0x40), nChannelLen + 1,
							dataF, module);
					if((byDataSpec & 0x10) != 0) {
						IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Input, numInput, stChanneltype);
						SetChannelParameter(builderParameter, ChannelType.Input);
						numInput++;
					}
					if((byDataSpec & 0x20) != 0) {
						IBuilderParameter builderParameter = AddChannelParameter(builder, connector, ModuleParams.Output, numOutput, stChanneltype);
						SetChannelParameter(builderParameter, outputChannelType);
						numOutput++;
					}
				}
			}
			// The input and output counts are the numbers of channels added, stored as read-only
			// downloaded parameters.
			IBuilderValueType values = builder.CreateValueType(ModuleParams.NumberOfInputs.Type);
			values.SetDefaultValue(numInput.ToString());
			IBuilderParameter builderParameter1 = AddModuleParameter(builder, connector, ModuleParams.NumberOfInputs, values);
			SetDownloadParameter(builderParameter1, AccessRight.Read);

			values = builder.CreateValueType(ModuleParams.NumberOfOutputs.Type);
			values.SetDefaultValue(numOutput.ToString());
			builderParameter1 = AddModuleParameter(builder, connector, ModuleParams.NumberOfOutputs, values);
			SetDownloadParameter(builderParameter1, AccessRight.Read);
		}
		#endregion

/*********************************************************************************/
		#region private Device Description Generation routines

		private IBuilder4 CreateBuilder() {
			// A fresh builder for each call from the component manager; the as-cast yields null if
			// the component does not implement IBuilder4.
			return ComponentManager.Singleton.CreateInstance(GUID_DEVICEDESCRIPTIONBUILDER) as IBuilder4;
		}

		private int AddModuleChannelType(IBuilder4 builder, byte[] abyConfig, ref int nIndex, int nLen, out string stType)
		{
			// Consumes data-type codes after nIndex, advancing nIndex, until nLen bytes are
			// covered or the array ends. It declares a struct named "TChannelSafe" followed by
			// each code's display type. Components are named by kind and position, e.g. "Int0" and
			// "Byte1", and the one that completes the length gets the DPModuleFIO_Desc
			// description. The return value, the bytes covered, exceeds nLen when the last type is
			// wider than what remained. Reaching the end before the first code returns 0 with an
			// empty type.
			int nOriginalLen = nLen;
			int bitpos = 0;
			List<BaseParameter> components = new List<BaseParameter>();
			StringBuilder typesb = new StringBuilder("TChannelSafe");
			while(nLen > 0) {
				if(nIndex + 1 >= abyConfig.Length) {
					if(components.Count == 0) {
						stType = string.Empty;
						return 0;
					}
					break;
				}
				nIndex++;
				string stAlternativeType;
				string stAlternativeTypename;
				string component;
				int nReadLen = AddModuleChannelType(builder, abyConfig[nIndex], nLen, out stAlternativeType, out stAlternativeTypename, out component);
				if(nReadLen == 0 && String.IsNullOrEmpty(stAlternativeType))
					break;
				typesb.Append(stAlternativeTypename);
				nLen -= nReadLen;
				string desc = null;
				if(nLen <= 0)
					desc = Strings.DPModuleFIO_Desc;

				components.Add(new BaseParameter(null, string.Format("{0}{1:d}", component, bitpos), stAlternativeType, null, desc, null));
				bitpos++;
			}

			stType = typesb.ToString();
			// Struct types are declared once per name, so a later channel with the same code
			// sequence reuses the existing type.
			if(!builder.ContainsTypeName(stType)) {
				IBuilderStructType pstruct = builder.AddStructType(stType);
				foreach(BaseParameter bp in components) {
					bp.Father = stType;
					AddComponent(builder, pstruct, bp);
				}
			}
			return nOriginalLen - nLen;
		}

		private int AddModuleChannelType(IBuilder4 builder, byte byType, int nLen, out string stType)
		{
			// Overload for callers that only need the type name; the display type and component
			// name are discarded.
			string dummy = string.Empty;
			return AddModuleChannelType(builder, byType, nLen, out stType, out dummy, out dummy);
		}

		private int AddModuleChannelType(IBuilder4 builder, byte byType, int nLen, out string stType, out string stDisplayType, out string stComponent)
		{
			// Maps one data-type code to a type and returns its size in bytes. Fixed-size types
			// ignore nLen, while VisibleString and OctetString take all of nLen: 6 gives the array
			// type "TChannel6ByteArray" with bounds 0 to 5 and display type "6ByteArray". An
			// unknown code returns 0 with empty strings, which stops the callers' loops.
			stType = string.Empty;
			stDisplayType = string.Empty;
			stComponent = string.Empty;

			switch((DPDataTypes)byType) {
			case DPDataTypes.Boolean:
				stType = StdTypes.Bool;
				stDisplayType = BaseTypes.Bool;
				stComponent = "Bit";
				nLen = 1;
				break;
			case DPDataTypes.Int8:
				stType = StdTypes.SInt;
				stDisplayType = BaseTypes.SInt;
				stComponent = "SInt";
				nLen = 1;
				break;
			case DPDataTypes.Int16:
				stType = StdTypes.Int;
				stDisplayType = BaseTypes.Int;
				stComponent = "Int";
				nLen = 2;
				break;
			case DPDataTypes.Int32:
				stType = StdTypes.DInt;
				stDisplayType = BaseTypes.DInt;
				stComponent = "DInt";
				nLen = 4;
				break;
			case DPDataTypes.UInt8: {
					// Unsigned codes map to bitfield types of 8, 16 or 32 boolean bits, each
					// declared once per builder.
					stType = "TBitStringByte";
					stDisplayType = BaseTypes.Byte;
					stComponent = "Byte";
					if(!builder.ContainsTypeName(stType)) {
						IBuilderBitfieldType bitstring = builder.AddBitfieldType(stType, StdTypes.Byte);
						for(int i = 0; i < 8; i++) {
							BaseParameter bp = new BaseParameter(stType, string.Format("Bit{0:d}", i), StdTypes.Bool);
							AddComponent(builder, bitstring, bp);
						}
					}
					nLen = 1;
				}
				break;
			case DPDataTypes.UInt16: {
					stType = "TBitStringWord";
					stDisplayType = BaseTypes.Word;
					stComponent = "Word";
					if(!builder.ContainsTypeName(stType)) {
						IBuilderBitfieldType bitstring = builder.AddBitfieldType(stType, StdTypes.Word);
						for(int i = 0; i < 16; i++) {
							BaseParameter bp = new BaseParameter(stType, string.Format("Bit{0:d}", i), StdTypes.Bool);
							AddComponent(builder, bitstring, bp);
						}
					}
					nLen = 2;
				}
				break;
			case DPDataTypes.UInt32: {
					stType = "TBitStringDWord";
					stDisplayType = BaseTypes.DWord;
					stComponent = "DWord";
					if(!builder.ContainsTypeName(stType)) {
						IBuilderBitfieldType bitstring = builder.AddBitfieldType(stType, StdTypes.DWord);
						for(int i = 0; i < 32; i++) {
							BaseParameter bp = new BaseParameter(stType, string.Format("Bit{0:d}", i), StdTypes.Bool);
							AddComponent(builder, bitstring, bp);
						}
					}
					nLen = 4;
				}
				break;
			case DPDataTypes.Float32:
				stType = StdTypes.Real;
				stDisplayType = BaseTypes.Real;
				stComponent = "Real";
				nLen = 4;
				break;
			case DPDataTypes.VisibleString:
				stType = BuildModuleChannelType("ByteArray", StdTypes.Byte, nLen, false);
				if(!builder.ContainsTypeName(stType)) {
					builder.AddArrayType(stType, StdTypes.Byte, 0, nLen - 1);
				}
				stDisplayType = string.Format("{0:d}{1}", nLen, "ByteArray");
				stComponent = "VisibleString";
				break;
			case DPDataTypes.OctetString:
				stType = BuildModuleChannelType("ByteArray", StdTypes.Byte, nLen, false);
				if(!builder.ContainsTypeName(stType)) {
					builder.AddArrayType(stType, StdTypes.Byte, 0, nLen - 1);
				}
				stDisplayType = string.Format("{0:d}{1}", nLen, "ByteArray");
				stComponent = "OctetString";
				break;
			// A 5-byte struct holding a Real and the type produced for code 5.
			case DPDataTypes.Float32UInt8: {
					stType = "TChannelFloat32UInt8";
					stDisplayType = stType;
					stComponent = "struct";
					if(!builder.ContainsTypeName(stType)) {
						IBuilderStructType child = builder.AddStructType(stType);
						BaseParameter bp = null;
						bp = new BaseParameter(stType, "Float32", StdTypes.Real);
						AddComponent(builder, child, bp);
						string stBase;
						AddModuleChannelType(builder, 5, 1, out stBase);
						bp = new BaseParameter(stType, "UInt8", stBase);
						AddComponent(builder, child, bp);
					}
					nLen = 5;
				}
				break;
			// A 2-byte struct with two components of the type produced for code 5.
			case DPDataTypes.UInt8UInt8: {
					stType = "TUInt8UInt8";
					stDisplayType = stType;
					stComponent = "Struct";
					if(!builder.ContainsTypeName(stType)) {
						IBuilderStructType child = builder.AddStructType(stType);
						BaseParameter bp = null;
						string stBase;
						AddModuleChannelType(builder, 5, 1, out stBase);
						bp = new BaseParameter(stType, "Byte1", stBase);
						AddComponent(builder, child, bp);
						bp = new BaseParameter(stType, "Byte2", stBase);
						AddComponent(builder, child, bp);
					}
					nLen = 2;
				}
				break;
			// The 4-byte trailer is always a 4-element byte array, whatever nLen was passed.
			case DPDataTypes.F_MessageTrailer4Byte:
				nLen = 4;
				stType = BuildModuleChannelType("ByteArray", StdTypes.Byte, nLen, false);
				if(!builder.ContainsTypeName(stType)) {
					builder.AddArrayType(stType, StdTypes.Byte, 0, nLen - 1);
				}
				stDisplayType = string.Format("{0:d}{1}", nLen, "ByteArray");
				stComponent = "OctetString";
				break;
			default:
				nLen = 0;
				break;
			}
			return nLen;
		}

		private string AddModuleChannelType(IBuilder4 builder, bool bWord, int nLen, byte[] dataF, Module module)
		{
			// Builds the channel type for a run of nLen bytes or words. One unit yields the
			// bitfield type itself; more units yield a struct "TChannel<n><Byte|Word>" of bitfield
			// components named "Byte0", "Byte1" and so on.
			string stBase = bWord ? "Word" : "Byte";
			string stSimpleType = bWord ? StdTypes.Word : StdTypes.Byte;
			string stType = bWord ? "TBitStringWord" : "TBitStringByte";
			// The Safe variant applies when F bytes exist, their count reaches
			// module.F_ParamDataLen and the run exceeds 4 bytes. The first run-minus-4 bytes stay
			// bitfields, and the rest become plain values with the DPModuleFIO_Desc description.
			// For 8 bytes, "TChannel8ByteSafe" has Byte0-Byte3 as bitfields and Byte4-Byte7 as
			// plain bytes.
			bool bUsefulLength = dataF != null && (dataF.Length >= module.F_ParamDataLen);
			int nNotUseful = 0;
			if(bUsefulLength) {
				const int length = 4;
				int curlen = nLen * (bWord ? 2 : 1);
				if(curlen <= length) {
					bUsefulLength = false;
				}
				else { 
					nNotUseful = curlen - length;
				}
			}
			string stType1 = BuildModuleChannelType(stBase, stType, nLen, bUsefulLength);
			// The type is built only once per name, and the bitfield base type is declared first
			// if it is missing.
			if(!builder.ContainsTypeName(stType1)) {
				if(!builder.ContainsTypeName(stType)) {
					IBuilderBitfieldType bitstring = builder.AddBitfieldType(stType, stSimpleType);
					for(int i = (bWord ? 16 : 8), j = 0; j < i; j++) {
						BaseParameter bp = new BaseParameter(stType, string.Format("Bit{0:d}", j), StdTypes.Bool);
						AddComponent(builder, bitstring, bp);
					}
				}
				if(nLen > 1) {
					int curlen = 0;
					IBuilderStructType bitstringarray = builder.AddStructType(stType1);
					string desc = Strings.DPModuleFIO_Desc;
					for(int i = 0; i < nLen; i++) {
						BaseParameter bp = null;
						if(bUsefulLength && (curlen >= nNotUseful)) {
							bp = new BaseParameter(stType1, string.Format("{0}{1:d}", stBase, i), stSimpleType, null, desc, null);
						}
						else {
							bp = new BaseParameter(stType1, string.Format("{0}{1:d}", stBase, i), stType);
						}
						AddComponent(builder, bitstringarray, bp);
						curlen += bWord ? 2 : 1;
					}
				}
			}
			return stType1;
		}

		/* paraemter accessors ******************************************/
		internal static IBuilderParameter AddChannelParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, int nChannel, string stType) {
			// Channel parameters get the channel number appended to the name and the visible name,
			// and added to the ID. Input with base ID 1000 and channel 3 becomes "Input3" with ID
			// 1003. This overload keeps the template's description.
			Parameter parameter1 = new Parameter(string.Format("{0}{1:D}", parameter.Name, nChannel), parameter.Id + nChannel,
				stType, string.Format("{0}{1:D}", parameter.VisibleName, nChannel), parameter.Desc);
			return AddParameter(builder, connector, parameter1, null);
		}

		internal static IBuilderParameter AddChannelParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, int nChannel, string stType, string stDesc) {
			// Same naming and numbering, but with the given description instead of the template's.
			Parameter parameter1 = new Parameter(string.Format("{0}{1:D}", parameter.Name, nChannel), parameter.Id + nChannel,
				stType, string.Format("{0}{1:D}", parameter.VisibleName, nChannel), stDesc);
			return AddParameter(builder, connector, parameter1, null);
		}

		internal static IBuilderParameter AddParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, IBuilderValueType defaultvalue) {
			// Device-level parameters use the plain NameRef as their string-ref ID.
			return AddParameter(builder, connector, null, parameter, defaultvalue);
		}

		internal static IBuilderParameter AddParameter(IBuilder builder, IBuilderConnector connector,
				string stModule, Parameter parameter, IBuilderValueType defaultvalue) {
			// The string-ref ID is NameRef, with ".Module" appended for module parameters, so a
			// module and the slave in one builder get separate refs. ".Desc" and ".Unit" refs are
			// added only when the parameter has them.
			string stReference = parameter.NameRef;
			if((stModule != null) && (stModule != string.Empty)) {
				stReference = stReference + "." + stModule;
			}
			IBuilderStringRef stringrefName = builder.AddStringRef(PREFIX_LOCAL, stReference, parameter.VisibleName);
			IBuilderParameter builderParameter = connector.AddParameter(parameter.Id, parameter.Type, stringrefName,
				defaultvalue);

			if(parameter.HasDesc) {
				IBuilderStringRef stringrefParameterDescription = builder.AddStringRef(PREFIX_LOCAL, stReference + ".Desc", parameter.Desc);
				builderParameter.SetDescription(stringrefParameterDescription);
			}
			if(parameter.HasUnit) {
				IBuilderStringRef strUnitRef = builder.AddStringRef(PREFIX_LOCAL, stReference + ".Unit", parameter.Unit);
				builderParameter.SetUnit(strUnitRef);
			}
			return builderParameter;
		}

		internal static IBuilderParameter AddParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, string stType, IBuilderValueType defaultvalue) {
			// Copies the parameter with a different type before adding it.
			Parameter parameter1 = new Parameter(parameter.Name, parameter.Id, stType, parameter.VisibleName, parameter.Desc);
			return AddParameter(builder, connector, null, parameter1, defaultvalue);
		}

		internal static IBuilderParameter AddModuleParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, IBuilderValueType defaultvalue) {
			// Module parameters pass "Module" as stModule.
			return AddParameter(builder, connector, "Module", parameter, defaultvalue);
		}

		internal static IBuilderParameter AddModuleParameter(IBuilder builder, IBuilderConnector connector,
				Parameter parameter, string stType, IBuilderValueType defaultvalue) {
			Parameter parameter1 = new Parameter(parameter.Name, parameter.Id, stType, parameter.VisibleName, parameter.Desc);
			return AddModuleParameter(builder, connector, parameter1, defaultvalue);
		}

		/* accessors for component ****************************************/
		internal static IBuilderComponent AddComponent(IBuilder builder, IBuilderAddComponent structtype, BaseParameter component) {
			return AddComponent(builder, structtype, null, component);
		}

		internal static IBuilderComponent AddComponent(IBuilder builder, IBuilderAddComponent structtype,
				IBuilderValueType defaultValue, BaseParameter component) {
			// Registers the component's visible name, description and unit as string refs keyed by
			// NameRef; defaultValue may be null.
			IBuilderStringRef stringrefName = builder.AddStringRef(PREFIX_LOCAL, component.NameRef, component.VisibleName);
			IBuilderComponent builderComponent = structtype.AddComponent(component.Name, component.Type,
				defaultValue, stringrefName);
			if(component.HasDesc) {
				IBuilderStringRef stringrefName1 = builder.AddStringRef(PREFIX_LOCAL, component.NameRef + ".Desc", component.Desc);
				builderComponent.SetDescription(stringrefName1);
			}
			if(component.HasUnit) {
				IBuilderStringRef strUnitRef = builder.AddStringRef(PREFIX_LOCAL, component.NameRef + ".Unit", component.Unit);
				builderComponent.SetUnit(strUnitRef);
			}
			return builderComponent;
		}

		internal static IBuilderComponent AddComponent(IBuilder builder, IBuilderAddComponent structtype, BaseParameter component,
				string stType) {
			// Copies the component with another type before adding it.
			BaseParameter param = new BaseParameter(component.Father, component.Name, stType, component.VisibleName, component.Desc, component.Unit);
			return AddComponent(builder, structtype, param);
		}

		internal static IBuilderEnum AddEnum(IBuilder builder, IBuilderEnumType enumtype, string stIdentifier, BaseParameter component, string stDefault) {
			// The string-ref ID is NameRef with spaces removed and every other non-alphanumeric
			// character replaced by 'a', so "Diag.Bit 0" gives "DiagaBit0". The visible text is
			// the component's Name, and the enum value is stDefault typed by component.Type.
			string stName = component.NameRef.Replace(" ", "");
			stName = Regex.Replace(stName, "[^a-zA-Z0-9]", "a");
			IBuilderStringRef stringrefName = builder.AddStringRef(PREFIX_LOCAL, stName, component.Name);
			IBuilderValueType defaultval = builder.CreateValueType(component.Type);
			defaultval.SetDefaultValue(stDefault);
			return enumtype.AddEnum(stIdentifier, defaultval, stringrefName);
		}

		/* master and user data factories */
		private void AddBaudrateDefaultTypes(IBuilder builder) {
			// Component names come from BuildBaudrateComponent. Visible names split the enum's
			// underlying value into thousands and remainder: 12000 gives "12,00" and 9600 gives
			// "9,600".
			IBuilderStructType builderStruct = builder.AddStructType(MasterParams.SupportedBaudrates.Type);
			IList allBaudrates = GsdFile.Baudrates;
			foreach(BaudrateType baudrate in allBaudrates) {
				int iSK = ((int)baudrate) / 1000;
				int iSA = ((int)baudrate) - (iSK * 1000);
				string stBaud = BuildBaudrateComponent(baudrate);
				BaseParameter component = new BaseParameter(MasterParams.SupportedBaudrates.Type, stBaud, StdTypes.Bool, string.Format("{0},{1:D2}", iSK, iSA), null, null);
				AddComponent(builder, builderStruct, component);
			}
			// One DInt struct per timing default, each with the same per-baudrate components.
			foreach(Parameter defaults in new Parameter[] { MasterParams.DefaultsMaxTsdr, MasterParams.DefaultsTqui, MasterParams.DefaultsTrdy, MasterParams.DefaultsTsdi, MasterParams.DefaultsTset }) {
			builderStruct = builder.AddStructType(defaults.Type);
			foreach(BaudrateType baudrate in allBaudrates) {
				int iSK = ((int)baudrate) / 1000;
				int iSA = ((int)baudrate) - (iSK * 1000);
				string stBaud = BuildBaudrateComponent(baudrate);
				BaseParameter component = new BaseParameter(defaults.Type, stBaud, StdTypes.DInt, string.Format("{0},{1:D2}", iSK, iSA), null, null);
				AddComponent(builder, builderStruct, component);
			}
			}
		}

		private string AddUsrPrmDataType(IBuilder4 builder, byte[] data, byte[] dataF) {
			// Declares "<base>_<user length>_<F length>", e.g. "<base>_3_0" for three user bytes.
			// It is a struct with a userParameter byte array and an FParameter byte array for each
			// non-empty part. Types with equal lengths are declared once, and null is returned
			// when both parts are empty.
			int nLen = 0;
			if(data != null) {
				nLen = data.Length;
			}
			int nLenF = 0;
			if(dataF != null) {
				nLenF = dataF.Length;
			}
			// add usrPrmData
			string stType = null;
			if(nLen > 0 || nLenF > 0) {
				stType = BuildUsrPrmDataType(SlavePrmDataComponents.userPrmData.Type, nLen, nLenF);
				if(!builder.ContainsTypeName(stType)) {
					IBuilderStructType child = builder.AddStructType(stType);
					if(nLen > 0) {
						string stBase = StdTypes.BuildArrayType(BaseTypes.Byte, nLen);
						AddComponent(builder, child, UsrPrmDataComponents.userParameter, stBase);
					}
					if(nLenF > 0) {
						string stBase = StdTypes.BuildArrayType(BaseTypes.Byte, nLenF);
						AddComponent(builder, child, UsrPrmDataComponents.FParameter, stBase);
					}
				}
			}
			return stType;
		}
		#endregion

/*********************************************************************************/
		#region IDeviceDescriptionConverterMessages
		public List<ConverterMessage> Messages{
			get { return _messages; }
		}
		#endregion
/******************************************************************************************/
		#region Settings Accessors
		internal static string BuildModuleChannelType(string stBaseType, string stSimpleType, int nLen, bool bSafe) {
			// A single unit returns stSimpleType unchanged. Otherwise the name is
			// "TChannel<n><base>", with "Safe" appended when bSafe, so 4 and "Byte" give
			// "TChannel4Byte".
			if(nLen == 1) {
				return stSimpleType;
			}
			return string.Format("TChannel{0:d}{1}{2}", nLen, stBaseType, bSafe ? "Safe" : "");
		}

		internal static string BuildUsrPrmDataType(string stBaseType, int nLen, int nLenF) {
			// Lengths 3 and 0 give "<base>_3_0".
			return string.Format("{0}_{1:d}_{2:d}", stBaseType, nLen, nLenF);
		}

		private IBuilderFileRef BuildDeviceImage(IBuilder builder) {
			// Returns null when the GSD has no image path or the file is missing.
			string stPath = _gsdfile.DeviceImagePath;
			IBuilderFileRef builderFileref = null;
			if((stPath != null) && File.Exists(stPath)) {
				builderFileref = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, FILEID_DEVICEIMAGE, stPath);
			}
			return builderFileref;
		}

		internal static string CreateDeviceIconFile(Icon icon, string stIcon) {
			// Saves the icon to the temp folder under stIcon, overwriting any earlier file of that
			// name. It returns null for a null icon or a failed save.
			string strFile = null;
			if(icon != null) {
				strFile = Path.GetTempPath() + stIcon;
				FileStream fs = File.Open(strFile, FileMode.Create, FileAccess.Write, FileShare.None);
				try {
					icon.Save(fs);
				}
				catch {
					strFile = null;
				}
				finally {
					fs.Close();
				}
			}
			return strFile;
		}

		internal static IBuilderFileRef BuildDeviceIcon(IBuilder builder, string stFile, bool bModule, bool bSaftey) {
			// The file ID is "DeviceIcon", with ".Module" and ".Safety" appended as flagged; the
			// result is null when the file is missing.
			IBuilderFileRef referencentry = null;
			if(stFile != null && File.Exists(stFile)) {
				string strId = FILEID_DEVICEICON;
				if(bModule) {
					strId += ".Module";
				}
				if(bSaftey) {
					strId += ".Safety";
				}
				referencentry = builder.AddFileRef(PREFIX_LOCAL, PREFIX_LOCAL, strId, stFile);
			}
			return referencentry;
		}

		private IBuilderValueType BuildMasterPrmSetDefault(IBuilder builder) {
			// Returns null when the default baudrate is 0. The defaults helper is set to that
			// baudrate before its timing values are read. Each negative value leaves its component
			// without a default, while busParaLen, baudrate and bpFlag are always set.
			BaudrateType baudrate = _gsdfile.DefaultBaudrate;
			if((int)baudrate == 0) {
				return null;
			}
			_gsdutil.Baudrate = baudrate;
			IBuilderValueType builderValue = builder.CreateValueType(MasterParams.MasterPrmSet.Type);
			builderValue.AddElementValue(MasterPrmComponents.busParaLen.Name, "24");
			builderValue.AddElementValue(MasterPrmComponents.baudrate.Name, GsdDefaultsUtility.GetBaudrateData(baudrate).ToString());
			if(_gsdutil.SlotTime >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.tSlot.Name, _gsdutil.SlotTime.ToString("d"));
			}
			if(_gsdutil.MinTsdr >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.minTsdr.Name, _gsdutil.MinTsdr.ToString("d"));
			}
			if(_gsdutil.MaxTsdr >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.maxTsdr.Name, _gsdutil.MaxTsdr.ToString("d"));
			}
			if(_gsdutil.Tqui >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.tQui.Name, _gsdutil.Tqui.ToString("d"));
			}
			if(_gsdutil.Tset >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.tSetup.Name, _gsdutil.Tset.ToString("d"));
			}
			if(_gsdutil.Ttr >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.ttr.Name, _gsdutil.Ttr.ToString("d"));
			}
			if(_gsdutil.GapUpdateFactor >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.g.Name, _gsdutil.GapUpdateFactor.ToString("d"));
			}
			if(_gsdutil.MaxRetryLimit >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.maxRetryLimit.Name, _gsdutil.MaxRetryLimit.ToString("d"));
			}
			builderValue.AddElementValue(MasterPrmComponents.bpFlag.Name, BpFlagType.ErrorAction.ToString("d"));
			if(_gsdutil.MinSlaveInterval >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.minSlaveInterval.Name, _gsdutil.MinSlaveInterval.ToString("d"));
			}
			if(_gsdutil.PollTimeout >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.pollTimeout.Name, _gsdutil.PollTimeout.ToString("d"));
			}
			if(_gsdutil.DataControlTime >= 0) {
				builderValue.AddElementValue(MasterPrmComponents.dataControlTime.Name, _gsdutil.DataControlTime.ToString("d"));
			}
			return builderValue;
		}

		internal static IBuilderValueType BuildUsrPrmDataDefault(IBuilder builder, byte[] data, byte[] dataF) {
			// User bytes go to userParameter and F bytes to FParameter as byte strings; the result
			// is null when both are empty.
			int nLen = 0;
			if(data != null) {
				nLen = data.Length;
			}
			int nLenF = 0;
			if(dataF != null) {
				nLenF = dataF.Length;
			}
			IBuilderValueType values = null;
			if(nLen > 0 || nLenF > 0) {
				values = builder.CreateValueType(SlavePrmDataComponents.userPrmData.Type);
				if(nLen > 0) {
					values.AddElementValue(UsrPrmDataComponents.userParameter.Name, ParameterUtil.ByteArrayToByteString(data));
				}
				if(nLenF > 0) {
					values.AddElementValue(UsrPrmDataComponents.FParameter.Name, ParameterUtil.ByteArrayToByteString(dataF));
				}
			}
			return values;
		}

		private IBuilderValueType BuildSlavePrmDataDefault(IBuilder builder, byte[] data, byte[] dataF) {
			// Fixed defaults 136, 10, 10 and 11 for stationStatus, wdFact1, wdFact2 and minTsdr.
			// The ident number is written as the two bytes from ParameterUtil.BuildMotorolaValue.
			// userPrmData is set only when BuildUsrPrmDataDefault returns a value, matching the
			// optional component.
			IBuilderValueType builderValue = builder.CreateValueType(SlaveParams.SlavePrmData.Type);
			int stationStatus = 136;
			builderValue.AddElementValue(SlavePrmDataComponents.stationStatus.Name, stationStatus.ToString("d"));
			builderValue.AddElementValue(SlavePrmDataComponents.wdFact1.Name, "10");
			builderValue.AddElementValue(SlavePrmDataComponents.wdFact2.Name, "10");
			builderValue.AddElementValue(SlavePrmDataComponents.minTsdr.Name, "11");
			builderValue.AddElementValue(SlavePrmDataComponents.identNumber.Name, ParameterUtil.ByteArrayToByteString(ParameterUtil.BuildMotorolaValue(_gsdfile.IdentNumber, 2)));
			IBuilderValueType valuesUsrPrmData = BuildUsrPrmDataDefault(builder, data, dataF);
			if(valuesUsrPrmData != null) {
				builderValue.AddElementValue(SlavePrmDataComponents.userPrmData.Name, valuesUsrPrmData);
			}
			return builderValue;
		}

		private IBuilderValueType BuildeSlavePrmSetDefault(IBuilder builder) {
			// The slave flags come from BuildSlFlagsDefault; the remaining values are taken from
			// the GSD file.
			IBuilderValueType builderValue = builder.CreateValueType(SlaveParams.SlavePrmSet.Type);
			builderValue.AddElementValue(SlavePrmComponents.slFlag.Name, BuildSlFlagsDefault().ToString("d"));
			builderValue.AddElementValue(SlavePrmComponents.slaveType.Name, _gsdfile.SlaveType);
			builderValue.AddElementValue(SlavePrmComponents.maxDiagDataLen.Name, _gsdfile.MaxDiagLen.ToString("d"));
			builderValue.AddElementValue(SlavePrmComponents.maxAlarmLen.Name, _gsdfile.MaxAlarmLen.ToString("d"));
			builderValue.AddElementValue(SlavePrmComponents.maxChannelDataLen.Name, _gsdfile.MaxChannelDataLength.ToString("d"));
			builderValue.AddElementValue(SlavePrmComponents.diagUpdDelay.Name, _gsdfile.DiagUpdDelay.ToString("d"));
			builderValue.AddElementValue(SlavePrmComponents.alarmMode.Name, _gsdfile.AlarmMode.ToString("d"));
			return builderValue;
		}

		internal static IBuilderValueType BuildeSlaveDiagDefault(IBuilder builder, int nExtDiagLen) {
			// All standard diagnosis entries default to 0. With an extended length, ExtDiagLen
			// holds that length and ExtDiag is that many zero bytes.
			IBuilderValueType builderValue = builder.CreateValueType(SlaveParams.SlaveDiag.Type);
			builderValue.AddElementValue(SlaveDiagComponents.Status1.Name, "0");
			builderValue.AddElementValue(SlaveDiagComponents.Status2.Name, "0");
			builderValue.AddElementValue(SlaveDiagComponents.Status3.Name, "0");
			builderValue.AddElementValue(SlaveDiagComponents.MasterAddress.Name, "0");
			builderValue.AddElementValue(SlaveDiagComponents.IdentNumberHigh.Name, "0");
			builderValue.AddElementValue(SlaveDiagComponents.IdentNumberLow.Name, "0");
			if(nExtDiagLen > 0) {
				builderValue.AddElementValue(SlaveDiagComponents.ExtDiagLen.Name, nExtDiagLen.ToString("d"));
				byte[] zeroElements = new byte[nExtDiagLen];
				builderValue.AddElementValue(SlaveDiagComponents.ExtDiag.Name, ParameterUtil.ByteArrayToByteString(zeroElements));
			}
			return builderValue;
		}

		internal static string BuildBaudrateComponent(BaudrateType baudrate) {
			// The enum is formatted as its decimal value after the prefix, so an underlying value
			// of 12000 gives PREFIX_BAUDRATE followed by "12000".
			return string.Format("{0}{1:D}", MasterParams.PREFIX_BAUDRATE, baudrate);
		}
		#endregion
/**************************************************************************************/
		#region misc
		private string GetExtDiagType(out int nExtDiagLen) {
			// The extended length is MaxDiagLen minus 6, so 32 gives 26. A result of zero or less
			// becomes 0 when the file sets MaxDiagLen and 238 when it does not. The type is a byte
			// array of that length, or null for 0.
			nExtDiagLen = (int)_gsdfile.MaxDiagLen - 6;
			if(nExtDiagLen <= 0) {
				if(_gsdfile.HasMaxDiagLen) {
					nExtDiagLen = 0;
				}
				else {
					nExtDiagLen = 238;
				}
			}
			if(nExtDiagLen > 0) {
				return StdTypes.BuildArrayType(BaseTypes.Byte, nExtDiagLen);
			}
			return null;
		}

		internal static void SetChannelParameter(IBuilderParameter parameter, ChannelType channeltype) {
			// Channels are downloaded, non-functional and read-write offline. Only plain outputs
			// are read-write online; inputs and safety outputs are read-only.
			System.Diagnostics.Debug.Assert((channeltype == ChannelType.Input) ||
				(channeltype == ChannelType.Output) ||
				(channeltype == ChannelType.OutputSafety));

			parameter.SetAttributeChannel(channeltype);
			parameter.SetAttributeDownload(true);
			parameter.SetAttributeFunctional(false);
			parameter.SetAttributeOfflineAccess(AccessRight.ReadWrite);
			if(channeltype == ChannelType.Output) {
				parameter.SetAttributeOnlineAccess(AccessRight.ReadWrite);
			}
			else {
				parameter.SetAttributeOnlineAccess(AccessRight.Read);
			}
		}

		internal static void SetNoDownloadParameter(IBuilderParameter parameter) {
			// The default offline access is read-only.
			SetNoDownloadParameter(parameter, AccessRight.Read);
		}

		internal static void SetNoDownloadParameter(IBuilderParameter parameter, AccessRight arOffline) {
			// Non-downloaded parameters are never channels and always have NoAccess online.
			parameter.SetAttributeChannel(ChannelType.NoChannel);
			parameter.SetAttributeDownload(false);
			parameter.SetAttributeFunctional(false);
			parameter.SetAttributeOfflineAccess(arOffline);
			parameter.SetAttributeOnlineAccess(AccessRight.NoAccess);
		}

		internal static void SetDownloadParameter(IBuilderParameter parameter, AccessRight offineaccess, AccessRight onlineaccess) {
			// Downloaded parameters here are never channels. The overloads below default online
			// access to Read and offline access to ReadWrite.
			parameter.SetAttributeChannel(ChannelType.NoChannel);
			parameter.SetAttributeDownload(true);
			parameter.SetAttributeFunctional(false);
			parameter.SetAttributeOfflineAccess(offineaccess);
			parameter.SetAttributeOnlineAccess(onlineaccess);
		}

		internal static void SetDownloadParameter(IBuilderParameter parameter, AccessRight offineaccess) {
			SetDownloadParameter(parameter, offineaccess, AccessRight.Read);
		}

		internal static void SetDownloadParameter(IBuilderParameter parameter) {
			SetDownloadParameter(parameter, AccessRight.ReadWrite);
		}

		internal static void SetDiagParameter(IBuilderParameter parameter,
			DiagType diagType, AccessRight offineaccess, AccessRight onlineaccess) {
			// Throws InvalidOperationException when the parameter lacks IBuilderParameter2; unlike
			// the other setters, this one does not set the channel attribute.
			IBuilderParameter2 diagParameter = parameter as IBuilderParameter2;
			if(diagParameter == null) {
				throw new InvalidOperationException("Diag attribute can be set for IBuilderParameter2 only");
			}
			diagParameter.SetAttributeDiag(diagType);
			parameter.SetAttributeDownload(true);
			parameter.SetAttributeFunctional(false);
			parameter.SetAttributeOfflineAccess(offineaccess);
			parameter.SetAttributeOnlineAccess(onlineaccess);
		}

		private byte BuildSlFlagsDefault() {
			// Active is always set; DPV1 data types add Dpv1, a DPV1 slave adds Fail and FailSafe
			// adds Fsafe.
			SlFlagType byFlag = 0;
			byFlag |= SlFlagType.Active;
			if(_gsdfile.Dpv1DataTypes) {
				byFlag |= SlFlagType.Dpv1;
			}
			if(_gsdfile.IsDPV1Slave) {
				byFlag |= SlFlagType.Fail;
			}
			if(_gsdfile.FailSafe) {
				byFlag |= SlFlagType.Fsafe;
			}
			return (byte)byFlag;
		}

		private void SetUserPrmData(MemoryStream data, ExtUserPrmData prmData) {
			DataType dataType = prmData.DataType;
			//bit data
			if(dataType.IsBitfield) {
				// A bitfield entry modifies the byte at the current position, appending a zero
				// byte at the end of the stream. It then steps back to overwrite that byte,
				// leaving the position after it. With mask 0x0C, FirstBit 2, default 3 and old
				// byte 0xF1, the result is 0xF1 | 0x0C = 0xFD.
				int nOld = 0;
				int nMask = 0;
				int nNew = (int)prmData.Default;
				if(data.Position < data.Length) {
					nOld = data.ReadByte();
				}
				else {
					data.WriteByte((byte)0);
				}
				data.Seek(-1, SeekOrigin.Current);
				nMask = PrmDataUtil.CreateBitMask(dataType.FirstBit, dataType.LastBit);
				// clear bits
				nOld &= ~nMask;
				// set bits
				nOld |= ((nNew << dataType.FirstBit) & nMask);
				System.Diagnostics.Debug.Assert(nOld <= 255);
				data.WriteByte((byte)nOld);
				return;
			}
			// Other types write Size bytes, most significant first: Size 2 and default 0x1234
			// write 0x12 then 0x34.
			int nValue = (int)prmData.Default;
			for(int i = dataType.Size - 1; i >= 0; i--) {
				int nByte = nValue & (0xFF << (i * 8));
				data.WriteByte((byte)((nByte >> i * 8) & 0xFF));
			}
		}
		#endregion
/************************************************************************************/

		/// <summary>
		/// Device Type Ids.
		/// </summary>
		public UInt32[] ResponsibleDeviceTypes {
			get {
				// Builds a new array on each call, listing only the DP slave type.
				return new UInt32[] { (UInt32)ModuleTypeIds.DpSlave };
			}

		}

		public bool CheckUpdateImportFile(System.Version PluginVersionInstalled, IDeviceDescription devdesc) {
			// Asks for a re-import when the description has matching logical devices but no
			// dependent devices, or when the installed plug-in version is below 3.5.0.0.
			var d8 = devdesc as IDeviceDescription8;
			if (d8 != null && d8.MatchingLogicalDevices.Length > 0 && d8.DependentDevices.Length == 0)
				return true;
			return PluginVersionInstalled < import3500;
		}

		public void StartReImport() {
		}

		public void EndReImport() {
		}

		public Version GetImportPluginVersion(PELTELOR.ElreVia.DeviceObject.IDeviceDescription devdesc) {
			return import3500;
		}

		public bool ReImport(Stream stream, string stStreamName, IDeviceDescription devdesc) {
			// A re-import runs a full Import without a handler; devdesc is not used.
			return Import(stream, stStreamName);
		}
	}
}
