namespace PELTELOR.ElreVia.VisualElem.Table.Obsolete
{
	using System;
	//----------------------------------------------------------
	// Class:       ConstantEvaluatorException
	// Description:	This exception is thrown if the evaluation of
	//				an logical expression did not extract a valid
	//				constant.
	//----------------------------------------------------------
	internal sealed class ConstantEvaluatorException : ApplicationException {
		//----------------------------------------------------------
		// Method:		ConstantEvaluatorException.Constructor
		//----------------------------------------------------------
		internal ConstantEvaluatorException(string stMessage)
			: base(stMessage)
		{
		}
	}
}
