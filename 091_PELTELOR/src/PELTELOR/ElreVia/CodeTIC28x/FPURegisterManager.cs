/*
 * Hands out FPU registers from a list filled by AddRegister, picking the first one with zero usage
 * in insertion order. It asserts through the CPU object when every register is busy or when a
 * freed register still has usage. CheckState reports whether all registers are back to zero usage.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.CodeTIC28x
{
	public class FPURegisterManager
	{
		private List<FPURegister> _alRegs = new List<FPURegister>();
		private CPUTIC28x _cpu;
		
		/// <summary>
		/// Constructor for FPURegisterManager.
		/// </summary>
		public FPURegisterManager(CPUTIC28x cpu)
		{
			_cpu = cpu;
		}
		
		public void Reset()
		{
			foreach (FPURegister r in _alRegs)
				r.Reset();
		}
		
		public bool CheckState()
		{
			foreach (FPURegister r in _alRegs)
			{
				if (r.Usage != 0)
					return false;
			}
			return true;
		}

		public void AddRegister(FPURegister Reg)
		{
			_alRegs.Add(Reg);
		}
		
		public FPURegister AllocateRegister()
		{
			foreach (FPURegister r in _alRegs)
			{
				if (r.Usage == 0)
				{
					r.Use();
					return r;
				}
			}
			
			// When no register is free, the assertion reports it and null is returned if Assert
			// returns.
			_cpu.Assert(false, "Expression too complex: Use temporary results!");
			
			return null;
		}
		
		public void FreeRegister(FPURegister Reg)
		{
			Reg.Free();
			// Usage must reach exactly zero after one Free, so freeing a register with usage 2
			// fails this check.
			_cpu.Assert(Reg.Usage == 0, "Internal error: Register not freed");
		}
		
		public List<FPURegister> GetRegisterList()
		{
			return _alRegs;
		}
	}
}
