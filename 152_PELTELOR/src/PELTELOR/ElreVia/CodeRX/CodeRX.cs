/*
 * Defines the entries that make up compiled code here: fixed byte-array instructions, branches
 * whose encoding depends on their distance, string constant tables and text-only entries. Every
 * entry reports its byte size, writes its bytes and disassembles itself through the shared entry
 * interface. A branch must have Distance set before its size is meaningful, and Code must run
 * before its bytes can be written. A constant table hands out each constant's byte offset as the
 * constant is added.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeRX
{
	#region Instruction

	/// <summary>
	/// Wraps a prebuilt byte array. A null array means the entry has no code: its size is 0, it
	/// writes nothing, it is not an instruction and it disassembles to nothing.
	/// </summary>
	public class Instruction : IRiscCompiledCodeEntry
	{
		public Instruction(byte[] byInstruction)
		{
			m_byInstruction = byInstruction;
		}
		#region IRiscCompiledCodeEntry Members

		public virtual uint CodeSize
		{
			get
			{
				if ( m_byInstruction == null )
					return 0;
				return (uint)m_byInstruction.Length;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			if ( m_byInstruction != null )
				bw.Write(m_byInstruction);
		}

		public bool IsInstruction()
		{
			if ( m_byInstruction == null )
				return false;
			else
				return true;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return m_breakpoint;
			}
			set
			{
				m_breakpoint = value;
			}
		}

		/// <summary>
		/// A plain instruction has no label distance to settle, so it never reports a resolved
		/// label.
		/// </summary>
		public virtual bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		/// <summary>
		/// Adds a relocation only when an area has been assigned. It points two bytes into the
		/// instruction, so an instruction at offset 0x100 records 0x102.
		/// </summary>
		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			if ( m_iArea < 0 )
				return;
			rl.AddRelocation(m_iArea, nCurrentOffset + 2);
		}

		/// <summary>
		/// The successor is the offset straight after this instruction; offset 10 with a 3-byte
		/// size gives 13.
		/// </summary>
		public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			if ( m_byInstruction == null )
				return true;
			return RxDisassembler.DisassembleInstruction(m_byInstruction, uiStartAddress, (m_breakpoint != null), sb);
		}

		public string ErrorMessage
		{
			get { return null; }
		}
		#endregion

		public int Area
		{
			get { return m_iArea; }
			set { m_iArea = value; }
		}

		public void ClearCode()
		{
			m_byInstruction = null;
		}

		public void SetCode(params byte[] by)
		{
			m_byInstruction = by;
		}

		private byte[] m_byInstruction;
		private IBreakpoint m_breakpoint;
		/// <summary>
		/// -1 means no area, and AddRelocations then adds nothing.
		/// </summary>
		private int m_iArea = -1;
	}

	#endregion

	#region BranchInstruction

	public class BranchInstruction : IRiscCompiledCodeEntry
	{
		public BranchInstruction(Operator opCondition, bool bSigned)
		{
			m_opCondition = opCondition;
			m_bSigned = bSigned;
		}

		#region IRiscCompiledCodeEntry Members

		/// <summary>
		/// Once Code has built the bytes, the size is the sum of both parts. Before that it comes
		/// from the size derived from Distance, or is 6 while no distance is set. 6 is the largest
		/// finite form, so the first layout pass does not underestimate. An out-of-range distance
		/// yields int.MaxValue.
		/// </summary>
		public virtual uint CodeSize
		{
			get
			{
				int iSize = int.MaxValue;
				if ( m_byInstruction1 != null )
				{
					iSize = m_byInstruction1.Length;
					if ( m_byInstruction2 != null )
						iSize += m_byInstruction2.Length;
				}
				else {
					if ( m_nDistance != int.MaxValue )
						return (uint)m_nCalculatedSize;
					return 6;				// this is for one iteration to estimate size
				}
				return (uint)iSize;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			// Code must have run first, because the first part is null until then.
			bw.Write(m_byInstruction1);
			if ( m_byInstruction2 != null )
				bw.Write(m_byInstruction2);
		}

		public bool IsInstruction()
		{
			return true;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return m_breakpoint;
			}
			set
			{
				m_breakpoint = value;
			}
		}

		/// <summary>
		/// Succeeds only when the given distance plus this branch's current size equals the stored
		/// Distance. With nDistance 10 and a size of 2, Distance must be 12.
		/// </summary>
		public virtual bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			if ( nDistance + CodeSize != m_nDistance )
				return false;
			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			bool bRet = RxDisassembler.DisassembleInstruction(m_byInstruction1, uiStartAddress, (m_breakpoint != null), sb);
			if ( m_byInstruction2 != null )
			{
				sb.Append("\r\n");
				// The second part is disassembled at the start address plus the length of the
				// first part.
				bRet &= RxDisassembler.DisassembleInstruction(m_byInstruction2, (uint)(uiStartAddress + m_byInstruction1.Length), (m_breakpoint != null), sb);
			}
			return bRet;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
		#endregion

		public int Distance
		{
			get
			{
				return m_nDistance;
			}
			set
			{
				m_nDistance = value;
				// Picks the size tier for the distance. For example, 100 gives 2, and 1000 gives 3
				// when the branch is unconditional and 5 when it is conditional (a 2-byte inverted
				// branch plus a 3-byte jump). 100000 gives 4 unconditional or 6 conditional (2
				// plus 4), and anything further gives int.MaxValue.
				if ( m_nDistance >= -128 && m_nDistance <= 127 )
					m_nCalculatedSize = 2;
				else if ( Math.Abs(m_nDistance) < 32760 )
				{
					// The jump and JSR operators get a single 3-byte form in this tier, with no
					// inverted branch in front.
					if ( m_opCondition == Operator.None || m_opCondition == Operator.ShortJump || m_opCondition == Operator.ShortJSR || m_opCondition == Operator.LongJump || m_opCondition == Operator.LongJSR )
						m_nCalculatedSize = 3;
					else
						m_nCalculatedSize = 5;
				}
				else if ( Math.Abs(m_nDistance) < 8388000 )
				{
					if ( m_opCondition == Operator.None )
						m_nCalculatedSize = 4;
					else
						m_nCalculatedSize = 6;
				}
				else
					m_nCalculatedSize = int.MaxValue;
			}
		}

		public void Code(CodeRX codegen)
		{
			// The tiers must match the Distance setter so the built bytes agree with the size used
			// during layout. The short form is one opcode byte, 0x2e when unconditional or 0x20
			// plus the translated condition, followed by the low byte of the displacement.
			if ( m_nDistance >= -128 && m_nDistance <= 127 )
			{
				m_byInstruction1 = new byte[2];
				if ( m_opCondition == Operator.None )
					m_byInstruction1[0] = 0x2e;
				else
					m_byInstruction1[0] = (byte)(0x20 + CodeRX.TranslateCondition(m_opCondition, m_bSigned));
				m_byInstruction1[1] = (byte)(m_nDistance);
			}
			else if ( Math.Abs(m_nDistance) < 32760 )
			{
				if ( m_opCondition == Operator.None )
					m_byInstruction1 = codegen.Make16(0x038, (ushort)m_nDistance);
				else if ( m_opCondition == Operator.ShortJump || m_opCondition == Operator.LongJump )
					m_byInstruction1 = codegen.Make16(0x03a, (ushort)m_nDistance);
				else if ( m_opCondition == Operator.ShortJSR || m_opCondition == Operator.LongJSR )
					m_byInstruction1 = codegen.Make16(0x03b, (ushort)m_nDistance);
				else
				{
					// A conditional branch that is too far for one byte becomes an
					// inverted-condition branch with displacement 5. That skips its own 2 bytes
					// and the 3-byte jump after it. The jump starts 2 bytes later, so its
					// displacement is reduced by 2: a Distance of 1000 becomes 998.
					m_byInstruction1 = new byte[2];
					m_byInstruction1[0] = (byte)(0x20 + CodeRX.TranslateCondition(codegen.NegateCondition(m_opCondition), m_bSigned));
					m_byInstruction1[1] = 0x5;
					m_byInstruction2 = codegen.Make16(0x038, (ushort)(m_nDistance - 2));
				}
			}
			else if ( Math.Abs(m_nDistance) < 8388000 )
			{
				if ( m_opCondition == Operator.None )
					m_byInstruction1 = codegen.Make24(0x004, (uint)m_nDistance);
				else
				{
					// Same pattern with displacement 6, which skips the 2-byte branch and the
					// 4-byte jump.
					m_byInstruction1 = new byte[2];
					m_byInstruction1[0] = (byte)(0x20 + CodeRX.TranslateCondition(codegen.NegateCondition(m_opCondition), m_bSigned));
					m_byInstruction1[1] = 0x6;
					m_byInstruction2 = codegen.Make24(0x004, (uint)(m_nDistance - 2));
					// This long conditional form asserts unless codegen.bVersionGreaterEqualV35360
					// is true.
					if ( !codegen.bVersionGreaterEqualV35360 )
						codegen.Assert(false, "Branch distance too long");
				}
			}
			else
				codegen.Assert(false, "Branch distance too long");
		}

		private Operator m_opCondition;
		private bool m_bSigned;
		/// <summary>
		/// int.MaxValue marks that no distance has been set yet, which CodeSize checks.
		/// </summary>
		private int m_nDistance = int.MaxValue;
		private int m_nCalculatedSize = int.MaxValue;
		private byte[] m_byInstruction1;
		private byte[] m_byInstruction2;
		private IBreakpoint m_breakpoint;
	}

	#endregion

	#region StringConstant

	/// <summary>
	/// Sizes, writes and disassembles its constants one after another in the order they were added.
	/// </summary>
	internal class StringConstantTable : IRiscCompiledCodeEntry
	{
		private List<StringConstantEntry> m_alStringConstants = new List<StringConstantEntry>();
		/// <summary>
		/// Running total of the sizes of the constants added so far; it is also the offset of the
		/// next constant.
		/// </summary>
		private int m_nCurrentOffset = 0;

		#region IRiscCompiledCodeEntry Members

		public StringConstantTable()
		{
		}

		public uint CodeSize
		{
			get
			{
				uint size = 0;
				foreach ( StringConstantEntry sce in m_alStringConstants )
					size += sce.CodeSize;
				return size;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach ( StringConstantEntry sce in m_alStringConstants )
				sce.WriteCode(bw, BackEnd);
		}

		public bool IsInstruction()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get { return null; }
			set { }
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			foreach ( StringConstantEntry sce in m_alStringConstants )
			{
				sce.Disassemble(uiStartAddress, sb, BackEnd);
				uiStartAddress += sce.CodeSize;
			}
			return true;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
		#endregion

		/// <summary>
		/// Returns the offset the constant will have inside the table. With entries of 5 and 8
		/// bytes, the first call returns 0, the second 5 and the next 13. Equal strings are not
		/// merged.
		/// </summary>
		public int AddConstant(StringConstantEntry sce)
		{
			int nRet = m_nCurrentOffset;
			m_alStringConstants.Add(sce);
			m_nCurrentOffset += (int)sce.CodeSize;
			return nRet;
		}
	}

	internal class StringConstantEntry : IRiscCompiledCodeEntry
	{
		private byte[] m_byConstant;
		private string m_st;

		public StringConstantEntry(string st, byte[] bytes)
		{
			m_st = st;
			m_byConstant = bytes;
		}

		#region IRiscCompiledCodeEntry Members

		public uint CodeSize
		{
			get { return (uint)m_byConstant.Length; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			bw.Write(m_byConstant);
		}

		public bool IsInstruction()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get { return null; }
			set { }
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			// Writes a header line, then a hex dump of four bytes per line, each line prefixed
			// with its address. With 6 bytes, the first line is at the start address and the
			// second, holding 2 bytes, is at start plus 4.
			sb.Append(";String constant: " + m_st + "\r\n");
			UInt32 uiAddress = uiStartAddress;
			string stHex = string.Empty;
			int nIndex = 0;
			for ( int n = 0; n < m_byConstant.Length; n++ )
			{
				stHex += string.Format("{0:X2}", m_byConstant[n]);
				++nIndex;
				if ( nIndex == 4 )
				{
					string stLine = string.Format("{0:X8}\t{1}\r\n", uiAddress, stHex);
					sb.Append(stLine);
					stHex = string.Empty;
					uiAddress += 4;
					nIndex = 0;
				}
			}
			if ( stHex.Length > 0 )
			{
				string stLine = string.Format("{0:X8}\t{1}\r\n", uiAddress, stHex);
				sb.Append(stLine);
			}
			return true;
		}

		public string ErrorMessage
		{
			get { return null; }
		}
		#endregion
	}

	/// <summary>
	/// Takes up no bytes and writes nothing. Its text appears only in disassembly, and it is
	/// reported as the error message only when its type is Error.
	/// </summary>
	internal class StringEntry : IRiscCompiledCodeEntry
	{
		private StringEntryType _type;
		private string _stText = String.Empty;

		public StringEntry(StringEntryType type, string st)
		{
			_type = type;
			_stText = st;
		}

		#region IRiscCompiledCodeEntry Members

		public uint CodeSize
		{
			get { return 0; }
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
		}

		public bool IsInstruction()
		{
			return false;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{
			return false;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			sb.Append(_stText);
			return true;
		}

		public string ErrorMessage
		{
			get
			{
				return _type == StringEntryType.Error ? _stText : null;
			}
		}
		#endregion
	}

	#endregion
}
