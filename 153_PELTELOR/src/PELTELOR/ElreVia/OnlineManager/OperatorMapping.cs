using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Static provider of operator codes
	/// </summary>
	internal static class OperatorMapping
	{
		/// <summary>
		/// Information to map pre-defined functions and operators to operator codes
		/// </summary>
		private static LDictionary<Operator, OperatorCodes> _dictOperator2OperatorCode;
		
		/// <summary>
		/// constructor (fills _dictOperator2OperatorCode)
		/// </summary>
		static OperatorMapping()
		{
			// Only these six operators have codes. The map is filled once, on first use of the
			// class, and is only read afterwards.
			_dictOperator2OperatorCode = new LDictionary<Operator, OperatorCodes>();
			_dictOperator2OperatorCode.Add(Operator.OpAddress, OperatorCodes.Address);
			_dictOperator2OperatorCode.Add(Operator.OpContents, OperatorCodes.Contents);
			_dictOperator2OperatorCode.Add(Operator.OpComponent, OperatorCodes.Component);
			_dictOperator2OperatorCode.Add(Operator.OpArrayRef, OperatorCodes.Subscript);
			_dictOperator2OperatorCode.Add(Operator.OpDeref, OperatorCodes.Dereference);
			_dictOperator2OperatorCode.Add(Operator.OpCall, OperatorCodes.Call);
		}

		/// <summary>
		/// Returns the OperatorCode for an operator in the IExpression or IVarRef sense
		/// </summary>
		/// <param name="op">operator in the IExpression sense</param>
		/// <returns>according OperatorCode</returns>
		public static OperatorCodes GetOperatorCode(Operator op)
		{
			OperatorCodes ret;
			// Any other operator yields OperatorCodes.None instead of an exception, so callers
			// must check for None.
			if (!_dictOperator2OperatorCode.TryGetValue(op, out ret))
				return OperatorCodes.None;
			return ret;
		}
	}
}
