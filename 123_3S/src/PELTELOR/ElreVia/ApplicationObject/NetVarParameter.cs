using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.ApplicationObject
{
	/// <summary>
	/// A parameter of the network-variable protocol library: an input of one of its blocks that
	/// carries the setting, default value and type attributes.
	/// </summary>
	public class NetVarParameter : INetVarParameter
	{
		public const string NETVARATTR_SETTING = "netvar_setting";
		public const string NETVARATTR_DEFAULTVALUE = "netvar_defaultvalue";
		public const string NETVARATTR_TYPE = "netvar_type";
		public const string NETVARATTR_UNIQUETASKID = "netvar_uniquetaskid";

		private readonly ISignature _signature;
		private readonly IVariable _variable;

		public NetVarParameter(ISignature sign, IVariable v)
		{
			_signature = sign;
			_variable = v;
		}

		/// <summary>
		/// The name of the setting, under which the list stores its value.
		/// </summary>
		public string Name
		{
			get { return _variable.GetAttributeValue(NETVARATTR_SETTING); }
		}

		public ISignature Signature
		{
			get { return _signature; }
		}

		public string VariableName
		{
			get { return _variable.Name; }
		}

		public string Type
		{
			get { return _variable.GetAttributeValue(NETVARATTR_TYPE); }
		}

		public string DefaultValue
		{
			get { return _variable.GetAttributeValue(NETVARATTR_DEFAULTVALUE); }
		}

		private string _stValue;

		/// <summary>
		/// The value set for the list; the default value until one is set.
		/// </summary>
		public string Value
		{
			get { return _stValue ?? DefaultValue; }
			set { _stValue = value; }
		}

		/// <summary>
		/// The input that takes the id of the task, which must be unique among the lists.
		/// </summary>
		public bool IsUniqueTaskId()
		{
			return _variable.HasAttribute(NETVARATTR_UNIQUETASKID);
		}
	}
}
