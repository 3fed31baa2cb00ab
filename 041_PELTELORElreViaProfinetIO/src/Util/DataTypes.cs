using System;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region Types
	/// <summary>The IEC base types, without a namespace (element types of built array types).</summary>
	internal abstract class BaseTypes
	{
		public static readonly string Byte = "BYTE";
		public static readonly string Word = "WORD";
		public static readonly string String = "STRING";
		public static readonly string Array = "ARRAY";
	}

	/// <summary>The standard types of device descriptions (namespace std).</summary>
	internal abstract class StdTypes
	{
		private static readonly string PREFIX_STD = "std:";
		public static readonly string Word = PREFIX_STD + BaseTypes.Word;
		public static readonly string String = PREFIX_STD + BaseTypes.String;
		public static readonly string Array = PREFIX_STD + BaseTypes.Array;

		/// <summary>("BYTE", 4) gives "std:ARRAY[0..3] OF BYTE".</summary>
		public static string BuildArrayType(string stBaseType, int nLength)
		{
			return string.Format("{0}[0..{1}] OF {2}", Array, nLength - 1, stBaseType);
		}
	}

	/// <summary>The local types of the PROFINET IO device descriptions.</summary>
	internal abstract class Types
	{
		private static readonly string PREFIX_LOCAL = "local:";
		public static readonly string TSlaveParameter = PREFIX_LOCAL + "TSlaveParameter";
		public static readonly string TModuleParameter = PREFIX_LOCAL + "TModuleParameter";
		public static readonly string TSlaveDiag = PREFIX_LOCAL + "TSlaveDiag";
	}
	#endregion
}
