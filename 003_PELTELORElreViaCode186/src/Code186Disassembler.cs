using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PELTELOR.ElreVia.Code186
{
	/// <summary>
	/// Disassembles the 16-bit x86 code of one compiled code entry for the listing, with the
	/// x86 disassembler of the capstone library (libcapstone) in 16-bit mode.
	/// </summary>
	public class Code186Disassembler
	{
		private const int CS_ARCH_X86 = 3;
		private const int CS_MODE_16 = 1 << 1;

		// The fields of capstone's cs_insn that are read, by their offsets.
		private const int INSN_SIZE = 240;
		private const int INSN_OFS_SIZE = 16;
		private const int INSN_OFS_MNEMONIC = 34;
		private const int INSN_OFS_OPERANDS = 66;

		[DllImport("capstone", CallingConvention = CallingConvention.Cdecl)]
		private static extern int cs_open(int arch, int mode, out UIntPtr handle);

		[DllImport("capstone", CallingConvention = CallingConvention.Cdecl)]
		private static extern UIntPtr cs_disasm(UIntPtr handle, byte[] code, UIntPtr codeSize, ulong address, UIntPtr count, out IntPtr insn);

		[DllImport("capstone", CallingConvention = CallingConvention.Cdecl)]
		private static extern void cs_free(IntPtr insn, UIntPtr count);

		private UIntPtr m_handle;
		private bool m_bOpen;

		/// <summary>
		/// Writes the instructions of byCode (placed at nOffset) into sb, separated by "; " (a
		/// WAIT before an FPU instruction is one of its own). Gives the number of bytes decoded,
		/// or 0 where the bytes are no complete instructions.
		/// </summary>
		public int DisassembleInstruction(byte[] byCode, int nOffset, StringBuilder sb)
		{
			if (!m_bOpen)
				m_bOpen = cs_open(CS_ARCH_X86, CS_MODE_16, out m_handle) == 0;
			if (!m_bOpen || byCode == null || byCode.Length == 0)
				return 0;

			IntPtr insn;
			int nCount = (int)cs_disasm(m_handle, byCode, (UIntPtr)byCode.Length, (ulong)nOffset, UIntPtr.Zero, out insn);
			int nLength = 0;
			StringBuilder sbText = new StringBuilder();
			for (int i = 0; i < nCount; i++)
			{
				IntPtr p = IntPtr.Add(insn, i * INSN_SIZE);
				nLength += (ushort)Marshal.ReadInt16(p, INSN_OFS_SIZE);
				string stOperands = Marshal.PtrToStringAnsi(IntPtr.Add(p, INSN_OFS_OPERANDS));
				if (i > 0)
					sbText.Append("; ");
				sbText.Append(Marshal.PtrToStringAnsi(IntPtr.Add(p, INSN_OFS_MNEMONIC)));
				if (stOperands.Length > 0)
					sbText.Append(' ').Append(stOperands);
			}
			if (nCount > 0)
				cs_free(insn, (UIntPtr)nCount);
			if (nLength != byCode.Length)
				return 0;
			sb.Append(sbText.ToString());
			return nLength;
		}
	}
}
