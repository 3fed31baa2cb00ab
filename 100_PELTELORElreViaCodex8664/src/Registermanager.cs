/// File:          Registermanager.cs
/// Creation Date:             2.07.2007
///
/// Description: One Registermanager object will be created for every code frame. It manages all x64 registers for a code frame and provides the following methods:
///              
///              * Reset registers
///             * Inquire Parameter for register for parameter n
///             * Allocate register as target for a calculation
///             * Free Register
///             * Signal register for usage






using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// The main target for the management of the core (i.e. non-sse2) registers is to emit as little as possible inefficient code that pushes and pops the used registers on stack.
	/// </summary>
	public class Registermanager
	{
		/// <summary>
		/// These fields are not set inside this class.
		/// </summary>
		public Register R_RAX;    //func
		public Register R_RDX;    //2. parameter
		public Register R_RCX;    //1. parameter			
		public Register R_RDI;    //memcpy

        public Register R_FIRST_PARAM;

        public Register R_XMM_RETURNVALUE;
		#region constructor
		public Registermanager(CPUx86_64 cpu, bool bSSE2)
		{
			m_cpu = cpu;
			if (bSSE2)
			{	
				m_bSSE2 = bSSE2;
				// Without SSE2 the XMM list stays null. XMM paths here are guarded by m_bSSE2, and
				// XMMRegisters then returns null.
				m_alXMMRegisters = new List<Register>();
			}
		}
		#endregion
		#region interfaces
		/// <summary>
		/// Reset all registers. This function should be called after every expression finished processing.
		/// </summary>
		public void Reset()
		{
            // The preferred register set through NextRegister is cleared only here, not when it is
            // taken.
            m_regNext = null;
			foreach (Register reg in m_alGPRegisters)
				reg.Reset();
			if (m_bSSE2)
			{
				foreach (Register reg in m_alXMMRegisters)
					reg.Reset();
			}
		}

        /// <summary>
        /// true if all registers are not used
        /// </summary>
        public bool CheckState()
        {
            // Any count other than zero, including a negative one, makes the state not clean.
            foreach (Register reg in m_alGPRegisters)
                if (reg.Usage != 0)
                    return false;
            if (m_bSSE2)
            {
                foreach (Register reg in m_alXMMRegisters)
                    if (reg.Usage != 0)
                        return false;
            }
            return true;
        }
		/// <summary>
		/// Adds a register to the register management.
		/// </summary>
		public void AddRegister(Register Reg)
		{
			if (Reg.IsXMMReg)
			{
				m_cpu.Assert(m_bSSE2, "Invalid register usage");
				this.m_alXMMRegisters.Add(Reg);						
			}
			else
			{
				// List order decides allocation order: the first free register added is taken
				// first.
				this.m_alGPRegisters.Add(Reg);				
			}
		}
		/// <summary>
		/// A register will be allocated for a calculation. This register is marked as used.
		/// The expression translator must anticipate that use and if further registers are added
		/// save manually.
		/// </summary>
		public Register AllocateRegister(bool bSSE2Register)
		{
            // The preferred register is taken only if it is of the requested kind and free.
            // Otherwise the first free register of that kind is taken.
            if (null != m_regNext)
            {
                if ((true == bSSE2Register) && (true == m_regNext.IsXMMReg))
                {
                    foreach (Register reg in m_alXMMRegisters)
                    {
                        // XMM registers are matched by number only, since Name asserts on them.
                        if (reg.Num == m_regNext.Num)
                        {
                            if (false == reg.Used)
                            {
                                // The register is free, so Use emits no push here.
                                reg.Use();
                                return reg;
                            }
                        }
                    }
                }
                else if (!bSSE2Register && !m_regNext.IsXMMReg)
                {
                    foreach (Register reg in m_alGPRegisters)
                    {
                        // Num alone would match RAX with R8 (both 0), so the name is compared too.
                        if (reg.Num == m_regNext.Num && reg.Name == m_regNext.Name)
                        {
                            if (false == reg.Used)
                            {
                                reg.Use();
                                return reg;
                            }
                        }
                    }
                }
            }
			if (bSSE2Register)
			{	
				m_cpu.Assert(m_bSSE2, "Invalid register usage");
				foreach (Register reg in m_alXMMRegisters)
				{
					if (false == reg.Used)
					{
						reg.Allocate();
						return reg;
					}
				}
			}
			else
			{
				foreach (Register reg in m_alGPRegisters)
				{
					if (false == reg.Used)
					{
						reg.Allocate();
						return reg;
					}
				}
			}				
			// Reached only when every register of the requested kind is in use.
			m_cpu.Assert(false, "Expression too complex: Use temporary results!");							
			return m_alGPRegisters[0];	// Expression too complex										
		}

        public Register NextRegister
        {
            set { m_regNext = value; }
        }
		/// <summary>
		/// A register is released.
		/// </summary>
		public void FreeRegister(Register Reg)
		{
			if (Reg.IsXMMReg)
			{
				m_cpu.Assert(m_bSSE2, "Invalid register usage");
			}

			// Deallocate emits no pop, so the count must be exactly 1 here. A register taken twice
			// goes through Register.Free first.
			Reg.Deallocate();
			m_cpu.Assert(false == Reg.Used, "Internal error: Register not freed");			
		}

		public List<Register> GPRegisters
		{
			get { return m_alGPRegisters; }
		}

		public List<Register> XMMRegisters
		{
			get { return m_alXMMRegisters; }
		}

		public int UsedXMMRegisterCount
		{ 
			get
			{
				m_cpu.Assert(m_bSSE2, "Invalid register usage");
				int nRes = 0;
				foreach (Register reg in m_alXMMRegisters)
				{
					if (reg.Used)
						nRes++;
				}
				return nRes;
			} 
		}
		/// <summary>
		/// At the and of the function the real used registers are merged into the corresponding instance.
		/// </summary>
		public void Merge(Registermanager regman)
		{
			// Registers are matched by index, so both managers must have added them in the same
			// order. Flags are only ever set here, never cleared.
			for (int i = 0; i < regman.GPRegisters.Count; i++)
			{
				Register reg = regman.GPRegisters[i];
				if (reg.EverUsed)
					m_alGPRegisters[i].EverUsed = true;
			}
			if (m_bSSE2)
			{
				for (int i = 0; i < regman.XMMRegisters.Count; i++)
				{
					Register reg = regman.XMMRegisters[i];
					if (reg.EverUsed)
						m_alXMMRegisters[i].EverUsed = true;
				}
			}
		}

		#endregion
        #region variables
        private CPUx86_64 m_cpu;
        private bool m_bSSE2;
        private List<Register> m_alXMMRegisters;
        private Register m_regNext;
        private List<Register> m_alGPRegisters = new List<Register>();
        #endregion

		/// <summary>
		/// Gets the register where a parameter must to be passed if the parameter number is known.
		/// </summary>
		public Register GetParameterRegister(int iParameterNumber, bool bReal)
		{
			if (bReal)
			{
				m_cpu.Assert(m_bSSE2, "Invalid register usage");
				foreach (Register reg in m_alXMMRegisters)
				{ 
					// Real parameter n maps to the XMM register numbered n, if one was added.
					if(iParameterNumber == reg.Num)
						return reg;
				}
			}
			else
			{
				foreach (Register reg in m_alGPRegisters)
				{ 
					// Integer parameters 0 to 3 go to RCX, RDX, R8 and R9, as in the Windows x64
					// calling convention.
					if(0 == iParameterNumber && reg.Name == Registername.RCX)
						return reg;
					if(1 == iParameterNumber && reg.Name == Registername.RDX)
						return reg;
					if(2 == iParameterNumber && reg.Name == Registername.R8)
						return reg;
					if(3 == iParameterNumber && reg.Name == Registername.R9)
						return reg;
				}
			}
			// Null when no added register matches the parameter number, e.g. for integer parameter
			// 4 or higher.
			return null;
		}
	}
}
