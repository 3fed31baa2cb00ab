/*
 * Holds one encoded 32-bit instruction word as an entry of compiled code. It reports a fixed size
 * of 4 bytes and writes the word out. It patches a branch displacement into the word once the
 * label distance is known. It can also carry a breakpoint and one relocation area.
 */
using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Text;


namespace PELTELOR.ElreVia.CodeTriCore
{
	public class InstructionEntry : IRiscCompiledCodeEntry, ITriCoreCompiledCodeEntry 
	{

		// variables
		private uint m_uiInstruction;
		IBreakpoint m_Breakpoint;
		/// <summary>
		/// -1 means no relocation area; SetRelocation sets it once to a non-negative value, and
		/// only then does AddRelocations report this entry.
		/// </summary>
		int m_iArea = -1;

		public InstructionEntry(uint uiInstruction)
		{
			m_uiInstruction = uiInstruction;
		}
		#region interface
		public uint CodeSize
		{
			get
			{
				return 4;
			}
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			bw.Write(m_uiInstruction);
		}

		public bool IsInstruction()
		{
			return true;
		}

		public IBreakpoint Breakpoint
		{
			get
			{
				return m_Breakpoint;
			}
			set
			{
				m_Breakpoint = value;
			}
		}

		public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
		{

			TriCore TCBE = BackEnd as TriCore;

			// The distance is shifted by 4 and halved into the unit the displacement fields take;
			// for example, nDistance 8 becomes 12, then 6.
			nDistance += 4;
			nDistance /= 2;

			// The low 8 bits are the opcode; 0x1D, the value of TriCore.TRICORE_JMP, gets the
			// signed 24-bit field, and every other opcode gets the 15-bit one.
			uint OpCode = BitHelper.GetBits(m_uiInstruction, 0, 8); 
			// if it is an unconditional jump it is an ordinary jump
			if (OpCode == 0x1D)
			{
				// use disp24
				if (!TCBE.FitsInImmediate(nDistance, 24, true))
				{
					// When the distance overflows, the error is recorded against the current POU
					// and the instruction word is left unchanged.
					UserErrorMessages.SetUnconditionalResolveError(TCBE.Adapter.CurrentPOU.Name, stLabel);
					return false;
				}
				TCBE.Set_disp24(ref m_uiInstruction, nDistance);
			}
			else
			{
				// use disp
				if (!TCBE.FitsInImmediate(nDistance, 15, true))
				{
					UserErrorMessages.SetConditionalResolveError(TCBE.Adapter.CurrentPOU.Name, stLabel);
					return false;
				}
				TCBE.Set_disp15(ref m_uiInstruction, nDistance);
			}

			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
			if (m_iArea >= 0)
				rl.AddRelocation(m_iArea, nCurrentOffset);
		}

		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			System.Diagnostics.Debug.Assert(Breakpoint != null, "No breakpoint position");
			// The successor is the offset just past this 4-byte word; for example, offset 16 gives
			// 20.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
		}

		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			string st = "  ";
			if (Breakpoint != null)
				st = "BP";
			// Each line starts with the address, BP or two spaces, and the raw word in hex,
			// followed by a tab before the mnemonic text.
			sb.AppendFormat("{0:X8} {1} {2:X8}:\t",
				uiStartAddress,
				st,
				m_uiInstruction);
			// A zero result from the disassembler is returned as false.
			return (TriCoreDisassembler.DisassembleInstruction(m_uiInstruction, uiStartAddress, sb) == 0 ? false : true);
		}

		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		public uint Instruction
		{
			get
			{
				return m_uiInstruction;
			}
			set
			{
				m_uiInstruction = value;
			}
		}

		public void SetRelocation(int iArea)
		{
			System.Diagnostics.Debug.Assert(m_iArea == -1 && iArea >= 0, "Relocation area?");
			m_iArea = iArea;
		}

	
		#endregion interface		

	}
}
