/*
 * Describes, as plain classes for XmlSerializer, the EtherCAT configuration document that the
 * export fills in. EtherCATConfigConfig holds the master, the repeated Slave and Cyclic elements
 * and the process image, and each of these nests further classes down to single init commands, PDO
 * entries and variables. Each public field becomes an element of its own name unless an attribute
 * renames it or turns it into an XML attribute or text. Optional value fields are paired with an
 * XmlIgnore'd ...Specified flag that decides whether they are written. Fields that can appear
 * under several element names use either a parallel ...ElementName array or the runtime type of an
 * object to choose the name. Export methods such as AddSDOCmd and AddIdnCmd create the init
 * command objects and set their fields before serialization.
 */
using System;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.Ethercat.EtherCATConfigClass
{
    // The part of the EtherCAT network information schema (ETG.2100, EtherCATConfig) that the export
    // writes, as XmlSerializer classes: the master, the slaves with their process data, mailbox and init
    // commands, the cyclic frames and the process image.

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfig
    {
        public EtherCATConfigConfigMaster Master;

        /// <summary>
        /// With XmlElement on an array, each item is written as a sibling &lt;Slave&gt; element
        /// directly inside the config element, with no wrapper element; a null array writes none.
        /// </summary>
        [XmlElement("Slave")]
        public EtherCATConfigConfigSlave[] Slave;

        [XmlElement("Cyclic")]
        public EtherCATConfigConfigCyclic[] Cyclic;

        public EtherCATConfigConfigProcessImage ProcessImage;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigMaster
    {
        public EtherCATConfigConfigMasterInfo Info;

        public EtherCATConfigConfigMasterMailboxStates MailboxStates;

        public EtherCATConfigConfigMasterEoE EoE;

        /// <summary>
        /// XmlArrayItem gives a wrapper &lt;InitCmds&gt; element that holds one &lt;InitCmd&gt;
        /// element per array entry.
        /// </summary>
        [XmlArrayItem("InitCmd", IsNullable = false)]
        public ECatCmdType[] InitCmds;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigMasterInfo
    {
        public string Name;

        /// <summary>
        /// hexBinary writes the bytes as hex digits, two per byte; for example, { 0x01, 0xAB }
        /// becomes 01AB.
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Destination;

        [XmlElement(DataType = "hexBinary")]
        public byte[] Source;

        [XmlElement(DataType = "hexBinary")]
        public byte[] EtherType;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigMasterMailboxStates
    {
        public int StartAddr;

        public int Count;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigMasterEoE
    {
        public int MaxPorts;

        public int MaxFrames;

        public int MaxMACs;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlave
    {
        public EtherCATConfigConfigSlaveInfo Info;

        public EtherCATConfigConfigSlaveProcessData ProcessData;

        public EtherCATConfigConfigSlaveMailbox Mailbox;

        [XmlArrayItem("InitCmd", IsNullable = false)]
        public ECatCmdType[] InitCmds;

        /// <summary>
        /// Repeated &lt;PreviousPort&gt; elements, one per entry; Port is written as the enum name
        /// A to D.
        /// </summary>
        [XmlElement("PreviousPort")]
        public EtherCATConfigConfigSlavePreviousPort[] PreviousPort;

        public EtherCATConfigConfigSlaveDC DC;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveInfo
    {
        public string Name;

        public int PhysAddr;

        public int AutoIncAddr;

        public string Physics;

        public int VendorId;

        public int ProductCode;

        public int RevisionNo;

        public int SerialNo;
    }

    public enum EtherCATConfigConfigSlavePreviousPortPort
    {
        A,
        B,
        C,
        D
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlavePreviousPort
    {
        public EtherCATConfigConfigSlavePreviousPortPort Port;

        public int PhysAddr;

        /// <summary>
        /// XmlSerializer writes PhysAddr only when this flag is true; if it is left false, the
        /// element is omitted even when PhysAddr is non-zero. The same pattern holds for every
        /// ...Specified field below.
        /// </summary>
        [XmlIgnore]
        public bool PhysAddrSpecified;

        /// <summary>
        /// Written as a Selected attribute on &lt;PreviousPort&gt; rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string Selected;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveDC
    {
        public bool ReferenceClock;

        public int CycleTime0;

        public int CycleTime1;

        public int ShiftTime;
    }

    public enum ItemsChoiceType1
    {
        RxPdo,
        TxPdo
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveProcessData
    {
        [XmlElement("Send")]
        public EtherCATConfigConfigSlaveProcessDataSend[] Send;

        [XmlElement("Recv")]
        public EtherCATConfigConfigSlaveProcessDataRecv[] Recv;

        public SyncManagerSettings Sm0;

        public SyncManagerSettings Sm1;

        public SyncManagerSettings Sm2;

        public SyncManagerSettings Sm3;

        /// <summary>
        /// Each entry of Items is written as &lt;RxPdo&gt; or &lt;TxPdo&gt;, with the name taken
        /// from ItemsElementName at the same index, so both arrays must have the same length and
        /// order. For example, Items = {a, b} with ItemsElementName = {TxPdo, RxPdo} writes
        /// &lt;TxPdo&gt; for a, then &lt;RxPdo&gt; for b.
        /// </summary>
        [XmlElement("RxPdo", typeof(PdoType))]
        [XmlElement("TxPdo", typeof(PdoType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public PdoType[] Items;

        /// <summary>
        /// XmlIgnore keeps this array out of the XML; it only steers the element names of Items.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType1[] ItemsElementName;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveProcessDataSend
    {
        public int BitStart;

        public int BitLength;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveProcessDataRecv
    {
        public int BitStart;

        public int BitLength;
    }

    public enum SyncManagerSettingsType
    {
        Outputs,
        Inputs
    }

    /// <summary>
    /// Used for each of Sm0 to Sm3; Type is written as the text Outputs or Inputs.
    /// </summary>
    public class SyncManagerSettings
    {
        public SyncManagerSettingsType Type;

        public int DefaultSize;

        [XmlIgnore]
        public bool DefaultSizeSpecified;

        public int StartAddress;

        public int ControlByte;

        public bool Enable;

        public bool Virtual;

        [XmlIgnore]
        public bool VirtualSpecified;

        /// <summary>
        /// Each PDO number is written as its own &lt;Pdo&gt; element inside the sync manager
        /// element.
        /// </summary>
        [XmlElement("Pdo")]
        public int[] Pdo;
    }

    public class PdoType
    {
        public PdoTypeIndex Index;

        [XmlElement("Name")]
        public NameType[] Name;

        [XmlElement("Exclude")]
        public PdoTypeExclude[] Exclude;

        [XmlElement("Entry")]
        public PdoTypeEntry[] Entry;

        /// <summary>
        /// Fixed, Mandatory, Virtual and Sm are attributes of &lt;RxPdo&gt; or &lt;TxPdo&gt;, and
        /// each is written only when its ...Specified flag is true.
        /// </summary>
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
    }

    public class NameType
    {
        /// <summary>
        /// Yields &lt;Name LcId="..."&gt;Value&lt;/Name&gt;, with LcId as the attribute and Value
        /// as the element's text.
        /// </summary>
        [XmlAttribute]
        public string LcId;

        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class PdoTypeIndex
    {
        /// <summary>
        /// XmlText puts Value as the text of the &lt;Index&gt; element itself rather than in a
        /// child element.
        /// </summary>
        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class PdoTypeExclude
    {
        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class PdoTypeEntry
    {
        public EntryTypeIndex Index;

        public string SubIndex;

        public int BitLen;

        [XmlElement("Name")]
        public NameType[] Name;

        public EntryTypeDataType DataType;
    }

    [XmlType(AnonymousType = true)]
    public class EntryTypeIndex
    {
        [XmlText]
        public string Value;
    }

    [XmlType(AnonymousType = true)]
    public class EntryTypeDataType
    {
        [XmlText]
        public string Value;
    }

    public class MailboxSendInfoType
    {
        public int Start;

        public int Length;
    }

    public class MailboxRecvInfoType
    {
        public int Start;

        public int Length;

        public int PollTime;

        [XmlIgnore]
        public bool PollTimeSpecified;

        public int StatusBitAddr;

        [XmlIgnore]
        public bool StatusBitAddrSpecified;
    }

    public enum EtherCATConfigConfigSlaveMailboxProtocol
    {
        AoE,
        EoE,
        CoE,
        FoE,
        SoE,
        VoE
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailbox
    {
        public MailboxSendInfoType Send;

        public MailboxRecvInfoType Recv;

        public EtherCATConfigConfigSlaveMailboxBootStrap BootStrap;

        /// <summary>
        /// One &lt;Protocol&gt; element per supported protocol, each holding the enum name, for
        /// example CoE.
        /// </summary>
        [XmlElement("Protocol")]
        public EtherCATConfigConfigSlaveMailboxProtocol[] Protocol;

        public EtherCATConfigConfigSlaveMailboxCoE CoE;

        public EtherCATConfigConfigSlaveMailboxSoE SoE;

        public EtherCATConfigConfigSlaveMailboxEoE EoE;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxBootStrap
    {
        public MailboxSendInfoType Send;

        public MailboxRecvInfoType Recv;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxCoE
    {
        [XmlArrayItem("InitCmd", IsNullable = false)]
        public EtherCATConfigConfigSlaveMailboxCoEInitCmd[] InitCmds;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxSoE
    {
        [XmlArrayItem("InitCmd", IsNullable = false)]
        public EtherCATConfigConfigSlaveMailboxSoEInitCmd[] InitCmds;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxEoE
    {
        [XmlArrayItem("InitCmd", IsNullable = false)]
        public MailboxCmdType[] InitCmds;
    }

    /// <summary>A mailbox init command (EoE): transitions, comment, timeout and data.</summary>
    public class MailboxCmdType
    {
        /// <summary>
        /// Written as a Fixed attribute; with no ...Specified flag it is always written, false
        /// included.
        /// </summary>
        [XmlAttribute]
        public bool Fixed;

        [XmlElement("Transition")]
        public TransitionType[] Transition;

        public string Comment;

        public int Timeout;

        [XmlElement(DataType = "hexBinary")]
        public byte[] Data;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxCoEInitCmd
    {
        [XmlElement("Transition")]
        public TransitionType[] Transition;

        public string Comment;

        public int Timeout;

        /// <summary>
        /// AddSDOCmd always sets this to 1.
        /// </summary>
        public int Ccs;

        public int Index;

        public int SubIndex;

        /// <summary>
        /// AddSDOCmd sizes this to the bit size divided by 8. With no data type, it stores the
        /// value least significant byte first: 16 bits and 4660 (0x1234) give 34 12. A bit size
        /// under 8 gives an empty array.
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Data;

        /// <summary>
        /// AddSDOCmd sets CompleteAccessSpecified to the same value as CompleteAccess, so this
        /// attribute is written only when it is true.
        /// </summary>
        [XmlAttribute]
        public bool CompleteAccess;

        [XmlIgnore]
        public bool CompleteAccessSpecified;
    }

    public enum EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition
    {
        IP,
        PS,
        SO,
        SP,
        OP,
        OS
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigSlaveMailboxSoEInitCmd
    {
        /// <summary>
        /// AddIdnCmd stores exactly one transition here; any transition string other than PS, SO,
        /// SP, OP or OS becomes PS.
        /// </summary>
        [XmlElement("Transition")]
        public EtherCATConfigConfigSlaveMailboxSoEInitCmdTransition[] Transition;

        public string Comment;

        public int Timeout;

        /// <summary>
        /// AddIdnCmd always writes OpCode 3, Elements 0x40 and Attribute 0.
        /// </summary>
        public int OpCode;

        public int DriveNo;

        public int IDN;

        public int Elements;

        public int Attribute;

        /// <summary>
        /// For a list, AddIdnCmd fills this from comma-separated byte values and ignores any beyond
        /// the buffer size. Otherwise it parses a decimal ulong, using 0 if parsing fails, and
        /// stores it least significant byte first, for as many bytes as the bit size divided by 8.
        /// </summary>
        [XmlElement(DataType = "hexBinary")]
        public byte[] Data;
    }

    /// <summary>
    /// Enum names are written as the element text; for example, TransitionType.PS becomes
    /// &lt;Transition&gt;PS&lt;/Transition&gt;. AddSDOCmd produces only PS, SO, SP, OP and OS, with
    /// PS for any other input.
    /// </summary>
    public enum TransitionType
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

    public enum ECatCmdTypeRequires
    {
        frame,
        cycle
    }

    public enum ItemsChoiceType
    {
        Adp,
        Ado,
        Addr
    }

    public enum ItemChoiceType3
    {
        Data,
        DataLength
    }

    [XmlType(AnonymousType = true)]
    public class ECatCmdTypeValidate
    {
        [XmlElement(DataType = "hexBinary")]
        public byte[] Data;

        [XmlElement(DataType = "hexBinary")]
        public byte[] DataMask;

        public int Timeout;
    }

    /// <summary>An EtherCAT command of an init sequence.</summary>
    public class ECatCmdType
    {
        [XmlElement("Transition")]
        public TransitionType[] Transition;

        public bool BeforeSlave;

        [XmlIgnore]
        public bool BeforeSlaveSpecified;

        public string Comment;

        public ECatCmdTypeRequires Requires;

        [XmlIgnore]
        public bool RequiresSpecified;

        public int Cmd;

        /// <summary>
        /// Each int is written as &lt;Adp&gt;, &lt;Ado&gt; or &lt;Addr&gt;, chosen by the entry of
        /// ItemsElementName at the same index.
        /// </summary>
        [XmlElement("Adp", typeof(int))]
        [XmlElement("Ado", typeof(int))]
        [XmlElement("Addr", typeof(int))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public int[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;

        /// <summary>
        /// The runtime type of Item picks the element: a byte[] is written as hex text in
        /// &lt;Data&gt;, and an int as &lt;DataLength&gt;.
        /// </summary>
        [XmlElement("Data", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("DataLength", typeof(int))]
        public object Item;

        public int Cnt;

        [XmlIgnore]
        public bool CntSpecified;

        public int Retries;

        [XmlIgnore]
        public bool RetriesSpecified;

        public ECatCmdTypeValidate Validate;

        public int Timeout;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigCyclic
    {
        public int CycleTime;

        [XmlIgnore]
        public bool CycleTimeSpecified;

        public int Priority;

        [XmlIgnore]
        public bool PrioritySpecified;

        public string TaskId;

        [XmlElement("Frame")]
        public EtherCATConfigConfigCyclicFrame[] Frame;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigCyclicFrame
    {
        [XmlElement("Cmd")]
        public EtherCATConfigConfigCyclicFrameCmd[] Cmd;
    }

    public enum EtherCATConfigConfigCyclicFrameCmdState
    {
        INIT,
        PREOP,
        SAFEOP,
        OP
    }

    public enum ItemsChoiceType2
    {
        Adp,
        Ado,
        Addr
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigCyclicFrameCmd
    {
        /// <summary>
        /// One &lt;State&gt; element per entry, each holding the state name.
        /// </summary>
        [XmlElement("State")]
        public EtherCATConfigConfigCyclicFrameCmdState[] State;

        public string Comment;

        public int Cmd;

        [XmlElement("Adp", typeof(int))]
        [XmlElement("Ado", typeof(int))]
        [XmlElement("Addr", typeof(int))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public int[] Items;

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName;

        [XmlElement("Data", typeof(byte[]), DataType = "hexBinary")]
        [XmlElement("DataLength", typeof(int))]
        public object Item;

        public int Cnt;

        [XmlIgnore]
        public bool CntSpecified;

        public int InputOffs;

        public int OutputOffs;

        /// <summary>
        /// A &lt;CopyInfos&gt; wrapper holds one &lt;CopyInfo&gt; per entry; the offsets and size
        /// in each entry are kept as strings and written unchanged.
        /// </summary>
        [XmlArrayItem("CopyInfo", IsNullable = false)]
        public CopyInfosTypeCopyInfo[] CopyInfos;
    }

    [XmlType(AnonymousType = true)]
    public class CopyInfosTypeCopyInfo
    {
        public string SrcBitOffs;

        public string DstBitOffs;

        public string BitSize;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigProcessImage
    {
        public EtherCATConfigConfigProcessImageInputs Inputs;

        public EtherCATConfigConfigProcessImageOutputs Outputs;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigProcessImageInputs
    {
        public int ByteSize;

        /// <summary>
        /// Each variable is a repeated &lt;Variable&gt; element directly under &lt;Inputs&gt;, next
        /// to ByteSize.
        /// </summary>
        [XmlElement("Variable")]
        public VariableType[] Variable;
    }

    [XmlType(AnonymousType = true)]
    public class EtherCATConfigConfigProcessImageOutputs
    {
        public int ByteSize;

        [XmlElement("Variable")]
        public VariableType[] Variable;
    }

    public class VariableType
    {
        public string Name;

        public string Comment;

        public string DataType;

        public int BitSize;

        public int BitOffs;
    }
}
