using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	[StorageVersion("3.5.4.0")]
	[TypeGuid("{5F0A7C1D-BBF7-48F2-AFBA-496BAC94980D}")]
	public class VariableWithConversion : GenericObject2, IVariableWithConversion
	{
		/// <summary>
		/// Parameterless constructor needed for type and Duplicate registry 
		/// </summary>
		public VariableWithConversion()
		{
		}

		#region IVariableWithConversion Members

		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("Variable")]
		string _variable;
		/// <summary>
		/// The setter accepts any value, including null, without checks.
		/// </summary>
		public String Variable
		{
			get
			{
				return _variable;
			}
			set
			{
				_variable = value;
			}
		}

		[StorageVersion("3.5.4.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		[DefaultSerialization("Conversion")]
		string _conversion;
		public String Conversion
		{
			get
			{
				return _conversion;
			}
			set
			{
				_conversion = value;
			}
		}
		#endregion
	}
}
