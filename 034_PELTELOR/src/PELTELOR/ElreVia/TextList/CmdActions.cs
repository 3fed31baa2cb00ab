/*
 * Undoable edit commands for a text list editor: adding, inserting, removing and replacing rows,
 * and adding or removing a language column. Each action is built with the editor and the data it
 * needs. Undo and Redo then apply or reverse the change on the text list the editor hands out for
 * modification, which is fetched anew on every call rather than held. Positions are stored as row
 * or column indexes, so an action's Undo and Redo must run in matching order on a list that no
 * other change has shifted. The insert action also keeps the editor's Model and tree view in step
 * with the list.
 */
using System;

using PELTELOR.ElreVia.Core.Objects;
using System.Collections;

namespace PELTELOR.ElreVia.TextList
{
    /// <summary>
    /// Base for the actions here: holds the editor, supplies the list to modify, and never merges
    /// with another action.
    /// </summary>
    internal abstract class AbstractTextListAction : IUndoableAction
    {
        /// <summary>
        /// Set once by the constructor and never null.
        /// </summary>
        TextListEditor _editor;

        public abstract string Description { get; } 

        public abstract object Undo();
        public abstract object Redo();

        public AbstractTextListAction(TextListEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            this._editor = editor;
        }

        public TextListEditor Editor
        {
            get { return _editor; }
        }

        /// <summary>
        /// Calls GetObjectToModify on the editor first, then reads CurrentTextList. It throws
        /// InvalidOperationException when that is null, so callers can use the result without a
        /// null check.
        /// </summary>
        public ITextListObject GetModifiableTextList()
        {
            Editor.GetObjectToModify();

            ITextListObject tl = Editor.CurrentTextList;
            if (tl == null)
                throw new InvalidOperationException("Cannot modify this object.");

            return tl;
        }

        /// <summary>
        /// Always false, so every action stays a separate undo step.
        /// </summary>
        public bool Merge(IUndoableAction action)
        {
            return false;
        }
    }

    internal class AddTextListRowAction : AbstractTextListAction 
    {
        ITextListRow _row;
        int _nPos;

        public AddTextListRowAction(TextListEditor editor, ITextListRow row, int nPos)
            :base(editor)
        {
            if (row == null)
            {
                ITextListObject2 tl2 = (ITextListObject2)GetModifiableTextList();
                _row = tl2.GetTextListRowAt(nPos);
            }
            else
                _row = row;
            _row = row;
            _nPos = nPos;
        }

        /// <summary>
        /// Reads the row at _nPos before removing it, so the removed row can be returned.
        /// </summary>
        public override object Undo()
        {
            ITextListObject tl = GetModifiableTextList();
            _row = tl.GetTextListRowAt(_nPos);
            tl.RemoveRow(_nPos);
            return _row;
        }

        /// <summary>
        /// The new empty row is appended, so it is the last one: with 4 rows, AddEmptyRow makes 5
        /// and index 4 is returned.
        /// </summary>
        public override object Redo()
        {
            ITextListObject tl = GetModifiableTextList();
            tl.AddEmptyRow();
            return tl.GetTextListRowAt(tl.Count-1);
        }

        public override string Description
        {
            get { return String.Empty; }
        }
    }

    internal class InsertTextListRowAction : AbstractTextListAction
    {
        /// <summary>
        /// Holds -1 until the constructor stores the caller's index; no range check is made.
        /// </summary>
        private int _insertionIndex = -1;
        private string _id;
        private string _defaultText;
        /// <summary>
        /// Cleared by the first Redo, so cell editing is started only once.
        /// </summary>
        private bool _firstRedo = true;

        /// <summary>
        /// id and defaultText must not be null; a debug build asserts, and every build throws
        /// ArgumentNullException.
        /// </summary>
        internal InsertTextListRowAction(TextListEditor editor, string id, string defaultText, int index)
            : base(editor)
        {
            System.Diagnostics.Debug.Assert(id != null, "id != null");
            if (id == null)
                throw new ArgumentNullException("id");

            System.Diagnostics.Debug.Assert(defaultText != null, "defaultText != null");
            if (defaultText == null)
                throw new ArgumentNullException("defaultText");

            this._id = id;
            this._defaultText = defaultText;
            this._insertionIndex = index;
        }

        #region overrides
        public override string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Removes the row from both the text list and Editor.Model at the same index, so the two
        /// stay aligned; returns null.
        /// </summary>
        public override object Undo()
        {
            ITextListObject tl = GetModifiableTextList();
            System.Diagnostics.Debug.Assert(tl != null, "tl != null");
            tl.RemoveRow(_insertionIndex);
            Editor.Model.Remove(_insertionIndex);
            return null;
        }

