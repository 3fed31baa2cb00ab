/*
 * Wraps one 32-bit MIPS instruction word together with an optional breakpoint, an optional padding
 * NOP, and at most one relocation. When a breakpoint is set and NeedsNop is true, the entry grows
 * to 8 bytes: WriteCode appends a zero word and Disassemble lists it as a second line.
 * AddRelocations reports either a variable-area relocation or a call relocation at the entry's own
 * offset; the asserts in the setters and in AddRelocations keep the two kinds mutually exclusive.
 * AddBreakpointSuccessors and IsBranch work from the same word and the same flags.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeMIPS
{
    /// <summary>
    /// This code entry represents one MIPS instruction.
    /// </summary>
    public class InstructionEntry : IMIPSCompiledCodeEntry
    {
        //BP + NOP
        public static bool ms_bBPWithNOP = true;
        
        uint m_uiInstruction;
        IBreakpoint m_Breakpoint;
        bool m_bNeesNop = false;
        /// <summary>
        /// Relocation area index; -1 means none, and it is set only through SetVariableRelocation.
        /// </summary>
        int m_iArea = -1;
        int m_nSignatureIdReloc = -1;	//-1 for no hemb32 signature or symbol lib handle relocation 

        public InstructionEntry(uint uiInstruction)
        {
            m_uiInstruction = uiInstruction;
        }


		#region IMIPSCompiledCodeEntry Members

        public uint CodeSize
        {
            get
            {
                // The extra 4 bytes are the zero word that WriteCode appends.
                if ((m_Breakpoint != null) && (m_bNeesNop))
                {
                    return 8;
                }
                return 4;
            }
        }

        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            bw.Write(m_uiInstruction);
            if ((m_Breakpoint != null) && (m_bNeesNop))
            {
                // Writes the int 0, which is four zero bytes, and keeps the output size equal to
                // CodeSize.
                bw.Write(0);
            }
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
            return true;
        }

        /// <summary>
        /// nCurrentOffset is the entry's own offset, so the relocation points at this instruction
        /// word.
        /// </summary>
        public void AddRelocations(PELTELOR.ElreVia.Core.LanguageModel.IRiscRelocationList rl, int nCurrentOffset)
        {
            if (m_iArea >= 0)
            {
                Debug.Assert(m_nSignatureIdReloc == -1,"Relocation area?");
                rl.AddRelocation(m_iArea, nCurrentOffset);
            }
            if (m_nSignatureIdReloc >= 0)
            {
                Debug.Assert(m_iArea == -1,"Relocation signature?");
                // A call relocation needs the extended relocation list interface; the cast below
                // relies on it.
                Debug.Assert(rl is IRiscRelocationList2);
                (rl as IRiscRelocationList2).AddCallRelocation(nCurrentOffset,m_nSignatureIdReloc);
            }
        }
        
        /// <summary>
        /// With offset 16: when NeedsNop is false and ms_bBPWithNOP is true, the successor is 16 +
        /// 4 + 4 = 24; when NeedsNop is true with a breakpoint set, it is 16 + 8 = 24.
        /// </summary>
        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
        {
            Debug.Assert(Breakpoint != null, "No breakpoint position");
            int iDestination = nCurrentOffset + (int)CodeSize;
            if (!m_bNeesNop && InstructionEntry.ms_bBPWithNOP)
            {
                // add the NOP
                iDestination += 4;
            }
            Breakpoint.AddAssemblySuccessor(iDestination);
        }

        /// <summary>
        /// Writes address, a BP marker or blanks, and the raw hex word, then the decoded text;
        /// BackEnd must be a MIPS instance, because its ISA is read.
        /// </summary>
        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
        {
            string stBreakpoint1 = "  ";

            if (Breakpoint != null)
            {
                stBreakpoint1 = "BP";
            }

            sb.AppendFormat("{0:X8} {1} {2:X8}:\t", uiStartAddress, stBreakpoint1, m_uiInstruction);
            MIPS mips = BackEnd as MIPS;
            bool bRet = MIPSDisassembler.DisassembleInstruction(m_uiInstruction, uiStartAddress, sb, mips.ISA);
            
            if ((Breakpoint != null) && (m_bNeesNop))
            {
                // Lists the appended zero word on its own line, 4 bytes further on; the overall
                // result is true only if both decodes succeed.
                sb.AppendFormat("\r\n{0:X8} {1} {2:X8}:\t", uiStartAddress + 4, "  ", 0);
                bRet = bRet && MIPSDisassembler.DisassembleInstruction(0, uiStartAddress + 4, sb, mips.ISA);
            }
            return bRet;
        }

        public string ErrorMessage
        {
            get { return null; }
        }

        /// <summary>
        /// Detects the word by its fields, read at bit positions 0, 16 and 26; any word that
        /// matches neither pattern returns false.
        /// </summary>
        public bool IsBranch()
        {
            // is it a JR?
            if ((BitHelper.GetBits(m_uiInstruction, 0, 11) == 9) && (BitHelper.GetBits(m_uiInstruction, 16, 5) == 0) && (BitHelper.GetBits(m_uiInstruction, 26, 6) == 0))
            {
                return true;
            }

            // is it a JALR?
            if ((BitHelper.GetBits(m_uiInstruction, 16, 5) == 17) && (BitHelper.GetBits(m_uiInstruction, 26, 6) == 1))
            {
                return true;
            }

            return false;
        }

        public bool NeedsNop
        {
            get
            {
                return m_bNeesNop;
            }
            set
            {
                m_bNeesNop = value;
            }
        }
		#endregion
        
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
        
        /// <summary>
        /// May be called only once, with a non-negative area, and only while no area is set yet.
        /// </summary>
        public void SetVariableRelocation(int iArea)
        {
            Debug.Assert(m_iArea == -1 && iArea >= 0,"Relocation area?");
            m_iArea = iArea;
        }
        
        /// <summary>
        /// Requires that no area relocation and no earlier call relocation are set, and that the id
        /// is non-negative.
        /// </summary>
        public void SetCallRelocation(int nSignatureIdReloc)
        {
            Debug.Assert(m_iArea == -1 && m_nSignatureIdReloc == -1 && nSignatureIdReloc >= 0,"Relocation signature?");
            m_nSignatureIdReloc = nSignatureIdReloc;
        }
    }
}
