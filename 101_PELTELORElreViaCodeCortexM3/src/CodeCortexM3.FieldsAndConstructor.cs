using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Text;

namespace PELTELOR.ElreVia.CodeCortexM3 {
    /// <summary>
    /// CORTEX M3 backend
    /// </summary>
    public partial class CodeCortexM3 : IRiscBackEnd6, IRiscBackEnd5, IRiscBackEnd4, IRiscBackEnd3, IRiscBackEnd2, IRiscBackEnd, IRiscBackEndDirectCall, ICodeRelocater2, ICodeRelocater, IRiscBackEndExceptionInfo {
        /// <summary>
        /// Embeds the string in the code stream and loads its address: a linking branch jumps over
        /// the string bytes, and the LR it leaves points at the first byte after the branch.
        /// </summary>
        public void CodeLoadStringByteArray(string st, byte[] bytes, TypeClass tc, IRegister RegDest) {
            // LR is saved because the linking branch overwrites it. It is put back once RegDest
            // holds the address.
            IRegister regSaveLr = AllocateRegister(TypeClass.DWORD);
            CodeMove(R_LR, regSaveLr);
            StringConstantEntry ste = new StringConstantEntry(st, bytes);
            
            // Checked before the branch is appended, because the branch distance is exactly the
            // string's size and nothing may be placed between the two.
            this.CheckConstantTable(ste.CodeSize + 8 * 2);
            AppendInstruction(MakeBranchInstruction(Condition.AL, (int)ste.CodeSize, true));
            this.m_code.AppendEntry(ste);
            // use add instead of mov to avoid unaligned move
            CodeOperatorConst(Operator.Minus, TypeClass.DINT, R_LR, 1, ref RegDest, false);
            // Restored only after RegDest is computed, since the string address in LR would be
            // lost otherwise.
            CodeMove(regSaveLr, R_LR);
            FreeRegister(regSaveLr);
        }

        /// <summary>
        /// The size of string constants in bytes is always dividable by StringConstantAlignment.
        /// </summary>
        public int StringConstantAlignment {
            // Thumb code is halfword aligned, so keeping string sizes a multiple of 2 keeps the
            // instruction after the string on a valid boundary.
            get {
                return 2;
            }
        }

        static readonly Version s_v34120 = new Version(3, 4, 1, 20);
        static readonly Version s_v34200 = new Version(3, 4, 2, 0);
        static readonly Version s_v34570 = new Version(3, 4, 5, 70);
        static readonly Version s_v35000 = new Version(3, 5, 0, 0);
        static readonly Version s_v35100 = new Version(3, 5, 1, 0);
        static readonly Version s_v35120 = new Version(3, 5, 1, 20);
        static readonly Version s_v35200 = new Version(3, 5, 2, 0);
        static readonly Version s_v35400 = new Version(3, 5, 4, 0);

        public bool GetProperty(CodegeneratorProperties cgpProperty) {
            if (bVersionGreaterEqualV35100 && cgpProperty == CodegeneratorProperties.FuncCallInDataInit) {
                return true;
            }

            if (cgpProperty == CodegeneratorProperties.LibFuncWithSignatureArgument) {
                return true;
            }

            return false;
        }

        public IRegister GenerateExternalFunctionCall(ICallExpression call, ISignature signToCall, IExpression expCallTarget) {
            Assert(false, "Not implemented");
            return null;
        }

        /// <summary>
        /// Extends in place: the same register is source and destination.
        /// </summary>
        public void CodeExtendRegister(TypeClass tc, IRegister Reg) {
            if (Adapter.IsSigned(tc))
                this.CodeSignExtend(Reg, Reg, tc);
            else
                this.CodeZeroExtend(Reg, Reg, tc);
        }

        /// <summary>
        /// Adds the data area base to the 32-bit word at uiCodeOffset. For example, 0x00000010 with
        /// base 0x20000000 becomes 0x20000010. In Motorola byte order the word is swapped to its
        /// numeric value before the addition and swapped back afterwards. The stream position is
        /// restored on exit.
        /// </summary>
        public void DoRelocation(Stream bytestream, int uiCodeOffset, int uiDataBaseAddress) {
            long lSavePosition = bytestream.Position;
            byte[] buf = new byte[4];
            Int32Union val = Int32Union.Empty();
            bytestream.Position = uiCodeOffset;
            bytestream.Read(buf, 0, 4);
            val.SetBytes(buf);
            if (this.MotorolaByteOrder)
                BitHelper.Swap(ref val.m_uint);
            val.m_uint += (uint)uiDataBaseAddress;
            if (this.MotorolaByteOrder)
                BitHelper.Swap(ref val.m_uint);
            val.GetBytes(buf);
            bytestream.Position = uiCodeOffset;
            bytestream.Write(buf, 0, 4);
            bytestream.Position = lSavePosition;
        }

        /// <summary>
        /// Do relocation for a single relocation 
        /// </summary>
        public void DoRelocation(Stream bytestream, IRelocation reloc, int uiDataBaseAddress) {
            this.DoRelocation(bytestream, reloc.Offset, uiDataBaseAddress);
        }

        #region fields

        /// <summary>
        /// Options of cortex backend
        /// </summary>
        private Options m_Options = new Options();

        /// <summary>
        /// Information about all arrays and similar data types that are allocated in global variable area
        /// </summary>
        private GlobalDataInfo m_globaldatainfo = new GlobalDataInfo();

        /// <summary>
        /// Position of prolog push instruction (needed if parameter reg has to be pushed first)
        /// </summary>
        int m_nPrologPushInstruction = -1;

        /// <summary>
        /// Position of prolog FPU push instruction
        /// </summary>
        int m_nPrologFPUPushInstruction = -1;

        /// <summary>
        /// Alignment of the stack.
        /// </summary>
        int m_nStackAlignment = 4;

        #endregion fields

        #region constants

        /// <summary>
        /// nop command
        /// </summary>
        static readonly uint NOP = 0xF3AF8000;

        /// <summary>
        /// distance of 12 bit
        /// </summary>
        static readonly uint MAX_PCOFFSET = ((1 << 12) - 1);

        /// <summary>
        /// distance of 10 bit
        /// </summary>
        static readonly ushort MAX_PCFPUOFFSET = ((1 << 10) - 4);

        #endregion

        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public CodeCortexM3() {
            
        }

        #endregion

        /// <summary>
        /// Stores the registers to allocate in the Codegeneration.
        /// </summary>
        private List<IRegister> _regList = new List<IRegister>();
    }
}
