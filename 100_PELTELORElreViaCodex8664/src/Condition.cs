/// File:          Conditions.cs
/// Creation Date:             4.07.2007
///
/// Description:    Provides a translation beween conditional jump under codex and codex86_64.

namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// Values are x86 condition codes. Added to 0x70 they give the short Jcc opcode, e.g. EQ gives
	/// 0x74; after 0x0F, added to 0x80, they give the near form 0x0F 0x84. UNCONDITIONAL shares 0 with the
	/// overflow code.
	/// </summary>
	public enum Condition : byte
	{
		/// <summary>
		/// No conditional jump
		/// </summary>
		UNCONDITIONAL = 0x0,

        /// <summary>
        /// Equal
        /// </summary>
        EQ = 0x4,

        /// <summary>
        /// Not equal a.k.a. not zero
        /// </summary>
        NE = 0x5,

        /// <summary>
        /// Less than (signed)
        /// </summary>
		LT_SIGNED = 0XC,

		/// <summary>
		/// Less than (unsigned)
		/// </summary>
		LT_UNSIGNED = 0X2,

		/// <summary>
		/// Less than or equal (signed)
		/// </summary>
		LE_SIGNED = 0XE,

		/// <summary>
		/// Less than or equal (unsigned)
		/// </summary>
		LE_UNSIGNED = 0X6,

		/// <summary>
		/// Greater than (signed)
		/// </summary>
		GT_SIGNED = 0XF,

		/// <summary>
		/// Greater than (unsigned)
		/// </summary>
        GT_UNSIGNED = 0X7,

        /// <summary>
        /// Greater than or equal (signed)
        /// </summary>
        GE_SIGNED = 0XD,

        /// <summary>
        /// Greater than or equal (unsigned)
        /// </summary>
        GE_UNSIGNED = 0X3,

		/// <summary>
		/// Undefined condition
		/// </summary>
		UNDEFINED = 0XFF

	}
}
