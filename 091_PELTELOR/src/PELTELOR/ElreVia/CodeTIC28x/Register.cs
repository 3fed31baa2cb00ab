/*
 * Models a CPU register that can be claimed more than once: each Use beyond the first makes the
 * CPU push it, and the matching Free makes it pop, so earlier content survives. It also caches the
 * last constant loaded (value, relocation flag, area), so callers can skip a reload while
 * IsConstantValid matches.
 */
namespace PELTELOR.ElreVia.CodeTIC28x
{
	public class Register
	{
		private CPUTIC28x _cpu;
		private int _nUsage;
		private bool _bEverUsed;
		private bool _bConstantValid;
		RegisterLoc _loc = RegisterLoc.ACC;
		ConstantDescription _constant = new ConstantDescription();
		
		public Register(CPUTIC28x cpu, RegisterLoc loc)
		{
			_cpu = cpu;
			_loc = loc;
		}
		
		public void Reset()
		{
			_nUsage = 0;
			_bEverUsed = false;
			_bConstantValid = false;
		}
		
		public void Free()
		{
			if (_cpu == null)
				return;
			// Usage 2 means one push was made, so the pop comes before the count drops; at usage 1
			// no pop is needed.
			if (Usage > 1)
				_cpu.CodePop(this);
			_nUsage--;
		}
		
		public void Use()
		{
			if (_cpu == null)
				return;
			if (Usage != 0)
				_cpu.CodePush(this);
			_nUsage++;
			_bEverUsed = true;
			
		}

		public bool Used
		{
			get {return _nUsage != 0;}
		}
		
		public int Usage
		{
			get {return _nUsage;}
		}
		
		public bool EverUsed
		{
			get {return _bEverUsed;}
		}
		
		public RegisterLoc loc
		{
			get {return _loc;}
		}
		
		public bool IsConstantValid(uint uiConstant, bool bRelocate, int iArea)
		{
			if (_bConstantValid && _constant._uiConstant == uiConstant && _constant._bRelocate == bRelocate && _constant._iArea == iArea)
				return true;
			return false;
		}
		
		public void SetConstantLoaded(uint uiConstant, bool bRelocate, int iArea)
		{
			_constant._uiConstant = uiConstant;
			_constant._bRelocate = bRelocate;
			_constant._iArea = iArea;
			_bConstantValid = true;
		}
		
		public byte Number
		{
			// Only the low four bits of the location value count, so a value of 0x13 gives 3.
			get {return (byte)((byte)_loc & 0x0F);}
		}
		
		public bool IsCalleeSaved()
		{
			if (_loc == RegisterLoc.XAR1 || _loc == RegisterLoc.XAR2 || _loc == RegisterLoc.XAR3)
				return true;
			return false;
		}
		
		public void InvalidateConstant()
		{
			_bConstantValid = false;
		}
	}
}
