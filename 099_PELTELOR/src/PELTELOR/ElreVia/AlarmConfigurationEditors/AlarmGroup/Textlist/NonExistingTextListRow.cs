/*
 * Row adapter for an ID missing from the text list. Its state is NotExisting, and both setters
 * throw InvalidOperationException.
 */
using System;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	internal sealed class NonExistingTextListRow : ITextListRowAdapter
	{
		private string _stID;


		internal NonExistingTextListRow(string stID)
		{
			_stID = stID;
		}


		public TextListRowState State
		{
			get
			{
				return TextListRowState.NotExisting;
			}
		}
		
		public string ID
		{
			get
			{
				return _stID;
			}
			
			set
			{
				throw new InvalidOperationException("NonExistingTextListRow.ID does not have write access");
			}
		}


		/// <summary>
		/// Reads return the localized not-found message with the ID filled in, so the cell shows an
		/// error text instead of being empty.
		/// </summary>
		public string Default
		{
			get
			{
				return string.Format(Strings.TextListRowIDNotFound_Error, _stID);
			}

			set
			{
				throw new InvalidOperationException("NonExistingTextListRow.Default does not have write access");
			}
		}
	
	}
}
