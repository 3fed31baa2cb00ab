/*
 * Wraps an existing text-list row: reads and writes of ID and Default go straight to that row, and
 * State is always Existing.
 */
using System.Diagnostics;

using PELTELOR.ElreVia.TextList;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	internal sealed class DefaultTextListRowAdapter : ITextListRowAdapter
	{
		private ITextListRow _textListRow;


		internal DefaultTextListRowAdapter(ITextListRow textListRow)
		{
			Debug.Assert(null != textListRow, "DefaultTextListRowAdapter needs a valid ITextListRow instance");

			_textListRow = textListRow;
		}


		public TextListRowState State
		{
			get
			{
				return TextListRowState.Existing;
			}
		}

		public string ID
		{
			get
			{
				return _textListRow.ID;
			}
			
			set
			{
				_textListRow.ID = value;
			}
		}


		public string Default
		{
			get
			{
				return _textListRow.Default;
			}

			set
			{
				_textListRow.Default = value;
			}
		}
		
	}
}
