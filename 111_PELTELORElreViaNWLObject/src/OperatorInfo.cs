/*
 * Holds an operator's name, whether it is written infix, and its minimum and maximum input pin
 * counts. All four are set once in the constructor and exposed read-only.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	public class OperatorInfo
	{
		private string _stName;
		private bool _bInfix;
		private int _nMinInputPinCount;
		private int _nMaxInputPinCount;

		/// <summary>
		/// Values are stored as given, with no range checks between the two counts.
		/// </summary>
		public OperatorInfo(string stName, bool bInfix, int nMinInputPinCount, int nMaxInputPinCount)
		{
			_stName = stName;
			_bInfix = bInfix;
			_nMinInputPinCount = nMinInputPinCount;
			_nMaxInputPinCount = nMaxInputPinCount;
		}

		public string Name
		{
			get {return _stName;}
		}

		public bool Infix
		{
			get {return _bInfix;}
		}

		public int MinInputPinCount
		{
			get {return _nMinInputPinCount;}
		}

		public int MaxInputPinCount
		{
			get {return _nMaxInputPinCount;} 
		}
	}
}
