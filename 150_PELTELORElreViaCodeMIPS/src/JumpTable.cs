/*
 * Builds a switch jump table covering the values Start..End, one 32-bit slot per value. AddLabel
 * binds a label to one value's slot. ResolveLabel later fills every slot that carries the resolved
 * label with a distance, and WriteCode emits the slots in order. The table is data, not an
 * instruction: it carries no breakpoint and reports no successors or relocations. UseLabels hands
 * every slot's label to the compiled code so that those labels get resolved.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
    public class JumpTable : IMIPSCompiledCodeEntry, IRiscJumpTable
    {
        long m_lStart;
        long m_lEnd;
        string[] m_arLabels;
        int[] m_arOffsets;
        private TypeClass m_tc;
        private static MemoryStream ms_ms = new MemoryStream();
        private static BinaryWriter ms_bw = new BinaryWriter(ms_ms);
        
        public JumpTable(TypeClass tc, long lStart, long lEnd)
        {
            m_tc = tc;
            m_lStart = lStart;
            m_lEnd = lEnd;
            // One slot per value including both ends, e.g. Start 5 and End 8 give 4 slots.
            m_arLabels = new string[m_lEnd - m_lStart + 1];
            m_arOffsets = new int[m_lEnd - m_lStart + 1];
        }

        #region IMIPSCompiledCodeEntry Members

        public bool IsInstruction()
        {
            return false;
        }

        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            for (int i = 0; i < m_arOffsets.Length; i++)
			{
				// Each slot is written as a 4-byte int, which matches CodeSize = Length * 4.
				bw.Write(m_arOffsets[i]);
			}
        }

        public uint CodeSize
        {
            get
            {
                return (uint)(Length * 4);
            }
        }

        public string ErrorMessage
        {
            get { return null; }
        }

        public void AddRelocations(PELTELOR.ElreVia.Core.LanguageModel.IRiscRelocationList rl, int nCurrentOffset)
        {
        }
        
        public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
        {
        }
        
        public IBreakpoint Breakpoint
        {
            get
            {
                return null;
            }
            set
            {
                // A breakpoint cannot be placed in a table; the getter always returns null.
                Debug.Assert(false);
            }
        }

        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
        {
            // The value taken is the table's own size in bytes, e.g. 12 for a 3-slot table, so a
            // slot holds 12 + nDistance.
            uint uiOwnAddress = this.CodeSize;
            bool bFound = false;
            for (int i = 0; i < m_arLabels.Length; i++)
            {
                if (m_arLabels[i] == stLabel)
                {
                    // Every slot with this label is filled. Slots never matched keep 0.
                    m_arOffsets[i] = (int)(uiOwnAddress + nDistance);
                    bFound = true;
                }    
            }
            // False when no slot has this label, so the caller can tell whether the label was used
            // here.
            return bFound;
        }
        #endregion

        public void AddLabel(string stLabel, long lValue)
        {
            Debug.Assert((lValue >= m_lStart) && (lValue <= m_lEnd));
            // Slot index is the value relative to Start, e.g. value 7 with Start 5 goes to slot 2.
            int i = (int)(lValue - m_lStart);
            m_arLabels[i] = stLabel;
        }
        
        /// <summary>
        /// Start value of jump table.
        /// </summary>
        public long Start
        {
            get
            {
                return m_lStart;
            }
        }
        
        /// <summary>
        /// End value of jump table.
        /// </summary>
        public long End
        {
            get
            {
                return m_lEnd;
            }
        }

        /// <summary>
        /// Type class of jump table.
        /// </summary>
        public TypeClass TypeClass
        {
            get
            {
                return m_tc;
            }
        }
        /// <summary>
        /// Length of jump table.
        /// </summary>
        public long Length
        {
            get
            {
                return m_lEnd - m_lStart + 1;
            }
        }
        /// <summary>
        /// Disassembles this jump table.
        /// </summary>
        public bool Disassemble(uint uiStartAddress, System.Text.StringBuilder sb, PELTELOR.ElreVia.Core.LanguageModel.IRiscBackEnd BackEnd)
        {
            string stStart = string.Format(";Begin jumptable: {0} - {1}",this.Start,this.End);
            sb.Append(stStart + System.Environment.NewLine);
            uint uiAddress = uiStartAddress;
            for (int i = 0; i < this.CodeSize / 4; i++)
            {
                // Each line shows the slot's address, the stored offset, and the target computed
                // as the table's start address plus that offset.
                sb.AppendFormat("{0:X8}\t{1:X8}\t(@{2:X8})\r\n",uiAddress,m_arOffsets[i],uiStartAddress + m_arOffsets[i]);
                uiAddress += 4;
            }
            sb.Append(";End jumptable" + System.Environment.NewLine);
            return true;
        }
        /// <summary>
        /// Transfers all useful labels from this jump table.
        /// </summary>
        public void UseLabels(IRiscCompiledCode cc)
        {
            // Passes each slot's label in order, including slots never given a label, whose label
            // stays null.
            for (int i = 0; i < m_arLabels.Length; i++)
                cc.UseLabel(m_arLabels[i]);
        }
        #region IRiscCompiledCodeEntry Members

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
	}
}
