/*
 * Tracks CPU registers for code generation: each holds a use count, an ever-used mark, an optional
 * partner that forms a pair, and callee-saved and parameter flags. RegisterManager hands out the
 * first free register in list order and can put instance-pointer registers at fixed list
 * positions. It checks that all use counts are back to zero.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.Code166
{
	public class Register
	{
		CPU166 m_cpu;
		int m_nUsage;
		Register m_RegPartner;
		bool m_bEverUsed;
		bool m_bCalleeSaved = true;
		bool m_bIsParameterRegister;

		byte m_byRegNum = 0xFF;
		int m_nRegIndex = -1;

		public Register(byte byRegNum, CPU166 cpu, bool bCalleeSaved)
		{
			m_byRegNum = byRegNum;
			m_cpu = cpu;
			m_nUsage = 0;
			m_bEverUsed = false;
			m_bCalleeSaved = bCalleeSaved;
		}

		public Register(byte byRegNum, CPU166 cpu, bool bCalleeSaved, bool bIsParameterRegister)
		{
			m_byRegNum = byRegNum;
			m_cpu = cpu;
			m_nUsage = 0;
			m_bEverUsed = false;
			m_bCalleeSaved = bCalleeSaved;
			m_bIsParameterRegister = bIsParameterRegister;
		}
		
		/// <summary>
		/// Also unlinks the partner, so pairs must be formed again after a reset.
		/// </summary>
		public void Reset()
		{
			m_nUsage = 0;
			m_bEverUsed = false;
			m_RegPartner = null;
		}
		
		#region Properties and Methods
		public byte Num
		{
			get
			{
				return m_byRegNum;
			}
			set
			{
				m_byRegNum = value;
			}
		}

		public int Index
		{
			set
			{
				m_nRegIndex = value;
			}
		}

		public byte NumLO
		{
			get
			{
				m_cpu.Assert(m_byRegNum < 0xF8, "Register not byte-wise accessible");
				byte byRegOffset = (byte)(m_byRegNum & 0x0F);
				// Byte halves map into 0xF0..0xFF, e.g. register 0xF3 gives low 0xF6 and high
				// 0xF7.
				return (byte)(0xF0 | (byRegOffset * 2));
			}
		}
		
		public byte NumHI
		{
			get
			{
				return (byte)(NumLO + 1);
			}
		}

		public void Free()
		{
			// Not bounded at zero; FreeRegister asserts the count reaches exactly zero.
			m_nUsage--;
		}
		
		public void Use()
		{
			m_nUsage++;
			m_bEverUsed = true;
		}

		public int Usage
		{
			get
			{
				return m_nUsage;
			}
		}
		
		public bool EverUsed
		{
			get
			{
				return m_bEverUsed;
			}
		}
		
		public Register PartnerReg
		{
			get
			{
				return m_RegPartner;
			}
			set
			{
				m_RegPartner = value;
			}
		}
		
		public bool CalleeSaved
		{
			get
			{
				return m_bCalleeSaved;
			}
		}
		
		/// <summary>
		/// Same limit the NumLO assertion enforces.
		/// </summary>
		public bool HasByteAccess()
		{
			return (m_byRegNum <= 0xF7);	//no plain adressing up to 0xF7
		}
		
		public bool IsParameterRegister()
		{
			return m_bIsParameterRegister;
		}
		#endregion
		
	}
	#region RegisterManager class

	public class RegisterManager
	{
		CPU166 m_cpu;
		ArrayList m_alRegs = new ArrayList();
		Register m_RegTemp = null;
		Register m_IP1 = null;
		Register m_IP2 = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public RegisterManager(CPU166 cpu)
		{
			m_cpu = cpu;
		}
		#region Properties amd Methods
		public ArrayList RegList
		{
			get
			{
				return m_alRegs;
			}
		}

		/// <summary>
		/// Inserting at the front, or at index 4 for TaskingVX, makes list-order allocation try
		/// these registers first. The partner goes right after, and both counts are reset. Removal
		/// must come before adding again.
		/// </summary>
		public void AddInstancePointer(Register RIP)
		{
			int nPosIndex = 0;
			if (m_cpu.compiler == Compiler.TaskingVX) nPosIndex = 4;	// if ip regs are the second pair in the list, no frame area (malloc) has been allocated
			m_cpu.Assert(m_IP1 == null && m_IP2 == null, "Invalid state of IP");
			m_IP1 = RIP;
			m_alRegs.Insert(nPosIndex, m_IP1);
			if (RIP.PartnerReg != null) 
			{
				m_IP2 = RIP.PartnerReg;
				RIP.PartnerReg.Reset();
				m_alRegs.Insert(nPosIndex+1, RIP.PartnerReg);
			}
			m_IP1.Reset();
		}

		public Register RemoveInstancePointer()
		{
			m_cpu.Assert(m_IP1 != null, "Invalid state of IP");
			int nIndex = m_alRegs.IndexOf(m_IP1);
			m_cpu.Assert(nIndex >= 0, "Invalid state of IP");
			m_alRegs.Remove(m_IP1);
			if (m_IP2 != null)
			{
				nIndex = m_alRegs.IndexOf(m_IP2);
				m_cpu.Assert(nIndex >= 0, "Invalid state of IP");
				m_alRegs.Remove(m_IP2);
			}
			Register IPToReturn = m_IP1;
			// Restores the pair link so a later AddInstancePointer reinserts both registers.
			IPToReturn.PartnerReg = m_IP2;
			m_IP1 = null;
			m_IP2 = null;
			return IPToReturn;
		}
		
		public void Reset()
		{
			foreach (Register reg in m_alRegs)
			{
				reg.Reset();
			}
		}

		/// <summary>
		/// Covers the temporary register as well as the list; a count that is not zero means some
		/// allocation was not freed.
		/// </summary>
		public bool CheckState()
		{
			if (m_RegTemp.Usage != 0) return false;
			foreach (Register reg in m_alRegs)
			{
				if (reg.Usage != 0) return false;
			}
			return true;
		}
		#endregion
		#region Adding and allocating Registers
		public Register AddRegister(byte byRegNum, CPU166 cpu, bool bCalleeSaved)
		{
			Register regToAdd = new Register(byRegNum, cpu, bCalleeSaved);
			regToAdd.Index = m_alRegs.Add(regToAdd);
			return regToAdd;
		}

		/// <summary>
		/// First fit among free byte-accessible registers, optionally skipping parameter registers;
		/// null if none is free.
		/// </summary>
		Register AllocateByteAccessibleRegister(bool bExcludeParamRegister)
		{
			foreach (Register reg in m_alRegs)
			{
				if (reg.Usage == 0 && reg.HasByteAccess())
				{
					if (bExcludeParamRegister && reg.IsParameterRegister()) continue;
					reg.Use();
					return reg;		//One-Free Policy
				}
			}
			return null;
		}

		/// <summary>
		/// Falls back to any free register when no byte-accessible one is free. If every register
		/// is in use, it asserts and returns null.
		/// </summary>
		public Register AllocateRegister(bool bByteAccessible, bool bExcludeParamRegister)
		{
			if (bByteAccessible)
			{
				Register reg = AllocateByteAccessibleRegister(bExcludeParamRegister);
				if (reg != null) return reg;
			}
			foreach (Register reg in m_alRegs)
			{
				if (reg.Usage == 0)
				{
					if (bExcludeParamRegister && reg.IsParameterRegister()) continue;
					reg.Use();
					return reg;		//One-Free Policy
				}
			}
			m_cpu.Assert(false, "Expression too complex: Use temporary results!");
			return null;
		}

		public Register AllocateRegisterPair(bool bExcludeParamRegister)
		{
			Register reg = AllocateRegister(false, bExcludeParamRegister);
			// The first register is already marked in use, so the partner is a different register.
			reg.PartnerReg = AllocateRegister(false, bExcludeParamRegister);
			return reg;
		}


		/// <summary>
		/// Expects a use count of exactly one on the register and its partner; the pair link is
		/// dropped afterwards.
		/// </summary>
		public void FreeRegister(Register Reg)
		{
			Reg.Free();
			m_cpu.Assert(Reg.Usage == 0, "Internal error: Register not freed");
			if (Reg.PartnerReg != null)
			{
				Reg.PartnerReg.Free();
				m_cpu.Assert(Reg.PartnerReg.Usage == 0, "Internal error: Register not freed");
				Reg.PartnerReg = null;
			}
		}

		/// <summary>
		/// Ignores registers already listed, and unlike the other overload sets no Index.
		/// </summary>
		public void AddRegister(Register Reg)
		{
			m_cpu.Assert(Reg != null, "Invalid register");
			if (m_alRegs.IndexOf(Reg) < 0)
			{
				m_alRegs.Add(Reg);
			}
		}

		public Register TemporaryRegister
		{
			set
			{
				m_RegTemp = value;
			}
			get
			{
				return m_RegTemp;
			}
		}
		#endregion
	}
	#endregion
}
