/// File:          Register.cs
/// Creation Date:             2.07.2007
///
/// Description:  Class that describes register for x86_64 compiled code.
///               Every beginning of an expression, parameter evaluation or function call resets every register into
///               a unused and unfixed state.

using System.IO;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Codex86_64
{
	/// <summary>
	/// Usage counts nest. Each Use beyond the first pushes the register's value, and the matching
	/// Free pops it.
	/// </summary>
	public class Register
	{
		#region interfaces
		/// <summary>
		/// Ctor for integer registers
		/// </summary>
		public Register(Registername regName, CPUx86_64 cpu)
		{

			m_regName = regName;		//Name of the register.
			m_nUsage = 0;				//No usage.
			m_bEverUsed = false;		//Since the last reset.
			m_cpu = cpu;
			// byte.MaxValue marks a general-purpose register that has no XMM number.
			m_byXMMRegisterNumber = byte.MaxValue;
		}

		/// <summary>
		/// Ctor for XMM registers
		/// </summary>
		/// <param name="byXMMRegisterNumber">0 - 7 for x32 and 0 - 15 for x64</param>
		public Register(Registername regName, byte byXMMRegisterNumber, CPUx86_64 cpu)
		{

			m_regName = regName;		//Name of the register.
			m_nUsage = 0;				//No usage.
			m_bEverUsed = false;		//Since the last reset.
			m_cpu = cpu;
			m_byXMMRegisterNumber = byXMMRegisterNumber;
		}

		public bool IsXMMReg
		{
			get { return Registername.XMM == m_regName; }
		}

		/// <summary>
		/// Reset the register for new use.
		/// </summary>
		public void Reset()
		{
			m_nUsage = 0;
			m_bEverUsed = false;
		}
		/// <summary>
		/// Returns the architecture independant register number for given register.
		/// Reading of status- and controlregisters is not supported!
		/// </summary>
		public byte Num
		{
			get
			{
				if (IsXMMReg) return m_byXMMRegisterNumber;
				// Low three bits only: R9 (9) gives 1, and NeedsREX supplies the fourth bit. XMM
				// registers return their stored number unchanged.
				return (byte)((byte)m_regName % 8);
			}
		}

		public Registername Name
		{
			get
			{
				if (IsXMMReg)
					m_cpu.Assert(false, "Invalid register usage"); // until now no XMM requests
				return m_regName;
			}	
		}

		/// <summary>
		/// Use the register for a caluclation. The description before may help you.
		/// If usage count is 1 before the call, a new assigment will be issued. This
		/// is done by pushing the prior value on the stack. The function returns true
		/// if this was necessary.
		/// </summary>
		public bool Use()
        {
			if (IsXMMReg)
			{
				//xmm regs have no stack assignments etc
				m_nUsage++;
				m_bEverUsed = true;
				return false;
			}
            
			bool bDoPop = false;
			if(m_nUsage>0)
			{
				// Saves the value held for the outer use, so the matching Free can restore it.
				m_cpu.CodePush(this);
				bDoPop = true;
			}
            
			m_nUsage++;
			m_bEverUsed = true;

			return bDoPop;
		}

		/// <summary>
		/// Signal: The current expression part does not need the value of this register any longer.
		/// The method manages the register state.
		/// </summary>
		public void Free()
		{
			if (IsXMMReg)
			{
				// XMM registers are released through Deallocate, which emits no code.
				m_cpu.Assert(false, "Invalid register usage");
				return;
			}

			// Mirrors Use. At usage 2, Free pops and the count becomes 1; at usage 1 it only drops
			// to 0.
			if(m_nUsage>1)
			{
				m_cpu.CodePop(this);
			}

			m_nUsage--;
			m_bEverUsed = true;
		}

		/// <summary>
		/// Allocate a register to serve as a assigned register.
		/// </summary>
		public void Allocate()
		{
			m_nUsage++;
			m_bEverUsed = true;
		}

		/// <summary>
		/// Aequivalent to Free but without code emit
		/// </summary>
		public void Deallocate()
		{
			// Emits no pop, so this pairs with Allocate or a single Use.
			m_nUsage--;
			m_bEverUsed = true;
		}
		/// <summary>
		/// Determines whether register is in use.
		/// </summary>
		public bool Used
		{
			get
			{
				return m_nUsage > 0;
			}
		}
		/// <summary>
		/// Usage count of the register.
		/// </summary>
		public int Usage
		{
			get
			{
				return m_nUsage;
			}
		}
		/// <summary>
		/// Has the value in the register been altered since the last reset?
		/// </summary>
		public bool EverUsed
		{
			get
			{
				return m_bEverUsed;
			}
			set
			{
				m_bEverUsed = value;
			}
		}

		/// <summary>
		/// Determines whether the register (R8 - R15) requires a rex prefix.
		/// </summary>
		public bool NeedsREX
		{
			get
			{
				// IsXMMReg is checked first because Name asserts on XMM registers.
				if (IsXMMReg) return false;
				return (byte)Name >= 0X8;
			}
		}

		/// <summary>
		/// Determines whether a byte access to the register requires a rex prefix.
		/// </summary>
		public bool NeedsREXForByteAccess
		{
			get
			{
				if (IsXMMReg) return false;
				// Without REX, byte access to numbers 4 to 7 encodes AH, CH, DH and BH. With REX
				// it selects SPL, BPL, SIL and DIL.
				bool bNeedsREX = (byte)Name >= 0X4 && (byte)Name <= 0X7;
				return bNeedsREX;
			}
		}


		/// <summary>
		/// Returns m_bEverUsed and its has not been changed if a restore function was called.
		/// </summary>
		public bool UpToDate
		{
			get
			{
				// Currently identical to EverUsed.
				return EverUsed;
			}
		}


		#endregion
		#region variables
		private int m_nUsage;
		private bool m_bEverUsed;
		private CPUx86_64 m_cpu;
		private Registername m_regName = Registername.NONE;
		private byte m_byXMMRegisterNumber = byte.MaxValue;
		#endregion
	}
}
