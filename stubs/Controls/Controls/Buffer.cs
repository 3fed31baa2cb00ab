// Part of the stand-in for the platform: the text buffer of the syntax editor SynEdControl. It
// holds the text (line ends stored as '\n'), its lines and tokens, the undo history, the marked
// ranges and the collapsed folds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using PELTELOR.ElreVia.Controls.Document;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class Buffer
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<int> _lineStarts = new List<int> { 0 };
        private readonly Properties _properties;
        private AbstractTokenMarker _tokenMarker;
        private List<Token> _tokens;

        internal Buffer(Properties properties)
        {
            _properties = properties;
            _folds = new FoldManager(this);
        }

        /// <summary>Before a change; a handler that sets Cancel stops it.</summary>
        internal event ContentModifyingEventHandler Modifying;
        internal event ContentInsertedEventHandler Inserted;
        internal event ContentRemovedEventHandler Removed;

        public int Length
        {
            get { return _text.Length; }
        }

        public int LineCount
        {
            get { return _lineStarts.Count; }
        }

        /// <summary>While set, the buffer takes no change.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>Changed since it was last cleared.</summary>
        public bool Dirty { get; set; }

        public AbstractTokenMarker TokenMarker
        {
            get { return _tokenMarker; }
            set
            {
                _tokenMarker = value;
                InvalidateTokens();
            }
        }

        public string Text
        {
            get { return _text.ToString(); }
        }

        public string GetText(int nOffset, int nLength)
        {
            return _text.ToString(nOffset, nLength);
        }

        public int GetLineStartOffset(int nLine)
        {
            if (nLine < 0 || nLine >= _lineStarts.Count)
                throw new ArgumentOutOfRangeException("nLine");
            return _lineStarts[nLine];
        }

        /// <summary>The offset of the end of the line (before its line end).</summary>
        public int GetLineEndOffset(int nLine)
        {
            return nLine + 1 < _lineStarts.Count ? _lineStarts[nLine + 1] - 1 : _text.Length;
        }

        public int GetLineLength(int nLine)
        {
            return GetLineEndOffset(nLine) - GetLineStartOffset(nLine);
        }

        public string GetLineText(int nLine)
        {
            return _text.ToString(GetLineStartOffset(nLine), GetLineLength(nLine));
        }

        public int FindLineByOffset(int nOffset)
        {
            int nIndex = _lineStarts.BinarySearch(Math.Max(0, Math.Min(nOffset, _text.Length)));
            return nIndex >= 0 ? nIndex : ~nIndex - 1;
        }

        /// <summary>The column of the offset within the line, tabs expanded to the tab size.</summary>
        public int GetVirtualWidth(int nLine, int nOffset)
        {
            int nStart = GetLineStartOffset(nLine);
            int nEnd = Math.Min(nStart + nOffset, GetLineEndOffset(nLine));
            int nColumn = 0;
            for (int i = nStart; i < nEnd; i++)
                nColumn = _text[i] == '\t' ? (nColumn / _properties.TabSize + 1) * _properties.TabSize : nColumn + 1;
            return nColumn;
        }

        /// <summary>Inserts text (its line ends as '\n'); nothing while read-only or when a handler cancels.</summary>
        public void Insert(int nOffset, string stText)
        {
            if (string.IsNullOrEmpty(stText))
                return;
            stText = stText.Replace("\r\n", "\n").Replace('\r', '\n');
            if (nOffset < 0 || nOffset > _text.Length)
                throw new ArgumentOutOfRangeException("nOffset");
            if (!CanModify())
                return;
            DoInsert(nOffset, stText);
            Record(new Edit { Offset = nOffset, Inserted = stText });
        }

        public void Remove(int nOffset, int nLength)
        {
            if (nLength <= 0)
                return;
            if (nOffset < 0 || nOffset + nLength > _text.Length)
                throw new ArgumentOutOfRangeException("nOffset");
            if (!CanModify())
                return;
            string stRemoved = _text.ToString(nOffset, nLength);
            DoRemove(nOffset, nLength);
            Record(new Edit { Offset = nOffset, Removed = stRemoved });
        }

        private bool CanModify()
        {
            if (ReadOnly)
                return false;
            CancelEventArgs e = new CancelEventArgs();
            if (Modifying != null)
                Modifying(this, e);
            return !e.Cancel;
        }

        private void DoInsert(int nOffset, string stText)
        {
            int nLine = FindLineByOffset(nOffset);
            int nNewLines = 0;
            _text.Insert(nOffset, stText);
            for (int i = nLine + 1; i < _lineStarts.Count; i++)
                _lineStarts[i] += stText.Length;
            for (int i = 0; i < stText.Length; i++)
            {
                if (stText[i] == '\n')
                    _lineStarts.Insert(nLine + 1 + nNewLines++, nOffset + i + 1);
            }
            foreach (MarkRange mark in _marks)
            {
                if (mark.Offset >= nOffset)
                    mark.Offset += stText.Length;
            }
            _folds.LinesChanged(nLine, nNewLines);
            Changed();
            if (Inserted != null)
                Inserted(this, new ContentChangedEventArgs(nOffset, stText.Length, stText));
        }

        private void DoRemove(int nOffset, int nLength)
        {
            int nLine = FindLineByOffset(nOffset);
            int nLastLine = FindLineByOffset(nOffset + nLength);
            string stRemoved = _text.ToString(nOffset, nLength);
            _text.Remove(nOffset, nLength);
            _lineStarts.RemoveRange(nLine + 1, nLastLine - nLine);
            for (int i = nLine + 1; i < _lineStarts.Count; i++)
                _lineStarts[i] -= nLength;
            _marks.RemoveAll(m => m.Offset >= nOffset && m.Offset + m.Length <= nOffset + nLength);
            foreach (MarkRange mark in _marks)
            {
                if (mark.Offset >= nOffset + nLength)
                    mark.Offset -= nLength;
            }
            _folds.LinesChanged(nLine, nLine - nLastLine);
            Changed();
            if (Removed != null)
                Removed(this, new ContentChangedEventArgs(nOffset, nLength, stRemoved));
        }

        private void Changed()
        {
            Dirty = true;
            InvalidateTokens();
        }

        #region Undo

        private class Edit
        {
            public int Offset;
            public string Inserted;
            public string Removed;
            /// <summary>Undone and redone with the edit before it.</summary>
            public bool Joined;
        }

        private readonly List<Edit> _undo = new List<Edit>();
        private readonly List<Edit> _redo = new List<Edit>();
        private int _nCompoundDepth;
        private bool _bCompoundStarted;

        private void Record(Edit edit)
        {
            edit.Joined = _nCompoundDepth > 0 && _bCompoundStarted;
            _bCompoundStarted = _nCompoundDepth > 0;
            _undo.Add(edit);
            _redo.Clear();
            while (_undo.Count > Math.Max(1, _properties.UndoCount) && !_undo[1].Joined)
                _undo.RemoveAt(0);
        }

        /// <summary>The edits up to EndCompoundAction are undone as one.</summary>
        public void BeginCompoundAction()
        {
            if (_nCompoundDepth++ == 0)
                _bCompoundStarted = false;
        }

        public void EndCompoundAction()
        {
            if (_nCompoundDepth > 0)
                _nCompoundDepth--;
        }

        public void ClearUndoHistory()
        {
            _undo.Clear();
            _redo.Clear();
        }

        internal bool CanUndo
        {
            get { return _undo.Count > 0 && !ReadOnly; }
        }

        internal bool CanRedo
        {
            get { return _redo.Count > 0 && !ReadOnly; }
        }

        /// <summary>Undoes the last edit (with the edits joined to it); returns the caret offset after it, or -1.</summary>
        internal int Undo()
        {
            int nCaret = -1;
            while (CanUndo && CanModify())
            {
                Edit edit = _undo[_undo.Count - 1];
                _undo.RemoveAt(_undo.Count - 1);
                if (edit.Inserted != null)
                    DoRemove(edit.Offset, edit.Inserted.Length);
                if (edit.Removed != null)
                    DoInsert(edit.Offset, edit.Removed);
                nCaret = edit.Offset + (edit.Removed == null ? 0 : edit.Removed.Length);
                _redo.Add(edit);
                if (!edit.Joined)
                    break;
            }
            return nCaret;
        }

        internal int Redo()
        {
            int nCaret = -1;
            while (CanRedo && CanModify())
            {
                Edit edit = _redo[_redo.Count - 1];
                _redo.RemoveAt(_redo.Count - 1);
                if (edit.Removed != null)
                    DoRemove(edit.Offset, edit.Removed.Length);
                if (edit.Inserted != null)
                    DoInsert(edit.Offset, edit.Inserted);
                nCaret = edit.Offset + (edit.Inserted == null ? 0 : edit.Inserted.Length);
                _undo.Add(edit);
                if (_redo.Count == 0 || !_redo[_redo.Count - 1].Joined)
                    break;
            }
            return nCaret;
        }

        #endregion

        #region Marks

        private readonly List<MarkRange> _marks = new List<MarkRange>();

        internal IList<MarkRange> Marks
        {
            get { return _marks; }
        }

        public MarkRange AddMark(int nOffset, int nLength)
        {
            if (nOffset < 0 || nLength <= 0 || nOffset + nLength > _text.Length)
                return null;
            MarkRange mark = new MarkRange(nOffset, nLength);
            _marks.Add(mark);
            return mark;
        }

        public void RemoveMark(int nOffset, int nLength)
        {
            _marks.RemoveAll(m => m.Offset == nOffset && m.Length == nLength);
        }

        #endregion

        #region Tokens

        /// <summary>The tokens are made again when they are next asked for.</summary>
        internal void InvalidateTokens()
        {
            _tokens = null;
        }

        /// <summary>The first token of the line (made by the token marker; without one, one token for the line).</summary>
        public Token GetTokens(int nLine)
        {
            if (nLine < 0 || nLine >= LineCount)
                return null;
            if (_tokens == null)
            {
                List<Token> tokens = new List<Token>(LineCount);
                int nState = 0;
                for (int i = 0; i < LineCount; i++)
                {
                    string stLine = GetLineText(i);
                    tokens.Add(_tokenMarker != null ? _tokenMarker.MarkTokens(stLine, i, ref nState) : new Chunk(Token.NULL, 0, stLine.Length));
                }
                _tokens = tokens;
            }
            return _tokens[nLine];
        }

        #endregion

        #region Folds

        private readonly FoldManager _folds;

        /// <summary>The folds, as the text offsets and lines see them.</summary>
        internal FoldManager OffsetManager
        {
            get { return _folds; }
        }

        /// <summary>The folds, as the lines shown see them.</summary>
        internal FoldManager FoldVisibilityManager
        {
            get { return _folds; }
        }

        internal Folding Folding
        {
            get { return _properties.Folding; }
        }

        #endregion
    }

    /// <summary>The folds of a buffer: a line starts a fold when the next lines that are not blank are indented
    /// further; collapsing it hides those lines.</summary>
    internal sealed class FoldManager
    {
        private readonly Buffer _buffer;
        private readonly SortedSet<int> _collapsed = new SortedSet<int>();

        internal FoldManager(Buffer buffer)
        {
            _buffer = buffer;
        }

        internal event EventHandler Changed;

        private int Indent(int nLine)
        {
            string stLine = _buffer.GetLineText(nLine);
            if (stLine.Trim().Length == 0)
                return -1;
            return _buffer.GetVirtualWidth(nLine, stLine.Length - stLine.TrimStart().Length);
        }

        /// <summary>The last line of the fold that starts at the line, or the line itself when none starts there.</summary>
        public int GetFoldEnd(int nLine)
        {
            if (_buffer.Folding == Folding.None || nLine < 0 || nLine >= _buffer.LineCount)
                return nLine;
            int nIndent = Indent(nLine);
            if (nIndent < 0)
                return nLine;
            int nEnd = nLine;
            for (int i = nLine + 1; i < _buffer.LineCount; i++)
            {
                int n = Indent(i);
                if (n < 0)
                    continue;
                if (n <= nIndent)
                    break;
                nEnd = i;
            }
            return nEnd;
        }

        public bool IsFoldStart(int nLine)
        {
            return GetFoldEnd(nLine) > nLine;
        }

        public bool IsExplicitlyCollapsed(int nLine)
        {
            return _collapsed.Contains(nLine) && IsFoldStart(nLine);
        }

        public void CollapseFold(int nLine)
        {
            if (IsFoldStart(nLine) && _collapsed.Add(nLine))
                OnChanged();
        }

        public void ExpandFold(int nLine)
        {
            if (_collapsed.Remove(nLine))
                OnChanged();
        }

        /// <summary>Expands the collapsed folds that hide the line.</summary>
        public void ExpandFoldsHiding(int nLine)
        {
            foreach (int nStart in new List<int>(_collapsed))
            {
                if (nStart < nLine && GetFoldEnd(nStart) >= nLine)
                    ExpandFold(nStart);
            }
        }

        /// <summary>Whether a collapsed fold hides the line.</summary>
        public bool IsHidden(int nLine)
        {
            foreach (int nStart in _collapsed)
            {
                if (nStart >= nLine)
                    break;
                if (IsFoldStart(nStart) && GetFoldEnd(nStart) >= nLine)
                    return true;
            }
            return false;
        }

        /// <summary>nDelta lines were inserted (or removed, when negative) after the line.</summary>
        internal void LinesChanged(int nLine, int nDelta)
        {
            if (nDelta == 0 || _collapsed.Count == 0)
                return;
            List<int> moved = new List<int>();
            foreach (int n in _collapsed)
            {
                if (n <= nLine)
                    moved.Add(n);
                else if (n + nDelta > nLine)
                    moved.Add(n + nDelta);
            }
            _collapsed.Clear();
            _collapsed.UnionWith(moved);
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
