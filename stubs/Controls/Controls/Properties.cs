// Part of the stand-in for the platform: the display and editing settings of the syntax editor
// SynEdControl (also used to print), the style of a kind of token and the setting enums.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum Wrap
    {
        None,
        Soft,
        Hard
    }

    public enum Folding
    {
        None,
        Indent,
        Explicit
    }

    /// <summary>What a click into the margin does.</summary>
    public enum ClickAction
    {
        None,
        SelectFold,
        ToggleFold,
        ToggleFoldFully
    }

    /// <summary>How a kind of token is drawn: colours (Color.Empty: the editor's) and font style.</summary>
    public class SyntaxStyle
    {
        public SyntaxStyle(Properties properties, Color foreColor, Color backColor, FontStyle fontStyle)
        {
            Properties = properties;
            ForeColor = foreColor;
            BackColor = backColor;
            FontStyle = fontStyle;
        }

        public Properties Properties { get; private set; }

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        public FontStyle FontStyle { get; set; }
    }

    public class Properties
    {
        /// <summary>Raised when a setting changes (the editor draws itself again).</summary>
        public event EventHandler Changed;

        private readonly SyntaxStyle[] _syntaxStyles = new SyntaxStyle[64];

        /// <summary>The style of each kind of token (Token.Id); null: the plain style.</summary>
        public SyntaxStyle[] SyntaxStyles
        {
            get { return _syntaxStyles; }
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private int _nTabSize = 4;
        public int TabSize { get { return _nTabSize; } set { _nTabSize = Math.Max(1, value); OnChanged(); } }

        private int _nIndentSize = 4;
        public int IndentSize { get { return _nIndentSize; } set { _nIndentSize = value; OnChanged(); } }

        /// <summary>Tab inserts spaces instead of a tab character.</summary>
        private bool _bNoTabs;
        public bool NoTabs { get { return _bNoTabs; } set { _bNoTabs = value; OnChanged(); } }

        private int _nUndoCount = 100;
        public int UndoCount { get { return _nUndoCount; } set { _nUndoCount = value; OnChanged(); } }

        private Wrap _wrap;
        public Wrap Wrap { get { return _wrap; } set { _wrap = value; OnChanged(); } }

        private int _nMaxLineLength = 80;
        public int MaxLineLength { get { return _nMaxLineLength; } set { _nMaxLineLength = value; OnChanged(); } }

        private Folding _folding = Folding.Indent;
        public Folding Folding { get { return _folding; } set { _folding = value; OnChanged(); } }

        private string _stFont = FontFamily.GenericMonospace.Name;
        public string Font { get { return _stFont; } set { _stFont = value; OnChanged(); } }

        private float _fFontSize = 10f;
        public float FontSize { get { return _fFontSize; } set { _fFontSize = value; OnChanged(); } }

        private bool _bLineHighlight;
        public bool LineHighlight { get { return _bLineHighlight; } set { _bLineHighlight = value; OnChanged(); } }

        private Color _lineHighlightColor = Color.FromArgb(232, 242, 254);
        public Color LineHighlightColor { get { return _lineHighlightColor; } set { _lineHighlightColor = value; OnChanged(); } }

        private bool _bBracketHighlight = true;
        public bool BracketHighlight { get { return _bBracketHighlight; } set { _bBracketHighlight = value; OnChanged(); } }

        private Color _bracketHighlightColor = Color.LightGray;
        public Color BracketHighlightColor { get { return _bracketHighlightColor; } set { _bracketHighlightColor = value; OnChanged(); } }

        private bool _bEolMarkers;
        public bool EolMarkers { get { return _bEolMarkers; } set { _bEolMarkers = value; OnChanged(); } }

        private Color _eolMarkerColor = Color.Teal;
        public Color EolMarkerColor { get { return _eolMarkerColor; } set { _eolMarkerColor = value; OnChanged(); } }

        private bool _bWrapGuide;
        public bool WrapGuide { get { return _bWrapGuide; } set { _bWrapGuide = value; OnChanged(); } }

        private Color _wrapGuideColor = Color.LightGray;
        public Color WrapGuideColor { get { return _wrapGuideColor; } set { _wrapGuideColor = value; OnChanged(); } }

        private Color _caretColor = Color.Black;
        public Color CaretColor { get { return _caretColor; } set { _caretColor = value; OnChanged(); } }

        private Color _selectionColor = Color.FromArgb(173, 214, 255);
        public Color SelectionColor { get { return _selectionColor; } set { _selectionColor = value; OnChanged(); } }

        private SyntaxStyle _foldLineStyle;
        /// <summary>The style of the line that stands for a collapsed fold.</summary>
        public SyntaxStyle FoldLineStyle { get { return _foldLineStyle; } set { _foldLineStyle = value; OnChanged(); } }

        private Color _marginBackgroundColor = Color.WhiteSmoke;
        public Color MarginBackgroundColor { get { return _marginBackgroundColor; } set { _marginBackgroundColor = value; OnChanged(); } }

        private Color _marginForegroundColor = Color.Gray;
        public Color MarginForegroundColor { get { return _marginForegroundColor; } set { _marginForegroundColor = value; OnChanged(); } }

        private Color _marginHighlightColor = Color.Black;
        public Color MarginHighlightColor { get { return _marginHighlightColor; } set { _marginHighlightColor = value; OnChanged(); } }

        private bool _bMarginBracketHighlight;
        public bool MarginBracketHighlight { get { return _bMarginBracketHighlight; } set { _bMarginBracketHighlight = value; OnChanged(); } }

        private Color _marginBracketHighlightColor = Color.Gray;
        public Color MarginBracketHighlightColor { get { return _marginBracketHighlightColor; } set { _marginBracketHighlightColor = value; OnChanged(); } }

        private Color _marginFocusBorderColor = Color.SteelBlue;
        public Color MarginFocusBorderColor { get { return _marginFocusBorderColor; } set { _marginFocusBorderColor = value; OnChanged(); } }

        private Color _marginNoFocusBorderColor = Color.LightGray;
        public Color MarginNoFocusBorderColor { get { return _marginNoFocusBorderColor; } set { _marginNoFocusBorderColor = value; OnChanged(); } }

        private string _stMarginFont = FontFamily.GenericMonospace.Name;
        public string MarginFont { get { return _stMarginFont; } set { _stMarginFont = value; OnChanged(); } }

        private float _fMarginFontSize = 8f;
        public float MarginFontSize { get { return _fMarginFontSize; } set { _fMarginFontSize = value; OnChanged(); } }

        private FontStyle _marginFontStyle;
        public FontStyle MarginFontStyle { get { return _marginFontStyle; } set { _marginFontStyle = value; OnChanged(); } }

        private bool _bMarginLineNumbers = true;
        public bool MarginLineNumbers { get { return _bMarginLineNumbers; } set { _bMarginLineNumbers = value; OnChanged(); } }

        private bool _bMarginHighlightCurrentLine = true;
        public bool MarginHighlightCurrentLine { get { return _bMarginHighlightCurrentLine; } set { _bMarginHighlightCurrentLine = value; OnChanged(); } }

        private ClickAction _marginClickAction = ClickAction.ToggleFold;
        public ClickAction MarginClickAction { get { return _marginClickAction; } set { _marginClickAction = value; OnChanged(); } }

        private ClickAction _marginShiftClickAction = ClickAction.SelectFold;
        public ClickAction MarginShiftClickAction { get { return _marginShiftClickAction; } set { _marginShiftClickAction = value; OnChanged(); } }

        private ClickAction _marginControlClickAction = ClickAction.ToggleFoldFully;
        public ClickAction MarginControlClickAction { get { return _marginControlClickAction; } set { _marginControlClickAction = value; OnChanged(); } }

        private ClickAction _marginAltClickAction;
        public ClickAction MarginAltClickAction { get { return _marginAltClickAction; } set { _marginAltClickAction = value; OnChanged(); } }

        private bool _bViewWhitespace;
        public bool ViewWhitespace { get { return _bViewWhitespace; } set { _bViewWhitespace = value; OnChanged(); } }

        private bool _bViewIndentationGuides;
        public bool ViewIndentationGuides { get { return _bViewIndentationGuides; } set { _bViewIndentationGuides = value; OnChanged(); } }
    }
}
