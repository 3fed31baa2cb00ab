namespace PELTELOR.ElreVia.CodePPC
{
	/// <summary>
	/// Primary opcodes (bits 0..5 of an instruction word) of the PowerPC branches, named by their bit
	/// patterns.
	/// </summary>
	internal static class PPCAnalyze
	{
		/// <summary>b: branch with a 24-bit word displacement.</summary>
		public const uint _b10010 = 18;
		/// <summary>bc: conditional branch with a 14-bit word displacement.</summary>
		public const uint _b010000 = 16;
	}
}
