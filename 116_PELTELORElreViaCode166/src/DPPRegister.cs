/*
 * Describes the data page pointer registers, each tied to an area and a 16K page. The manager
 * finds the register that covers an address and emits the page switches at POU entry and the pops
 * at exit. It also emits push and pop sequences that save and restore all registers in reverse
 * order.
 */
using System;
using System.Collections;

namespace PELTELOR.ElreVia.Code166
{
	public class DPPRegister
	{
		private byte m_byRegNum = 0xFF;
		private int m_nArea = -1;
		private UInt32 m_uiPageOffset = 0xFFFFFFFF;
		bool m_bInstanceDPP = false;
		
		public DPPRegister(byte byRegNum, int nArea, UInt32 uiPageOffset, bool bInstanceDPP)
		{
			m_byRegNum = byRegNum;
			m_nArea = nArea;
			m_uiPageOffset = uiPageOffset;
			m_bInstanceDPP = bInstanceDPP;
		}

		public Byte Num
		{
			get
			{
				return m_byRegNum;
			}
		}
		
		public int Area
		{
			get
			{
				return m_nArea;
			}
			set
			{
				m_nArea = value;
			}
		}

		public UInt32 PageOffset
		{
			get
			{
				return m_uiPageOffset;
			}
			set
			{
				m_uiPageOffset = value;
			}
		}
		
		public UInt16 Page
		{
			get
			{
				// Pages are 16K, e.g. offset 0x8000 gives page 2.
				return (UInt16) (m_uiPageOffset / (16*1024));
			}
		}

		public bool IsInstanceDPP()
		{
			return m_bInstanceDPP;
		}

		/// <summary>
		/// -1 and 0xFFFFFFFF are the unset values, so both area and page must be assigned.
		/// </summary>
		public bool UseForGlobalAccess()
		{
			return (m_nArea != -1 && m_uiPageOffset != 0xFFFFFFFF);
		}

		/// <summary>
		/// The low 14 bits are the in-page offset and the top two bits are the register number,
		/// e.g. register 1 and 0x12345 give 0x6345.
		/// </summary>
		public UInt16 GetOffset(UInt32 uiAddress)
		{
			UInt16 uiOffset = (UInt16)(uiAddress & 0x3FFF);
			uiOffset |= (UInt16)(m_byRegNum << 14);
			return uiOffset;
		}
	}

	public class DPPRegisterManager
	{
		CPU166 m_cpu;
		ArrayList m_alRegs = new ArrayList();
		/// <summary>
		/// Constructor
		/// </summary>
		public DPPRegisterManager(CPU166 cpu)
		{
			m_cpu = cpu;
		}

		public void AddRegister(DPPRegister dppReg)
		{
			m_alRegs.Add(dppReg);
		}

		/// <summary>
		/// The first matching register wins. Inside an FB a matching instance register gives null
		/// without checking later registers.
		/// </summary>
		public DPPRegister FindRegister(int iArea, UInt32 uiAddress, bool bInFB)
		{
			foreach (DPPRegister reg in m_alRegs)
			{
				if (reg.Area == iArea && uiAddress >= reg.PageOffset && uiAddress < reg.PageOffset + (16*1024))
				{
					if (bInFB && reg.IsInstanceDPP()) return null;
					return reg;
				}
			}
			return null;
		}

		/// <summary>
		/// Instance registers switch when the POU is not an FB; in system POUs every register
		/// switches.
		/// </summary>
		public void CodePOUProlog(bool bFB, bool bSystem)
		{
			foreach (DPPRegister reg in m_alRegs)
			{
				if (reg.IsInstanceDPP() && !bFB)
				{
					m_cpu.CodeSwitch(reg.Num, reg.Page);
				}
				else if (bSystem)
				{
					m_cpu.CodeSwitch(reg.Num, reg.Page);
				}
			}
		}

		/// <summary>
		/// Pops the same registers the prolog switched, walking the list backward.
		/// </summary>
		public void CodePOUEpilog(bool bFB, bool bSystem)
		{
			for (int i = m_alRegs.Count-1; i >= 0; i--)
			{
				DPPRegister reg = m_alRegs[i] as DPPRegister;
				if (reg.IsInstanceDPP() && !bFB)
				{
					m_cpu.CodePop(reg.Num);
				}
				else if (bSystem)
				{
					m_cpu.CodePop(reg.Num);
				}
			}
		}

		public void Store()
		{
			foreach (DPPRegister reg in m_alRegs)
			{
				m_cpu.CodePush(reg.Num);
			}
		}

		public void Restore()
		{
			for (int i = m_alRegs.Count-1; i >= 0; i--)
			{
				DPPRegister reg = m_alRegs[i] as DPPRegister;
				m_cpu.CodePop(reg.Num);
			}
		}
	}
}
