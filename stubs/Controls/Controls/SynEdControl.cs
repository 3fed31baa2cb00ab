// Part of the stand-in for the platform: the syntax editor control. A plain-text editor drawn by
// itself: a margin (extensions, line numbers, folds) beside a text area that shows the buffer's
// tokens in their syntax styles, with a caret, a selection, insert and overwrite mode, undo,
// folding, matching brackets and the events the editors built on it hook.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Document;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class SynEdControl : UserControl
    {
        private readonly Properties _properties = new Properties();
        private readonly Buffer _buffer;
        private readonly TextArea _textArea;
        private readonly MarginArea _marginArea;
        private readonly VScrollBar _vScroll = new VScrollBar();
        private readonly HScrollBar _hScroll = new HScrollBar();
        private readonly Graphics _measureGraphics = Graphics.FromImage(new Bitmap(1, 1));
        private Font _font;
        private float _fCharWidth;
        private int _nLineHeight;
        private int _nCaret;
        private RangeSelection _selection;
        private int _nFirstLine;
        private int _nHorizontalOffset;
        private bool _bOverwrite;
        private List<int> _screenLines;
        /// <summary>The line edited by the user since the caret came to it, or -1.</summary>
        private int _nEditedLine = -1;
        private bool _bUserEdit;

        private const int LEFT_PADDING = 2;

        public SynEdControl()
        {
            _buffer = new Buffer(_properties);
            UpdateFont();
            _textArea = new TextArea(this);
            _marginArea = new MarginArea(this);
            Controls.Add(_textArea);
            Controls.Add(_marginArea);
            Controls.Add(_vScroll);
            Controls.Add(_hScroll);
            _vScroll.Scroll += (s, e) => FirstLine = _vScroll.Value;
            _hScroll.Scroll += (s, e) => HorizontalOffset = _hScroll.Value;
            _properties.Changed += (s, e) => { UpdateFont(); UpdateLayout(); };
            _buffer.Modifying += (s, e) =>
            {
                if (ContentModifying != null)
                    ContentModifying(this, e);
            };
            _buffer.Inserted += OnBufferInserted;
            _buffer.Removed += OnBufferRemoved;
            _buffer.OffsetManager.Changed += (s, e) => LinesChanged();
            AcceptsEnter = true;
            AcceptsTab = true;
            PaintReadOnlyState = true;
            Size = new Size(300, 200);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _measureGraphics.Dispose();
                if (_font != null)
                    _font.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Events

        public event ContentInsertedEventHandler ContentInserted;
        public event ContentRemovedEventHandler ContentRemoved;
        public event ContentModifyingEventHandler ContentModifying;
        public event LineChangeCommittedEventHandler LineChangeCommitted;
        /// <summary>Other lines are shown (scrolled, resized, folded).</summary>
        public event EventHandler VisiblePartChanged;
        /// <summary>A context menu is asked for in the margin or in the text area (ContextMenuEventArgs).</summary>
        public event EventHandler MarginContextMenu;
        public event EventHandler TextAreaContextMenu;
        public event EventHandler<BeginDragDropEventArgs> TextAreaBeginDragDrop;
        public event EventHandler<QueryTextToDropEventArgs> TextAreaQueryTextToDrop;

        private void OnBufferInserted(object sender, ContentChangedEventArgs e)
        {
            int nLine = _buffer.FindLineByOffset(e.Offset);
            if (_nEditedLine > nLine)
                _nEditedLine += _buffer.FindLineByOffset(e.Offset + e.Length) - nLine;
            if (_bUserEdit && _nEditedLine < 0)
                _nEditedLine = nLine;
            if (_nCaret > e.Offset)
                _nCaret += e.Length;
            _selection = null;
            LinesChanged();
            if (ContentInserted != null)
                ContentInserted(this, e);
        }

        private void OnBufferRemoved(object sender, ContentChangedEventArgs e)
        {
            int nLine = _buffer.FindLineByOffset(e.Offset);
            int nLines = e.Text.Split('\n').Length - 1;
            if (_nEditedLine > nLine)
                _nEditedLine = Math.Max(nLine, _nEditedLine - nLines);
            if (_bUserEdit && _nEditedLine < 0)
                _nEditedLine = nLine;
            if (_nCaret > e.Offset)
                _nCaret = Math.Max(e.Offset, _nCaret - e.Length);
            _selection = null;
            LinesChanged();
            if (ContentRemoved != null)
                ContentRemoved(this, e);
        }

        /// <summary>Tells that the line the user has edited is left (the caret is on another line).</summary>
        private void CommitLine()
        {
            if (_nEditedLine < 0 || _nEditedLine >= _buffer.LineCount || CaretLine == _nEditedLine)
                return;
            int nLine = _nEditedLine;
            _nEditedLine = -1;
            if (LineChangeCommitted != null)
                LineChangeCommitted(this, new LineChangeCommittedEventArgs(nLine));
        }

        #endregion

        #region Properties

        public Properties Properties
        {
            get { return _properties; }
        }

        public Buffer Buffer
        {
            get { return _buffer; }
        }

        public TextArea TextArea
        {
            get { return _textArea; }
        }

        public MarginArea MarginArea
        {
            get { return _marginArea; }
        }

        public bool AcceptsEnter { get; set; }

        public bool AcceptsEscape { get; set; }

        public bool AcceptsTab { get; set; }

        /// <summary>Only Ctrl+Enter starts a new line (Enter is left to the form).</summary>
        public bool ControlReturnForNewline { get; set; }

        /// <summary>Whether several ranges may be selected (the stand-in keeps one).</summary>
        public bool MultiSelect { get; set; }

        /// <summary>A read-only buffer is shown on a grey background.</summary>
        public bool PaintReadOnlyState { get; set; }

        private bool _bSingleLine;
        /// <summary>One line without margin and scroll bars; Enter starts no new line.</summary>
        public bool SingleLine
        {
            get { return _bSingleLine; }
            set
            {
                _bSingleLine = value;
                UpdateLayout();
            }
        }

        /// <summary>The grey text shown while a single-line editor is empty.</summary>
        public string SingleLineCueText { get; set; }

        public bool SingleLineCueEvenIfFocused { get; set; }

        public bool Overwrite
        {
            get { return _bOverwrite; }
            set
            {
                _bOverwrite = value;
                _textArea.Invalidate();
            }
        }

        public override string Text
        {
            get { return _buffer == null ? string.Empty : _buffer.Text; }
            set
            {
                if (_buffer == null)
                    return;
                _buffer.BeginCompoundAction();
                try
                {
                    _buffer.Remove(0, _buffer.Length);
                    _buffer.Insert(0, value ?? string.Empty);
                }
                finally
                {
                    _buffer.EndCompoundAction();
                }
                _nCaret = 0;
                _selection = null;
                _nEditedLine = -1;
                _nFirstLine = 0;
                UpdateLayout();
            }
        }

        public int CaretPosition
        {
            get { return _nCaret; }
            set
            {
                _selection = null;
                MoveCaretPosition(value);
            }
        }

        /// <summary>The line of the caret.</summary>
        public int CaretLine
        {
            get { return _buffer.FindLineByOffset(_nCaret); }
        }

        /// <summary>Moves the caret (the selection stays) and scrolls it into view.</summary>
        public void MoveCaretPosition(int nOffset)
        {
            _nCaret = Math.Max(0, Math.Min(nOffset, _buffer.Length));
            _buffer.OffsetManager.ExpandFoldsHiding(CaretLine);
            ScrollToCaret();
            CommitLine();
            Invalidate(true);
        }

        public Selection[] Selection
        {
            get { return _selection == null ? new Selection[0] : new Selection[] { _selection }; }
            set { SetSelection(value != null && value.Length > 0 ? value[0] : null); }
        }

        public int SelectionCount
        {
            get { return _selection == null ? 0 : 1; }
        }

        /// <summary>Selects the range (null: nothing).</summary>
        public void SetSelection(Selection selection)
        {
            _selection = selection == null || selection.Start == selection.End ? null
                : new RangeSelection(Math.Max(0, selection.Start), Math.Min(selection.End, _buffer.Length));
            if (_selection != null)
                _selection.Buffer = _buffer;
            Invalidate(true);
        }

        /// <summary>The selected text ("" when nothing is selected); setting it replaces the selection, or inserts at the caret.</summary>
        public string SelectedText
        {
            get { return _selection == null ? string.Empty : _buffer.GetText(_selection.Start, _selection.End - _selection.Start); }
            set
            {
                if (value == null || _buffer == null)
                    return;
                UserEdit(() => ReplaceSelection(value));
            }
        }

        /// <summary>The first line shown (counting the lines not hidden in folds).</summary>
        public int FirstLine
        {
            get { return _nFirstLine; }
            set
            {
                int nFirst = Math.Max(0, Math.Min(value, ScreenLines.Count - 1));
                if (nFirst == _nFirstLine)
                    return;
                _nFirstLine = nFirst;
                UpdateScrollBars();
                Invalidate(true);
                OnVisiblePartChanged();
            }
        }

        /// <summary>The first column shown.</summary>
        public int HorizontalOffset
        {
            get { return _nHorizontalOffset; }
            set
            {
                _nHorizontalOffset = Math.Max(0, value);
                UpdateScrollBars();
                _textArea.Invalidate();
            }
        }

        /// <summary>The number of whole lines the text area shows.</summary>
        public int VisibleLineCount
        {
            get { return Math.Max(1, _textArea.Height / LineHeight); }
        }

        internal int LineHeight
        {
            get { return _nLineHeight; }
        }

        #endregion

        #region Lines and layout

        /// <summary>The lines shown, in order (a collapsed fold hides the lines after its first).</summary>
        private List<int> ScreenLines
        {
            get
            {
                if (_screenLines == null)
                {
                    List<int> lines = new List<int>(_buffer.LineCount);
                    for (int i = 0; i < _buffer.LineCount; i++)
                    {
                        lines.Add(i);
                        if (_buffer.OffsetManager.IsExplicitlyCollapsed(i))
                            i = _buffer.OffsetManager.GetFoldEnd(i);
                    }
                    _screenLines = lines;
                }
                return _screenLines;
            }
        }

        private void LinesChanged()
        {
            _screenLines = null;
            if (_nFirstLine >= ScreenLines.Count)
                _nFirstLine = Math.Max(0, ScreenLines.Count - 1);
            UpdateScrollBars();
            Invalidate(true);
            OnVisiblePartChanged();
        }

        private void OnVisiblePartChanged()
        {
            if (VisiblePartChanged != null)
                VisiblePartChanged(this, EventArgs.Empty);
        }

        /// <summary>The buffer's line shown at the screen line (counted from the top of the view).</summary>
        public int FindPhysicalLineByScreenLine(int nScreenLine)
        {
            int nIndex = _nFirstLine + nScreenLine;
            if (nScreenLine < 0 || nIndex >= ScreenLines.Count)
                throw new ArgumentOutOfRangeException("nScreenLine");
            return ScreenLines[nIndex];
        }

        private void UpdateFont()
        {
            Font font = new Font(_properties.Font ?? FontFamily.GenericMonospace.Name, Math.Max(1f, _properties.FontSize));
            // The layout counts columns, so a font that is not monospaced is replaced by the monospaced one.
            if (_measureGraphics.MeasureString("iiii", font, PointF.Empty, StringFormat.GenericTypographic).Width
                != _measureGraphics.MeasureString("MMMM", font, PointF.Empty, StringFormat.GenericTypographic).Width)
            {
                font.Dispose();
                font = new Font(FontFamily.GenericMonospace, Math.Max(1f, _properties.FontSize));
            }
            if (_font != null)
                _font.Dispose();
            _font = font;
            _fCharWidth = _measureGraphics.MeasureString("MMMMMMMMMM", _font, PointF.Empty, StringFormat.GenericTypographic).Width / 10f;
            _nLineHeight = _font.Height + 1;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            if (_textArea == null)
                return;
            int nScroll = SystemInformation.VerticalScrollBarWidth;
            int nMargin = _bSingleLine ? 0 : MarginWidth;
            int nRight = _bSingleLine ? 0 : nScroll;
            int nBottom = _bSingleLine ? 0 : SystemInformation.HorizontalScrollBarHeight;
            _vScroll.Visible = _hScroll.Visible = _marginArea.Visible = !_bSingleLine;
            _marginArea.SetBounds(0, 0, nMargin, Math.Max(0, ClientSize.Height - nBottom));
            _textArea.SetBounds(nMargin, 0, Math.Max(0, ClientSize.Width - nMargin - nRight), Math.Max(0, ClientSize.Height - nBottom));
            _vScroll.SetBounds(ClientSize.Width - nRight, 0, nRight, Math.Max(0, ClientSize.Height - nBottom));
            _hScroll.SetBounds(nMargin, ClientSize.Height - nBottom, Math.Max(0, ClientSize.Width - nMargin - nRight), nBottom);
            UpdateScrollBars();
            Invalidate(true);
            OnVisiblePartChanged();
        }

        private int MarginWidth
        {
            get
            {
                int nWidth = MarginArea.EXTENSION_WIDTH + MarginArea.FOLD_WIDTH;
                if (_properties.MarginLineNumbers)
                    nWidth += (int)(_fCharWidth * Math.Max(2, _buffer.LineCount.ToString().Length)) + 6;
                return nWidth;
            }
        }

        private void UpdateScrollBars()
        {
            int nVisible = VisibleLineCount;
            _vScroll.Minimum = 0;
            _vScroll.LargeChange = nVisible;
            _vScroll.Maximum = Math.Max(0, ScreenLines.Count - 1 + nVisible - 1);
            _vScroll.Value = Math.Min(_nFirstLine, _vScroll.Maximum);
            int nColumns = Math.Max(1, (int)(_textArea.Width / Math.Max(1f, _fCharWidth)));
            int nLongest = 0;
            foreach (int nLine in ScreenLines)
                nLongest = Math.Max(nLongest, _buffer.GetVirtualWidth(nLine, _buffer.GetLineLength(nLine)));
            _hScroll.LargeChange = nColumns;
            _hScroll.Maximum = Math.Max(0, nLongest + nColumns);
            _hScroll.Value = Math.Min(_nHorizontalOffset, _hScroll.Maximum);
            int nMarginWidth = MarginWidth;
            if (!_bSingleLine && _marginArea.Width != nMarginWidth)
                PerformLayout();
        }

        /// <summary>The x position of each offset of the line (0 to its length), in the text area.</summary>
        private float[] LayoutLine(int nLine)
        {
            string stLine = _buffer.GetLineText(nLine);
            float[] xs = new float[stLine.Length + 1];
            float fExtra = 0;
            int nColumn = 0;
            Token token = _buffer.GetTokens(nLine);
            for (int k = 0; k <= stLine.Length; k++)
            {
                while (token != null && token.Offset + token.Length <= k)
                {
                    Chunk chunk = token as Chunk;
                    if (chunk != null && chunk.InlineTextBox != null && token.Offset + token.Length == k && token.Length > 0)
                        fExtra += chunk.InlineTextBox.CalculateWidth(_measureGraphics);
                    token = token.Next;
                }
                xs[k] = LEFT_PADDING + (nColumn - _nHorizontalOffset) * _fCharWidth + fExtra;
                if (k < stLine.Length)
                    nColumn = stLine[k] == '\t' ? (nColumn / _properties.TabSize + 1) * _properties.TabSize : nColumn + 1;
            }
            return xs;
        }

        /// <summary>The point in the text area of an offset of a line (from the start of the line).</summary>
        public Point OffsetToXY(int nLine, int nOffset)
        {
            nLine = Math.Max(0, Math.Min(nLine, _buffer.LineCount - 1));
            float[] xs = LayoutLine(nLine);
            int nScreen = ScreenLines.BinarySearch(nLine);
            if (nScreen < 0)
                nScreen = ~nScreen - 1;
            return new Point((int)xs[Math.Max(0, Math.Min(nOffset, xs.Length - 1))], (nScreen - _nFirstLine) * LineHeight);
        }

        /// <summary>The point in the text area of an offset of the text, or null when its line is hidden in a fold.</summary>
        public object OffsetToXY(int nOffset)
        {
            if (nOffset < 0 || nOffset > _buffer.Length)
                return null;
            int nLine = _buffer.FindLineByOffset(nOffset);
            if (ScreenLines.BinarySearch(nLine) < 0)
                return null;
            return OffsetToXY(nLine, nOffset - _buffer.GetLineStartOffset(nLine));
        }

        /// <summary>The offset at a point of the text area, or -1 below the last line.</summary>
        public int XYToOffset(int x, int y)
        {
            IInlineTextBox inlineTextBox;
            return XYToOffset(x, y, false, out inlineTextBox);
        }

        /// <summary>The offset at a point of the text area, or -1 below the last line; also the box drawn at the
        /// point (when bInlineTextBoxes).</summary>
        public int XYToOffset(int x, int y, bool bInlineTextBoxes, out IInlineTextBox inlineTextBox)
        {
            inlineTextBox = null;
            int nScreen = _nFirstLine + (int)Math.Floor((double)y / LineHeight);
            if (nScreen < 0 || nScreen >= ScreenLines.Count)
                return -1;
            return OffsetInScreenLine(nScreen, x, bInlineTextBoxes, out inlineTextBox);
        }

        private int OffsetInScreenLine(int nScreen, int x, bool bInlineTextBoxes, out IInlineTextBox inlineTextBox)
        {
            inlineTextBox = null;
            int nLine = ScreenLines[nScreen];
            float[] xs = LayoutLine(nLine);
            if (bInlineTextBoxes)
            {
                for (Token token = _buffer.GetTokens(nLine); token != null; token = token.Next)
                {
                    Chunk chunk = token as Chunk;
                    int nEnd = token.Offset + token.Length;
                    if (chunk != null && chunk.InlineTextBox != null && nEnd < xs.Length
                        && x <= xs[nEnd] && x >= xs[nEnd] - chunk.InlineTextBox.CalculateWidth(_measureGraphics))
                        inlineTextBox = chunk.InlineTextBox;
                }
            }
            int k = 0;
            while (k + 1 < xs.Length && x > (xs[k] + xs[k + 1]) / 2)
                k++;
            return _buffer.GetLineStartOffset(nLine) + k;
        }

        /// <summary>The offset nearest to a point of the text area (in the first or last line shown above or below them).</summary>
        private int OffsetAt(Point pt)
        {
            IInlineTextBox inlineTextBox;
            int nScreen = Math.Max(0, Math.Min(ScreenLines.Count - 1, _nFirstLine + (int)Math.Floor((double)pt.Y / LineHeight)));
            return OffsetInScreenLine(nScreen, pt.X, false, out inlineTextBox);
        }

        /// <summary>The token of the line that holds the offset (from the start of the line); 0 gives the first.</summary>
        public Token GetToken(int nLine, int nOffset)
        {
            Token token = _buffer.GetTokens(nLine);
            while (token != null && token.Next != null && token.Offset + token.Length <= nOffset)
                token = token.Next;
            return token;
        }

        /// <summary>The tokens are made again (e.g. the boxes after them have changed).</summary>
        public void InvalidateTokens()
        {
            _buffer.InvalidateTokens();
            Invalidate(true);
        }

        public void InvalidateLine(int nLine)
        {
            int nScreen = ScreenLines.IndexOf(nLine) - _nFirstLine;
            if (nScreen >= 0)
                _textArea.Invalidate(new Rectangle(0, nScreen * LineHeight, _textArea.Width, LineHeight));
        }

        private void ScrollToCaret()
        {
            int nScreen = ScreenLines.BinarySearch(CaretLine);
            if (nScreen < 0)
                nScreen = ~nScreen - 1;
            if (nScreen < _nFirstLine)
                FirstLine = nScreen;
            else if (nScreen >= _nFirstLine + VisibleLineCount)
                FirstLine = nScreen - VisibleLineCount + 1;
            int nColumn = _buffer.GetVirtualWidth(CaretLine, _nCaret - _buffer.GetLineStartOffset(CaretLine));
            int nColumns = Math.Max(1, (int)((_textArea.Width - LEFT_PADDING) / Math.Max(1f, _fCharWidth)) - 1);
            if (nColumn < _nHorizontalOffset)
                HorizontalOffset = nColumn;
            else if (nColumn > _nHorizontalOffset + nColumns)
                HorizontalOffset = nColumn - nColumns;
        }

        #endregion

        #region Painting

        internal void PaintTextArea(Graphics g)
        {
            bool bReadOnlyLook = _buffer.ReadOnly && PaintReadOnlyState;
            g.Clear(bReadOnlyLook ? SystemColors.Control : SystemColors.Window);
            if (_bSingleLine && _buffer.Length == 0 && !string.IsNullOrEmpty(SingleLineCueText) && (!_textArea.Focused || SingleLineCueEvenIfFocused))
                g.DrawString(SingleLineCueText, _font, SystemBrushes.GrayText, LEFT_PADDING, 0, StringFormat.GenericTypographic);
            int nCaretLine = CaretLine;
            int nBracket = -1, nMatch = -1;
            bool bBrackets = _properties.BracketHighlight && FindBracketAtCaret(out nBracket, out nMatch);
            for (int nScreen = 0; nScreen <= VisibleLineCount && _nFirstLine + nScreen < ScreenLines.Count; nScreen++)
            {
                int nLine = ScreenLines[_nFirstLine + nScreen];
                int y = nScreen * LineHeight;
                int nStart = _buffer.GetLineStartOffset(nLine);
                string stLine = _buffer.GetLineText(nLine);
                float[] xs = LayoutLine(nLine);
                if (_properties.LineHighlight && nLine == nCaretLine)
                    Fill(g, _properties.LineHighlightColor, 0, y, _textArea.Width, LineHeight);
                _textArea.Extensions.Paint(true, g, nScreen, nLine, 0, _textArea.Width, y);
                foreach (MarkRange mark in _buffer.Marks)
                    FillRange(g, xs, nStart, mark.Offset, mark.Offset + mark.Length, Color.FromArgb(255, 220, 120), y);
                if (_selection != null)
                {
                    FillRange(g, xs, nStart, _selection.Start, _selection.End, _properties.SelectionColor, y);
                    if (_selection.Start <= nStart + stLine.Length && _selection.End > nStart + stLine.Length)
                        Fill(g, _properties.SelectionColor, xs[stLine.Length], y, _fCharWidth, LineHeight);
                }
                if (bBrackets)
                {
                    FillRange(g, xs, nStart, nBracket, nBracket + 1, _properties.BracketHighlightColor, y);
                    FillRange(g, xs, nStart, nMatch, nMatch + 1, _properties.BracketHighlightColor, y);
                }
                PaintTokens(g, nLine, stLine, xs, y);
                if (_properties.ViewIndentationGuides)
                {
                    int nIndent = stLine.Length - stLine.TrimStart().Length;
                    int nColumns = _buffer.GetVirtualWidth(nLine, nIndent);
                    using (Pen pen = new Pen(Color.LightGray) { DashStyle = DashStyle.Dot })
                    {
                        for (int c = Math.Max(1, _properties.IndentSize); c < nColumns; c += Math.Max(1, _properties.IndentSize))
                        {
                            float x = LEFT_PADDING + (c - _nHorizontalOffset) * _fCharWidth;
                            g.DrawLine(pen, x, y, x, y + LineHeight - 1);
                        }
                    }
                }
                if (_buffer.OffsetManager.IsExplicitlyCollapsed(nLine))
                {
                    SyntaxStyle style = _properties.FoldLineStyle;
                    RectangleF box = new RectangleF(xs[stLine.Length] + _fCharWidth, y + 1, 3 * _fCharWidth + 2, LineHeight - 3);
                    Fill(g, style != null ? style.BackColor : Color.Empty, box.X, box.Y, box.Width, box.Height);
                    using (Pen pen = new Pen(style != null && !style.ForeColor.IsEmpty ? style.ForeColor : Color.Gray))
                    {
                        g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
                        using (Brush brush = new SolidBrush(pen.Color))
                            g.DrawString("...", _font, brush, box.X + 1, y, StringFormat.GenericTypographic);
                    }
                }
                if (_properties.EolMarkers && nLine + 1 < _buffer.LineCount)
                {
                    using (Brush brush = new SolidBrush(_properties.EolMarkerColor))
                        g.DrawString("\u00b6", _font, brush, xs[stLine.Length], y, StringFormat.GenericTypographic);
                }
                _textArea.Extensions.Paint(false, g, nScreen, nLine, 0, _textArea.Width, y);
                if (nLine == nCaretLine && _textArea.Focused)
                {
                    float x = xs[Math.Min(_nCaret - nStart, stLine.Length)];
                    using (Brush brush = new SolidBrush(_properties.CaretColor))
                        g.FillRectangle(brush, x, y, _bOverwrite ? Math.Max(2f, _fCharWidth) : 2f, LineHeight);
                }
            }
            if (_properties.WrapGuide)
            {
                float x = LEFT_PADDING + (_properties.MaxLineLength - _nHorizontalOffset) * _fCharWidth;
                using (Pen pen = new Pen(_properties.WrapGuideColor))
                    g.DrawLine(pen, x, 0, x, _textArea.Height);
            }
        }

        private void PaintTokens(Graphics g, int nLine, string stLine, float[] xs, int y)
        {
            for (Token token = _buffer.GetTokens(nLine); token != null; token = token.Next)
            {
                int nEnd = Math.Min(token.Offset + token.Length, stLine.Length);
                if (token.Offset >= nEnd)
                    continue;
                SyntaxStyle style = token.Id >= 0 && token.Id < _properties.SyntaxStyles.Length ? _properties.SyntaxStyles[token.Id] : null;
                Color fore = style != null && !style.ForeColor.IsEmpty ? style.ForeColor : ForeColor;
                if (style != null)
                    Fill(g, style.BackColor, xs[token.Offset], y, xs[nEnd] - xs[token.Offset], LineHeight);
                using (Font font = style != null && style.FontStyle != FontStyle.Regular ? new Font(_font, style.FontStyle) : null)
                using (Brush brush = new SolidBrush(fore))
                using (Brush whitespace = new SolidBrush(Color.Silver))
                {
                    for (int k = token.Offset; k < nEnd; k++)
                    {
                        char c = stLine[k];
                        if (c == ' ' || c == '\t')
                        {
                            if (_properties.ViewWhitespace)
                                g.DrawString(c == ' ' ? "\u00b7" : "\u2192", _font, whitespace, xs[k], y, StringFormat.GenericTypographic);
                            continue;
                        }
                        // Each character in its own column: a word drawn at once would join letters into the font's
                        // ligatures (fl, fi), end short of its columns and look followed by a space.
                        g.DrawString(c.ToString(), font ?? _font, brush, xs[k], y, StringFormat.GenericTypographic);
                    }
                }
                Chunk chunk = token as Chunk;
                if (chunk != null && chunk.InlineTextBox != null && nEnd == token.Offset + token.Length)
                {
                    int nWidth = chunk.InlineTextBox.CalculateWidth(g);
                    chunk.InlineTextBox.Paint(g, new Rectangle((int)xs[nEnd] - nWidth, y, nWidth, LineHeight));
                }
            }
        }

        private void FillRange(Graphics g, float[] xs, int nLineStart, int nFrom, int nTo, Color color, int y)
        {
            int nLength = xs.Length - 1;
            int a = Math.Max(0, nFrom - nLineStart), b = Math.Min(nLength, nTo - nLineStart);
            if (a < b)
                Fill(g, color, xs[a], y, xs[b] - xs[a], LineHeight);
        }

        private static void Fill(Graphics g, Color color, float x, float y, float w, float h)
        {
            if (color.IsEmpty || color.A == 0)
                return;
            using (Brush brush = new SolidBrush(color))
                g.FillRectangle(brush, x, y, w, h);
        }

        internal void PaintMargin(Graphics g)
        {
            g.Clear(_properties.MarginBackgroundColor);
            int nCaretLine = CaretLine;
            int nFoldX = _marginArea.Width - MarginArea.FOLD_WIDTH;
            using (Font font = new Font(_properties.MarginFont ?? FontFamily.GenericMonospace.Name, Math.Max(1f, _properties.MarginFontSize), _properties.MarginFontStyle))
            using (Brush fore = new SolidBrush(_properties.MarginForegroundColor))
            using (Brush highlight = new SolidBrush(_properties.MarginHighlightColor))
            using (Pen foldPen = new Pen(_properties.MarginForegroundColor))
            {
                for (int nScreen = 0; nScreen <= VisibleLineCount && _nFirstLine + nScreen < ScreenLines.Count; nScreen++)
                {
                    int nLine = ScreenLines[_nFirstLine + nScreen];
                    int y = nScreen * LineHeight;
                    _marginArea.Extensions.Paint(true, g, nScreen, nLine, 0, MarginArea.EXTENSION_WIDTH, y);
                    _marginArea.Extensions.Paint(false, g, nScreen, nLine, 0, MarginArea.EXTENSION_WIDTH, y);
                    if (_properties.MarginLineNumbers)
                    {
                        string stNumber = (nLine + 1).ToString();
                        SizeF size = g.MeasureString(stNumber, font);
                        g.DrawString(stNumber, font, _properties.MarginHighlightCurrentLine && nLine == nCaretLine ? highlight : fore,
                            nFoldX - size.Width - 2, y + (LineHeight - size.Height) / 2);
                    }
                    if (_buffer.OffsetManager.IsFoldStart(nLine))
                    {
                        int nSize = Math.Min(MarginArea.FOLD_WIDTH - 4, LineHeight - 4);
                        Rectangle box = new Rectangle(nFoldX + 1, y + (LineHeight - nSize) / 2, nSize, nSize);
                        g.FillRectangle(Brushes.White, box);
                        g.DrawRectangle(foldPen, box);
                        g.DrawLine(foldPen, box.Left + 2, box.Top + nSize / 2, box.Right - 2, box.Top + nSize / 2);
                        if (_buffer.OffsetManager.IsExplicitlyCollapsed(nLine))
                            g.DrawLine(foldPen, box.Left + nSize / 2, box.Top + 2, box.Left + nSize / 2, box.Bottom - 2);
                    }
                }
            }
            using (Pen border = new Pen(_textArea.Focused ? _properties.MarginFocusBorderColor : _properties.MarginNoFocusBorderColor))
                g.DrawLine(border, _marginArea.Width - 1, 0, _marginArea.Width - 1, _marginArea.Height);
        }

        #endregion

        #region Editing

        /// <summary>Runs an edit of the user: the line it changes is committed when the caret leaves it.</summary>
        private void UserEdit(Action edit)
        {
            bool bOld = _bUserEdit;
            _bUserEdit = true;
            try
            {
                edit();
            }
            finally
            {
                _bUserEdit = bOld;
            }
        }

        /// <summary>Replaces the selection (or inserts at the caret) by the text; the caret goes after it.</summary>
        private void ReplaceSelection(string stText)
        {
            if (_buffer.ReadOnly)
                return;
            int nOffset = _selection != null ? _selection.Start : _nCaret;
            _buffer.BeginCompoundAction();
            try
            {
                if (_selection != null)
                    _buffer.Remove(_selection.Start, _selection.End - _selection.Start);
                int nLength = _buffer.Length;
                _buffer.Insert(nOffset, stText);
                nOffset += _buffer.Length - nLength;
            }
            finally
            {
                _buffer.EndCompoundAction();
            }
            CaretPosition = nOffset;
        }

        private void TypeChar(char c)
        {
            if (_buffer.ReadOnly)
                return;
            UserEdit(() =>
            {
                if (_bOverwrite && _selection == null && _nCaret < _buffer.GetLineEndOffset(CaretLine))
                {
                    _buffer.BeginCompoundAction();
                    try
                    {
                        _buffer.Remove(_nCaret, 1);
                        ReplaceSelection(c.ToString());
                    }
                    finally
                    {
                        _buffer.EndCompoundAction();
                    }
                }
                else
                    ReplaceSelection(c.ToString());
            });
        }

        private void ChangeCase(Func<string, string> change)
        {
            if (_selection == null || _buffer.ReadOnly)
                return;
            RangeSelection selection = _selection;
            string stText = change(SelectedText);
            UserEdit(() => ReplaceSelection(stText));
            SetSelection(selection);
        }

        public void ToUpperCase()
        {
            ChangeCase(s => s.ToUpperInvariant());
        }

        public void ToLowerCase()
        {
            ChangeCase(s => s.ToLowerInvariant());
        }

        private const string BRACKETS = "()[]{}";

        /// <summary>The bracket at the caret (or just before it) and the one that matches it.</summary>
        private bool FindBracketAtCaret(out int nBracket, out int nMatch)
        {
            nMatch = -1;
            nBracket = _nCaret < _buffer.Length && BRACKETS.IndexOf(_buffer.GetText(_nCaret, 1)[0]) >= 0 ? _nCaret
                : _nCaret > 0 && BRACKETS.IndexOf(_buffer.GetText(_nCaret - 1, 1)[0]) >= 0 ? _nCaret - 1 : -1;
            if (nBracket < 0)
                return false;
            string stText = _buffer.Text;
            int nKind = BRACKETS.IndexOf(stText[nBracket]);
            char open = BRACKETS[nKind & ~1], close = BRACKETS[nKind | 1];
            int nStep = (nKind & 1) == 0 ? 1 : -1, nDepth = 0;
            for (int i = nBracket; i >= 0 && i < stText.Length; i += nStep)
            {
                if (stText[i] == open)
                    nDepth += nStep;
                else if (stText[i] == close)
                    nDepth -= nStep;
                if (nDepth == 0)
                {
                    nMatch = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Moves the caret to the bracket that matches the one at the caret (before it).</summary>
        public void GotoMatchingBracket()
        {
            int nBracket, nMatch;
            if (FindBracketAtCaret(out nBracket, out nMatch))
                CaretPosition = nMatch;
        }

        /// <summary>Selects from the bracket at the caret to the one that matches it, both included.</summary>
        public void SelectToMatchingBracket()
        {
            int nBracket, nMatch;
            if (!FindBracketAtCaret(out nBracket, out nMatch))
                return;
            CaretPosition = nMatch < nBracket ? nMatch : nMatch + 1;
            SetSelection(new RangeSelection(Math.Min(nBracket, nMatch), Math.Max(nBracket, nMatch) + 1));
        }

        public bool CanUndo
        {
            get { return _buffer.CanUndo; }
        }

        public bool CanRedo
        {
            get { return _buffer.CanRedo; }
        }

        public bool CanCut
        {
            get { return _selection != null && !_buffer.ReadOnly; }
        }

        public bool CanCopy
        {
            get { return _selection != null; }
        }

        public bool CanPaste
        {
            get { return !_buffer.ReadOnly && Clipboard.ContainsText(); }
        }

        public bool CanDelete
        {
            get { return !_buffer.ReadOnly && (_selection != null || _nCaret < _buffer.Length); }
        }

        public bool CanSelectAll
        {
            get { return _buffer.Length > 0; }
        }

        public void Undo()
        {
            int nCaret = -1;
            UserEdit(() => nCaret = _buffer.Undo());
            if (nCaret >= 0)
                CaretPosition = nCaret;
        }

        public void Redo()
        {
            int nCaret = -1;
            UserEdit(() => nCaret = _buffer.Redo());
            if (nCaret >= 0)
                CaretPosition = nCaret;
        }

        public void Copy()
        {
            if (_selection != null)
                Clipboard.SetText(SelectedText);
        }

        public void Cut()
        {
            if (!CanCut)
                return;
            Copy();
            UserEdit(() => ReplaceSelection(string.Empty));
        }

        public void Paste()
        {
            if (CanPaste)
            {
                string stText = Clipboard.GetText();
                UserEdit(() => ReplaceSelection(stText));
            }
        }

        /// <summary>Deletes the selection, or the character after the caret.</summary>
        public void Delete()
        {
            if (!CanDelete)
                return;
            if (_selection == null)
                SetSelection(new RangeSelection(_nCaret, _nCaret + 1));
            UserEdit(() => ReplaceSelection(string.Empty));
        }

        public void SelectAll()
        {
            MoveCaretPosition(_buffer.Length);
            SetSelection(new RangeSelection(0, _buffer.Length));
        }

        #endregion

        #region Keyboard and mouse

        /// <summary>Moves the caret; with bExtend the selection reaches from where it started to the new caret.</summary>
        private void MoveCaret(int nOffset, bool bExtend)
        {
            int nAnchor = _selection == null ? _nCaret : _nCaret == _selection.Start ? _selection.End : _selection.Start;
            MoveCaretPosition(nOffset);
            SetSelection(bExtend ? new RangeSelection(nAnchor, _nCaret) : null);
        }

        /// <summary>The offset of the caret moved by nLines shown lines, at the same column.</summary>
        private int LineMove(int nLines)
        {
            int nScreen = ScreenLines.BinarySearch(CaretLine);
            if (nScreen < 0)
                nScreen = ~nScreen - 1;
            Point pt = OffsetToXY(CaretLine, _nCaret - _buffer.GetLineStartOffset(CaretLine));
            int nTarget = Math.Max(0, Math.Min(ScreenLines.Count - 1, nScreen + nLines));
            return OffsetAt(new Point(pt.X, (nTarget - _nFirstLine) * LineHeight + LineHeight / 2));
        }

        private int WordMove(int nStep)
        {
            string stText = _buffer.Text;
            int i = _nCaret;
            if (nStep < 0)
            {
                while (i > 0 && char.IsWhiteSpace(stText[i - 1]))
                    i--;
                while (i > 0 && IsWordChar(stText[i - 1]))
                    i--;
                return i == _nCaret ? Math.Max(0, i - 1) : i;
            }
            while (i < stText.Length && IsWordChar(stText[i]))
                i++;
            while (i < stText.Length && char.IsWhiteSpace(stText[i]))
                i++;
            return i == _nCaret ? Math.Min(stText.Length, i + 1) : i;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        internal void OnTextAreaKeyDown(KeyEventArgs e)
        {
            bool bShift = e.Shift, bControl = e.Control;
            int nLine = CaretLine;
            e.Handled = true;
            switch (e.KeyCode)
            {
                case Keys.Left:
                    MoveCaret(bControl ? WordMove(-1) : _selection != null && !bShift ? _selection.Start : _nCaret - 1, bShift);
                    break;
                case Keys.Right:
                    MoveCaret(bControl ? WordMove(1) : _selection != null && !bShift ? _selection.End : _nCaret + 1, bShift);
                    break;
                case Keys.Up:
                    MoveCaret(LineMove(-1), bShift);
                    break;
                case Keys.Down:
                    MoveCaret(LineMove(1), bShift);
                    break;
                case Keys.PageUp:
                    MoveCaret(LineMove(-VisibleLineCount), bShift);
                    break;
                case Keys.PageDown:
                    MoveCaret(LineMove(VisibleLineCount), bShift);
                    break;
                case Keys.Home:
                    {
                        int nStart = _buffer.GetLineStartOffset(nLine);
                        int nIndent = nStart + _buffer.GetLineText(nLine).Length - _buffer.GetLineText(nLine).TrimStart().Length;
                        MoveCaret(bControl ? 0 : _nCaret == nIndent ? nStart : nIndent, bShift);
                    }
                    break;
                case Keys.End:
                    MoveCaret(bControl ? _buffer.Length : _buffer.GetLineEndOffset(nLine), bShift);
                    break;
                case Keys.Insert:
                    if (!bShift && !bControl)
                        Overwrite = !Overwrite;
                    break;
                case Keys.Back:
                    if (!_buffer.ReadOnly && (_selection != null || _nCaret > 0))
                    {
                        if (_selection == null)
                            SetSelection(new RangeSelection(bControl ? WordMove(-1) : _nCaret - 1, _nCaret));
                        UserEdit(() => ReplaceSelection(string.Empty));
                    }
                    break;
                case Keys.Delete:
                    if (bShift)
                        Cut();
                    else
                        Delete();
                    break;
                case Keys.Enter:
                    if (AcceptsEnter && !_bSingleLine && ControlReturnForNewline == bControl)
                    {
                        string stLine = _buffer.GetLineText(nLine);
                        TypeNewLine(stLine.Substring(0, stLine.Length - stLine.TrimStart().Length));
                    }
                    else
                        e.Handled = false;
                    break;
                case Keys.Tab:
                    if (AcceptsTab && !bControl)
                        UserEdit(() => ReplaceSelection(_properties.NoTabs ? new string(' ', Math.Max(1, _properties.IndentSize)) : "\t"));
                    else
                        e.Handled = false;
                    break;
                case Keys.Apps:
                    RaiseContextMenu(TextAreaContextMenu, true);
                    break;
                case Keys.F10:
                    if (bShift)
                        RaiseContextMenu(TextAreaContextMenu, true);
                    else
                        e.Handled = false;
                    break;
                case Keys.A:
                case Keys.C:
                case Keys.X:
                case Keys.V:
                case Keys.Z:
                case Keys.Y:
                    if (!bControl || e.Alt)
                    {
                        e.Handled = false;
                        break;
                    }
                    switch (e.KeyCode)
                    {
                        case Keys.A: SelectAll(); break;
                        case Keys.C: Copy(); break;
                        case Keys.X: Cut(); break;
                        case Keys.V: Paste(); break;
                        case Keys.Z: Undo(); break;
                        default: Redo(); break;
                    }
                    break;
                default:
                    e.Handled = false;
                    break;
            }
            if (e.Handled)
                e.SuppressKeyPress = true;
        }

        /// <summary>A new line, indented as the line it is started from.</summary>
        private void TypeNewLine(string stIndent)
        {
            UserEdit(() => ReplaceSelection("\n" + stIndent));
        }

        internal void OnTextAreaKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar >= ' ' && e.KeyChar != (char)127)
            {
                TypeChar(e.KeyChar);
                e.Handled = true;
            }
        }

        internal void OnTextAreaMouseDown(MouseEventArgs e)
        {
            int nOffset = OffsetAt(e.Location);
            if (e.Button == MouseButtons.Left)
            {
                if (_selection != null && nOffset > _selection.Start && nOffset < _selection.End && (ModifierKeys & Keys.Shift) == 0)
                {
                    _dragStart = e.Location;
                    return;
                }
                _dragStart = null;
                MoveCaret(nOffset, (ModifierKeys & Keys.Shift) != 0);
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (_selection == null || nOffset < _selection.Start || nOffset > _selection.End)
                    CaretPosition = nOffset;
                RaiseContextMenu(TextAreaContextMenu, false);
            }
        }

        /// <summary>Where the mouse was pressed in the selection (a drag of the text may start), or null.</summary>
        private Point? _dragStart;

        /// <summary>The mouse moves with the left button down: the selection follows it, or (pressed in the
        /// selection) the selected text is dragged once the mouse has moved far enough.</summary>
        internal void OnTextAreaMouseDrag(MouseEventArgs e)
        {
            if (_dragStart == null)
            {
                MoveCaret(OffsetAt(e.Location), true);
                return;
            }
            Size drag = SystemInformation.DragSize;
            if (Math.Abs(e.X - _dragStart.Value.X) < drag.Width && Math.Abs(e.Y - _dragStart.Value.Y) < drag.Height)
                return;
            _dragStart = null;
            BeginDragDropEventArgs args = new BeginDragDropEventArgs(SelectedText);
            if (TextAreaBeginDragDrop != null)
                TextAreaBeginDragDrop(this, args);
            if (!args.Cancel)
                _textArea.DoDragDrop(args.DataObject, DragDropEffects.Copy);
        }

        /// <summary>The mouse is released where it was pressed in the selection: the caret goes there.</summary>
        internal void OnTextAreaMouseUp(MouseEventArgs e)
        {
            if (_dragStart != null)
                CaretPosition = OffsetAt(e.Location);
            _dragStart = null;
        }

        internal void SelectWordAt(Point pt)
        {
            int nOffset = OffsetAt(pt);
            string stText = _buffer.Text;
            int nStart = nOffset, nEnd = nOffset;
            while (nStart > 0 && IsWordChar(stText[nStart - 1]))
                nStart--;
            while (nEnd < stText.Length && IsWordChar(stText[nEnd]))
                nEnd++;
            MoveCaretPosition(nEnd);
            SetSelection(new RangeSelection(nStart, nEnd));
        }

        /// <summary>Drops text at a point of the text area (a handler of TextAreaQueryTextToDrop may change it).</summary>
        internal void DropText(string stText, Point pt)
        {
            int nOffset = OffsetAt(pt);
            QueryTextToDropEventArgs e = new QueryTextToDropEventArgs(stText, nOffset);
            if (TextAreaQueryTextToDrop != null)
                TextAreaQueryTextToDrop(this, e);
            if (string.IsNullOrEmpty(e.TextToDrop))
                return;
            CaretPosition = nOffset;
            UserEdit(() => ReplaceSelection(e.TextToDrop));
            _textArea.Focus();
        }

        private void RaiseContextMenu(EventHandler handler, bool bKeyboard)
        {
            if (handler != null)
                handler(this, new ContextMenuEventArgs(bKeyboard));
        }

        internal void OnMarginMouseDown(MouseEventArgs e)
        {
            int nScreen = _nFirstLine + e.Y / LineHeight;
            if (nScreen >= ScreenLines.Count)
                return;
            int nLine = ScreenLines[nScreen];
            if (e.Button == MouseButtons.Right)
            {
                RaiseContextMenu(MarginContextMenu, false);
                return;
            }
            Keys keys = ModifierKeys;
            ClickAction action = (keys & Keys.Shift) != 0 ? _properties.MarginShiftClickAction
                : (keys & Keys.Control) != 0 ? _properties.MarginControlClickAction
                : (keys & Keys.Alt) != 0 ? _properties.MarginAltClickAction : _properties.MarginClickAction;
            FoldManager folds = _buffer.OffsetManager;
            if (!folds.IsFoldStart(nLine) || action == ClickAction.None)
            {
                _textArea.Focus();
                CaretPosition = _buffer.GetLineStartOffset(nLine);
                return;
            }
            int nEnd = folds.GetFoldEnd(nLine);
            bool bCollapse = !folds.IsExplicitlyCollapsed(nLine);
            switch (action)
            {
                case ClickAction.SelectFold:
                    MoveCaretPosition(_buffer.GetLineEndOffset(nEnd));
                    SetSelection(new RangeSelection(_buffer.GetLineStartOffset(nLine), _buffer.GetLineEndOffset(nEnd)));
                    break;
                case ClickAction.ToggleFoldFully:
                    for (int i = nEnd; i > nLine; i--)
                    {
                        if (bCollapse)
                            folds.CollapseFold(i);
                        else
                            folds.ExpandFold(i);
                    }
                    goto case ClickAction.ToggleFold;
                case ClickAction.ToggleFold:
                    if (bCollapse)
                    {
                        folds.CollapseFold(nLine);
                        if (CaretLine > nLine && CaretLine <= nEnd)
                            CaretPosition = _buffer.GetLineStartOffset(nLine);
                    }
                    else
                        folds.ExpandFold(nLine);
                    break;
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _textArea.Focus();
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            _textArea.Invalidate();
        }

        #endregion
    }
}
