using System;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.Ethercat.EtherCATModuleClass
{
    // The process data and start-up command types of the EtherCAT slave information schema (ETG.2000)
    // as XmlSerializer classes, and the root of a module description file (EtherCATModule). The info
    // file's types (EtherCATInfoClass) derive from these where both name them.

    /// <summary>Root of an EtherCAT module description file.</summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class EtherCATModule
    {
        public EtherCATModuleVendor Vendor;

        [XmlArrayItem("Module", IsNullable = false)]
        public EtherCATInfoClass.ModuleType[] Modules;

        [XmlAttribute]
        public string Version;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATModuleVendor : EtherCATInfoClass.VendorType
    {
    }

    /// <summary>The names of the description (the module file's name type, the same as the info file's).</summary>
    [XmlType("ModuleNameType")]
    public class NameType : EtherCATInfoClass.NameType
    {
    }

    /// <summary>A process data object of a device or module.</summary>
    [XmlType("ModulePdoType")]
    public class PdoType
    {
        public PdoTypeIndex Index;

        [XmlElement("Name")]
        public NameType[] Name;

        [XmlElement("Exclude")]
        public PdoTypeExclude[] Exclude;

        [XmlElement("Entry")]
        public PdoTypeEntry[] Entry;

        [XmlAttribute]
        public bool Fixed;

        [XmlIgnore]
        public bool FixedSpecified;

        [XmlAttribute]
        public bool Mandatory;

        [XmlIgnore]
        public bool MandatorySpecified;

        [XmlAttribute]
        public bool Virtual;

        [XmlIgnore]
        public bool VirtualSpecified;

        [XmlAttribute]
        public int Sm;

        [XmlIgnore]
        public bool SmSpecified;

        [XmlAttribute]
        public int Su;

        [XmlIgnore]
        public bool SuSpecified;

        [XmlAttribute]
        public int OSFac;

        [XmlIgnore]
        public bool OSFacSpecified;

        [XmlAttribute]
        public int OSMin;

        [XmlIgnore]
        public bool OSMinSpecified;

        [XmlAttribute]
        public int OSMax;

        [XmlIgnore]
        public bool OSMaxSpecified;
    }

    [XmlType("ModulePdoTypeIndex", AnonymousType = false)]
    public class PdoTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot;

        [XmlIgnore]
        public bool DependOnSlotSpecified;

        [XmlAttribute]
        public bool DependOnSlotGroup;

        [XmlIgnore]
        public bool DependOnSlotGroupSpecified;

        [XmlText]
        public string Value;
    }

    [XmlType("ModulePdoTypeExclude")]
    public class PdoTypeExclude
    {
        [XmlText]
        public string Value;
    }

    /// <summary>An entry of a PDO: the mapped object.</summary>
    [XmlType("ModulePdoTypeEntry")]
    public class PdoTypeEntry
    {
        public EntryTypeIndex Index;

        public string SubIndex;

        public int BitLen;

        [XmlElement("Name")]
        public NameType[] Name;

        public string Comment;

        public EntryTypeDataType DataType;
    }

    [XmlType("ModuleEntryTypeIndex")]
    public class EntryTypeIndex
    {
        [XmlAttribute]
        public bool DependOnSlot;

        [XmlIgnore]
        public bool DependOnSlotSpecified;

        [XmlAttribute]
        public bool DependOnSlotGroup;

        [XmlIgnore]
        public bool DependOnSlotGroupSpecified;

        [XmlText]
        public string Value;
    }

    [XmlType("ModuleEntryTypeDataType")]
    public class EntryTypeDataType
    {
        [XmlText]
        public string Value;
    }

    /// <summary>The state transitions a start-up command is sent in.</summary>
    public enum ModuleTypeMailboxCoEInitCmdTransition
    {
        IP,
        PS,
        PI,
        SP,
        SO,
        SI,
        OS,
        OP,
        OI,
        IB,
        BI,
        II,
        PP,
        SS
    }

    /// <summary>A CoE start-up command of a module.</summary>
    [XmlType("ModuleTypeMailboxCoEInitCmd")]
    public class ModuleTypeMailboxCoEInitCmd
    {
        [XmlElement("Transition")]
        public ModuleTypeMailboxCoEInitCmdTransition[] Transition;

        public EntryTypeIndex Index;

        public string SubIndex;

        public ModuleTypeMailboxCoEInitCmdData Data;

        public string Comment;

        [XmlAttribute]
        public bool CompleteAccess;

        [XmlIgnore]
        public bool CompleteAccessSpecified;
    }

    [XmlType("ModuleTypeMailboxCoEInitCmdData")]
    public class ModuleTypeMailboxCoEInitCmdData
    {
        [XmlText(DataType = "hexBinary")]
        public byte[] Value;
    }
}
