/*
 * Holds one device description as a tree of plain classes rooted at IODevice, plus the standard
 * unit table. An I_IODDLoader fills the tree from a stream and hands it out through GetGenericIODD
 * and getUnits. Names and descriptions are stored as TextRefT ids, and their strings are found by
 * matching TextDefinitionT ids in an ExternalTextCollectionT. Datatypes appear either inline as
 * DatatypeT subclasses or as DatatypeRefT ids in object-typed Item fields, so readers must test
 * the runtime type. Several optional values pair with a Specified flag that their property setters
 * raise.
 */
using System;
using System.Collections.Generic;
using System.IO;

// The version-independent IODD model: IODD_101.IODDLoader and IODD_11.IODDLoader copy their
// schema objects into it (GetGenericIODD, getUnits), the editor and the converter read it.
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic
{
	/// <summary>
	/// Each schema-version loader implements this contract, so callers get the same generic tree
	/// whichever schema the file used.
	/// </summary>
	public interface I_IODDLoader
	{
		void LoadIODD(Stream streamIODD);
		/// <summary>
		/// Takes a separate stream holding texts in a further language, apart from the IODD stream
		/// given to LoadIODD.
		/// </summary>
		void LoadAdditionalLanguageFile(Stream languageFilestream);
		IODevice GetGenericIODD();
		IODDStandardUnitDefinitionsT getUnits();
	}

	/// <summary>The encodings a StringT compares its Encoding with.</summary>
	public static class StringEncoding
	{
		/// <summary>
		/// These are const, so they can serve as case labels in a switch over StringT.Encoding as
		/// well as in equality tests.
		/// </summary>
		public const CharacterEncodingT UTF8 = CharacterEncodingT.UTF8;
		public const CharacterEncodingT USASCII = CharacterEncodingT.USASCII;
	}

	/// <summary>
	/// The root of the tree: each section is a public field that the loader assigns, and a section
	/// it never assigns stays null.
	/// </summary>
	public class IODevice
	{
		public DocumentInfoT DocumentInfo;
		public ProfileHeaderT ProfileHeader;
		public ProfileBodyT ProfileBody;
		public CommNetworkProfileT CommNetworkProfile;
		public ExternalTextCollectionT ExternalTextCollection;
		public StampT Stamp;
	}

	public class DocumentInfoT
	{
		public string Version;
		public DateTime ReleaseDate;
		public string Copyright;
		public DocumentInfoT(string version, DateTime releaseDate, string copyright)
		{
			Version = version;
			ReleaseDate = releaseDate;
			Copyright = copyright;
		}
	}

	public class ProfileHeaderT
	{
		public ProfileHeaderTProfileIdentification ProfileIdentification;
		public ProfileHeaderTProfileRevision ProfileRevision;
		public ProfileHeaderTProfileName ProfileName;
		public ProfileHeaderTProfileSource ProfileSource;
		public ProfileHeaderTProfileClassID ProfileClassID;
	}

	public class ProfileBodyT
	{
		public DeviceIdentityT DeviceIdentity;
		public DeviceFunctionT DeviceFunction;
	}

	public class DeviceIdentityT
	{
		/// <summary>
		/// VendorId is 16 bits wide (0 to 65535), while DeviceId is a 32-bit uint.
		/// </summary>
		public ushort VendorId;
		public string VendorName;
		public uint DeviceId;
		public TextRefT VendorText;
		public TextRefT VendorUrl;
		public DeviceIdentityTVendorLogo VendorLogo;
		public TextRefT DeviceName;
		public TextRefT DeviceFamily;
		/// <summary>
		/// The collections are created up front, so loaders can add to them and readers can iterate
		/// them without null checks. The TextRefT fields have no initialiser and can be null.
		/// </summary>
		public DeviceVariantCollectionT DeviceVariantCollection = new DeviceVariantCollectionT();
		/// <summary>
		/// Further device ids beside DeviceId, in the same uint range.
		/// </summary>
		public List<uint> AdditionalDeviceIds = new List<uint>();
	}

	public class DeviceIdentityTVendorLogo
	{
		public string Name;
		public DeviceIdentityTVendorLogo(string name) { Name = name; }
	}

	public class DeviceVariantCollectionT
	{
		public List<DeviceVariantT> DeviceVariant = new List<DeviceVariantT>();
	}

	public class DeviceVariantT
	{
		public string ProductId;
		public string DeviceSymbol;
		public string DeviceIcon;
		public string HardwareRevision;
		public string FirmwareRevision;
		public TextRefT Name;
		public TextRefT Description;
	}

	public class DeviceFunctionT
	{
		/// <summary>
		/// Features has no initialiser and stays null until a loader sets it, unlike the
		/// collections below.
		/// </summary>
		public FeaturesT Features;
		public DatatypeCollectionT DatatypeCollection = new DatatypeCollectionT();
		public VariableCollectionT VariableCollection = new VariableCollectionT();
		public ProcessDataCollectionT ProcessDataCollection = new ProcessDataCollectionT();
		public UserInterfaceT UserInterface = new UserInterfaceT();
		public EventCollectionT EventCollection = new EventCollectionT();
		public ErrorTypeCollectionT ErrorTypeCollection = new ErrorTypeCollectionT();
	}

	public class FeaturesT
	{
		public bool BlockParameter;
		public bool DataStorage;
		/// <summary>
		/// Profile identifiers as 16-bit values, empty when none are given.
		/// </summary>
		public List<ushort> ProfileCharacteristic = new List<ushort>();
		public FeaturesTSupportedAccessLocks SupportedAccessLocks = new FeaturesTSupportedAccessLocks();
	}

	public class FeaturesTSupportedAccessLocks
	{
		public bool Parameter;
		public bool DataStorage;
		public bool LocalParameterization;
		public bool LocalUserInterface;
	}

	public class DatatypeCollectionT
	{
		public List<DatatypeT> Datatype = new List<DatatypeT>();
	}

	public class VariableCollectionT
	{
		public List<VariableT> Variable = new List<VariableT>();
	}

	public class VariableT
	{
		public string Id;
		/// <summary>
		/// The 16-bit index under which the variable is addressed, 0 to 65535.
		/// </summary>
		public ushort Index;
		public string DefaultValue;
		public AccessRightsT AccessRights;
		public bool Dynamic;
		public bool ExcludedFromDataStorage;
		public bool ModifiesOtherVariables;
		/// <summary>A DatatypeT or a DatatypeRefT.</summary>
		public object Item;
		/// <summary>
		/// Per-subindex overrides of the default value and flags, for variables whose type has
		/// subindices. The list is empty when there are none.
		/// </summary>
		public List<RecordItemInfoT> RecordItemInfo = new List<RecordItemInfoT>();
		public TextRefT Name;
		public TextRefT Description;
		public VariableT() { }
		public VariableT(ushort index) { Index = index; }
	}

	public class RecordItemInfoT
	{
		public byte Subindex;
		public string DefaultValue;
		public bool ExcludedFromDataStorage;
		public bool ModifiesOtherVariables;
	}

	public class DatatypeRefT
	{
		public string DatatypeId;
		public DatatypeRefT(string datatypeId) { DatatypeId = datatypeId; }
	}

	/// <summary>
	/// Simple types (numbers, boolean, strings, time) and complex types (array, record) derive from
	/// here. The process data unions derive directly from this class. Id names a type kept in
	/// DatatypeCollectionT so that a DatatypeRefT can point to it.
	/// </summary>
	public abstract class DatatypeT
	{
		public string Id;
	}

	public abstract class SimpleDatatypeT : DatatypeT { }

	public abstract class NumberT : SimpleDatatypeT { }

	public abstract class ComplexDatatypeT : DatatypeT
	{
		/// <summary>
		/// Tells whether single elements of an array or record can be addressed by subindex.
		/// </summary>
		public bool SubindexAccessSupported;
	}

	public class IntegerT : NumberT
	{
		/// <summary>
		/// Items can mix single values (IntegerValueT) and ranges (IntegerValueRangeT), since both
		/// derive from AbstractValueT. An empty list puts no values on record.
		/// </summary>
		public ushort BitLength;
		public List<AbstractValueT> Items = new List<AbstractValueT>();
		public IntegerT() { }
		public IntegerT(ushort bitLength) { BitLength = bitLength; }
	}

	public class UIntegerT : NumberT
	{
		public ushort BitLength;
		public List<AbstractValueT> Items = new List<AbstractValueT>();
		public UIntegerT() { }
		public UIntegerT(ushort bitLength) { BitLength = bitLength; }
	}

	/// <summary>
	/// Has no BitLength field, unlike the integer types.
	/// </summary>
	public class Float32T : NumberT
	{
		public List<AbstractValueT> Items = new List<AbstractValueT>();
	}

	public class BooleanT : SimpleDatatypeT
	{
		/// <summary>
		/// Holds only single values, because the list type is BooleanValueT and admits no range
		/// class.
		/// </summary>
		public List<BooleanValueT> SingleValue = new List<BooleanValueT>();
	}

	public class OctetStringT : SimpleDatatypeT
	{
		/// <summary>
		/// A byte, so the fixed length is at most 255.
		/// </summary>
		public byte FixedLength;
		public OctetStringT() { }
		public OctetStringT(byte fixedLength) { FixedLength = fixedLength; }
	}

	public class StringT : SimpleDatatypeT
	{
		/// <summary>
		/// A byte, as for OctetStringT, so at most 255. Encoding is compared against the
		/// StringEncoding constants.
		/// </summary>
		public byte FixedLength;
		public CharacterEncodingT Encoding;
		public StringT() { }
		public StringT(byte fixedLength, CharacterEncodingT encoding)
		{
			FixedLength = fixedLength;
			Encoding = encoding;
		}
	}

	public class TimeT : SimpleDatatypeT { }

	public class TimeSpanT : SimpleDatatypeT { }

	public class ProcessDataInUnionT : DatatypeT { }

	public class ProcessDataOutUnionT : DatatypeT { }

	public class ArrayT : ComplexDatatypeT
	{
		/// <summary>
		/// Element count as a byte, so at most 255 elements.
		/// </summary>
		public byte Count;
		/// <summary>A SimpleDatatypeT or a DatatypeRefT.</summary>
		public object Item;
	}

	public class RecordT : ComplexDatatypeT
	{
		/// <summary>
		/// Total bit length of the record. Each RecordItemT is placed inside it by its BitOffset.
		/// </summary>
		public ushort BitLength;
		public List<RecordItemT> RecordItem = new List<RecordItemT>();
	}

	public class RecordItemT
	{
		public byte Subindex;
		public ushort BitOffset;
		public AccessRightsT AccessRightRestriction;
		/// <summary>
		/// An enum field always holds some value, so this flag records whether
		/// AccessRightRestriction was actually given.
		/// </summary>
		public bool AccessRightRestrictionSpecified;
		/// <summary>A SimpleDatatypeT or a DatatypeRefT.</summary>
		public object Item;
		public TextRefT Name;
		public TextRefT Description;
	}

	public abstract class AbstractValueT
	{
		/// <summary>
		/// Optional display name of a value or range, as a text id.
		/// </summary>
		public TextRefT Name;
	}

	/// <summary>
	/// Signed integer values are widened to long and unsigned ones to ulong, so any BitLength up to
	/// 64 fits.
	/// </summary>
	public class IntegerValueT : AbstractValueT { public long Value; }

	public class UIntegerValueT : AbstractValueT { public ulong Value; }

	public class Float32ValueT : AbstractValueT { public float Value; }

	public class BooleanValueT : AbstractValueT { public bool Value; }

	public class IntegerValueRangeT : AbstractValueT { public long LowerValue; public long UpperValue; }

	public class UIntegerValueRangeT : AbstractValueT { public ulong LowerValue; public ulong UpperValue; }

	public class Float32ValueRangeT : AbstractValueT { public float LowerValue; public float UpperValue; }

	public class ProcessDataCollectionT
	{
		public List<ProcessDataT> ProcessData = new List<ProcessDataT>();
	}

	public class ProcessDataT
	{
		public string Id;
		/// <summary>
		/// Ties this process data set to a variable's Value, optionally at one subindex of that
		/// variable.
		/// </summary>
		public ConditionT Condition;
		public ProcessDataItemT ProcessDataIn;
		public ProcessDataItemT ProcessDataOut;
	}

	public class ProcessDataItemT
	{
		public string Id;
		public ushort BitLength;
		/// <summary>A DatatypeT or a DatatypeRefT.</summary>
		public object Item;
		public TextRefT Name;
	}

	public class ConditionT
	{
		public string VariableId;
		/// <summary>
		/// The backing field is private, so a write through Subindex always sets SubindexSpecified
		/// too. Setting 0 gives Subindex 0 with SubindexSpecified true, which differs from never
		/// setting it (0 with false).
		/// </summary>
		private byte subindex;
		public bool SubindexSpecified;
		public byte Value;
		/// <summary>Setting the subindex marks it as specified, as the loaders set it only then.</summary>
		public byte Subindex
		{
			get { return subindex; }
			set { subindex = value; SubindexSpecified = true; }
		}
	}

	public class ProcessDataRefT
	{
		public string ProcessDataId;
		public ProcessDataInfoT ProcessDataInfo;
		/// <summary>
		/// Per-subindex display settings, for process data that is a record.
		/// </summary>
		public List<ProcessDataRecordItemInfoT> ProcessDataRecordItemInfos = new List<ProcessDataRecordItemInfoT>();
	}

	public class ProcessDataInfoT
	{
		public TDisplayFormat DisplayFormat;
		public int DigitsAfterComma;
		/// <summary>
		/// Gradient starts at 1 and offset at 0, with both Specified flags false. A reader that
		/// applies them as value * gradient + offset, without checking the flags, therefore gets
		/// the raw value back: 5 * 1 + 0 = 5.
		/// </summary>
		private decimal gradient = 1;
		private decimal offset;
		public bool GradientSpecified;
		public bool OffsetSpecified;
		/// <summary>Setting it marks it as specified, as the loaders set it only then.</summary>
		public decimal Gradient
		{
			get { return gradient; }
			set { gradient = value; GradientSpecified = true; }
		}
		/// <summary>Setting it marks it as specified, as the loaders set it only then.</summary>
		public decimal Offset
		{
			get { return offset; }
			set { offset = value; OffsetSpecified = true; }
		}
		public string UnitCode;
	}

	public class ProcessDataRecordItemInfoT : ProcessDataInfoT
	{
		/// <summary>
		/// Adds the subindex of the record item that these display settings belong to.
		/// </summary>
		public byte Subindex;
	}

	public class UserInterfaceT
	{
		/// <summary>
		/// The three role menu sets point to menus in MenuCollection by MenuId; they do not hold
		/// the menus themselves.
		/// </summary>
		public List<ProcessDataRefT> ProcessDataRefCollection = new List<ProcessDataRefT>();
		public MenuCollectionT MenuCollection = new MenuCollectionT();
		public MenuSetT ObserverRoleMenuSet;
		public MenuSetT MaintenanceRoleMenuSet;
		public MenuSetT SpecialistRoleMenuSet;
	}

	public class MenuCollectionT
	{
		public List<MenuT> Menu = new List<MenuT>();
	}

	public class MenuSetT
	{
		/// <summary>
		/// Each entry is a reference by id and is null when that role has no such menu.
		/// </summary>
		public UIMenuRefSimpleT IdentificationMenu;
		public UIMenuRefSimpleT ParameterMenu;
		public UIMenuRefSimpleT ObservationMenu;
		public UIMenuRefSimpleT DiagnosisMenu;
	}

	public class UIMenuRefSimpleT
	{
		public string MenuId;
		public UIMenuRefSimpleT() { }
		public UIMenuRefSimpleT(string menuId) { MenuId = menuId; }
	}

	public class MenuT
	{
		public string Id;
		public TextRefT Name;
		/// <summary>UIVariableRefT, UIRecordItemRefT and UIMenuRefT items.</summary>
		public List<object> Items = new List<object>();
	}

	public class UIMenuRefT : UIMenuRefSimpleT
	{
		/// <summary>
		/// The only addition to the simple menu reference: a ConditionT attached to the referenced
		/// menu.
		/// </summary>
		public ConditionT Condition;
	}

	public class UIVariableRefT
	{
		public string VariableId;
		/// <summary>
		/// Unlike UIRecordItemRefT and ProcessDataInfoT, these are plain fields with no Specified
		/// flags, so IsScaled judges from the values alone.
		/// </summary>
		public decimal Gradient = 1;
		public decimal Offset;
		public string UnitCode;
		public AccessRightsT AccessRightRestriction;
		public bool AccessRightRestrictionSpecified;
		public TDisplayFormat DisplayFormat;
		public int DigitsAfterComma;
		public ButtonT Button;
		public UIVariableRefT() { }
		public UIVariableRefT(string variableId) { VariableId = variableId; }
		/// <summary>
		/// Copies field by field. Button is a class, so the copy and the source share one ButtonT
		/// instance.
		/// </summary>
		public UIVariableRefT(UIVariableRefT source)
		{
			VariableId = source.VariableId;
			Gradient = source.Gradient;
			Offset = source.Offset;
			UnitCode = source.UnitCode;
			AccessRightRestriction = source.AccessRightRestriction;
			AccessRightRestrictionSpecified = source.AccessRightRestrictionSpecified;
			DisplayFormat = source.DisplayFormat;
			DigitsAfterComma = source.DigitsAfterComma;
			Button = source.Button;
		}
		/// <summary>True when the value is shown scaled (gradient other than 1 or an offset).</summary>
		public bool IsScaled
		{
			// Gradient 0.1 with offset 0 gives true, and gradient 1 with offset 0 gives false,
			// even if those neutral values were written explicitly.
			get { return Gradient != 1 || Offset != 0; }
		}
	}

	public class UIRecordItemRefT
	{
		public string VariableId;
		public byte Subindex;
		/// <summary>
		/// Same scheme as ProcessDataInfoT: neutral defaults of 1 and 0, with flags that only the
		/// property setters raise.
		/// </summary>
		private decimal gradient = 1;
		private decimal offset;
		public bool GradientSpecified;
		public bool OffsetSpecified;
		/// <summary>Setting it marks it as specified, as the loaders set it only then.</summary>
		public decimal Gradient
		{
			get { return gradient; }
			set { gradient = value; GradientSpecified = true; }
		}
		/// <summary>Setting it marks it as specified, as the loaders set it only then.</summary>
		public decimal Offset
		{
			get { return offset; }
			set { offset = value; OffsetSpecified = true; }
		}
		public string UnitCode;
		public AccessRightsT AccessRightRestriction;
		public bool AccessRightRestrictionSpecified;
		public TDisplayFormat DisplayFormat;
		public int DigitsAfterComma;
		public ButtonT Button;
	}

	public class ButtonT
	{
		public string ButtonValue;
		public TextRefT Description;
		public TextRefT ActionStartedMessage;
	}

	public class EventCollectionT
	{
		public List<EventDescT> Event = new List<EventDescT>();
	}

	public class EventDescT
	{
		/// <summary>
		/// Event codes are 16-bit values.
		/// </summary>
		public ushort Code;
		public TextRefT Name;
		public TextRefT Description;
	}

	public class ErrorTypeCollectionT
	{
		public List<ErrorTypeT> ErrorType = new List<ErrorTypeT>();
	}

	public class ErrorTypeT
	{
		/// <summary>
		/// An error type is named by two bytes, Code and AdditionalCode.
		/// </summary>
		public byte Code;
		public byte AdditionalCode;
		public TextRefT Name;
		public TextRefT Description;
	}

	public class CommNetworkProfileT
	{
		public string IolinkRevision;
		public CommNetworkProfileTTransportLayers TransportLayers = new CommNetworkProfileTTransportLayers();
		/// <summary>
		/// The revision must be passed at construction. TransportLayers and its PhysicalLayer are
		/// created here, so they are never null on a new object.
		/// </summary>
		public CommNetworkProfileT(string iolinkRevision) { IolinkRevision = iolinkRevision; }
	}

	public class CommNetworkProfileTTransportLayers
	{
		public IOLinkPhysicalLayerT PhysicalLayer = new IOLinkPhysicalLayerT();
	}

	public class IOLinkPhysicalLayerT
	{
		public IOLinkPhysicalLayerTBitrate Bitrate;
		public uint MinCycleTime;
		public bool SioSupported;
		public uint Physics;
		public List<ConnectionT> Connection = new List<ConnectionT>();
	}

	public class ConnectionT
	{
		public ConnectionType Type;
		public string ConnectionSymbol;
		public TextRefT Description;
		public List<ProductRefT> ProductRef = new List<ProductRefT>();
		/// <summary>
		/// Nine fixed wire slots rather than a list. A slot the loader does not fill stays null.
		/// </summary>
		public WireT Wire1;
		public WireT Wire2;
		public WireT Wire3;
		public WireT Wire4;
		public WireT Wire5;
		public WireT Wire6;
		public WireT Wire7;
		public WireT Wire8;
		public WireT Wire9;
	}

	public class ProductRefT
	{
		public string ProductId;
		public ProductRefT(string productId) { ProductId = productId; }
	}

	public class WireT
	{
		public WireColorT Color;
		public WireFunctionT Function;
		public TextRefT Name;
	}

	public class StampT
	{
		/// <summary>
		/// A 32-bit value, the same width that Installer.CRC32.calculateChecksum returns.
		/// </summary>
		public uint Crc;
		public StampTChecker Checker;
	}

	public class StampTChecker
	{
		public string Name;
		public string Version;
	}

	public class ExternalTextCollectionT
	{
		/// <summary>
		/// The primary language is held apart from the Language list of further languages.
		/// </summary>
		public LanguageT PrimaryLanguage;
		public List<LanguageT> Language = new List<LanguageT>();
	}

	public class LanguageT
	{
		public string Lang;
		public List<TextDefinitionT> Text = new List<TextDefinitionT>();
	}

	public class TextDefinitionT
	{
		public string Id;
		public string Value;
		public TextDefinitionT(string id, string value)
		{
			Id = id;
			Value = value;
		}
	}

	public class TextRefT
	{
		/// <summary>
		/// Holds only the id. The visible string is the Value of the TextDefinitionT with the same
		/// Id in a LanguageT.
		/// </summary>
		public string TextId;
		public TextRefT(string textId) { TextId = textId; }
	}

	/// <summary>
	/// The standard unit table carries its own ExternalTextCollection, against which each unit's
	/// TextId is resolved.
	/// </summary>
	public class IODDStandardUnitDefinitionsT
	{
		public IODDStandardUnitDefinitionsTUnitCollection UnitCollection = new IODDStandardUnitDefinitionsTUnitCollection();
		public ExternalTextCollectionT ExternalTextCollection;
	}

	public class IODDStandardUnitDefinitionsTUnitCollection
	{
		public List<UnitCollectionTUnit> Unit = new List<UnitCollectionTUnit>();
	}

	public class UnitCollectionTUnit
	{
		/// <summary>
		/// Code is kept as a string, the same form as the UnitCode fields of the display settings
		/// above.
		/// </summary>
		public string Code;
		public string Abbr;
		public string TextId;
		public UnitCollectionTUnit(string code, string abbr, string textId)
		{
			Code = code;
			Abbr = abbr;
			TextId = textId;
		}
	}
}
