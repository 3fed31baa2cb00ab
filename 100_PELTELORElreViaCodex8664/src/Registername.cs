/// File:          Registername.cs
/// Creation Date:             2.07.2007
///
/// Description:  Enum of all x64 Registers








namespace PELTELOR.ElreVia.Codex86_64
{
	#region enum Registername
    public enum Registername : byte
    {
		/// <summary>
		/// Values are the hardware register numbers; bit 3 (0x8) is the part carried by REX.
		/// </summary>
		RAX	=	0X0,
		RCX	=	0X1,
		RDX	=	0X2,
		RBX	=	0X3,
		RSP	=	0X4,
		RBP	=	0X5,
		RSI	=	0X6,
		RDI	=	0X7,
		R8	=	0X8,
		R9	=	0X9,
		R10	=	0XA,
		R11	=	0XB,
		R12	=	0XC,
		R13	=	0XD,
		R14	=	0XE,
		R15	=	0XF,

		/// <summary>
		/// XMM and NONE lie outside 0 to 15 and are no register numbers.
		/// </summary>
		XMM	=	0X7F,
		NONE =	0XFF,
    }	
	#endregion
}
