/*
 * Defines named descriptors that tie device-description parameters and structure components to
 * ids, type names and display texts. A Parameter carries a numeric id and builds its NameRef as
 * "Id" plus that id in decimal. A component descriptor instead carries the type name of its parent
 * structure as Father, so its NameRef joins that type and its own name. Static classes group these
 * descriptors per device role (common, master, slave, module) and per structure, and the master,
 * slave and module groups reuse the CommonParams instances. BaseTypes and StdTypes supply the type
 * strings, and ModuleTypeIds holds the connector type numbers used when the device tree is
 * searched.
 */
using System;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	// The parameters, structure components, types and module types of the device descriptions that the GSD
	// converter writes and the DP editors, checks and diagnosis read (the part's data module).

	#region BaseParameter
	/// <summary>
	/// Named parameter descriptor. NameRef is "Father.Name", so a null father gives ".Name".
	/// </summary>
	internal class BaseParameter
	{
		/// <summary>
		/// _father may stay null. The Father getter turns that into an empty string, so readers of
		/// the property never see null.
		/// </summary>
		private string _father;
		private string _name;
		private string _visiblename;
		private string _desc;
		private string _type;
		private string _unit;

		/// <summary>
		/// Visible name, description and unit are all null here, so VisibleName returns Name and
		/// both HasDesc and HasUnit are false.
		/// </summary>
		public BaseParameter(string father, string name, string type)
			: this(father, name, type, null, null, null)
		{
		}

		/// <summary>
		/// Arguments are stored as given, without checks. The fourth argument is the visible name,
		/// not the description; the component tables below put their display text there and pass
		/// null as desc.
		/// </summary>
		public BaseParameter(string father, string name, string type, string visiblename, string desc, string unit)
		{
			this._father = father;
			this._name = name;
			_visiblename = visiblename;
			this._desc = desc;
			this._type = type;
			this._unit = unit;
		}

		public virtual string Father
		{
			get { return this._father == null ? string.Empty : this._father; }
			// The setter stores null as well; the getter still turns it into an empty string.
			set { this._father = value; }
		}

		public virtual string NameRef
		{
			get
			{
				// Built from the Father property, not the field, so an override of Father decides
				// the prefix. With father "TMasterPrmSet" and name "tSlot", the result is
				// "TMasterPrmSet.tSlot".
				StringBuilder nameRef = new StringBuilder(this.Father);
				nameRef.Append(".");
				nameRef.Append(Name);
				return nameRef.ToString();
			}
		}

		public string Name
		{
			// Can be null if the descriptor was built with a null name, and VisibleName then
			// returns null as well.
			get { return this._name; }
		}

		public string VisibleName
		{
			get
			{
				// A null or empty visible name falls back to Name.
				if (_visiblename != null && _visiblename.Length > 0)
					return _visiblename;
				return Name;
			}
		}

		/// <summary>
		/// Desc itself may be null or empty; HasDesc is the one check that covers both cases.
		/// </summary>
		public bool HasDesc
		{
			get { return (this._desc != null && this._desc.Length > 0); }
		}

		public string Desc
		{
			// Returned unchanged, so it is null for every descriptor built through the short
			// constructor or by the component tables.
			get { return this._desc; }
		}

		public bool HasUnit
		{
			// Parameter passes string.Empty as its unit, so HasUnit is false for every Parameter.
			get { return this._unit != null && this._unit.Length > 0; }
		}

		public string Unit
		{
			get { return this._unit; }
		}

		/// <summary>
		/// Either a type name such as "std:WORD" or a structure name such as "TMasterPrmSet"; it is
		/// null for Input, Output, ConfigData and ExtPrmData. The component tables use a
		/// parameter's Type as their Father.
		/// </summary>
		public string Type
		{
			get { return this._type; }
		}
	}
	#endregion

	#region Parameter
	/// <summary>
	/// A top-level parameter identified by its numeric Id. It has no father and builds NameRef from
	/// the Id alone, so two parameters with the same Name but different ids, such as the
	/// SymbolicValues of slaves and modules, stay distinct.
	/// </summary>
	internal class Parameter : BaseParameter
	{
		private int _id;

		/// <summary>
		/// Passes an empty visible name, so VisibleName falls back to Name. Unlike the component
		/// descriptors, the fourth argument here is the description.
		/// </summary>
		public Parameter(string name, int id, string type, string desc)
			: this(name, id, type, string.Empty, desc)
		{
		}

		/// <summary>
		/// The father is always null and the unit always string.Empty.
		/// </summary>
		public Parameter(string name, int id, string type, string visiblename, string desc)
			: base(null, name, type, visiblename, desc, string.Empty)
		{
			this._id = id;
		}

		/// <summary>
		/// The only value NameRef depends on, so it must be unique among parameters that are looked
		/// up by NameRef.
		/// </summary>
		public int Id
		{
			get { return this._id; }
		}

		public override string Father
		{
			// Reading Father on a Parameter throws. NameRef does not reach this getter because
			// NameRef is overridden as well. Only the getter is overridden, so an assignment still
			// reaches the base setter.
			get { throw new InvalidOperationException("Parameters do not have a father"); }
		}

		public override string NameRef
		{
			// Formatted as decimal, so Id 0x50001 gives "Id327681".
			get { return string.Format("Id{0:D}", this.Id); }
		}
	}
	#endregion

	#region Types
	/// <summary>The IEC base types, without a namespace (element types of built array types).</summary>
	internal abstract class BaseTypes
	{
		/// <summary>
		/// Plain names without prefix. StdTypes adds "std:" to them, while BuildArrayType places
		/// them unprefixed after OF.
		/// </summary>
		public static readonly string Bool = "BOOL";
		public static readonly string Byte = "BYTE";
		public static readonly string Word = "WORD";
		public static readonly string DWord = "DWORD";
		public static readonly string SInt = "SINT";
		public static readonly string Int = "INT";
		public static readonly string DInt = "DINT";
		public static readonly string Real = "REAL";
		public static readonly string String = "STRING";
		public static readonly string Array = "ARRAY";
	}

	/// <summary>The standard types of device descriptions (namespace std).</summary>
	internal abstract class StdTypes
	{
		/// <summary>
		/// Static fields initialize in textual order, so PREFIX_STD must stay above the fields that
		/// use it. If it came later it would still be null there, and Bool would end up as plain
		/// "BOOL".
		/// </summary>
		private static readonly string PREFIX_STD = "std:";
		public static readonly string Bool = PREFIX_STD + BaseTypes.Bool;
		public static readonly string Byte = PREFIX_STD + BaseTypes.Byte;
		public static readonly string Word = PREFIX_STD + BaseTypes.Word;
		public static readonly string DWord = PREFIX_STD + BaseTypes.DWord;
		public static readonly string SInt = PREFIX_STD + BaseTypes.SInt;
		public static readonly string Int = PREFIX_STD + BaseTypes.Int;
		public static readonly string DInt = PREFIX_STD + BaseTypes.DInt;
		public static readonly string Real = PREFIX_STD + BaseTypes.Real;
		public static readonly string String = PREFIX_STD + BaseTypes.String;
		/// <summary>
		/// Array is "std:ARRAY", the start of every string that BuildArrayType returns.
		/// </summary>
		public static readonly string Array = PREFIX_STD + BaseTypes.Array;

		/// <summary>("BYTE", 4) gives "std:ARRAY[0..3] OF BYTE".</summary>
		public static string BuildArrayType(string stBaseType, int nLength)
		{
			// A length of zero passes this check and gives an upper bound of -1: ("BYTE", 0)
			// yields "std:ARRAY[0..-1] OF BYTE".
			if (nLength < 0)
				throw new ArgumentOutOfRangeException("nLength", nLength, "Length has to be >= 0");
			// The upper bound is nLength - 1 because the index starts at 0. stBaseType is inserted
			// as given, so passing StdTypes.Byte instead of BaseTypes.Byte would put "std:" after
			// OF.
			return string.Format("{0}[0..{1}] OF {2}", Array, nLength - 1, stBaseType);
		}
	}

	#endregion

	#region ModuleTypeIds
	/// <summary>
	/// Connector type numbers matched by FindConnectors in ProfibusData.
	/// </summary>
	internal abstract class ModuleTypeIds
	{
		/// <summary>The PCI bus of the controller, into which a DP master is plugged.</summary>
		public const int PciSlave = 256;
		/// <summary>
		/// LoadSlaveConfig searches for DpSlave connectors in the child role. LoadModules searches
		/// for DpModuleMaster connectors in the parent role on the slave, and for DpModuleSlave
		/// connectors in the child role on each module.
		/// </summary>
		public const int DpMaster = 32;
		public const int DpSlave = 33;
		public const int DpModuleMaster = 35;
		public const int DpModuleSlave = 36;

		/// <summary>
		/// Together with abstract, this protected constructor stops the class from being
		/// instantiated while still allowing subclasses.
		/// </summary>
		protected ModuleTypeIds()
		{
		}
	}
	#endregion

	#region CommonParams
	internal abstract class CommonParams
	{
		/// <summary>
		/// MasterParams, SlaveParams and ModuleParams hold these same instances, so an Id or
		/// reference comparison matches whichever class is used. NumberOfInputs has Id 0, so its
		/// NameRef is "Id0"; NumberOfOutputs has 0x10000, giving "Id65536".
		/// </summary>
		public readonly static Parameter NumberOfInputs = new Parameter("NumberOfInputs", 0x00000, StdTypes.Word, "Number of input channels");
		/// <summary>
		/// Input and Output have a null type and a null description, so Type is null and HasDesc is
		/// false.
		/// </summary>
		public readonly static Parameter Input = new Parameter("Input", 0x00001, null, null);
		public readonly static Parameter NumberOfOutputs = new Parameter("NumberOfOutputs", 0x10000, StdTypes.Word, "Number of output channels");
		public readonly static Parameter Output = new Parameter("Output", 0x10001, null, null);
	}
	#endregion

	#region MasterParams
	internal abstract class MasterParams
	{
		public const string PREFIX_BAUDRATE = "Baudrate_";
		/// <summary>
		/// These are not new parameters but the CommonParams instances, with ids 0 and 0x10000.
		/// </summary>
		public readonly static Parameter NumberOfInputs = CommonParams.NumberOfInputs;
		public readonly static Parameter NumberOfOutputs = CommonParams.NumberOfOutputs;
		/// <summary>
		/// Its type "TMasterPrmSet" is the father of every MasterPrmComponents entry, so changing
		/// it changes all their NameRefs. Its own NameRef is "Id196608".
		/// </summary>
		public readonly static Parameter MasterPrmSet = new Parameter("MasterPrmSet", 0x30000, "TMasterPrmSet", "Bus parameters of the DP master");
		public readonly static Parameter SupportedBaudrates = new Parameter("SupportedBaudrates", 0x30001, "TSupportedBaudrates", "Baud rates of the master");
		public readonly static Parameter DefaultsMaxTsdr = new Parameter("DefaultsMaxTsdr", 0x30002, "TDefaultsMaxTsdr", "Max. Tsdr of each baud rate");
		public readonly static Parameter DefaultsTqui = new Parameter("DefaultsTqui", 0x30003, "TDefaultsTqui", "Tqui of each baud rate");
		public readonly static Parameter DefaultsTrdy = new Parameter("DefaultsTrdy", 0x30004, "TDefaultsTrdy", "Trdy of each baud rate");
		public readonly static Parameter DefaultsTsdi = new Parameter("DefaultsTsdi", 0x30005, "TDefaultsTsdi", "Tsdi of each baud rate");
		public readonly static Parameter DefaultsTset = new Parameter("DefaultsTset", 0x30006, "TDefaultsTset", "Tset of each baud rate");
		public readonly static Parameter UseDefaults = new Parameter("UseDefaults", 0x30007, StdTypes.Bool, "Use the default bus parameters");
		public readonly static Parameter AutoStart = new Parameter("AutoStart", 0x30008, StdTypes.Bool, "Start the bus automatically");
		public readonly static Parameter AutoClearSupported = new Parameter("AutoClearSupported", 0x30009, StdTypes.Bool, "Auto clear supported");
		public readonly static Parameter DefaultPollTime = new Parameter("DefaultPollTime", 0x3000A, StdTypes.DInt, "Default poll time");
		public readonly static Parameter DefaultDataControlTime = new Parameter("DefaultDataControlTime", 0x3000B, StdTypes.DInt, "Default data control time");
		public readonly static Parameter DefaultSlaveWatchdogTime = new Parameter("DefaultSlaveWatchdogTime", 0x3000C, StdTypes.DInt, "Default slave watchdog time");
		public readonly static Parameter DefaultTargetRotationTime = new Parameter("DefaultTargetRotationTime", 0x3000D, StdTypes.DInt, "Default target rotation time");
		/// <summary>
		/// Master ids run from 0x30000 to 0x30010 without gaps. A new entry needs an id not taken
		/// anywhere, because NameRef is built from the id alone.
		/// </summary>
		public readonly static Parameter IdentNumber = new Parameter("IdentNumber", 0x3000E, StdTypes.Word, "Ident number of the master");
		public readonly static Parameter Vendor = new Parameter("Vendor", 0x3000F, StdTypes.String, "Vendor of the master");
		public readonly static Parameter ModelName = new Parameter("ModelName", 0x30010, StdTypes.String, "Model name of the master");
	}
	#endregion

	#region SlaveParams
	internal abstract class SlaveParams
	{
		/// <summary>
		/// The same shared instances as in MasterParams and ModuleParams.
		/// </summary>
		public readonly static Parameter NumberOfInputs = CommonParams.NumberOfInputs;
		public readonly static Parameter Input = CommonParams.Input;
		public readonly static Parameter NumberOfOutputs = CommonParams.NumberOfOutputs;
		public readonly static Parameter Output = CommonParams.Output;
		/// <summary>
		/// Its type "TSlavePrmData" is the father of SlavePrmDataComponents. Its NameRef is
		/// "Id327680".
		/// </summary>
		public readonly static Parameter SlavePrmData = new Parameter("SlavePrmData", 0x50000, "TSlavePrmData", "Parameter telegram of the DP slave");
		public readonly static Parameter StationAddress = new Parameter("StationAddress", 0x50001, StdTypes.Byte, "Station address of the slave");
		/// <summary>
		/// Its type "TSlavePrmSet" is the father of SlavePrmComponents.
		/// </summary>
		public readonly static Parameter SlavePrmSet = new Parameter("SlavePrmSet", 0x50002, "TSlavePrmSet", "Parameter set of a single DP slave");
		/// <summary>
		/// It has the same Name as ModuleParams.SymbolicValues but Id 0x50003, so its NameRef is
		/// "Id327683" against "Id259" for the module's.
		/// </summary>
		public readonly static Parameter SymbolicValues = new Parameter("SymbolicValues", 0x50003, StdTypes.Bool, "Show the user parameters symbolically");
		/// <summary>
		/// Its type "TSlaveDiag" is the father of SlaveDiagComponents. Its NameRef is "Id327936".
		/// </summary>
		public readonly static Parameter SlaveDiag = new Parameter("SlaveDiag", 0x50100, "TSlaveDiag", "Diagnosis of the DP slave");
		public readonly static Parameter SlaveDiagAcknowledge = new Parameter("SlaveDiagAcknowledge", 0x50101, StdTypes.Bool, "Acknowledge the diagnosis");
	}
	#endregion

	#region ModuleParams
	internal abstract class ModuleParams
	{
		/// <summary>
		/// The CommonParams instances again, so a module's NumberOfInputs is the same object as a
		/// slave's.
		/// </summary>
		public readonly static Parameter NumberOfInputs = CommonParams.NumberOfInputs;
		public readonly static Parameter Input = CommonParams.Input;
		public readonly static Parameter NumberOfOutputs = CommonParams.NumberOfOutputs;
		public readonly static Parameter Output = CommonParams.Output;
		public readonly static Parameter ConfigData = new Parameter("ConfigData", 0x00100, null, "Configuration data of the module");
		/// <summary>
		/// ConfigData and ExtPrmData have no type. DPModuleParametersPage compares a changed
		/// parameter's Id with ExtPrmData.Id (0x101) to decide whether to refresh its display.
		/// </summary>
		public readonly static Parameter ExtPrmData = new Parameter("ExtPrmData", 0x00101, null, "User parameter data of the module");
		public readonly static Parameter ModuleIndex = new Parameter("ModuleIndex", 0x00102, StdTypes.Int, "Index of the module");
		public readonly static Parameter SymbolicValues = new Parameter("SymbolicValues", 0x00103, StdTypes.Bool, "Show the user parameters symbolically");
	}
	#endregion

	#region MasterPrmComponents
	internal abstract class MasterPrmComponents
	{
		/// <summary>
		/// Each component passes its text as the fourth argument, which is the visible name.
		/// VisibleName shows that text, Desc stays null and HasDesc is false. The NameRef here is
		/// "TMasterPrmSet.busParaLen".
		/// </summary>
		public readonly static BaseParameter busParaLen = new BaseParameter(MasterParams.MasterPrmSet.Type, "busParaLen", StdTypes.Word, "Length of the bus parameters", null, null);
		public readonly static BaseParameter fdlAdd = new BaseParameter(MasterParams.MasterPrmSet.Type, "fdlAdd", StdTypes.Byte, "Station address of the master", null, null);
		public readonly static BaseParameter baudrate = new BaseParameter(MasterParams.MasterPrmSet.Type, "baudrate", StdTypes.Byte, "Baud rate", null, null);
		/// <summary>
		/// The time units appear only inside the visible names. Unit is null, so HasUnit is false
		/// for all of these.
		/// </summary>
		public readonly static BaseParameter tSlot = new BaseParameter(MasterParams.MasterPrmSet.Type, "tSlot", StdTypes.Word, "Slot time (tBit)", null, null);
		public readonly static BaseParameter minTsdr = new BaseParameter(MasterParams.MasterPrmSet.Type, "minTsdr", StdTypes.Word, "Min. station delay (tBit)", null, null);
		public readonly static BaseParameter maxTsdr = new BaseParameter(MasterParams.MasterPrmSet.Type, "maxTsdr", StdTypes.Word, "Max. station delay (tBit)", null, null);
		public readonly static BaseParameter tQui = new BaseParameter(MasterParams.MasterPrmSet.Type, "tQui", StdTypes.Byte, "Quiet time (tBit)", null, null);
		public readonly static BaseParameter tSetup = new BaseParameter(MasterParams.MasterPrmSet.Type, "tSetup", StdTypes.Byte, "Setup time (tBit)", null, null);
		public readonly static BaseParameter ttr = new BaseParameter(MasterParams.MasterPrmSet.Type, "ttr", StdTypes.DWord, "Target rotation time (tBit)", null, null);
		public readonly static BaseParameter g = new BaseParameter(MasterParams.MasterPrmSet.Type, "g", StdTypes.Byte, "Gap update factor", null, null);
		public readonly static BaseParameter hsa = new BaseParameter(MasterParams.MasterPrmSet.Type, "hsa", StdTypes.Byte, "Highest station address", null, null);
		public readonly static BaseParameter maxRetryLimit = new BaseParameter(MasterParams.MasterPrmSet.Type, "maxRetryLimit", StdTypes.Byte, "Max. retry limit", null, null);
		public readonly static BaseParameter bpFlag = new BaseParameter(MasterParams.MasterPrmSet.Type, "bpFlag", StdTypes.Byte, "Bus parameter flags", null, null);
		public readonly static BaseParameter minSlaveInterval = new BaseParameter(MasterParams.MasterPrmSet.Type, "minSlaveInterval", StdTypes.Word, "Min. slave interval (100 us)", null, null);
		public readonly static BaseParameter pollTimeout = new BaseParameter(MasterParams.MasterPrmSet.Type, "pollTimeout", StdTypes.Word, "Poll timeout (ms)", null, null);
		public readonly static BaseParameter dataControlTime = new BaseParameter(MasterParams.MasterPrmSet.Type, "dataControlTime", StdTypes.Word, "Data control time (10 ms)", null, null);
	}
	#endregion

	#region SlavePrmComponents
	internal abstract class SlavePrmComponents
	{
		/// <summary>
		/// The father is "TSlavePrmSet", so the NameRef is "TSlavePrmSet.slFlag".
		/// </summary>
		public readonly static BaseParameter slFlag = new BaseParameter(SlaveParams.SlavePrmSet.Type, "slFlag", StdTypes.Byte, "Slave flags", null, null);
		public readonly static BaseParameter slaveType = new BaseParameter(SlaveParams.SlavePrmSet.Type, "slaveType", StdTypes.Byte, "Slave type", null, null);
		public readonly static BaseParameter maxDiagDataLen = new BaseParameter(SlaveParams.SlavePrmSet.Type, "maxDiagDataLen", StdTypes.Byte, "Max. diagnosis data length", null, null);
		public readonly static BaseParameter maxAlarmLen = new BaseParameter(SlaveParams.SlavePrmSet.Type, "maxAlarmLen", StdTypes.Byte, "Max. alarm length", null, null);
		public readonly static BaseParameter maxChannelDataLen = new BaseParameter(SlaveParams.SlavePrmSet.Type, "maxChannelDataLen", StdTypes.Byte, "Max. channel data length", null, null);
		public readonly static BaseParameter diagUpdDelay = new BaseParameter(SlaveParams.SlavePrmSet.Type, "diagUpdDelay", StdTypes.Byte, "Diagnosis update delay", null, null);
		public readonly static BaseParameter alarmMode = new BaseParameter(SlaveParams.SlavePrmSet.Type, "alarmMode", StdTypes.Byte, "Alarm mode", null, null);
		public readonly static BaseParameter addSlFlag = new BaseParameter(SlaveParams.SlavePrmSet.Type, "addSlFlag", StdTypes.Byte, "Additional slave flags", null, null);
		/// <summary>
		/// Its type is "std:ARRAY[0..5] OF BYTE". It is computed while this class initializes, and
		/// reading StdTypes first initializes StdTypes.
		/// </summary>
		public readonly static BaseParameter reserved = new BaseParameter(SlaveParams.SlavePrmSet.Type, "reserved", StdTypes.BuildArrayType(BaseTypes.Byte, 6), "Reserved", null, null);
	}
	#endregion

	#region SlavePrmDataComponents
	internal abstract class SlavePrmDataComponents
	{
		public readonly static BaseParameter stationStatus = new BaseParameter(SlaveParams.SlavePrmData.Type, "stationStatus", StdTypes.Byte, "Station status", null, null);
		public readonly static BaseParameter wdFact1 = new BaseParameter(SlaveParams.SlavePrmData.Type, "wdFact1", StdTypes.Byte, "Watchdog factor 1", null, null);
		public readonly static BaseParameter wdFact2 = new BaseParameter(SlaveParams.SlavePrmData.Type, "wdFact2", StdTypes.Byte, "Watchdog factor 2", null, null);
		/// <summary>
		/// MasterPrmComponents also has a minTsdr. The fathers differ ("TSlavePrmData" against
		/// "TMasterPrmSet"), so the NameRefs stay distinct, and the type is BYTE here but WORD
		/// there.
		/// </summary>
		public readonly static BaseParameter minTsdr = new BaseParameter(SlaveParams.SlavePrmData.Type, "minTsdr", StdTypes.Byte, "Min. station delay", null, null);
		public readonly static BaseParameter identNumber = new BaseParameter(SlaveParams.SlavePrmData.Type, "identNumber", StdTypes.Word, "Ident number", null, null);
		public readonly static BaseParameter group = new BaseParameter(SlaveParams.SlavePrmData.Type, "group", StdTypes.Byte, "Group", null, null);
		/// <summary>
		/// Its type "TUserPrmData" becomes the father of UsrPrmDataComponents. That builds a chain:
		/// the type TSlavePrmData holds userPrmData, whose type TUserPrmData holds userParameter
		/// and FParameter.
		/// </summary>
		public readonly static BaseParameter userPrmData = new BaseParameter(SlaveParams.SlavePrmData.Type, "userPrmData", "TUserPrmData", "User parameter data", null, null);
	}
	#endregion

	#region UsrPrmDataComponents
	internal abstract class UsrPrmDataComponents
	{
		/// <summary>
		/// Its NameRef is "TUserPrmData.userParameter". Like FParameter, its type is null.
		/// </summary>
		public readonly static BaseParameter userParameter = new BaseParameter(SlavePrmDataComponents.userPrmData.Type, "userParameter", null, "User parameters", null, null);
		public readonly static BaseParameter FParameter = new BaseParameter(SlavePrmDataComponents.userPrmData.Type, "FParameter", null, "F parameters", null, null);
	}
	#endregion

	#region SlaveDiagComponents
	internal abstract class SlaveDiagComponents
	{
		/// <summary>
		/// Status1 and Status2 carry the structure types that SlaveDiagStatus names and that father
		/// the bit components. Status3 is a plain byte with no bit descriptors here.
		/// </summary>
		public readonly static BaseParameter Status1 = new BaseParameter(SlaveParams.SlaveDiag.Type, "Status1", "TSlaveDiagStatus1", "Status 1", null, null);
		public readonly static BaseParameter Status2 = new BaseParameter(SlaveParams.SlaveDiag.Type, "Status2", "TSlaveDiagStatus2", "Status 2", null, null);
		public readonly static BaseParameter Status3 = new BaseParameter(SlaveParams.SlaveDiag.Type, "Status3", StdTypes.Byte, "Status 3", null, null);
		public readonly static BaseParameter MasterAddress = new BaseParameter(SlaveParams.SlaveDiag.Type, "MasterAddress", StdTypes.Byte, "Master address", null, null);
		public readonly static BaseParameter IdentNumberHigh = new BaseParameter(SlaveParams.SlaveDiag.Type, "IdentNumberHigh", StdTypes.Byte, "Ident number (high byte)", null, null);
		public readonly static BaseParameter IdentNumberLow = new BaseParameter(SlaveParams.SlaveDiag.Type, "IdentNumberLow", StdTypes.Byte, "Ident number (low byte)", null, null);
		public readonly static BaseParameter ExtDiagLen = new BaseParameter(SlaveParams.SlaveDiag.Type, "ExtDiagLen", StdTypes.Byte, "Length of the extended diagnosis", null, null);
		/// <summary>
		/// ExtDiag has a null type, like the module data parameters.
		/// </summary>
		public readonly static BaseParameter ExtDiag = new BaseParameter(SlaveParams.SlaveDiag.Type, "ExtDiag", null, "Extended diagnosis", null, null);
	}
	#endregion

	#region SlaveDiagStatus
	internal abstract class SlaveDiagStatus
	{
		/// <summary>
		/// The father is null, so the NameRef is ".TSlaveDiagStatus1". The Name equals
		/// SlaveDiagComponents.Status1.Type, which links the two descriptors.
		/// </summary>
		public readonly static BaseParameter Status1 = new BaseParameter(null, "TSlaveDiagStatus1", StdTypes.Byte);
		public readonly static BaseParameter Status2 = new BaseParameter(null, "TSlaveDiagStatus2", StdTypes.Byte);
	}
	#endregion

	#region SlaveDiagStatus1Components
	internal abstract class SlaveDiagStatus1Components
	{
		/// <summary>
		/// The father is "TSlaveDiagStatus1", giving the NameRef "TSlaveDiagStatus1.Status1_Bit0".
		/// Each bit has its own type name, such as "TStatus1Bit0".
		/// </summary>
		public readonly static BaseParameter Status1_Bit0 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit0", "TStatus1Bit0", "Station non-existent", null, null);
		public readonly static BaseParameter Status1_Bit1 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit1", "TStatus1Bit1", "Station not ready", null, null);
		public readonly static BaseParameter Status1_Bit2 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit2", "TStatus1Bit2", "Configuration fault", null, null);
		public readonly static BaseParameter Status1_Bit3 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit3", "TStatus1Bit3", "Extended diagnosis", null, null);
		public readonly static BaseParameter Status1_Bit4 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit4", "TStatus1Bit4", "Not supported", null, null);
		public readonly static BaseParameter Status1_Bit5 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit5", "TStatus1Bit5", "Invalid slave response", null, null);
		public readonly static BaseParameter Status1_Bit6 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit6", "TStatus1Bit6", "Parameter fault", null, null);
		public readonly static BaseParameter Status1_Bit7 = new BaseParameter(SlaveDiagComponents.Status1.Type, "Status1_Bit7", "TStatus1Bit7", "Master lock", null, null);
	}
	#endregion

	#region SlaveDiagStatus2Components
	internal abstract class SlaveDiagStatus2Components
	{
		/// <summary>
		/// The same pattern as status 1, with the father "TSlaveDiagStatus2".
		/// </summary>
		public readonly static BaseParameter Status2_Bit0 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit0", "TStatus2Bit0", "Parameter request", null, null);
		public readonly static BaseParameter Status2_Bit1 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit1", "TStatus2Bit1", "Static diagnosis", null, null);
		public readonly static BaseParameter Status2_Bit2 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit2", "TStatus2Bit2", "Always 1", null, null);
		public readonly static BaseParameter Status2_Bit3 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit3", "TStatus2Bit3", "Watchdog on", null, null);
		public readonly static BaseParameter Status2_Bit4 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit4", "TStatus2Bit4", "Freeze mode", null, null);
		public readonly static BaseParameter Status2_Bit5 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit5", "TStatus2Bit5", "Sync mode", null, null);
		public readonly static BaseParameter Status2_Bit6 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit6", "TStatus2Bit6", "Reserved", null, null);
		public readonly static BaseParameter Status2_Bit7 = new BaseParameter(SlaveDiagComponents.Status2.Type, "Status2_Bit7", "TStatus2Bit7", "Deactivated", null, null);
	}
	#endregion

	/// <summary>
	/// Two values per bit: _0 is the "No" entry and _1 carries the condition text. The father is
	/// the literal "Status 1.Bit0", not a type name, so the NameRef is "Status 1.Bit0.No".
	/// </summary>
	internal abstract class SlaveDiatStatus1Bit0Enums
	{
		/// <summary>
		/// The short constructor leaves the visible name null, so VisibleName is "No" itself.
		/// </summary>
		public readonly static BaseParameter Status1Bit0_0 = new BaseParameter("Status 1.Bit0", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit0_1 = new BaseParameter("Status 1.Bit0", "Station non-existent", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit1Enums
	{
		public readonly static BaseParameter Status1Bit1_0 = new BaseParameter("Status 1.Bit1", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit1_1 = new BaseParameter("Status 1.Bit1", "Station not ready", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit2Enums
	{
		public readonly static BaseParameter Status1Bit2_0 = new BaseParameter("Status 1.Bit2", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit2_1 = new BaseParameter("Status 1.Bit2", "Configuration fault", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit3Enums
	{
		public readonly static BaseParameter Status1Bit3_0 = new BaseParameter("Status 1.Bit3", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit3_1 = new BaseParameter("Status 1.Bit3", "Extended diagnosis", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit4Enums
	{
		public readonly static BaseParameter Status1Bit4_0 = new BaseParameter("Status 1.Bit4", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit4_1 = new BaseParameter("Status 1.Bit4", "Not supported", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit5Enums
	{
		public readonly static BaseParameter Status1Bit5_0 = new BaseParameter("Status 1.Bit5", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit5_1 = new BaseParameter("Status 1.Bit5", "Invalid slave response", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit6Enums
	{
		public readonly static BaseParameter Status1Bit6_0 = new BaseParameter("Status 1.Bit6", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit6_1 = new BaseParameter("Status 1.Bit6", "Parameter fault", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus1Bit7Enums
	{
		public readonly static BaseParameter Status1Bit7_0 = new BaseParameter("Status 1.Bit7", "No", StdTypes.Bool);
		public readonly static BaseParameter Status1Bit7_1 = new BaseParameter("Status 1.Bit7", "Master lock", StdTypes.Bool);
	}

	/// <summary>
	/// The status 2 classes use fathers of the form "Status 2.BitN" in the same way.
	/// </summary>
	internal abstract class SlaveDiatStatus2Bit0Enums
	{
		public readonly static BaseParameter Status2Bit0_0 = new BaseParameter("Status 2.Bit0", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit0_1 = new BaseParameter("Status 2.Bit0", "Parameter request", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit1Enums
	{
		public readonly static BaseParameter Status2Bit1_0 = new BaseParameter("Status 2.Bit1", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit1_1 = new BaseParameter("Status 2.Bit1", "Static diagnosis", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit2Enums
	{
		public readonly static BaseParameter Status2Bit2_0 = new BaseParameter("Status 2.Bit2", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit2_1 = new BaseParameter("Status 2.Bit2", "Always 1", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit3Enums
	{
		public readonly static BaseParameter Status2Bit3_0 = new BaseParameter("Status 2.Bit3", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit3_1 = new BaseParameter("Status 2.Bit3", "Watchdog on", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit4Enums
	{
		public readonly static BaseParameter Status2Bit4_0 = new BaseParameter("Status 2.Bit4", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit4_1 = new BaseParameter("Status 2.Bit4", "Freeze mode", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit5Enums
	{
		public readonly static BaseParameter Status2Bit5_0 = new BaseParameter("Status 2.Bit5", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit5_1 = new BaseParameter("Status 2.Bit5", "Sync mode", StdTypes.Bool);
	}

	internal abstract class SlaveDiatStatus2Bit6Enums
	{
		public readonly static BaseParameter Status2Bit6_0 = new BaseParameter("Status 2.Bit6", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit6_1 = new BaseParameter("Status 2.Bit6", "Reserved", StdTypes.Bool);
	}

	/// <summary>
	/// The _1 names match the visible names in SlaveDiagStatus2Components, e.g. "Deactivated" both
	/// here and for Status2_Bit7.
	/// </summary>
	internal abstract class SlaveDiatStatus2Bit7Enums
	{
		public readonly static BaseParameter Status2Bit7_0 = new BaseParameter("Status 2.Bit7", "No", StdTypes.Bool);
		public readonly static BaseParameter Status2Bit7_1 = new BaseParameter("Status 2.Bit7", "Deactivated", StdTypes.Bool);
	}
}
