/*
 * Remembers one area and address pair, where -1 in both means unknown; SetCurrent records a pair
 * and Invalidate returns to unknown.
 */
namespace PELTELOR.ElreVia.CodeTIC28x
{
	internal class GlobalDataInfo
	{
		private int _nCurrentArea = -1;
		private int _nCurrentAddress = -1;
		
		public GlobalDataInfo() : base()
		{
		}
		
		public void Invalidate()
		{
			_nCurrentArea = -1;
			_nCurrentAddress = -1;
		}
		
		public void SetCurrent(int nArea, int nAddress)
		{
			_nCurrentArea = nArea;
			_nCurrentAddress = nAddress;
		}
		
		public int CurrentArea
		{
			get{return _nCurrentArea;}
		}
		
		public int CurrentAddress
		{
			get{return _nCurrentAddress;}
		}

	}
}
