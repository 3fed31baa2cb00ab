/*
 * Holds a string literal as raw data bytes that follow the code, together with the original text
 * used for the listing. One constructor encodes the text, appends a terminator of 1 byte
 * (Encoding.Default) or 2 bytes (any other encoding), and zero-pads to a multiple of 4. The other
 * constructor takes ready-made bytes as given. The size is the byte count; the entry takes no
 * breakpoints or relocations and resolves no labels.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
    internal class StringConstantEntry : IMIPSCompiledCodeEntry
    {
        private byte[] m_byConstant;
        private string m_st;

        public StringConstantEntry(string st,Encoding encoding)
        {
            m_st = st;
            byte[] bytes = encoding.GetBytes(st);

            int iLen = bytes.Length;
            // add \0-char?
            if (encoding == Encoding.Default)
            {
                // ANSI 
                iLen ++; 
            }
            else
            {
                // Unicode
                iLen += 2;
            }

            // padding with 0
            if (iLen % 4 != 0)
            {
                iLen += 4- (iLen % 4);
            }
            // A new array is zero-filled, so the terminator and the padding bytes are already zero
            // once the encoded bytes are copied in.
            m_byConstant = new byte[iLen];
            bytes.CopyTo(m_byConstant,0);
        }

        public StringConstantEntry(string st,byte[] bytes)
        {
            m_st = st; 
            // Stores the array as given, with no terminator or padding added; CodeSize is simply
            // its length.
            m_byConstant = bytes; 
        }

        #region IMIPSCompiledCodeEntry Members

        public uint CodeSize
        {
            get
            {
                return (uint)m_byConstant.Length;
            }
        }

        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            bw.Write(m_byConstant);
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
            sb.Append(";Begin constant:\r\n");
            sb.Append(";" + m_st + "\r\n");
            string st;
            uint uiAdd = uiStartAddress;
            string stHex = string.Empty;
            int i=0;
            // Prints 4 bytes per line with the line's address; a shorter final group is printed by
            // the check after the loop.
            for (int j = 0; j < m_byConstant.Length; j++)
            {
                stHex += string.Format("{0:X2}",m_byConstant[j]);
                i ++ ;
                if (i==4)
                {
                    st = string.Format("{0:X8}\t{1}\r\n",uiAdd,stHex);
                    sb.Append(st);
                    stHex = string.Empty;
                    uiAdd += 4;
                    i=0;
                }
            }
            if (stHex.Length>0)
            {
                st = string.Format("{0:X8}\t{1}\r\n",uiAdd,stHex);
                sb.Append(st);
            }
            sb.Append(";End constant");
            
            return true;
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
    }
}
