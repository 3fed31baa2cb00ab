/*
 * Maps the EtherCATInfo Descriptions branch onto plain classes for XmlSerializer.
 * EtherCATInfoDescriptions holds the Devices and Modules lists. Each device (DeviceType) carries
 * its identity, names, profile with object dictionary, RxPdo/TxPdo lists, mailbox protocols,
 * distributed clock modes, slots and EEPROM data. Optional value-type attributes are paired with a
 * bool ending in "Specified" that tells the serializer whether the value was present. Where
 * elements of the same .NET type alternate, an Items array is paired with an ItemsElementName
 * array naming each item's element. Elements or attributes not declared here are skipped on read
 * and so are not written back.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.Ethercat.EtherCATInfoClass
{
    // The part of the EtherCAT slave information schema (ETG.2000, EtherCATInfo) that the converter and
    // the editors read, as XmlSerializer classes: the devices and modules of a description with their
    // identity, process data, mailbox, distributed clocks, slots, EEPROM and object dictionary.

    [XmlType(AnonymousType = true)]
    public class EtherCATInfoDescriptions
    {
        /// <summary>
        /// An XmlArrayItem with no XmlArray gives a wrapper element named after the field
        /// ("Devices") with one "Device" child per entry; IsNullable false means a null entry is
        /// not written as an xsi:nil element.
        /// </summary>
        [XmlArrayItem("Device", IsNullable = false)]
        public EtherCATInfoDescriptionsDevice[] Devices;

        [XmlArrayItem("Module", IsNullable = false)]
        public EtherCATInfoDescriptionsModule[] Modules;
    }

    public enum ItemChoiceType
    {
        ImageData16x14,
        Image16x14,
        ImageFile16x14
    }

    public enum ItemChoiceType6
    {
        ImageData16x14,
        Image16x14,
        ImageFile16x14
    }

    /// <summary>Vendor specific elements, kept as they are.</summary>
    public class VendorSpecificType
    {
        /// <summary>
        /// XmlAnyElement collects every child element that no other member maps, so vendor data
        /// survives a read and write unchanged.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any;
    }

    public class DeviceType
    {
        /// <summary>
        /// XmlSerializer writes elements in field declaration order, so reordering these fields
        /// changes the order of the written XML.
        /// </summary>
        public DeviceTypeType Type;

        /// <summary>
        /// XmlElement on an array gives repeated sibling elements with no wrapper, unlike the
        /// XmlArrayItem lists above.
        /// </summary>
        [XmlElement("HideType")]
        public DeviceTypeHideType[] HideType;

        [XmlElement("Name")]
        public NameType[] Name;

        public InfoType Info;

        public string GroupType;

        [XmlElement("Profile")]
        public DeviceTypeProfile[] Profile;

        [XmlElement("RxPdo")]
        public PdoType[] RxPdo;

        [XmlElement("TxPdo")]
        public PdoType[] TxPdo;

        public DeviceTypeMailbox Mailbox;

        public DeviceTypeDC Dc;

        public DeviceTypeSlots Slots;

        public DeviceTypeEeprom Eeprom;

        [XmlAttribute]
        public string Physics;
    }

    /// <summary>
    /// The empty derived class exists only so the anonymous "Device" element gets its own
    /// serializer type; all members come from DeviceType.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class EtherCATInfoDescriptionsDevice : DeviceType
    {
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeType
    {
        [XmlAttribute]
        public string ProductCode;

        [XmlAttribute]
        public string RevisionNo;

        [XmlAttribute]
        public string SerialNo;

        /// <summary>
        /// XmlText takes the element's content, while the attributes above are read from the same
        /// element.
        /// </summary>
        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeHideType
    {
        [XmlAttribute]
        public string ProductCode;

        [XmlAttribute]
        public string RevisionNo;

        [XmlText]
        public string Value;
    }

    /// <summary>
    /// XmlEnum maps the texts "0" and "1" to members, because C# identifiers can't start with a
    /// digit; any other text makes deserialization throw.
    /// </summary>
    public enum InfoTypeStationAliasSupported
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1
    }

    public class InfoType
    {
        public InfoTypeStationAliasSupported StationAliasSupported;

        /// <summary>
        /// The serializer sets this flag when the element is read and writes the element only when
        /// it is true; the XmlIgnore does not stop that convention.
        /// </summary>
        [XmlIgnore]
        public bool StationAliasSupportedSpecified;
    }

    public partial class ProfileType
    {
        /// <summary>
        /// The element name found on read picks the runtime type stored in Item; on write the
        /// runtime type picks the element name, so a value of any other type can't be serialized.
        /// </summary>
        [XmlElement("ChannelInfo", typeof(ProfileTypeChannelInfo))]
        [XmlElement("Dictionary", typeof(DictionaryType))]
        [XmlElement("DictionaryFile", typeof(string))]
        public object Item;

        /// <summary>
        /// A plain int with no Specified flag is always written, and stays 0 on read when the
        /// element is absent.
        /// </summary>
        public int ProfileNo;
    }

    public class ProfileTypeChannelInfo
    {
        public int ProfileNo;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeProfile : ProfileType
    {
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeMailbox
    {
        /// <summary>
        /// A protocol the device doesn't list leaves its field null, so a null check tells whether
        /// the mailbox supports it.
        /// </summary>
        public MailboxCoEType CoE;

        public MailboxEoEType EoE;

        public MailboxFoEType FoE;

        public MailboxSoEType SoE;
    }

    public class MailboxCoEType
    {
        [XmlAttribute]
        public bool SdoInfo;

        [XmlAttribute]
        public bool CompleteAccess;
    }

    public class MailboxEoEType
    {
        [XmlAttribute]
        public bool IP;
    }

    public class MailboxFoEType
    {
    }

    public class MailboxSoEType
    {
        /// <summary>
        /// The initializer supplies 1 when the attribute is absent, since the serializer sets only
        /// the attributes it finds; without a DefaultValue attribute the value is always written, 1
        /// included.
        /// </summary>
        [XmlAttribute]
        public int ChannelCount = 1;
    }

    [XmlType(AnonymousType = true)]
    public class ModuleTypeMailbox
    {
        public ModuleTypeMailboxCoE CoE;
    }

    [XmlType(AnonymousType = true)]
    public class ModuleTypeMailboxCoE
    {
        /// <summary>
        /// The start-up command type comes from the module description classes, so info and module
        /// files share it.
        /// </summary>
        [XmlElement("InitCmd")]
        public EtherCATModuleClass.ModuleTypeMailboxCoEInitCmd[] InitCmd;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDC
    {
        [XmlElement("OpMode")]
        public DeviceTypeDCOpMode[] OpMode;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDCOpMode
    {
        public string Name;

        public string Desc;

        public string AssignActivate;

        public DeviceTypeDCOpModeCycleTime CycleTimeSync0;

        public DeviceTypeDCOpModeCycleTime CycleTimeSync1;

        public DeviceTypeDCOpModeShiftTime ShiftTimeSync0;

        public DeviceTypeDCOpModeShiftTime ShiftTimeSync1;

        [XmlElement("Sm")]
        public DeviceTypeDCOpModeSM[] Sm;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDCOpModeCycleTime
    {
        [XmlAttribute]
        public int Factor;

        [XmlIgnore]
        public bool FactorSpecified;

        /// <summary>
        /// The element text is parsed as an int; text that isn't an integer makes deserialization
        /// throw.
        /// </summary>
        [XmlText]
        public int Value;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDCOpModeShiftTime
    {
        [XmlAttribute]
        public int Factor;

        [XmlIgnore]
        public bool FactorSpecified;

        [XmlText]
        public int Value;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDCOpModeSM
    {
        [XmlElement("Pdo")]
        public DeviceTypeDCOpModeSMPdo[] Pdo;

        [XmlAttribute]
        public int No;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeDCOpModeSMPdo
    {
        [XmlAttribute]
        public int OSFac;

        [XmlIgnore]
        public bool OSFacSpecified;

        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeSlots
    {
        [XmlElement("Slot")]
        public SlotType[] Slot;

        [XmlElement("ModulePdoGroup")]
        public DeviceTypeSlotsModulePdoGroup[] ModulePdoGroup;

        /// <summary>
        /// The increments are kept as the text the file gives; nothing here parses them.
        /// </summary>
        public string SlotPdoIncrement;

        public string SlotIndexIncrement;

        public string SlotGroupPdoIncrement;

        public string SlotGroupIndexIncrement;

        [XmlAttribute]
        public string MaxSlotCount;

        [XmlAttribute]
        public string MaxSlotGroupCount;
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeSlotsModulePdoGroup
    {
        public string RxPdo;

        public string TxPdo;

        [XmlAttribute]
        public int Alignment;

        [XmlIgnore]
        public bool AlignmentSpecified;
    }

    public class SlotType
    {
        /// <summary>
        /// ModuleIdent and ModuleClass entries share one array in document order and are told apart
        /// by their runtime type.
        /// </summary>
        [XmlElement("ModuleIdent", typeof(SlotTypeModuleIdent))]
        [XmlElement("ModuleClass", typeof(SlotTypeModuleClass))]
        public object[] Items;

        [XmlAttribute]
        public string MinInstances;

        [XmlAttribute]
        public string MaxInstances;

        [XmlAttribute]
        public string SlotGroup;

        [XmlAttribute]
        public string SlotPdoIncrement;

        [XmlAttribute]
        public string SlotIndexIncrement;

        [XmlAttribute]
        public string SlotGroupPdoIncrement;

        [XmlAttribute]
        public string SlotGroupIndexIncrement;
    }

    [XmlType(AnonymousType = true)]
    public class SlotTypeModuleIdent
    {
        [XmlAttribute]
        public bool Default;

        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class SlotTypeModuleClass
    {
        [XmlAttribute]
        public bool Default;

        [XmlText]
        public string Value;
    }

    /// <summary>
    /// Member names must match the element names exactly, because XmlChoiceIdentifier pairs them by
    /// name.
    /// </summary>
    public enum ItemsChoiceType2
    {
        ByteSize,
        ConfigData,
        BootStrap,
        Data
    }

    [XmlType(AnonymousType = true)]
    public class DeviceTypeEeprom
    {
        /// <summary>
        /// Three choices share byte[], so the type alone can't name the element;
        /// ItemsElementName[i] names Items[i]. Example: ByteSize "2048" then ConfigData gives Items
        /// {"2048", byte[]} and names {ByteSize, ConfigData}. Both arrays must have the same length
        /// and order before writing.
        /// </summary>
        [XmlElement("ByteSize", typeof(string))]
        [XmlElement("ConfigData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("BootStrap", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("Data", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        /// <summary>
        /// XmlIgnore keeps this array out of the XML itself; the serializer fills and reads it only
        /// through the choice identifier.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName;

        [XmlAttribute]
        public bool AssignToPdi;

        [XmlIgnore]
        public bool AssignToPdiSpecified;
    }

    /// <summary>
    /// The Crc32 attribute is kept as text and is not checked here.
    /// </summary>
    [XmlType(AnonymousType = true)]
    public class EtherCATInfoDescriptionsModule : ModuleType
    {
        [XmlAttribute]
        public string Crc32;
    }

    public partial class PdoType : EtherCATModuleClass.PdoType
    {
    }

    public class DictionaryType
    {
        [XmlArrayItem("DataType", IsNullable = false)]
        public DataTypeType[] DataTypes;

        [XmlArrayItem("Object", IsNullable = false)]
        public ObjectType[] Objects;
    }

    public class DataTypeType
    {
        public string Name;

        public string BaseType;

        public int BitSize;

        /// <summary>
        /// The three choices have distinct .NET types, so no choice identifier array is needed
        /// here.
        /// </summary>
        [XmlElement("ArrayInfo", typeof(ArrayInfoType))]
        [XmlElement("EnumInfo", typeof(EnumInfoType))]
        [XmlElement("SubItem", typeof(SubItemType))]
        public object[] Items;
    }

    public class ArrayInfoType
    {
        public string LBound;

        public string Elements;
    }

    public class EnumInfoType
    {
        [XmlElement("Text")]
        public NameType[] Text;

        public int Enum;
    }

    /// <summary>
    /// Member names must equal the element names that SubItemType's choice identifier pairs them
    /// with.
    /// </summary>
    public enum ItemsChoiceType
    {
        DefaultValue,
        MinValue,
        MaxValue,
        DefaultData
    }

    public class SubItemType
    {
        public string SubIdx;

        public string Name;

        public string Type;

        public int BitSize;

        public int BitOffs;

        /// <summary>
        /// DefaultData is hexBinary, so text "0A00" becomes the bytes {0x0A, 0x00}; the three
        /// string choices need ItemsElementName to tell them apart.
        /// </summary>
        [XmlElement("DefaultValue", typeof(string))]
        [XmlElement("MinValue", typeof(string))]
        [XmlElement("MaxValue", typeof(string))]
        [XmlElement("DefaultData", typeof(byte[]), DataType = "hexBinary")]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;

        public ObjectFlagsType Flags;
    }

    public class ObjectType
    {
        public ObjectTypeIndex Index;

        [XmlElement("Name")]
        public NameType[] Name;

        public string Type;

        public int BitSize;

        public ObjectInfoType Info;

        public ObjectFlagsType Flags;
    }

    [XmlType(AnonymousType = true)]
    public class ObjectTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot;

        [XmlIgnore]
        public bool DependOnSlotSpecified;

        [XmlAttribute]
        public bool DependOnSlotGroup;

        [XmlIgnore]
        public bool DependOnSlotGroupSpecified;

        /// <summary>
        /// The index is kept as the file's text, next to the slot dependency attributes.
        /// </summary>
        [XmlText]
        public string Value;
    }

    public enum ItemsChoiceType1
    {
        DefaultString,
        DefaultData,
        MinData,
        MaxData,
        SubItem
    }

    public class ObjectInfoType
    {
        /// <summary>
        /// A SubItem entry holds its own ObjectInfoType, so default and limit data can nest to any
        /// depth.
        /// </summary>
        [XmlElement("DefaultString", typeof(string))]
        [XmlElement("DefaultData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("MinData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("MaxData", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("SubItem", typeof(ObjectInfoTypeSubItem))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType1[] ItemsElementName;
    }

    [XmlType(AnonymousType = true)]
    public class ObjectInfoTypeSubItem
    {
        public string Name;

        public ObjectInfoType Info;
    }

    /// <summary>
    /// The member names are the exact texts the PdoMapping element may contain; any other text
    /// makes deserialization throw.
    /// </summary>
    public enum PdoMappingType
    {
        R,
        T,
        RT,
        TR
    }

    public class ObjectFlagsType
    {
        public AccessType Access;

        public string Attribute;

        public PdoMappingType PdoMapping;

        /// <summary>
        /// When false, the PdoMapping element is omitted on write and PdoMapping keeps its default
        /// R, so check this flag before reading it.
        /// </summary>
        [XmlIgnore]
        public bool PdoMappingSpecified;
    }

    /// <summary>
    /// Only the element text is mapped; attributes of the Access element are dropped on read.
    /// </summary>
    public class AccessType
    {
        [XmlText]
        public string Value;
    }
}
