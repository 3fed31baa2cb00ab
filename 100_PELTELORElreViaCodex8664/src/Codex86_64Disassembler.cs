/// File:          Codex86_64Disassembler.cs
/// Creation Date:             2.07.2007
///
/// Description:  Interface to platform-dependent c dll that disassembles instructions for codex86_64.

using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// Wraps the optional native disassembler. Without the library, only raw code bytes are listed.
	/// </summary>
	public class Codex86_64Disassembler
	{
		#region interfaces
		/// <summary>
		/// Disassemble an array of byte into an assembly language instruction.
		/// </summary>
		/// <param name="byInstruction">Array that contains the bytes to be disassembled.</param>
		/// <param name="uiInstructionLen">Count of bytes that make up an instruction to be disassembled.</param>
		/// <param name="uiInstructionAddress">Addresse of the instruction to be disassembled.</param>
		/// <param name="sbOutputBuffer">String buffer receiving the disassembly.</param>
		/// <param name="nBufferSize">Size of the output buffer.</param>
		/// <returns>The number of bytes that would have been requested to disassemble the
		/// instruction.</returns>
		[DllImport(".\\x86-64-Disassembler.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int Disassemble(byte[] byInstruction, uint uiInstructionLen, uint uiInstructionAddress,
			StringBuilder sbOutputBuffer, int nBufferSize, bool bx86_64);
		#endregion

		#region public static methods
		/// <summary>
		/// Set once by the static constructor, depending on whether the library file exists in the
		/// current directory.
		/// </summary>
		static bool s_bDllAvailable = false;
		/// <summary>
		/// One 100-character buffer is shared by all calls. Its capacity matches the nBufferSize
		/// passed to Disassemble.
		/// </summary>
		static StringBuilder s_sbInstruction = new StringBuilder(100);

		/// <summary>
		/// Checks whether the disassembler dll is available.
		/// </summary>
		static Codex86_64Disassembler()
		{
			if (System.IO.File.Exists(@".\\x86-64-Disassembler.dll"))
				s_bDllAvailable = true;
		}

        /// <summary>
        /// disassemble the instruction at uiInstructionAddress or return a blank string it the memory stream doesnt hold a valid address.
        /// </summary>
        /// <returns>number of bytes used for the instruction. The caller has to call this function until the end of the code buffer is reached to iterate over whole code buffer</returns>
        public static int DisassembleInstruction(Stream streamCodeBuffer, uint uiInstructionAddress, bool bBreakpoint, out string stLine, out byte[] codebytes)
        {
            string bp = "  ";
            if (bBreakpoint)
                bp = "BP";

            s_sbInstruction.Length = 0;
            stLine = string.Empty;
            codebytes = null;
            // At or past the end of the buffer, nothing is read and 0 is returned.
            if (streamCodeBuffer.Length <= uiInstructionAddress)
                return 0;

            int instructionLength=0;
            if (s_bDllAvailable)
            {
                //maximum instruction length is 15
                codebytes = new byte[15];
                // 15 bytes is the longest x86 instruction. Bytes past the end of the stream stay
                // zero.
                streamCodeBuffer.Position = uiInstructionAddress;
                for (int i = 0; i < 15; i++)
                {
                    if(uiInstructionAddress + i < streamCodeBuffer.Length)
                        codebytes[i] = (byte)streamCodeBuffer.ReadByte();
                }

                // The return value is the instruction length the library decoded, and only that
                // many bytes are printed.
                instructionLength = Disassemble(codebytes, 15, uiInstructionAddress, s_sbInstruction, 100, false);

                string codebytestring = string.Empty;
                for (int i = 0; i < instructionLength; i++)
                {
                    // Two hex digits per byte, e.g. E8 0C 00 00 00 prints as "E80C000000".
                    codebytestring += string.Format("{0:X2}", codebytes[i]);
                }
                // Columns are the 8-digit address, "BP" or two spaces, the code bytes padded to 20
                // characters, then the decoded text.
                stLine = string.Format("{0:X8} {1} {2,-20}: {3}", uiInstructionAddress, bp, codebytestring, s_sbInstruction.ToString());                
            }
            // Without the library this stays 0 and stLine stays empty.
            return instructionLength;
        }

		/// <summary>
		/// Disassemble instruction
		/// </summary>
		public static bool DisassembleInstruction(byte[] byInstruction, uint uiInstructionAddress, bool bBreakpoint, StringBuilder sb)
		{
			int iInstructionLength = byInstruction.GetLength(0);
			// An empty array prints nothing and returns false.
			if (0 >= iInstructionLength) return false;

			string bp = "  ";
			if (bBreakpoint)
				bp = "BP";

			string strCodeBytes = string.Empty;

			for (int i = 0; i < byInstruction.Length; i++)
			{
				strCodeBytes += string.Format("{0:X2}", byInstruction[i]);
			}

			s_sbInstruction.Length = 0;
			if (s_bDllAvailable)
			{ 
				int iDisasmReturnValue = Disassemble(byInstruction, (uint)byInstruction.Length, uiInstructionAddress, s_sbInstruction, 100, true);
				// A decoded length different from the array length means the bytes are not exactly
				// one instruction, so "????" is printed instead.
				if (iDisasmReturnValue <= 0 || iDisasmReturnValue != byInstruction.Length)
				{
					sb.AppendFormat("{0:X8} {1} {2,-20}: {3}", uiInstructionAddress, bp, strCodeBytes, "????");
					return false;
				}
				sb.AppendFormat("{0:X8} {1} {2,-20}: {3}", uiInstructionAddress, bp, strCodeBytes, s_sbInstruction.ToString());
			}
			else
			{
				// Without the library, only address, marker and bytes are written, and the call
				// still returns true.
				sb.AppendFormat("{0:X8} {1} {2}", uiInstructionAddress, bp, strCodeBytes);
			}
			return true;
		}

		/// <summary>
		/// The binary code buffer is disassembled. As some code bytes are interpreted as string bytes etc. its not guaranteed to disassemble all code bytes
		/// correctly.
		/// </summary>
        public static bool DisassembleCodeBuffer(Stream streamCodeBuffer, IBreakpointList bpTable, ICompiledPOU5 cpou, TextWriter tw)
		{
			// Writes nothing and returns false when the library is missing.
			if (!s_bDllAvailable)
				return false;

			uint uiInstructionAddress = 0;
			do{
                IBreakpoint bp = null;
                if(null != bpTable)
                    bp = bpTable.GetByCodePosition((int)uiInstructionAddress);
                bool bPause = (null != bp);
                // An address with a breakpoint is preceded by the source expression found at the
                // breakpoint's source position.
                if (cpou != null && bp != null)
                {
                    ISourcePosition sp = cpou.GetSourcePositionOfBreakpoint(bp);
                    IPreCompileContext context = null;
                    IExprement exprement = SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(sp, WhatToFind.FIND_LOCATED_EXPRESSION, ref context);
                    if (null != exprement)
                        tw.WriteLine(exprement.ToString());
                }
				string stLine;
                byte[] codebytes;
                int instructionsize = DisassembleInstruction(streamCodeBuffer, uiInstructionAddress, bPause, out stLine, out codebytes);
                tw.WriteLine(stLine);
                // After a call opcode E8, the rel32 operand is read as the length of a string
                // stored right after the call. Example: E8 0C 00 00 00 at 0x100 means 12 string
                // bytes at 0x105, and the listing resumes at 0x111. A negative rel32 is an
                // ordinary backward call and is not read as a length.
                if (null != codebytes && codebytes[0] == 0xe8 && BitConverter.ToInt32(codebytes, 1) >= 0)
                {
                    // call -> probably a stringconstant after call
                    MemoryStream ms = new MemoryStream(codebytes,1,instructionsize -1);
                    BinaryReader br = new BinaryReader(ms);
                    uint ui32 = br.ReadUInt32();
                    streamCodeBuffer.Position = uiInstructionAddress + instructionsize;
                    BinaryReader br2 = new BinaryReader(streamCodeBuffer);
                    byte [] bytes = br2.ReadBytes((int)ui32);
                    string st;
                    // A zero second byte is taken to mean UTF-16; otherwise the system ANSI code
                    // page is used. In both cases the last two bytes are left out.
                    if (2 <=bytes.Length && bytes[1] == 0)
                        st = Encoding.Unicode.GetString(bytes, 0, bytes.Length-2);
                    else
                        st = Encoding.Default.GetString(bytes, 0, Math.Max(0, bytes.Length-2));
                    tw.WriteLine("stringconstant: " + st);
                    instructionsize += (int)ui32;
                }
                // Advances at least one byte so that a zero length cannot stall the loop.
                if (instructionsize <= 0)
                    instructionsize = 1;
                uiInstructionAddress += (uint)instructionsize;
            }while(uiInstructionAddress < streamCodeBuffer.Length);
			return true;
		}
		#endregion
    }
}
