/*
 * Lists 32-bit x86 machine code as text by passing it one instruction at a time to a native
 * disassembler function and writing each result line to a TextWriter. The static constructor
 * checks once whether the native library file exists. Without it, DisassembleCodeBuffer returns
 * false and DisassembleInstruction yields empty lines. DisassembleCodeBuffer walks the stream by
 * offset, prints the source expression of any breakpoint at the current offset, writes the line
 * from DisassembleInstruction and advances by the decoded length.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Code386
{
	internal class Codex86_32Disassembler
	{
		[DllImport(@".\x86-64-Disassembler.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		extern static private int Disassemble(Byte[] byInstruction, UInt32 uiInstructionLen, UInt32 uiInstructionAddress, StringBuilder sbOutputBuffer, int nBufferSize, Boolean bx86_64);

		static private bool s_bDllAvailable = false;
		/// <summary>
		/// Shared output buffer for the native call. Its capacity of 100 matches the buffer size
		/// passed to Disassemble, and it is emptied before every instruction.
		/// </summary>
		static private StringBuilder s_sbInstruction = new StringBuilder(100);

		static Codex86_32Disassembler()
		{
			if (System.IO.File.Exists(@".\\x86-64-Disassembler.dll"))
			{ 
				s_bDllAvailable = true;
			}
		}

		public static Boolean DisassembleCodeBuffer(Stream streamCodeBuffer, IBreakpointList bpTable, ICompiledPOU5 cpou, System.IO.TextWriter tw)
		{
			if (s_bDllAvailable == false)
				return false;

			UInt32 uiInstructionIndex = 0;
			// Passed by ref to every FindExpressionAtSourcePosition call, so one context is reused
			// for all breakpoints in the buffer.
			IPreCompileContext precompileContext = null;

			do
			{
				var bpInstructionStart = bpTable.GetByCodePosition((Int32)uiInstructionIndex);
				bool bpVisited = (bpInstructionStart != null);

				if (cpou != null && bpInstructionStart != null)
				{
					ISourcePosition spBreakpoint = ((ICompiledPOU)cpou).GetSourcePositionOfBreakpoint(bpInstructionStart);
					var exp = SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(spBreakpoint, WhatToFind.WhatExpression, ref precompileContext);
					if (exp != null)
						tw.WriteLine(exp.ToString());
				}

				String line;
				Byte[] arrCodebytes;
				int nInstructionLen = DisassembleInstruction(streamCodeBuffer, uiInstructionIndex, bpVisited, out line, out arrCodebytes);
				tw.WriteLine(line);

				// An instruction starting with 0xE8 carries inline data: its 32-bit operand is
				// read as the byte count of a string constant stored right after it. Those bytes
				// are printed and skipped so they are not disassembled as code. A negative operand
				// is an ordinary backward call and is not read as a count.
				if (arrCodebytes != null && arrCodebytes[0] == 0xe8 && BitConverter.ToInt32(arrCodebytes, 1) >= 0)
				{
					var msArg = new MemoryStream(arrCodebytes, 1, nInstructionLen - 1);
					var brArg = new BinaryReader(msArg);
					UInt32 size = brArg.ReadUInt32();

					streamCodeBuffer.Position = uiInstructionIndex + nInstructionLen;
					var stream = new BinaryReader(streamCodeBuffer);
					var bytes = stream.ReadBytes((int)size);
					// The final byte read is left out of the text; Math.Max keeps an empty read
					// from giving a negative count.
					String stringConstant = System.Text.Encoding.Default.GetString(bytes, 0, Math.Max(0, bytes.Length - 1));
					tw.WriteLine($"stringconstant: {stringConstant}");
					nInstructionLen += (int)size;
				}

				// A zero or negative length still moves on by one byte, so the loop always
				// advances. For example, an empty stream runs once: length 0 becomes 1, and index
				// 1 >= 0 ends the loop.
				if (nInstructionLen <= 0)
				{
					nInstructionLen = 1;
				}

				uiInstructionIndex += (UInt32)nInstructionLen;

				if (uiInstructionIndex >= streamCodeBuffer.Length)
					break;

			} while (true);

			return true;
		}

		public static int DisassembleInstruction(Stream streamCodeBuffer, UInt32 uiInstructionAddress, bool bBreakpoint, out String stLine, out Byte[] codebytes)
		{
			String stBreakpoint = "  ";

			if (bBreakpoint)
				stBreakpoint = "BP";

			s_sbInstruction.Length = 0;
			stLine = String.Empty;
			codebytes = null;

			if (streamCodeBuffer.Length <= uiInstructionAddress)
				return 0;

			int nInstructionLen = 0;
			if (s_bDllAvailable)
			{
				codebytes = new Byte[15];
				streamCodeBuffer.Position = uiInstructionAddress;
				// Up to 15 bytes, the longest x86 instruction, are copied; near the end of the
				// stream the remaining slots stay zero.
				for (int i = 0; i < 15; i++)
				{
					if ((uiInstructionAddress + i) < streamCodeBuffer.Length)
					{
						codebytes[i] = (Byte)streamCodeBuffer.ReadByte();
					}
				}

				// The final false selects 32-bit decoding. The returned count is used as the
				// instruction length in bytes.
				nInstructionLen = Disassemble(codebytes, 15, uiInstructionAddress, s_sbInstruction, 100, false);

				String stCodeBytes = String.Empty;
				for (int i = 0; i < nInstructionLen; i++)
					stCodeBytes += String.Format("{0:X2}", codebytes[i]);

				// Example: offset 0x1A with a breakpoint and the single code byte 55 gives
				// "0000001A BP 55" padded to 20 columns, then ": " and the decoded text.
				stLine = String.Format("{0:X8} {1} {2,-20}: {3}", uiInstructionAddress, stBreakpoint, stCodeBytes, s_sbInstruction.ToString());
			}
			return nInstructionLen;
		}
	}
}
