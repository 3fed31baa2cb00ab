/*
 * Holds four values fixed at construction: a line string, an infix operator string, an assignment
 * string and a negation flag. They are exposed through getters only.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	public class ILStackEntry
	{
		private string _stCurrentLine;
		private string _stLastInFixOperator;
		private string _stLastAssign;
		private bool _bNegation;

		/// <summary>
		/// Arguments are stored as given, with no checks, so null strings come back unchanged.
		/// </summary>
		public ILStackEntry(string stCurrentLine, string stLastInFixOperator, string stLastAssign, bool bNegation)
		{
			_stCurrentLine = stCurrentLine;
			_stLastInFixOperator = stLastInFixOperator;
			_stLastAssign = stLastAssign;
			_bNegation = bNegation;
		}

		public string CurrentLine
		{
			get {return _stCurrentLine;}
		}

		public string LastInFixOperator
		{
			get {return _stLastInFixOperator;}
		}

		public string LastAssign
		{
			get {return _stLastAssign;}
		}

		public bool Negation
		{
			get {return _bNegation;}
		}
	}
}
