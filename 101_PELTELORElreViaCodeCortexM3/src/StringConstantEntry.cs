/*
 * Holds a string constant as raw bytes that are written into the compiled code and shown in
 * listings. One constructor encodes the string, leaves room for a zero terminator and pads to an
 * even length; the other takes prepared bytes unchanged. The entry is not an instruction and adds
 * no relocations or labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia.CodeCortexM3
{
    class StringConstantEntry : ICortexCompiledCodeEntry, IRiscCompiledCodeEntry
    {
        byte[] _byConstant = null;
        string _st = null;

        #region IRiscCompiledCodeEntry Member
        /// <summary>
        /// The new array is zero-filled, so the extra room holds the terminator: one byte for
        /// Encoding.Default, two for any other encoding, then one more if needed to make the size
        /// even. Example: three encoded bytes give 4 with Encoding.Default, and otherwise 5,
        /// rounded up to 6.
        /// </summary>
        public StringConstantEntry(string st, Encoding encoding)
        {
            _st = st;
            byte[] abyte = encoding.GetBytes(st);
            int nCount = abyte.Length;
            //Terminating 0        
            if (encoding == Encoding.Default)
            {
                nCount += 1;
            }
            else
            {
                nCount += 2;
            }
            if (nCount % 2 != 0)
            {
                nCount += (2 - nCount % 2);
            }
            _byConstant = new byte[nCount];
            abyte.CopyTo(_byConstant, 0);
        }

        public StringConstantEntry(string st, byte[] bytes)
        {
            _st = st;
            _byConstant = bytes;
        }

        public uint CodeSize
        {
            get { return (uint)_byConstant.Length; }
        }
        public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            bw.Write(_byConstant);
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
                // In debug builds, setting a breakpoint fails this assertion; the value is never
                // stored.
                Debug.Assert(false);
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
            Debug.Assert(Breakpoint != null, "No breakpoint position");
        }

        /// <summary>
        /// Writes a header with the string, then lines of up to four bytes in hex after their
        /// address, with addresses four apart. A final short line holds any remainder, and the
        /// closing marker has no line break.
        /// </summary>
        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
        {
            sb.Append(";Begin constant:\r\n");
            sb.Append(";" + _st + "\r\n");
            string st;
            uint uiAddr = uiStartAddress;
            string stData = string.Empty;
            int nDataWord = 0;
            for (int i = 0; i < _byConstant.Length; i++)
            {
                stData += string.Format("{0:X2}",_byConstant[i]);
                nDataWord++;
                if (nDataWord == 4)
                {
                    st = string.Format("{0:X8}\t{1}\r\n", uiAddr, stData);
                    sb.Append(st);
                    stData = string.Empty;
                    uiAddr += 4;
                    nDataWord = 0;
                }
            }
            if (stData.Length > 0)
            {
                st = string.Format("{0:X8}\t{1}\r\n", uiAddr, stData);
                sb.Append(st);
            }
            sb.Append(";End constant");
            return true;
        }

        public string ErrorMessage
        {
            get { return null; }
        }

        #endregion

        //ICompiledCode Member
        public virtual InstructionType InstrType
        {
            get
            {
                return InstructionType.STRINGCONSTANT;
            }
        }
    }
}
