/*
 * Emits one branch as a small list of halfword instruction entries whose form depends on the
 * distance to the target and on the kind of condition. Code picks the form once the distance is
 * known: a short T-bit branch, a far branch, or a constant-pool load into R_0 followed by an
 * R_0-based jump. It also records which entry must later receive the displacement. ResolveLabel
 * then patches that entry or, for the pool form, writes the distance into the constant;
 * AdaptCodeLoadConstant re-encodes the load once the pool position is known. WriteCode,
 * Disassemble and CodeSize all walk the same list, so sizes are only exact after Code has run.
 */
using System.IO;
using System.Collections;
using System.Text;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.CodeSH
{
	public class BranchInstruction : ISHCompiledCodeEntry
	{
		/// <summary>
		/// Pool slot meant to hold the jump distance. Code drops it (count 0, field null) whenever
		/// a short or far branch reaches, so ResolveLabel patches an instruction instead.
		/// </summary>
		private ConstantTableEntry  		m_cte						= null;
		private	IRegister					m_RegCondition				= null;
		private	bool						m_bJumpIfFalse				= false;	// False: jump if condition is true (T bit set)
		private	bool						m_bJumpOnT					= false;
		private	bool						m_bShortBranch				= false;
		private ArrayList					m_alInstructions			= new ArrayList();
		/// <summary>
		/// Index in m_alInstructions of the entry whose displacement ResolveLabel fills; -1 until
		/// Code has run.
		/// </summary>
		private	int							m_iIndexToPatch				= -1;
		/// <summary>
		/// Static, so shared by every branch; read only by AddBreakpointSuccessors.
		/// </summary>
		public	static	bool				ms_bBPWithNOP				= true;
		/// <summary>
		/// While true, Code appends a NOP after a short conditional branch that carries a
		/// breakpoint.
		/// </summary>
		private	bool						m_bNeedsNop					= true;
		private IBreakpoint					m_Breakpoint    			= null;
		/// <summary>
		/// Distance given to ResolveLabel, kept so AddBreakpointSuccessors can compute the taken
		/// target.
		/// </summary>
		private int							m_nDistance					= 0;

		/// <summary>
		/// Neither a condition register nor JumpOnT is set, so Unconditional is true.
		/// </summary>
		public BranchInstruction(ConstantTableEntry cte)
		{
			m_cte = cte;
		}

		/// <summary>
		/// Code first emits an instruction on this register, then a branch on the T bit.
		/// </summary>
		public BranchInstruction(ConstantTableEntry cte, IRegister RegCond, bool bJumpIfFalse)
		{
			m_cte				= cte;
			m_RegCondition		= RegCond;
			m_bJumpIfFalse		= bJumpIfFalse;
		}

		/// <summary>
		/// Branches on the T bit as left by earlier code; no register instruction is emitted.
		/// </summary>
		public BranchInstruction(ConstantTableEntry cte, bool bJumpIfFalse)
		{
			m_cte = cte;
			m_bJumpIfFalse		= bJumpIfFalse;
			m_bJumpOnT			= true;
		}

		#region IRiscCompiledCodeEntry Members

		public bool IsInstruction()
		{
			return true;
		}

		public void WriteCode(BinaryWriter bw, IRiscBackEnd BackEnd)
		{
			foreach(IRiscCompiledCodeEntry iccd in m_alInstructions)
			{
				iccd.WriteCode(bw, BackEnd);
			}
		}

		public uint CodeSize
		{
			get
			{
				// Before Code fills the list, the size is a fixed estimate of 8 bytes
				// unconditional or 10 conditional; afterwards it is the exact sum of the entries.
				if(m_alInstructions.Count == 0)
				{
					if(Unconditional)
						return 4 + 2 + 2;	
					else
						return 4 + 2 + 2 + 2;	// + NOP for breakpoints
				}
				uint codeSize = 0;
				foreach(IRiscCompiledCodeEntry iccd in m_alInstructions)
				{
					codeSize += iccd.CodeSize;
				}

				return codeSize;
			}
		}



		public string ErrorMessage
		{
			get
			{
				return null;
			}
		}

		
		public bool Disassemble(uint uiStartAddress, StringBuilder sb, IRiscBackEnd BackEnd)
		{
			ConstantTableEntry cte		= null;
			int				   nLoadCTE = -1;
			bool			   isFirst		= true;
			for(int i = 0; i < m_alInstructions.Count; i++)
			{
				ISHCompiledCodeEntry icce = m_alInstructions[i] as ISHCompiledCodeEntry;
				// Only the first sub-entry gets the breakpoint, so it is shown once per branch.
				if(isFirst)
				{
					icce.Breakpoint	= Breakpoint;
					isFirst				= false;
				}
				// Remembers the pool entry and marks the next entry, the R_0 jump, for a target
				// annotation.
				if(icce is LoadConstantInstructionEntry)
				{
					LoadConstantInstructionEntry lcie = icce as LoadConstantInstructionEntry;
					cte		= lcie.GetConstantTableEntry();
					nLoadCTE = i+1;
				}
				if(!icce.Disassemble(uiStartAddress, sb, BackEnd))
					return false;
				// Target is the jump's own address plus the stored distance plus 4; e.g. a jump at
				// 0x100 with constant 0x20 prints (@00000124).
				if(nLoadCTE == i)
				{
					nLoadCTE = -1;
					sb.AppendFormat("  (@{0:X8})", uiStartAddress + cte.Constant + 4);
				}
				if(i != m_alInstructions.Count - 1)
					sb.Append("\r\n");
				uiStartAddress += icce.CodeSize;
			}
			return true;
		}

		public void AddRelocations(IRiscRelocationList rl, int nCurrentOffset)
		{
		}
		
		public void AddBreakpointSuccessors(int nCurrentOffset, IRiscCompiledCode rcc)
		{
			Debug.Assert(Breakpoint != null, "No breakpoint position");
			// A conditional branch can fall through, so the address just after this code is a
			// successor; a short branch without its NOP is credited 2 more bytes when
			// ms_bBPWithNOP is set.
			if(!Unconditional)
			{
				int nAddress = nCurrentOffset + (int)CodeSize;
				if(m_bShortBranch && !m_bNeedsNop && ms_bBPWithNOP)
					nAddress += 2;
				Breakpoint.AddAssemblySuccessor(nAddress);
			}
			// Distances count from the end of this entry: offset 0x40, size 6 and distance 0x10
			// give 0x56.
			Breakpoint.AddAssemblySuccessor(nCurrentOffset + m_nDistance + (int)CodeSize);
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
			SH sh = BackEnd as SH;

			m_nDistance = nDistance;
			InstructionEntry ie;
			for(int i = m_iIndexToPatch + 1; i < m_alInstructions.Count; i++)
			{
				ie = m_alInstructions[m_iIndexToPatch] as InstructionEntry;
				nDistance += (int)ie.CodeSize;
			}
			
			// Pool form: the adjusted distance goes into the constant that the R_0 load reads, and
			// no instruction bits change.
			if(m_cte != null)
			{
				m_cte.Constant = (uint)(nDistance + 2 - 4);
				return true;
			}
			ie = m_alInstructions[m_iIndexToPatch] as InstructionEntry;
			ushort us = ie.Instruction;	

			// The halved adjusted distance is ORed into the low byte; e.g. distance 100 gives nD
			// 98 and field 49.
			if(m_bShortBranch)
			{
				int nD = nDistance + 2 - 4;
				sh.Assert(nDistance >= -256 && nDistance <= 254, "Unable to resolve label");
				us |= (byte)(nD/2);
			}
			else
			{
				// The far branch is rebuilt with the halved distance; e.g. distance 2000 gives
				// field 999.
				int nD = nDistance + 2 - 4;
				sh.Assert(nDistance >= -4096 && nDistance <= 4094, "Unable to resolve label");
				us = sh.MakeInstruction(10, (uint)(nD/2));
			}
			ie.Instruction = us;

			return true;
		}


		public void SetRelocation(int iArea)
		{
			Debug.Assert(false);
		}

		#endregion

		#region ISHCompiledCodeEntry Members

		public InstructionType InstrType
		{
			get
			{
				return InstructionType.SH_BRANCHINSTRUCTION;
			}
		}


		public bool Unconditional
		{
			get
			{
				return m_RegCondition == null && !m_bJumpOnT;
			}
		}

		public bool JumpOnT
		{
			get
			{
				return m_bJumpOnT;	
			}
		}

		public void Code(int nDistance, SH sh)
		{
			ushort us = 0;

			// Far branch if in reach, else pool load plus R_0 jump; both forms end with a NOP
			// entry.
			if(Unconditional)
			{
				if(nDistance >= -4096 && nDistance <= 4094)
				{
					us = sh.MakeInstruction(10, 0);
					m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
					// The slot was reserved for this branch alone; a count of 0 lets ConstantTable
					// recycle a 16-bit slot or skip a 32-bit one.
					sh.Assert(m_cte.ReferenceCount == 1, "Constant entry used twice");
					m_cte.ReferenceCount = 0;
					m_cte		= null;
				}
				else
				{
					us = sh.MakeInstruction(13, sh.R_0.Num, 0);
					m_alInstructions.Add(new LoadConstantInstructionEntry(us, m_cte, false));

					us = sh.MakeInstruction(0, sh.R_0.Num, 2, 3);
					m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
				}
				m_alInstructions.Add(new InstructionEntry(9, false));
				return;
			}

			if(m_RegCondition != null)	// conditional branch, register found in instruction
			{
				// Emitted first so the T-bit branch after it has a condition to test.
				us = sh.MakeInstruction(4, m_RegCondition.Num, 1, 5);
				m_alInstructions.Add(new InstructionEntry(us, false));
				// Short reach: one T-bit branch whose sense follows m_bJumpIfFalse.
				if(nDistance >= -256 && nDistance <= 254)
				{
					if(!m_bJumpIfFalse)
						us = sh.MakeInstruction(8, 9, 0, 0);		// Branch if T bit is set
					else
						us = sh.MakeInstruction(8, 11, 0, 0);		// else: Branch if T bit cleared
					m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
					m_bShortBranch	= true;
					sh.Assert(m_cte.ReferenceCount == 1, "Constant entry used twice");
					m_cte.ReferenceCount = 0;
					m_cte		= null;

					if(m_Breakpoint != null && m_bNeedsNop) // not resolved yet; consider NOP
						m_alInstructions.Add(new InstructionEntry(9, false));
				}
				else
				{
					// Out of short reach, the test is inverted so that the branch skips the jump
					// code that follows; that jump then runs only when the original condition
					// holds.
					if(m_bJumpIfFalse)
						us = sh.MakeInstruction(8, 9, 0, 1);		// Branch if T bit is set
					else
						us = sh.MakeInstruction(8, 11, 0, 1);		// else: Branch if T bit cleared
					InstructionEntry ie = new InstructionEntry(us, false);
					m_alInstructions.Add(ie);
					if(nDistance >= -4096 && nDistance <= 4094)
					{
						us = sh.MakeInstruction(10, 0);
						m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
						sh.Assert(m_cte.ReferenceCount == 1, "Constant entry used twice");
						m_cte.ReferenceCount = 0;
						m_cte		= null;
					}
					else
					{
						// The skip grows by one so it also passes the pool load before the R_0
						// jump.
						ie.Instruction += 1;

						us = sh.MakeInstruction(13, sh.R_0.Num, 0);
						m_alInstructions.Add(new LoadConstantInstructionEntry(us, m_cte, false));

						us = sh.MakeInstruction(0, sh.R_0.Num, 2, 3);
						m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
					}
					
					m_alInstructions.Add(new InstructionEntry(9, false));
				}
				return;
			}
			// Same layouts as the register form, minus the leading register instruction.
			if(JumpOnT)
			{
				if(nDistance >= -256 && nDistance <= 254)
				{
					if(!m_bJumpIfFalse)
						us = sh.MakeInstruction(8, 9, 0, 0);		// Branch if T bit is set
					else
						us = sh.MakeInstruction(8, 11, 0, 0);		// else: Branch if T bit cleared
					m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
					m_bShortBranch	= true;
					m_cte.ReferenceCount = 0;
					m_cte		= null;

					if(m_Breakpoint != null && m_bNeedsNop) // not resolved yet; consider NOP
						m_alInstructions.Add(new InstructionEntry(9, false));
				}
				else
				{
					if(m_bJumpIfFalse)
						us = sh.MakeInstruction(8, 9, 0, 1);		// Branch if T bit is set
					else
						us = sh.MakeInstruction(8, 11, 0, 1);		// else: Branch if T bit cleared
					InstructionEntry ie = new InstructionEntry(us, false);
					m_alInstructions.Add(ie);
					if(nDistance >= -4096 && nDistance <= 4094)
					{
						us = sh.MakeInstruction(10, (uint)(nDistance/2));
						m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
						sh.Assert(m_cte.ReferenceCount == 1, "Constant entry used twice");
						m_cte.ReferenceCount = 0;
						m_cte		= null;
					}
					else
					{
						ie.Instruction += 1;

						us = sh.MakeInstruction(13, sh.R_0.Num, 0);
						m_alInstructions.Add(new LoadConstantInstructionEntry(us, m_cte, false));

						us = sh.MakeInstruction(0, sh.R_0.Num, 2, 3);
						m_iIndexToPatch = m_alInstructions.Add(new InstructionEntry(us, false));
					}
					
					m_alInstructions.Add(new InstructionEntry(9, false));
				}
				return;
			}

			sh.Assert(false,"Unknown jump instruction");
		}

		/// <summary>
		/// Walks backwards, summing the sizes of entries after the pool load, then re-encodes the
		/// load with uiDistance plus that sum. For example, a load, jump and NOP of 2 bytes each
		/// give uiDistance + 4; nothing happens without a load.
		/// </summary>
		public void AdaptCodeLoadConstant(uint uiDistance, SH sh)
		{
			uint uiOffset = 0;
			for(int i = m_alInstructions.Count - 1; i >= 0; i--)
			{
				IRiscCompiledCodeEntry rcce = m_alInstructions[i] as IRiscCompiledCodeEntry;
				ISHCompiledCodeEntry icce = rcce as ISHCompiledCodeEntry;
				if(icce.InstrType == InstructionType.SH_LOADCONSTANTINSTRUCTION)
				{
					LoadConstantInstructionEntry lcie = rcce as LoadConstantInstructionEntry;
					lcie.Code(uiDistance + uiOffset, sh);
					return;
				}
				uiOffset += rcce.CodeSize;
			}
			return;
		}

		public void SetConstantTableEntry(ConstantTableEntry cte)
		{
			m_cte = cte;
		}

		public ConstantTableEntry GetConstantTableEntry()
		{
			return m_cte;
		}

		public void Align(uint uiOffset)
		{
		}
		public bool IsBranch()
		{
			return true;
		}
		public bool NeedsNop
		{
			get
			{
				return m_bNeedsNop;
			}
			set
			{
				m_bNeedsNop = value;
			}
		}
		#endregion
	}
}
