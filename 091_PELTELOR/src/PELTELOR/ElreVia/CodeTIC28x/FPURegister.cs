/*
 * Tracks how many claims are currently held on one numbered FPU register and whether it has ever
 * been claimed, and derives a 16-bit address from its number.
 */
using System;

namespace PELTELOR.ElreVia.CodeTIC28x
{

	public class FPURegister
	{
		private int _nUsage;
		private bool _bEverUsed;
		UInt32 _uiRegNum = UInt32.MaxValue;
		
		public FPURegister(uint uiRegNum)
		{
			_uiRegNum = uiRegNum;
			_nUsage = 0;
			_bEverUsed = false;
		}
		
		public void Reset()
		{
			_nUsage = 0;
			_bEverUsed = false;
		}
		
		public uint Num
		{
			get {return _uiRegNum;}
		}
		
		public void Free()
		{
			_nUsage--;
		}
		
		public void Use()
		{
			_nUsage++;
			_bEverUsed = true;
			
		}
		
		public int Usage
		{
			get {return _nUsage;}
		}
		
		public bool EverUsed
		{
			get {return _bEverUsed;}
		}
		
		public UInt16 MapAddress
		{
			get
			{
				// Each register takes four units from 0xF12, so register 2 maps to 0xF1A; the cast
				// keeps only the low 16 bits.
				return (UInt16) (0xF12 + _uiRegNum * 4);
			}
		}
			
		
	}
}
