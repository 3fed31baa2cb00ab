/*
 * SH CPU variants as byte values, compared with >= when decoding FPU conversions.
 */
namespace PELTELOR.ElreVia.CodeSH
{
	public enum SH_CPU : byte
	{
		SH_1 = 1,
		SH_2 = 2,
		SH_3 = 3,
		SH_4 = 4,
		SH_2A = 5
	}
}
