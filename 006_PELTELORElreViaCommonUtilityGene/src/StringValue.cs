using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	///  String specializing implementation for IGenericValue
	/// </summary>
	[TypeGuid("{778C8BAC-3FA0-41e1-99D3-2B628D12D3E5}"),StorageVersion("3.3.0.0")]
	public class StringValue : AbstractValue, IStringValue
	{
		#region IStringValue Members

		/// <summary>
		/// The value as string, equivalent to the IGenericValue.Value property.
		/// </summary>
		public string TypedValue
		{
			get
			{
				return Value;
			}
			set
			{
				// Goes through Value, so ValueChanged fires on a change.
				Value = value;
			}
		}

		/// <summary>
		/// The size of the current value
		/// </summary>
		public int Length
		{
			get
			{
				return Value.Length;
			}
		}
		#endregion

		#region IGenericValue Members
		/// <summary>
		/// The name of the basic type including the length
		/// </summary>
		public override string TypeText
		{
			get
			{
				// The length is taken from the current text, so the type changes with each value.
				// Example: "Hello" gives "STRING(5)".
				return String.Format( "STRING({0:d})", Length );
			}
		}

		#endregion
	}
}
