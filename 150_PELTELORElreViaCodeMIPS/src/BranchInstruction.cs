/*
 * Represents one MIPS branch whose real machine words live in a MultipleInstructionEntry attached
 * later through SetInstructions. The constructor chosen fixes the branch kind: unconditional, a
 * test of one condition register, or a comparison of two registers under an operator. Until
 * SetInstructions is called, CodeSize reports a placeholder of 8 bytes, while WriteCode and
 * Disassemble delegate to the attached entry and so need it to be set first. Distance and
 * DistanceType are set from outside, and Distance drives both the label check in ResolveLabel and
 * the branch-target successor reported for breakpoints.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.CodeMIPS
{
    /// <summary>
    /// This code entry represents a branch in MIPS assembly.
    /// </summary>
    public class BranchInstruction : IMIPSCompiledCodeEntry
    {
		#region "Enums"
		/// <summary>
		/// Branch kind, fixed by the constructor used and exposed read-only through Type.
		/// </summary>
		public enum BranchTypeEnum : byte
		{
			Unconditional = 0,
			ConditionRegister = 1,
			Comparison = 2
		}

		/// <summary>
		/// Set from outside through DistanceType; no code shown here reads it.
		/// </summary>
		public enum DistanceTypeEnum : byte
		{
			Unknown = 0,
			Short = 1,
			Long = 2
		}
		#endregion

		#region "Members"
		/// <summary>
		/// Holds the generated words; it stays null until SetInstructions, and CodeSize falls back
		/// to 8 bytes while it is null.
		/// </summary>
		MultipleInstructionEntry m_Instruction;

        /// <summary>
        /// Used only by ConditionRegister branches; the register tested and whether the jump
        /// happens on false.
        /// </summary>
        IRegister m_RegCondition;
        bool m_bJumpIfFalse;

        /// <summary>
        /// Used only by Comparison branches: the operator, signedness, and the two registers
        /// compared.
        /// </summary>
        Operator m_opCondition;
        bool m_bSigned;
        IRegister m_Reg1;
        IRegister m_Reg2;

        DistanceTypeEnum m_DistanceType;
        /// <summary>
        /// Branch distance counted in 4-byte words; AddBreakpointSuccessors asserts it is non-zero
        /// and multiplies it by 4.
        /// </summary>
        int m_nDistance;

        BranchTypeEnum m_BranchType = BranchTypeEnum.Unconditional;
        IBreakpoint m_Breakpoint;
		#endregion

		#region "Constructors and Destructors"
		/// <summary>
		/// Unconditional branch; the condition and comparison fields keep their defaults.
		/// </summary>
		public BranchInstruction()
		{
			m_BranchType = BranchTypeEnum.Unconditional;
		}

		public BranchInstruction(Operator opCondition, bool bSigned, IRegister Reg1, IRegister Reg2)
		{
			m_BranchType = BranchTypeEnum.Comparison;
			m_opCondition = opCondition;
			m_bSigned = bSigned;
			m_Reg1 = Reg1;
			m_Reg2 = Reg2;
		}

		public BranchInstruction(IRegister RegCondition, bool bJumpIfFalse)
		{
			m_BranchType = BranchTypeEnum.ConditionRegister;
			m_RegCondition = RegCondition;
			m_bJumpIfFalse = bJumpIfFalse;
		}
		#endregion


		#region IMIPSCompiledCodeEntry Members

        public bool IsInstruction()
        {
            return true;
        }

        public void WriteCode(System.IO.BinaryWriter bw, IRiscBackEnd BackEnd)
        {
            // Emits only what the attached entry writes, so SetInstructions must have been called
            // beforehand.
            m_Instruction.WriteCode(bw, BackEnd);
        }

        public uint CodeSize
        {
            get
            {
                if (m_Instruction == null)
                {
                    return 8;
                }
                else
                {
                    return m_Instruction.CodeSize;
                }
            }
        }

        public string ErrorMessage
        {
            get { return null; }
        }
        
        /// <summary>
        /// Copies this branch's breakpoint onto the attached entry first, so that the entry can
        /// mark its first instruction with it in the listing.
        /// </summary>
        public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
        {
            m_Instruction.Breakpoint = Breakpoint;
            return m_Instruction.Disassemble(uiStartAddress, sb, BackEnd);
        }

        public void AddRelocations(PELTELOR.ElreVia.Core.LanguageModel.IRiscRelocationList rl, int nCurrentOffset)
        {
        }
        
        /// <summary>
        /// Reports where execution can continue after the branch: the fall-through for conditional
        /// kinds and the branch target for every kind.
        /// </summary>
        public virtual void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
        {
            Debug.Assert(Breakpoint != null, "No breakpoint position");
            // first, the current position is the following instruction should the branch not be taken
            if (m_BranchType != BranchTypeEnum.Unconditional)
            {
                // The fall-through address is the first byte after this entry, e.g. offset 100
                // with CodeSize 8 gives 108.
                Breakpoint.AddAssemblySuccessor(nCurrentOffset + (int)CodeSize);
            }
            
            Debug.Assert(m_nDistance != 0, "No breakpoint position");
            // Branch target: offset 100, Distance 3 and CodeSize 8 give 100 + 12 + 8 - 4 = 116.
            Breakpoint.AddAssemblySuccessor(nCurrentOffset + (m_nDistance * 4) + (int)CodeSize-4);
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

        /// <summary>
        /// Does not change any state; it only asserts that the byte distance agrees with Distance,
        /// e.g. nDistance 8 gives 8/4 + 1 = 3. It returns true in every case.
        /// </summary>
        public bool ResolveLabel(int nDistance, string stLabel, IRiscBackEnd BackEnd)
        {
            BackEnd.Assert(nDistance / 4 + 1 == m_nDistance, "Unresolved label");
            return true;
        }
        #endregion

        /// <summary>
        /// Is this a user-implemented branch?
        /// </summary>
        public bool IsBranch()
        {
            // is it a branch?
            return true;
        }

        /// <summary>
        /// Has no getter, and the value assigned is discarded.
        /// </summary>
        public bool NeedsNop
        {
            set
            {
            }
        }

        public int Distance
        {
            get
            {
                return m_nDistance;
            }
            set
            {
                m_nDistance = value;
            }
        }
        public DistanceTypeEnum DistanceType
        {
            get
            {
                return m_DistanceType;
            }
            set
            {
                m_DistanceType = value;
            }
        }
       
        public BranchTypeEnum Type
        {
            get
            {
                return m_BranchType;
            }
        }
        public bool Signed
        {
            get
            {
                return m_bSigned;
            }
        }
        public bool JumpIfFalse
        {
            get 
            {
                return m_bJumpIfFalse;
            }
        }
        public Core.LanguageModel.IRegister RegCondition
        {
            get
            {
                return m_RegCondition;
            }
        }

        public Operator Condition
        {
            get
            {
                return m_opCondition;
            }
        }

        public Core.LanguageModel.IRegister Reg1
        {
            get
            {
                return m_Reg1;
            }
        }
        public Core.LanguageModel.IRegister Reg2
        {
            get
            {
                return m_Reg2;
            }
        }



        /// <summary>
        /// Attaches the machine words; WriteCode and Disassemble depend on this call, and CodeSize
        /// switches from 8 to the entry's own size.
        /// </summary>
        public void SetInstructions(MultipleInstructionEntry mie)
        {
            m_Instruction = mie;
        }
	}
}
