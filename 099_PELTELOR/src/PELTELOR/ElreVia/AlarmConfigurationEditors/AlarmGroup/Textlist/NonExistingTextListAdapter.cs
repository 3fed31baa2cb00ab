/*
 * Represents a text list that could not be found. Reads succeed and return error text or
 * NotExisting rows, while every editing call throws InvalidOperationException. Available is false,
 * so renderers can gray out or relabel their cells.
 */
using System;

using PELTELOR.ElreVia.TextList;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	internal sealed class NonExistingTextListAdapter : ITextListAdapter
	{
		private string _stTextListName;


		internal NonExistingTextListAdapter(string stTextListName)
		{
			_stTextListName = stTextListName;
		}


		/// <summary>
		/// Gives the localized not-found message with the missing list's name filled in;
		/// TechnicalName gives the bare name.
		/// </summary>
		public string Name
		{
			get
			{
				return string.Format(Strings.TextListNotFound_Error, _stTextListName);
			}
		}


		public string TechnicalName
		{
			get
			{
				return _stTextListName;
			}
		}


		public bool Available
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Every ID counts as present.
		/// </summary>
		public bool ContainsId(string stID)
		{
			return true;
		}


		public bool AddId(string stID)
		{
			throw new InvalidOperationException("NonExistingTextListAdapter.AddId cannot be called");
		}


		public bool RemoveId(string stID)
		{
			throw new InvalidOperationException("NonExistingTextListAdapter.RemoveId cannot be called");
		}


		public bool RenameId(string stOldID, string stNewID)
		{
			throw new InvalidOperationException("NonExistingTextListAdapter.RenameId cannot be called");
		}


		public void SetText(string stID, string stText)
		{
			throw new InvalidOperationException("NonExistingTextListAdapter.SetText cannot be called");
		}


		public ITextListRowAdapter GetText(string stID)
		{
			return new NonExistingTextListRow(stID);
		}


		/// <summary>
		/// No list object exists, so this is null.
		/// </summary>
		public ITextListObject TextListObject
		{
			get
			{
				return null;
			}
		}

	}
}
