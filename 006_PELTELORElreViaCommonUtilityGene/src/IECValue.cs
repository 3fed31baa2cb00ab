using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.CommonUtility.GenericValue
{
	/// <summary>
	/// Default IEC specializing implementation for IGenericValue
	/// </summary>
	[TypeGuid("{502EB901-A808-4ffc-80DE-8DFBC791C554}"),StorageVersion("3.3.0.0")]
	public class IECValue : AbstractBasedValue, IIECValue
	{
		/// <summary>
		/// Default ctor
		/// </summary>
		public IECValue()
		: base()
		{
		}

		/// <summary>
		/// Ctor with type reference
		/// </summary>
		/// <param name="stBaseType">the textual representation of the type reference</param>
		public IECValue( string stBaseType )
		: base( stBaseType )
		{
		}

		#region IGenericValue Members

		/// <summary>
		/// The local validator always returns true, there is no 
		/// local validation of texts for this version of special type.
		/// </summary>
		/// <param name="stValue"></param>
		/// <param name="stMessage"></param>
		/// <returns></returns>
		public override bool Validate( string stValue, out string stMessage )
		{
			// Any text passes here, including an empty string. The value is only checked wherever
			// the IEC type is interpreted.
			stMessage = string.Empty;
			return true;
		}

		#endregion
	}
}
