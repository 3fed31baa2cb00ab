/*
 * Keeps an ID and text in memory with no link to any text list, and always reports the CreatedNew
 * state.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	internal sealed class NewCreatedTextListRowAdapter : ITextListRowAdapter
	{
		private string _stID;
		private string _stText;


		internal NewCreatedTextListRowAdapter(string stID, string stText)
		{
			_stID	= stID;
			_stText = stText;
		}


		public TextListRowState State
		{
			get
			{
				return TextListRowState.CreatedNew;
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
				_stID = value;
			}
		}


		public string Default
		{
			get
			{
				return _stText;
			}

			set
			{
				_stText = value;
			}
		}

	}
}
