#region Using directives

using PELTELOR.ElreVia.Core.Components;

#endregion


namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This class defines constants which are used for the conversion process less the conversion code itself.
	/// </summary>
	[ReleasedClass]
	public sealed class CommonConstants
	{
		/// <summary>
		/// This constant defines operands for invalid id.
		/// </summary>
		public const int INVALID_SIGNATURE_ID = -1;

		/// <summary>
		/// This constant defines the name of the return variable of a function (value returning callee).
		/// </summary>
		public const string IMPLICT_RETURN_VALUE = "__retVal";

		/// <summary>
		/// The string method defined in the static string class.
		/// </summary>
		public const string STRING_GETSTRING_METHOD = ".GetString()";
	}
}