        /// <summary>
        /// Builds a fresh row from the stored id and default text and inserts it into the list and
        /// into the model at the same index. It then selects only that node and focuses column 1.
        /// </summary>
        public override object Redo()
        {
            ITextListObject2 tl = GetModifiableTextList() as ITextListObject2;
            System.Diagnostics.Debug.Assert(tl != null, "tl != null");
            TextListRow newRow = new TextListRow();

            newRow.ID = this._id;
            newRow.Default = this._defaultText;

            tl.InsertRow(newRow, this._insertionIndex);

            Editor.Model.Insert(this._insertionIndex, newRow.ID, newRow.Default, newRow.LanguageTexts);
            Editor.TreeTableView.DeselectAll();
			Editor.TreeTableView.Nodes[this._insertionIndex].Selected = true;
            Editor.TreeTableView.Nodes[this._insertionIndex].Focus(1);
            // Only the first Redo opens column 1 for in-place editing; a Redo after an Undo
            // restores and selects the row without starting an edit.
            if (this._firstRedo == true)
            {
                Editor.TreeTableView.Nodes[this._insertionIndex].BeginEdit(1);
                this._firstRedo = false;
            }

            return newRow;
        }
        #endregion
    }

    internal class RemoveTextListRowAction : AbstractTextListAction
    {
        ITextListRow _row;
        int _nPos;

        public RemoveTextListRowAction(TextListEditor editor, ITextListRow row, int nPos)
            : base(editor)
        {
            if (row == null)
            {
                ITextListObject2 tl2 = (ITextListObject2)GetModifiableTextList();
                _row = tl2.GetTextListRowAt(nPos);
            }
            else
                _row = row;
            _nPos = nPos;
        }

        /// <summary>
        /// Puts back the row saved by the constructor or by the last Redo, at its old position.
        /// </summary>
        public override object Undo()
        {
            ITextListObject2 tl = (ITextListObject2)GetModifiableTextList();
            tl.InsertRow(_row, _nPos);
            return _row;
        }

        /// <summary>
        /// Re-reads the row at _nPos before removing it, so the next Undo reinserts the same row
        /// object.
        /// </summary>
        public override object Redo()
        {
            ITextListObject tl = GetModifiableTextList();
            _row = tl.GetTextListRowAt(_nPos);
            tl.RemoveRow(_nPos);
            return _row;
        }

        public override string Description
        {
            get { return String.Empty; }
        }
    }

    internal class ChangeTextListRowAction : AbstractTextListAction
    {
        ITextListRow _oldRow;
        ITextListRow _newRow;
        int _nPos;

        public ChangeTextListRowAction(TextListEditor editor, ITextListRow oldRow, ITextListRow newRow, int nPos)
            : base(editor)
        {
            if (oldRow == null)
                throw new ArgumentNullException("oldRow");
            if (newRow == null)
                throw new ArgumentNullException("newRow");

            _oldRow = oldRow;
            _newRow = newRow;
            _nPos = nPos;
        }

        /// <summary>
        /// Replaces the row at _nPos by removing it and inserting _oldRow at the same index; Redo
        /// does the same with _newRow.
        /// </summary>
        public override object Undo()
        {
            ITextListObject2 tl = (ITextListObject2)GetModifiableTextList();
            tl.RemoveRow(_nPos);
            tl.InsertRow(_oldRow, _nPos);
            return _oldRow;
        }

        public override object Redo()
        {
            ITextListObject2 tl = (ITextListObject2)GetModifiableTextList();
            tl.RemoveRow(_nPos);
            tl.InsertRow(_newRow, _nPos);
            return _newRow;
        }

        public override string Description
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// _bAdd picks the direction: undoing an add does what redoing a remove does, and the other way
    /// round.
    /// </summary>
    internal class AddRemoveLanguageAction : AbstractTextListAction
    {
        /// <summary>
        /// Texts of a removed language, one per row, indexed by row position; may be null.
        /// </summary>
        ArrayList _oldLanguageTexts;
        int _nColumn;
        bool _bAdd;
        string _stLanguageName = String.Empty;

        public AddRemoveLanguageAction(TextListEditor editor, bool bAdd, int nColumn, string stLanguageName, ArrayList oldLanguageTexts)
            : base(editor)
        {
            if (stLanguageName == null)
                throw new ArgumentNullException("stLanguageName");
            
            _oldLanguageTexts = oldLanguageTexts;
            _stLanguageName = stLanguageName; 
            _nColumn = nColumn;
            _bAdd = bAdd;
        }

        public override object Undo()
        {
            ITextListObject2 tl = (ITextListObject2)GetModifiableTextList();
            if(_bAdd == true)
                tl.RemoveLanguage(_stLanguageName);
            else
            {
                tl.InsertLanguage(_stLanguageName, _nColumn);

                // Entry i goes to row i in the reinserted column, so the list needs at least
                // tl.Count entries in the row order they were taken in.
                if (_oldLanguageTexts != null)
                {
                    for (int i = 0; i < tl.Count; i++)
                    {
                        ITextListRow row = tl.GetTextListRowAt(i);

                        row.LanguageTexts[_nColumn] = _oldLanguageTexts[i];
                    }
                }
            }
            return tl;
        }

        public override object Redo()
        {
            ITextListObject2 tl = (ITextListObject2)GetModifiableTextList();
            if(_bAdd == true)
            {
                // With 3 languages, column 2 or 3 is inserted in place (3 puts it at the end),
                // while column 5 falls back to AddLanguage, which appends.
                if (tl.Languages.Count >= _nColumn)
                {
                    tl.InsertLanguage(_stLanguageName, _nColumn);
                }
                else
                {
                    tl.AddLanguage(_stLanguageName);
                }
            }
            else
                tl.RemoveLanguage(_stLanguageName);
            return tl;
        }

        public override string Description
        {
            get { return String.Empty; }
        }

    }
}
