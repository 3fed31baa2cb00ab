using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PELTELOR.ElreVia.Code386
{
	/// <summary>
	/// Disassembles the x86-32 code of one compiled code entry for the listing, instruction by
	/// instruction, with the native disassembler that the listing of DisassembleCode uses.
	/// </summary>
	public class Code386Disassembler
	{
		[DllImport(@".\x86-64-Disassembler.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		extern static private int Disassemble(Byte[] byInstruction, UInt32 uiInstructionLen, UInt32 uiInstructionAddress, StringBuilder sbOutputBuffer, int nBufferSize, Boolean bx86_64);

		/// <summary>
		/// Writes the instructions of byCode (placed at nOffset) into sb, separated by "; ". Gives
		/// the number of bytes decoded, or 0 where the bytes are no complete instructions. SSE
		/// instructions (bSSE) are decoded like the others.
		/// </summary>
		public int DisassembleInstruction(byte[] byCode, int nOffset, StringBuilder sb, bool bSSE)
		{
			if (byCode == null || byCode.Length == 0)
				return 0;
			StringBuilder sbText = new StringBuilder();
			StringBuilder sbInstruction = new StringBuilder(100);
			int nPos = 0;
			while (nPos < byCode.Length)
			{
				byte[] byRest = new byte[byCode.Length - nPos];
				Array.Copy(byCode, nPos, byRest, 0, byRest.Length);
				sbInstruction.Length = 0;
				int nLength = Disassemble(byRest, (UInt32)byRest.Length, (UInt32)(nOffset + nPos), sbInstruction, 100, false);
				if (nLength <= 0)
					return 0;
				if (nPos > 0)
					sbText.Append("; ");
				sbText.Append(sbInstruction.ToString());
				nPos += nLength;
			}
			sb.Append(sbText.ToString());
			return nPos;
		}
	}
}
