/*
 * Inserts a piece of text into the disassembly listing without producing any bytes, because its
 * size is 0 and WriteCode writes nothing. When it is created with StringEntryType.Error, the same
 * text is also reported through ErrorMessage. It takes no breakpoints, resolves no labels and adds
 * no relocations.
 */
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
    internal class StringEntry : IMIPSCompiledCodeEntry
    {
        private StringEntryType m_type;
        private string m_stText = string.Empty;
        
        public StringEntry(StringEntryType type, string st)
        {
            m_type = type;
            m_stText = st;
        }
        #region IMIPSCompiledCodeEntry Members

        public uint CodeSize
        {
            get
            {
                // Zero size keeps the offsets of all following entries unchanged.
                return 0;
            }
        }
        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd)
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
                // This entry cannot hold a breakpoint; the getter always returns null.
                Debug.Assert(false);
            }
        }

        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
        {
            return false;
        }

        public void AddRelocations(PELTELOR.ElreVia.Core.LanguageModel.IRiscRelocationList rl, int nCurrentOffset)
        {
        }
        
        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
        {
        }

        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
        {
            // The text is appended unchanged, with no address and no line break added.
            sb.Append(m_stText);
            return true;
        }

        public string ErrorMessage
        {
            // Non-null only for Error entries, which lets a caller detect errors through this
            // property.
            get { return (m_type == StringEntryType.Error) ? m_stText : null; }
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
    }
}
