namespace PELTELOR.ElreVia.VisualElem.Table.Exceptions
{
	using System;

	//----------------------------------------------------------
	// Class:       ArrayBoundsException
	// Description: Exception thrown, if the array bounds are invalid in some why.
	//----------------------------------------------------------
	internal sealed class ArrayBoundsException : ApplicationException {
		/// <summary>
		/// The failure that made the bounds invalid, kept for the catcher. No message is passed to
		/// ApplicationException, so Message stays the default text and Reason carries the detail.
		/// </summary>
		private Exception _exReason = null;

		//----------------------------------------------------------
		// Method:		ArrayBoundsException.Constructor
		//----------------------------------------------------------
		internal ArrayBoundsException(Exception exReason) {
			_exReason = exReason;
		}

		//----------------------------------------------------------
		// Method:		ArrayBoundsException.Reason
		//----------------------------------------------------------
		public Exception Reason {
			get { return _exReason; }
		}
	}
}
