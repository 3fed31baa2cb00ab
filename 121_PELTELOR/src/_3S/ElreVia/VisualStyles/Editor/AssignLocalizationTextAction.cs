/*
 * Undoable edit of one cell: the text of one key in one language. Redo writes the new text and
 * keeps the previous text that AssignText returns. Undo writes that previous text back through the
 * same method, so both directions update the resource, the view node and the focused cell the same
 * way.
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    internal class AssignLocalizationTextAction : AbstractLocalizationControlAction
    {
        string _key;
        int _index;
        string _newText;
        string _oldText;

        internal AssignLocalizationTextAction(StyleControlLocalization control, string key, int languageIndex, string newText)
            : base(control)
        {
            _key = key;
            _index = languageIndex;
            _newText = newText;
        }

        protected override void DoRedo()
        {
            _oldText = AssignText(_newText);
        }

        protected override void DoUndo()
        {
            AssignText(_oldText);
        }

        /// <summary>
        /// For a real key, any existing text is removed and the new text is added only when it is
        /// non-empty, so assigning "" deletes the entry. An empty key stands for the editor's empty
        /// row: only the view node changes, and the previous value is read from the grid cell.
        /// </summary>
        string AssignText(string newText)
        {
            LocalizationLanguage language = GetLanguage(_index);
            string oldText;

            StyleControlLocalizationNode node = LocalizationModel.FindNodeByKey(_key);
            // if it is not an empty node, remove from language (will be (re)added below if new text is non-empty)
            if (_key != string.Empty)
            {
                oldText = language.GetText(_key);
                if (oldText != null)
                    language.RemoveByKey(_key);
                if (newText != string.Empty)
                    language.AddText(_key, newText);
            }
            else
                oldText = (string)node.GetValue(ColumnIndex);

            node.SetText(_index, newText);
            LocalizationControl.RefreshNodeByKeyAndFocus(_key, ColumnIndex);

            // Null becomes "", so undoing a first-time assignment writes "" and therefore removes
            // the entry again.
            return oldText == null ? string.Empty : oldText;
        }

        LocalizationLanguage GetLanguage(int index)
        {
            // The language index is its position in the order returned by GetAllLanguages.
            return Fun.Nth(index, Localization.GetAllLanguages());
        }

        /// <summary>
        /// The view column is the language index plus one; for example, language 0 is shown in
        /// column 1.
        /// </summary>
        int ColumnIndex { get { return _index + 1; } }
    }
}
