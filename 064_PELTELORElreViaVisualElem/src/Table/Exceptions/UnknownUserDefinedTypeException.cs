namespace PELTELOR.ElreVia.VisualElem.Table.Exceptions
{
	using System;

	//----------------------------------------------------------
	// Class:       UnknownUserDefinedTypeException
	// Description:	This exception is thrown if the type of a symbol is
	//				not a user defined type of the application.
	//----------------------------------------------------------
	internal sealed class UnknownUserDefinedTypeException : ApplicationException
	{
		/// <summary>
		/// Name of the type that was not found among the application's user-defined types. No
		/// message is passed to the base, so catchers must read TypeName.
		/// </summary>
		private string _sTypeName = null;

		//----------------------------------------------------------
		// Method:		UnknownUserDefinedTypeException.Constructor
		//----------------------------------------------------------
		internal UnknownUserDefinedTypeException(string sTypeName) {
			_sTypeName = sTypeName;
		}

		//----------------------------------------------------------
		// Method:		UnknownUserDefinedTypeException.TypeName
		//----------------------------------------------------------
		internal string TypeName {
			get { return _sTypeName; }
		}
	}
}
