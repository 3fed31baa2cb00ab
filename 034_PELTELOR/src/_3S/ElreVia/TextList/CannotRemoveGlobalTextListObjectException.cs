using System;


namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Exception that will be thrown if something is paased to delete the GlobalTextList.
	/// </summary>
	internal class CannotRemoveGlobalTextListObjectException : ApplicationException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CannotRemoveGlobalTextListObjectException() : base()
		{
		}

		/// <summary>
		/// Returns the errorMessage.
		/// </summary>
		public override string Message
		{
			// Ignores any base message and always returns the localized text from Strings.
			get { return Strings.CannotRemoveGlobalTextListObject; }
		}
	} // CannotRemoveGlobalTextListObject
}
