using System;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	/// <summary>
	/// Represents an exception that is raised when a text list is non-editable (system defined)
	/// </summary>
	internal sealed class NonEditableTextListException : Exception
    {
		/// <summary>
		/// Initializes a new instance of the NonEditableTextListException class.
		/// No inner exception.
		/// </summary>
        public NonEditableTextListException()
        {
		}
	}
}
