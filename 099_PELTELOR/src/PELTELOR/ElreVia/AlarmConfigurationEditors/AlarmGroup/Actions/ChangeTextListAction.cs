/*
 * Keeps the text list from before and after an edit of an alarm group. Undo puts back the old list
 * and Redo the new one, both through SetTextList, which writes the list to the alarm group being
 * modified and passes it to the editor listener.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions
{
	/// <summary>
	/// Sets the text list of the alarm group's messages (null: none).
	/// </summary>
	internal sealed class ChangeTextListAction : AbstractAction, IUndoableAction
	{
		private ITextListObject _oldTextList;
		private ITextListObject _newTextList;

		internal ChangeTextListAction(ITextListObject oldTextList, ITextListObject newTextList, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_oldTextList = oldTextList;
			_newTextList = newTextList;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				// A missing list shows as "(none)" on either side of the description.
				string oldTextList = _oldTextList != null ? _oldTextList.MetaObject.Name : "(none)";
				string newTextList = _newTextList != null ? _newTextList.MetaObject.Name : "(none)";
				return string.Format(PELTELOR.ElreVia.AlarmConfigurationEditors.Strings.ChangeTextListAction_Description, oldTextList, newTextList);
			}
		}

		public object Undo()
		{
			return SetTextList(_oldTextList);
		}

		public object Redo()
		{
			return SetTextList(_newTextList);
		}

		private EditorPosition SetTextList(ITextListObject textList)
		{
			_alarmGroupObjectModel.AlarmGroupObjectToModify.SetTextList(textList);
			// Only a non-null list reaches the listener, wrapped in a DefaultTextListAdapter;
			// setting null changes the alarm group alone.
			if (textList != null)
			{
				_alarmGroupObjectEditorModelListener.SetTextListName(new DefaultTextListAdapter(textList));
			}
			return EditorPosition.Textlist;
		}
		#endregion
	}
}
