using System;

namespace PELTELOR.ElreVia.CodeTIC28x
{
	/// <summary>
	/// Operand texts shared by the 16- and 32-bit disassemblers: addressing modes, conditions and
	/// register names. An encoding without a meaning gives "???", which makes the listing line
	/// count as unknown.
	/// </summary>
	public static class Common
	{
		private static readonly string[] s_astCond =
		{
			"NEQ", "EQ", "GT", "GEQ", "LT", "LEQ", "HI", "HIS",
			"LO", "LOS", "NOV", "OV", "NTC", "TC", "NBIO", "UNC"
		};

		/// <summary>
		/// The loc16 (b16Bit) or loc32 operand of an addressing mode byte (AMODE 0), e.g. 0xC4 gives
		/// "*+XAR4[0]", 0x45 "*-SP[5]", 0xA9 "@AL" or "@ACC".
		/// </summary>
		public static string Loc(byte byLoc, bool b16Bit = false)
		{
			int n = byLoc & 0x7;
			switch (byLoc >> 6)
			{
				case 0:
					return String.Format("@0x{0:X2}", byLoc & 0x3f);
				case 1:
					return String.Format("*-SP[{0}]", byLoc & 0x3f);
				case 3:
					return String.Format("*+XAR{0}[{1}]", n, (byLoc >> 3) & 0x7);
			}
			switch (byLoc >> 3)
			{
				case 0x10: return String.Format("*XAR{0}++", n);
				case 0x11: return String.Format("*--XAR{0}", n);
				case 0x12: return String.Format("*+XAR{0}[AR0]", n);
				case 0x13: return String.Format("*+XAR{0}[AR1]", n);
				case 0x14: return GetAuxReg(byLoc, 0, b16Bit, "@");
				case 0x16: return String.Format("*,ARP{0}", n);
			}
			switch (byLoc)
			{
				case 0xA8: return b16Bit ? "@AH" : "???";
				case 0xA9: return b16Bit ? "@AL" : "@ACC";
				case 0xAA: return b16Bit ? "@PH" : "???";
				case 0xAB: return b16Bit ? "@PL" : "@P";
				case 0xAC: return b16Bit ? "@TH" : "@XT";
				case 0xAD: return "@SP";
				case 0xB8: return "*";
				case 0xB9: return "*++";
				case 0xBA: return "*--";
				case 0xBB: return "*0++";
				case 0xBC: return "*0--";
				case 0xBD: return "*SP++";
				case 0xBE: return "*--SP";
				case 0xBF: return "*BR0++";
			}
			return "???";
		}

		/// <summary>
		/// The condition of a 4-bit COND field, e.g. 1 gives "EQ" and 0xF "UNC".
		/// </summary>
		public static string Cond(byte byCond)
		{
			return byCond < s_astCond.Length ? s_astCond[byCond] : "???";
		}

		/// <summary>
		/// The FPU register of a 3-bit register field, e.g. 2 gives "R2H".
		/// </summary>
		public static string GetFPUReg(byte byReg)
		{
			return byReg <= 7 ? String.Format("R{0}H", byReg) : "???";
		}

		/// <summary>
		/// The FPU register that the 16-bit data address maps (FPURegister.MapAddress, 0xF12 + 4
		/// * n); any other address is printed as such.
		/// </summary>
		public static string GetFPURegisterMap(ushort usAddress)
		{
			int nOffset = usAddress - 0xF12;
			if (nOffset >= 0 && nOffset % 4 == 0 && nOffset / 4 <= 7)
			{
				return GetFPUReg((byte)(nOffset / 4));
			}
			return String.Format("*(0:0x{0:X4})", usAddress);
		}

		/// <summary>
		/// The auxiliary register whose 3-bit number starts at bit nBit of the value: "ARn" in a
		/// 16-bit operation, else "XARn".
		/// </summary>
		public static string GetAuxReg(uint ui, int nBit, bool b16Bit)
		{
			return GetAuxReg(ui, nBit, b16Bit, "");
		}

		private static string GetAuxReg(uint ui, int nBit, bool b16Bit, string stPrefix)
		{
			return String.Format("{0}{1}AR{2}", stPrefix, b16Bit ? "" : "X", (ui >> nBit) & 0x7);
		}
	}
}
