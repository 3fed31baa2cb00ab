namespace PELTELOR.ElreVia.VisualElem.Table.Exceptions
{
	using System;

	//-----------------------------------------------------------------------
	// Class:       UnsupportedBaseTypeException
	// Description:	This exception is thrown if the base type cannot be 
	//              created since it is not supported by the visualization code
	//              generator..
	//------------------------------------------------------------------------
	internal sealed class UnsupportedBaseTypeException : ApplicationException
	{
		#region Member..
		/// <summary>
		/// Name of the base type the code generator cannot create. It is stored only here; the
		/// exception message stays the ApplicationException default.
		/// </summary>
		private string _stTypeName = null;
		#endregion
		
		#region Constructors
		//----------------------------------------------------------
		// Method:		UnsupportedBaseTypeException.Constructor
		//----------------------------------------------------------
		internal UnsupportedBaseTypeException(string stTypeName) {
			_stTypeName = stTypeName;
		}
		#endregion
		
		#region Properties
		internal string TypeName {
			get { return _stTypeName; }
		}
		#endregion
	}
}
