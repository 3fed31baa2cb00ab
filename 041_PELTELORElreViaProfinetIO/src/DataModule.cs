/*
 * Declares parameter descriptors for the Profinet IO device model, which are named, typed entries
 * with numeric ids held as static readonly instances in holder classes. It also declares the
 * module type numbers matched against connectors and the device family text values. BaseParameter
 * carries name, type, description and unit and builds a dotted reference from a parent name.
 * Parameter adds an id and forms its reference from that id instead. SlaveParams reuses the
 * CommonParams instances for its input and output entries, so both classes expose the same
 * objects.
 */
using System;
using System.Text;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region BaseParameter
	internal class BaseParameter
	{
		private string _father;
		private string _name;
		private string _visiblename;
		private string _desc;
		private string _type;
		private string _unit;

		public BaseParameter(string father, string name, string type)
			: this(father, name, type, null, null, null)
		{
		}

		/// <summary>
		/// Any of the optional strings may be null. HasDesc, HasUnit and VisibleName treat null and
		/// empty alike.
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
			get
			{
				// A null parent reads as empty, so NameRef of a parentless BaseParameter becomes
				// ".Name".
				return this._father == null ? string.Empty : this._father;
			}
		}

		public virtual string NameRef
		{
			get
			{
				// Joins parent and name with a dot; father "Slave" and name "Input" give
				// "Slave.Input".
				StringBuilder nameRef = new StringBuilder(this.Father);
				nameRef.Append(".");
				nameRef.Append(Name);

				return nameRef.ToString();
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
		}

		public string VisibleName
		{
			get
			{
				if (_visiblename != null && _visiblename.Length > 0)
					return _visiblename;
				else return Name;
			}
		}

		public bool HasDesc
		{
			get
			{
				return (this._desc != null && this._desc.Length > 0);
			}
		}

		public string Desc
		{
			get
			{
				return this._desc;
			}
		}

		public bool HasUnit
		{
			get
			{
				return this._unit != null && this._unit.Length > 0;
			}
		}

		public string Unit
		{
			get
			{
				return this._unit;
			}
		}

		public string Type
		{
			get
			{
				return this._type;
			}
		}
	}

	#endregion

	// --------------------------------------------------------------------------
	#region Parameter
	internal class Parameter : BaseParameter
	{
		private int _id;

		/// <summary>
		/// Passes an empty display name, so VisibleName falls back to Name.
		/// </summary>
		public Parameter(string name, int id, string type, string desc)
			: this(name, id, type, string.Empty, desc)
		{
		}

		/// <summary>
		/// The parent is fixed to null and the unit to empty, so HasUnit is false for every
		/// Parameter.
		/// </summary>
		public Parameter(string name, int id, string type, string visiblename, string desc)
			: base(null, name, type, visiblename, desc, string.Empty)
		{
			this._id = id;
		}

		public int Id
		{
			get
			{
				return this._id;
			}
		}

		public override string Father
		{
			get
			{
				// Parameters sit outside any parent, so reading Father throws. NameRef is
				// overridden below, so it does not reach this getter.
				throw new InvalidOperationException("Parameters do not have a father");
			}
		}

		public override string NameRef
		{
			get
			{
				// The reference uses the id in decimal, so id 0x10000 gives "Id65536".
				return string.Format("Id{0:D}", this.Id);
			}
		}
	}

	#endregion

	// --------------------------------------------------------------------------
	#region CommonParams
	internal abstract class CommonParams
	{
		protected CommonParams()
		{
		}

		/// <summary>
		/// Ids place inputs below 0x10000 and outputs from 0x10000 upward. Input and Output carry
		/// no type or description.
		/// </summary>
		public readonly static Parameter NumberOfInputs		= new Parameter("NumberOfInputs", 0x00000, StdTypes.Word, "Number of input channels");

		public readonly static Parameter Input				= new Parameter("Input", 0x00001, null, null);

		public readonly static Parameter NumberOfOutputs	= new Parameter("NumberOfOutputs", 0x10000, StdTypes.Word, "Number of output channels");

		public readonly static Parameter Output				= new Parameter("Output", 0x10001, null, null);
	}
	#endregion

	// --------------------------------------------------------------------------
	#region SlaveParams
	internal abstract class SlaveParams
	{
		protected SlaveParams()
		{
		}

		/// <summary>
		/// These are the same instances as in CommonParams, not copies, so the two names compare
		/// equal by reference.
		/// </summary>
		public readonly static Parameter NumberOfInputs	= CommonParams.NumberOfInputs;

		public readonly static Parameter Input			= CommonParams.Input;

		public readonly static Parameter NumberOfOutputs = CommonParams.NumberOfOutputs;

		public readonly static Parameter Output = CommonParams.Output;

		/// <summary>
		/// Slave-specific entries use ids from 0x50000 upward.
		/// </summary>
		public readonly static Parameter SlavePrmData	= new Parameter("SlavePrmData", 0x50000, "TSlavePrmData",	"Configuration telegram of the Profinet IO slave");

		public readonly static Parameter IPAddress		= new Parameter("IPAddress", 0x50001, StdTypes.BuildArrayType(BaseTypes.Byte, 4), "IP address of the slave");

		public readonly static Parameter SubnetMask		= new Parameter("SubnetMask", 0x50002, StdTypes.BuildArrayType(BaseTypes.Byte, 4), "Subnet mask of the slave");

		public readonly static Parameter StationName	= new Parameter("StationName", 0x50003, StdTypes.String, "Station name of the slave");

		public readonly static Parameter SlavePrmSet	= new Parameter("SlaveParams", 0x50004, "TSlavePrmSet",		"Parameter set of a single Profinet IO slave");
	}
	#endregion

	// --------------------------------------------------------------------------
	#region Parameters
	internal class MyParameter
	{
		/// <summary>
		/// Type and Id are public writable fields. The static instances in Parameters are shared,
		/// so a write reaches every reader.
		/// </summary>
		public string Type;
		public int Id;

		public MyParameter(string type, int id)
		{
			Type = type;
			Id = id;
		}
	}

	internal abstract class Parameters
	{
		protected Parameters()
		{
		}

		public readonly static MyParameter	SlaveParameters	= new MyParameter(Types.TSlaveParameter, 0x0200);
		public readonly static MyParameter	ModuleParameters = new MyParameter(Types.TModuleParameter, 0x0201);

		/// <summary>
		/// The diagnosis entries sit in the slave range at 0x50100 and 0x50101, and the acknowledge
		/// entry is typed by the literal "BOOL".
		/// </summary>
		public readonly static MyParameter SlaveDiagParameter = new MyParameter(Types.TSlaveDiag, 0x50100);
		public readonly static MyParameter SlaveDiagAckParameter = new MyParameter("BOOL", 0x50101);
	}
	#endregion

	// --------------------------------------------------------------------------
    #region ModuleTypeIds
    internal abstract class ModuleTypeIds
	{
		/// <summary>
		/// Module type numbers compared with IConnector.ModuleType in DevicePNIOEditorFactory.
		/// PNIODevice is 83 and PNIOSubmodule is 84, so the values are not in declaration order.
		/// </summary>
		public const int PNIOMaster = 80;
		public const int PNIOSlave = 81;
		public const int PNIOModule = 82;
		public const int PNIOSubmodule = 84;
		public const int PNIODevice = 83;
		public const int PNIODeviceModule = 87;

		protected ModuleTypeIds()
		{
		}
	}
	#endregion

	// --------------------------------------------------------------------------
	#region FamilyStrings
	internal abstract class FamilyStrings
	{
		protected FamilyStrings()
		{
		}

		/// <summary>
		/// The values differ from the field names in spacing and underscores; for example, IO holds
		/// "I_O". Code that compares family text must use the value, not the field name.
		/// </summary>
		public readonly static string General = "General";
		public readonly static string Drives = "Drives";
		public readonly static string Switching_Devs = "Switching Devices";
		public readonly static string IO = "I_O";
		public readonly static string Valves = "Valves";
		public readonly static string Controllers = "Controllers";
		public readonly static string HMI = "HMI";
		public readonly static string Encoders = "Encoders";
		public readonly static string NCRC = "NC_RC";
		public readonly static string Gateway = "Gateway";
		public readonly static string PLC = "PLC";
		public readonly static string Ident_Systems = "Ident Systems";
		public readonly static string PROFIBUS_PA_Profile = "PROFIBUS PA Profile";
		public readonly static string Network_Components = "Network Components";
		public readonly static string Sensors = "Sensors";
	}
	#endregion
}
