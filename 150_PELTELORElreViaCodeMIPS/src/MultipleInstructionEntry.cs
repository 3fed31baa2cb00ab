/*
 * Groups several InstructionEntry objects so that they act as one code entry, for example the
 * words that back a BranchInstruction. Its size is 4 bytes per contained entry, and WriteCode
 * emits just each entry's Instruction word, so neither ever includes an entry's breakpoint NOP.
 * During disassembly, the group's breakpoint is copied onto the first contained entry.
 */
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
    /// <summary>
    /// This code entry represents multiple MIPS instructions.
    /// </summary>
    public class MultipleInstructionEntry : IMIPSCompiledCodeEntry
    {
        IBreakpoint m_Breakpoint;
        /// <summary>
        /// Holds InstructionEntry items only; WriteCode and Disassemble cast each item to that
        /// type.
        /// </summary>
        System.Collections.ArrayList m_alInstructions = new System.Collections.ArrayList();

        // This ArrayList holds objects of class InstructionEntry

        public MultipleInstructionEntry()
        {
        }

        #region IMIPSCompiledCodeEntry

        public uint CodeSize
        {
            get
            {
                // Counts words only; a contained entry's own 8-byte NOP form is not counted.
                return (uint)(m_alInstructions.Count * 4);
            }
        }

        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            foreach (InstructionEntry ie in m_alInstructions)
            {
                // Only the instruction word is written, never an entry's padding NOP, which keeps
                // the output equal to CodeSize.
                bw.Write(ie.Instruction);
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

        public void AddRelocations(PELTELOR.ElreVia.Core.LanguageModel.IRiscRelocationList rl, int nCurrentOffset)
        {
        }
        
        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
        {
            Debug.Assert(Breakpoint != null, "No breakpoint position");
            // The only successor is the first byte after the whole group, e.g. 3 words at offset
            // 40 give 52.
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
        }

        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
        {
            bool bRet = true;

            bool bFirst = true;
            for (int i = 0; i < m_alInstructions.Count; i++)
            {
                InstructionEntry ie = m_alInstructions[i] as InstructionEntry;

                if (bFirst)
                {
                    // Only the first instruction takes the group's breakpoint, so the BP marker
                    // appears once, on the group's first line.
                    ie.Breakpoint = Breakpoint;
                    bFirst = false;
                }

                bRet = (ie.Disassemble(uiStartAddress, sb, BackEnd) && bRet);
                if (i != m_alInstructions.Count - 1)
                {
                    sb.Append("\r\n");
                }
                // Advances by the entry's CodeSize, which is 8 when that entry has a breakpoint
                // and NeedsNop is true.
                uiStartAddress += ie.CodeSize;
            }

            return bRet;
        }

        public string ErrorMessage
        {
            get { return null; }
        }

        public bool IsBranch()
        {
            return false;
        }

        public bool NeedsNop
        {
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Adds an instruction to this class.
        /// </summary>
        public int Add(InstructionEntry ie)
        {
            // Returns the new item's index as given by ArrayList.Add.
            return m_alInstructions.Add(ie);
        }
    }
}
