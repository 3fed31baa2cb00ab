/*
 * Hosts a syntax-editing control and keeps it in step with a text document that Initialize's
 * provider returns for the edited object. Initialize has to run before any method that reads the
 * editor or the document, because those throw until it has. Each edit in the control is written
 * into that document through content events: Reload detaches the handlers while it loads text and
 * then attaches them again. Nothing that changes views runs before the window handle exists.
 * OnHandleCreated installs the token marker, the margin and text-area extensions and the option
 * listener, and then calls AdaptOnlineMode. AdaptOnlineMode uses the online state and the
 * monitoring mode to choose between plain editing, a read-only watch list that replaces the
 * control, and inline monitoring. Positions exchanged with callers are a line id and an in-line
 * offset packed into a long by PositionHelper.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;

using PELTELOR.ElreVia.AutoDeclare;
using PELTELOR.ElreVia.Bookmarks;
using PELTELOR.ElreVia.Breakpoints;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Document;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.WatchList;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.IECTextEditor
{
   [PELTELOR.ElreVia.Core.Components.TypeGuid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}")]
   public partial class IECTextEditor : AbstractIECTextEditorBase, IIECTextEditor5, IIECTextEditor4, IIECTextEditor3, IIECTextEditor2, IIECTextEditor, IEditorView, IHasOnlineMode3, IHasBookmarks, IPrintable, IGenericInterfaceExtensionProvider, IEditorBasedFindReplace, INotifyOnVisibilityChanged
	{
		/// <summary>
		/// Runs InitializeComponent first so the control exists before its mouse and drag-and-drop
		/// events are wired. The mouse events feed the hover tracking that _timer_Tick polls. The
		/// drop query is forwarded to this class's own QueryTextToDrop event.
		/// </summary>
		public IECTextEditor()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			this._synEdControl.TextArea.MouseMove += new MouseEventHandler(this.OnMouseMove);
			this._synEdControl.TextArea.MouseLeave += new EventHandler(this.OnMouseLeave);
			this._synEdControl.TextArea.MouseDoubleClick += new MouseEventHandler(this.OnMouseDoubleClick);
			this._synEdControl.TextAreaBeginDragDrop += new EventHandler<BeginDragDropEventArgs>(this.OnTextAreaBeginDragDrop);
			this._synEdControl.TextAreaQueryTextToDrop += new EventHandler<PELTELOR.ElreVia.Controls.Controls.QueryTextToDropEventArgs>(this.OnTextAreaQueryTextToDrop);
			// InitializeComponent sets PaintReadOnlyState to true, so only this assignment, made
			// after that call, takes effect.
			_synEdControl.PaintReadOnlyState = false;
			// A failure while creating the generic extension provider is swallowed. The field then
			// stays null, and RaiseEvent, AttachToEvent and DetachFromEvent throw
			// NotImplementedException instead of forwarding.
			try
			{
				_baseGenericInterfaceExtensionProvider = ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER) as IGenericInterfaceExtensionProvider;
			} catch {  }
		} // IECTextEditor

		/// <summary>
		/// Wraps the control's drop query in this class's QueryTextToDropEventArgs, raises
		/// QueryTextToDrop and copies TextToDrop back. A subscriber can therefore rewrite the
		/// dropped text, while the offset only goes out to it.
		/// </summary>
		private void OnTextAreaQueryTextToDrop(object sender, PELTELOR.ElreVia.Controls.Controls.QueryTextToDropEventArgs e)
		{
			QueryTextToDropEventArgs ea = new QueryTextToDropEventArgs(e.TextToDrop, e.Offset);
			this.OnQueryTextToDrop(ea);
			e.TextToDrop = ea.TextToDrop;
		}

		//##############################################################################################
		// Data Members:

		private IEditor _editor;
		/// <summary>
		/// Icons given to Initialize; SmallIcon and LargeIcon throw ApplicationException until
		/// Initialize has run, even when the stored icon is null.
		/// </summary>
		private Icon _smallIcon;
		private Icon _largeIcon;
		/// <summary>
		/// Maps the meta object returned by the editor to its text document; used by every
		/// GetTextDocument call.
		/// </summary>
		private ITextDocumentProvider _textDocumentProvider;
		/// <summary>
		/// Set only by Initialize; while false, Editor, the icons and GetTextDocument throw
		/// ApplicationException.
		/// </summary>
		private bool _bInitialized;
		/// <summary>
		/// Non-null only after AdaptOnlineMode has run in WatchList mode while online. While set,
		/// it receives all standard edit commands, and Select and GetSelection exchange the chosen
		/// expression with it.
		/// </summary>
		private IWatchListView _watchListView;
		/// <summary>
		/// Created by AdaptOnlineMode in InlineMonitoring mode and fed the visible physical lines
		/// by OnVisiblePartChanged. It is dropped when going offline and disposed when the handle
		/// is destroyed.
		/// </summary>
		private InlineMonitoring _inlineMonitoring;
		private MonitoringMode _monitoringMode;
		/// <summary>
		/// An empty OnlineApplication or a null InstancePath counts as offline in AdaptOnlineMode.
		/// The state is part of Equals and GetHashCode, so the same object viewed on another
		/// instance path is a different editor.
		/// </summary>
		private OnlineState _onlineState;
		private bool _bFlowControl;
		/// <summary>
		/// Passed to Initialize; auto-declare runs after a committed line only while this flag and
		/// the smart-coding option are both true.
		/// </summary>
		private bool _bAutoDeclare;
		/// <summary>
		/// Guards OnLineChangeCommitted against itself. The upper-casing edits made there change
		/// the buffer again, and auto-declare and auto-format are skipped while the flag is set.
		/// </summary>
		private bool _bDuringAutoFormat;
		/// <summary>
		/// DateTime ticks taken when the timer last saw the mouse at a new position; the hover
		/// delay is measured from here.
		/// </summary>
		private long _hoverStartTicks;
		/// <summary>
		/// Set once a tooltip has been attempted for the current rest position, so the tooltip is
		/// built at most once until the mouse moves.
		/// </summary>
		private bool _bHovered;
		/// <summary>
		/// True after a mouse move over the text area and false after the mouse leaves; the timer
		/// only builds tooltips while it is true.
		/// </summary>
		private bool _bWindowInFront;
		/// <summary>
		/// Last value given to OnVisibilityChanged. Only consulted when visibility notification is
		/// enabled; otherwise monitoring lines are always updated.
		/// </summary>
		private bool _bVisible;
		private bool _bVisibilityChangeNotificationEnabled;
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		/// <summary>
		/// Read-only state wanted while offline. The online branches of AdaptOnlineMode force the
		/// buffer read-only, and the offline branch copies this value back to the buffer.
		/// </summary>
		private bool _readOnly;
		private SynEdControl _synEdControl;
		private ToolTip _toolTip;
		private System.Windows.Forms.Timer _timer;
		private IContainer components;
		/// <summary>
		/// Maps each MarkRange returned by the buffer to the tag passed to Mark, so UnmarkAll can
		/// remove the marks of one tag.
		/// </summary>
		private Hashtable _marks = new Hashtable();
		/// <summary>
		/// Reused between calls of OnVisiblePartChanged; it is cleared on each call before the
		/// visible physical lines are collected.
		/// </summary>
		private ArrayList _tempLineList = new ArrayList();
		/// <summary>
		/// The field initializers make the extensions non-null before a handle exists.
		/// OnHandleCreated replaces all six with fresh instances before adding them to the control.
		/// </summary>
		private BookmarkExtension _bookmarkExtension = new BookmarkExtension();
		private BreakpointMarginExtension _breakpointMarginExtension = new BreakpointMarginExtension();
		private BreakpointTextAreaExtension _breakpointTextAreaExtension = new BreakpointTextAreaExtension();
		private CurrentStatementMarginExtension _currentStatementMarginExtension = new CurrentStatementMarginExtension();
		private CurrentStatementTextAreaExtension _currentStatementTextAreaExtension = new CurrentStatementTextAreaExtension();
		private ImplicitReturnExtension _implicitReturnExtension = new ImplicitReturnExtension();
		/// <summary>
		/// Client-area rectangle of the identifier whose tooltip is shown; empty means no tooltip.
		/// A mouse move out of it hides the tooltip, and a hover inside it keeps the tooltip.
		/// </summary>
		private Rectangle _toolTipRectangle = Rectangle.Empty;
		/// <summary>
		/// Reused buffer for the tooltip text; HandleMouseHover resets its length before building.
		/// </summary>
		private StringBuilder _toolTipText = new StringBuilder();
		/// <summary>
		/// OnMouseMove writes the mouse position here and _timer_Tick copies it to
		/// _currentHoverPosition. Equal values on a tick mean the mouse has stayed still since the
		/// previous tick.
		/// </summary>
		private Point _currentMousePosition = Point.Empty;
		private Point _currentHoverPosition = Point.Empty;
		/// <summary>
		/// Size seen on the last timer tick; a difference means the view was resized, and the
		/// visible monitoring lines are recomputed.
		/// </summary>
		private Size _currentSize = Size.Empty;
		/// <summary>
		/// Starts as true; EnableInputAssistant changes it, and IsEnabled combines it with the
		/// buffer's read-only state.
		/// </summary>
		private bool _bInputAssistant = true;

		/// <summary>
		/// Win32 import that returns the handle of the window under a screen point.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr WindowFromPoint(POINT point);
		#region uninteresting_functions_from_old_code
		/// <summary>
		/// Finds the inline watch box drawn at client point (x, y), or null. The point is turned
		/// into a document offset, and the tokens of its line are then walked. A token that is a
		/// Chunk carrying a WatchBox is hit when x lies within the box's measured width to the left
		/// of the token's end. For example, a token ending at x = 300 with a box 40 pixels wide is
		/// hit for x from 260 to 300. The Graphics object only serves for measuring and is disposed
		/// by the using block.
		/// </summary>
		private WatchBox GetWatchBox(int x, int y)
		{
			ITextDocument textDocument = GetTextDocument(false);
			if (textDocument == null)
			{
				return null;
			}
			// An offset equal to the document length, past the last character, is treated as a
			// miss just like a negative one.
			int nOffset = this._synEdControl.XYToOffset(x, y);
			if (nOffset < 0 || nOffset >= textDocument.Length)
			{
				return null;
			}
			int nLine = textDocument.FindLineByOffset(nOffset);
			if (nLine < 0)
			{
				return null;
			}
			int nLineStartOffset = textDocument.GetLineStartOffset(nLine);
			int nLineEndOffset = textDocument.GetLineEndOffset(nLine);
			// Token offsets are relative to the line start; the loop ends at the end of the token
			// chain or at the first token that starts after the line end.
			PELTELOR.ElreVia.Controls.Controls.Token token = this._synEdControl.GetToken(nLine, 0);
			using (Graphics graphics = this._synEdControl.TextArea.CreateGraphics())
			{
				while (token != null && nLineStartOffset + token.Offset <= nLineEndOffset)
				{
					WatchBox watchBox = token is PELTELOR.ElreVia.Controls.Controls.Chunk ? ((PELTELOR.ElreVia.Controls.Controls.Chunk)token).InlineTextBox as WatchBox : null;
					if (watchBox != null)
					{
						// The end position is returned as an object and can be something other
						// than a Point; such tokens are skipped.
						object objEnd = this._synEdControl.OffsetToXY(nLine, token.Offset + token.Length);
						if (objEnd is Point)
						{
							Point ptEnd = (Point)objEnd;
							if (x >= ptEnd.X - watchBox.CalculateWidth(graphics) && x <= ptEnd.X)
							{
								return watchBox;
							}
						}
					}
					token = token.Next;
				}
			}
			return null;
		}
        #endregion

		public override InlineMonitoring InlineMonitoring
		{
			get { return _inlineMonitoring; }
		}

		/// <summary>
		/// Stores the collaborators and sets _bInitialized; the control and its text are not
		/// touched here. Null editor or provider is rejected, while null icons are accepted.
		/// monitoringMode later decides the online view in AdaptOnlineMode and the result of
		/// IsDeclarationEditor.
		/// </summary>
		public void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, MonitoringMode monitoringMode, bool bAutoDeclare)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}
			if (textDocumentProvider == null)
			{
				throw new ArgumentNullException("textDocumentProvider");
			}
			this._editor = editor;
			this._smallIcon = smallIcon;
			this._largeIcon = largeIcon;
			this._textDocumentProvider = textDocumentProvider;
			this._monitoringMode = monitoringMode;
			this._bAutoDeclare = bAutoDeclare;
			this._bInitialized = true;
		} // Initialize

		/// <summary>
		/// Every mode except InlineMonitoring counts as a declaration editor. This flag selects the
		/// implicit-return handling in Select and the IsDeclaration flag on the function-block
		/// formatter.
		/// </summary>
		public override bool IsDeclarationEditor()
		{
			return _monitoringMode != MonitoringMode.InlineMonitoring;
		} // IsDeclarationEditor

		/// <summary>
		/// Both instances must be initialized, because _editor is dereferenced without a check.
		/// Equality needs the same project handle, the same object guid and an equal online state.
		/// </summary>
		public override bool Equals(object obj)
		{
			IECTextEditor iObj = obj as IECTextEditor;
			return iObj != null && this._editor.ProjectHandle == iObj._editor.ProjectHandle && this._editor.ObjectGuid == iObj._editor.ObjectGuid && this._onlineState.Equals(iObj._onlineState);
		} // Equals

		/// <summary>
		/// XORs the hash codes of the three values that Equals compares, so equal editors get equal
		/// hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			return this._editor.ProjectHandle.GetHashCode() ^ this._editor.ObjectGuid.GetHashCode() ^ this._onlineState.GetHashCode();
		} // GetHashCode

		#region Win Form Designer stuff
		internal SynEdControl SynEdControl { get { return _synEdControl; } }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container owns the tooltip and the timer, so disposing it also stops
			// the hover timer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			} // if

			base.Dispose(disposing);
		}

		/// <summary>
		/// Copies every editor option from OptionsHelper onto the control's properties. Before the
		/// handle exists it returns at once, which is why OnHandleCreated calls it again.
		/// OnOptionChanged repeats it whenever the editor option key changes.
		/// </summary>
		private void UpdateProperties()
		{
			if (!this.IsHandleCreated)
			{
				return;
			}
			this._synEdControl.Properties.TabSize = OptionsHelper.TabSize;
			this._synEdControl.Properties.IndentSize = OptionsHelper.IndentSize;
			this._synEdControl.Properties.NoTabs = OptionsHelper.NoTabs;
			this._synEdControl.Properties.UndoCount = OptionsHelper.UndoCount;
			this._synEdControl.Properties.Wrap = OptionsHelper.Wrap;
			this._synEdControl.Properties.MaxLineLength = OptionsHelper.MaxLineLength;
			this._synEdControl.Properties.Folding = OptionsHelper.Folding;
			this._synEdControl.Properties.Font = OptionsHelper.Font;
			this._synEdControl.Properties.FontSize = OptionsHelper.FontSize;
			this._synEdControl.Properties.LineHighlight = OptionsHelper.LineHighlight;
			this._synEdControl.Properties.LineHighlightColor = OptionsHelper.LineHighlightColor;
			this._synEdControl.Properties.BracketHighlight = OptionsHelper.BracketHighlight;
			this._synEdControl.Properties.BracketHighlightColor = OptionsHelper.BracketHighlightColor;
			this._synEdControl.Properties.EolMarkers = OptionsHelper.EolMarkers;
			this._synEdControl.Properties.EolMarkerColor = OptionsHelper.EolMarkerColor;
			this._synEdControl.Properties.WrapGuide = OptionsHelper.WrapGuide;
			this._synEdControl.Properties.WrapGuideColor = OptionsHelper.WrapGuideColor;
			this._synEdControl.Properties.CaretColor = OptionsHelper.CaretColor;
			this._synEdControl.Properties.SelectionColor = OptionsHelper.SelectionColor;
			this._synEdControl.Properties.MarginBackgroundColor = OptionsHelper.MarginBackgroundColor;
			this._synEdControl.Properties.MarginForegroundColor = OptionsHelper.MarginForegroundColor;
			this._synEdControl.Properties.MarginHighlightColor = OptionsHelper.MarginHighlightColor;
			this._synEdControl.Properties.MarginBracketHighlight = OptionsHelper.MarginBracketHighlight;
			this._synEdControl.Properties.MarginBracketHighlightColor = OptionsHelper.MarginBracketHighlightColor;
			this._synEdControl.Properties.MarginFocusBorderColor = OptionsHelper.MarginFocusBorderColor;
			this._synEdControl.Properties.MarginNoFocusBorderColor = OptionsHelper.MarginNoFocusBorderColor;
			this._synEdControl.Properties.MarginFont = OptionsHelper.MarginFont;
			this._synEdControl.Properties.MarginFontSize = OptionsHelper.MarginFontSize;
			this._synEdControl.Properties.MarginFontStyle = OptionsHelper.MarginFontStyle;
			this._synEdControl.Properties.MarginLineNumbers = OptionsHelper.MarginLineNumbers;
			this._synEdControl.Properties.MarginHighlightCurrentLine = OptionsHelper.MarginHighlightCurrentLine;
			this._synEdControl.Properties.MarginClickAction = OptionsHelper.MarginClickAction;
			this._synEdControl.Properties.MarginShiftClickAction = OptionsHelper.MarginShiftClickAction;
			this._synEdControl.Properties.MarginControlClickAction = OptionsHelper.MarginControlClickAction;
			this._synEdControl.Properties.MarginAltClickAction = OptionsHelper.MarginAltClickAction;
			// Each token class gets a new SyntaxStyle built from its foreground and background
			// colour and font style. The style is stored under the token marker's id, the same id
			// that OnLineChangeCommitted tests.
			this._synEdControl.Properties.FoldLineStyle = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.FoldLineForegroundColor, OptionsHelper.FoldLineBackgroundColor, OptionsHelper.FoldLineFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.BOOLEAN] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.BooleanForegroundColor, OptionsHelper.BooleanBackgroundColor, OptionsHelper.BooleanFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DATE] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DateForegroundColor, OptionsHelper.DateBackgroundColor, OptionsHelper.DateFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DATE_AND_TIME] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DateAndTimeForegroundColor, OptionsHelper.DateAndTimeBackgroundColor, OptionsHelper.DateAndTimeFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DURATION] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DurationForegroundColor, OptionsHelper.DurationBackgroundColor, OptionsHelper.DurationFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.TIME_OF_DAY] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.TimeOfDayForegroundColor, OptionsHelper.TimeOfDayBackgroundColor, OptionsHelper.TimeOfDayFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DOUBLE_BYTE_STRING] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DoubleByteStringForegroundColor, OptionsHelper.DoubleByteStringBackgroundColor, OptionsHelper.DoubleByteStringFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.SINGLE_BYTE_STRING] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.SingleByteStringForegroundColor, OptionsHelper.SingleByteStringBackgroundColor, OptionsHelper.SingleByteStringFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.INTEGER] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.IntegerForegroundColor, OptionsHelper.IntegerBackgroundColor, OptionsHelper.IntegerFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.REAL] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.RealForegroundColor, OptionsHelper.RealBackgroundColor, OptionsHelper.RealFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.COMMENT] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.CommentForegroundColor, OptionsHelper.CommentBackgroundColor, OptionsHelper.CommentFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DOC_COMMENT] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DocCommentForegroundColor, OptionsHelper.DocCommentBackgroundColor, OptionsHelper.DocCommentFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.PRAGMA] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.PragmaForegroundColor, OptionsHelper.PragmaBackgroundColor, OptionsHelper.PragmaFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.DIRECT_VARIABLE] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.DirectVariableForegroundColor, OptionsHelper.DirectVariableBackgroundColor, OptionsHelper.DirectVariableFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.IDENTIFIER] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.IdentifierForegroundColor, OptionsHelper.IdentifierBackgroundColor, OptionsHelper.IdentifierFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.OPERATOR] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.OperatorForegroundColor, OptionsHelper.OperatorBackgroundColor, OptionsHelper.OperatorFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.KEYWORD] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.KeywordForegroundColor, OptionsHelper.KeywordBackgroundColor, OptionsHelper.KeywordFontStyle);
			this._synEdControl.Properties.SyntaxStyles[AbstractTokenMarker.ERROR] = new SyntaxStyle(this._synEdControl.Properties, OptionsHelper.ErrorForegroundColor, OptionsHelper.ErrorBackgroundColor, OptionsHelper.ErrorFontStyle);
			this._synEdControl.Properties.ViewWhitespace = OptionsHelper.ViewWhitespace;
			this._synEdControl.Properties.ViewIndentationGuides = OptionsHelper.ViewIndentationGuides;
		} // UpdateProperties

		/// <summary>
		/// Runs when the online display options change. Only inline monitoring depends on them, so
		/// its values are refilled from the current document, the tokens carrying the watch boxes
		/// are rebuilt, and the visible lines are sent to it again. Without a handle or inline
		/// monitoring it does nothing.
		/// </summary>
		private void AdaptGlobalDisplayMode()
		{
			if (!IsHandleCreated)
			{
				return;
			}
			if (_inlineMonitoring != null)
			{
				_inlineMonitoring.Refill(_onlineState, GetTextDocument(false), true);
				_synEdControl.InvalidateTokens();
				OnVisiblePartChanged(this, EventArgs.Empty);
			} // if
		} // AdaptGlobalDisplayMode

		/// <summary>
		/// The order matters. The token marker and the options must be in place before
		/// AdaptOnlineMode, which is skipped until a handle exists, sets up the online view at the
		/// end. The extensions are newly created on each handle creation, added to the margin or
		/// text area and then bound to this editor.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			this._synEdControl.Buffer.TokenMarker = new TokenMarker(this);
			this._synEdControl.VisiblePartChanged += new EventHandler(this.OnVisiblePartChanged);
			this.UpdateProperties();
			SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(this.OnOptionChanged);
			this._bookmarkExtension = new BookmarkExtension();
			this._breakpointMarginExtension = new BreakpointMarginExtension();
			this._breakpointTextAreaExtension = new BreakpointTextAreaExtension();
			this._currentStatementMarginExtension = new CurrentStatementMarginExtension();
			this._currentStatementTextAreaExtension = new CurrentStatementTextAreaExtension();
			this._implicitReturnExtension = new ImplicitReturnExtension();
			this._synEdControl.MarginArea.AddExtension(_bookmarkExtension);
			this._synEdControl.MarginArea.AddExtension(_breakpointMarginExtension);
			this._synEdControl.MarginArea.AddExtension(_currentStatementMarginExtension);
			this._synEdControl.TextArea.AddExtension(-40, this._breakpointTextAreaExtension);
			this._synEdControl.TextArea.AddExtension(-39, this._currentStatementTextAreaExtension);
			this._synEdControl.TextArea.AddExtension(-38, this._implicitReturnExtension);
			_bookmarkExtension.Initialize(this);
			_breakpointMarginExtension.Initialize(this);
			_breakpointTextAreaExtension.Initialize(this);
			_currentStatementMarginExtension.Initialize(this);
			_currentStatementTextAreaExtension.Initialize(this);
			_implicitReturnExtension.Initialize(this);
			this.AdaptOnlineMode();
		} // OnHandleCreated

		/// <summary>
		/// Undoes OnHandleCreated. Removing a new delegate for the same target and method detaches
		/// the option handler that was added before. Inline monitoring is disposed and set to null,
		/// so a later AdaptOnlineMode creates a new one. The six extensions are unbound from this
		/// editor.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			SystemInstances.OptionStorage.OptionChanged -= new OptionEventHandler(this.OnOptionChanged);
			if (this._inlineMonitoring != null)
			{
				this._inlineMonitoring.Dispose();
				this._inlineMonitoring = null;
			}
			if (this._bookmarkExtension != null)
			{
				this._bookmarkExtension.Uninitialize();
			}
			if (this._breakpointMarginExtension != null)
			{
				this._breakpointMarginExtension.Uninitialize();
			}
			if (this._breakpointTextAreaExtension != null)
			{
				this._breakpointTextAreaExtension.Uninitialize();
			}
			if (this._currentStatementMarginExtension != null)
			{
				this._currentStatementMarginExtension.Uninitialize();
			}
			if (this._currentStatementTextAreaExtension != null)
			{
				this._currentStatementTextAreaExtension.Uninitialize();
			}
			if (this._implicitReturnExtension != null)
			{
				this._implicitReturnExtension.Uninitialize();
			}
		} // OnHandleDestroyed

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IECTextEditor));
			this._synEdControl = new PELTELOR.ElreVia.Controls.Controls.SynEdControl();
			this._toolTip = new System.Windows.Forms.ToolTip(this.components);
			this._timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			this._synEdControl.AcceptsEnter = true;
			this._synEdControl.AcceptsEscape = true;
			this._synEdControl.AcceptsTab = true;
			this._synEdControl.CaretPosition = 0;
			this._synEdControl.ControlReturnForNewline = false;
			resources.ApplyResources(this._synEdControl, "_synEdControl");
			this._synEdControl.FirstLine = 0;
			this._synEdControl.HorizontalOffset = 0;
			this._synEdControl.MultiSelect = false;
			this._synEdControl.Name = "_synEdControl";
			this._synEdControl.Overwrite = false;
			this._synEdControl.PaintReadOnlyState = true;
			this._synEdControl.SelectedText = null;
			this._synEdControl.Selection = new PELTELOR.ElreVia.Controls.Controls.Selection[0];
			this._synEdControl.SingleLine = false;
			this._synEdControl.SingleLineCueEvenIfFocused = true;
			this._synEdControl.SingleLineCueText = "";
			this._synEdControl.MarginContextMenu += new System.EventHandler(this.OnMarginContextMenu);
			this._synEdControl.TextAreaContextMenu += new System.EventHandler(this.OnTextAreaContextMenu);
			this._timer.Enabled = true;
			this._timer.Interval = 200;
			this._timer.Tick += new System.EventHandler(this._timer_Tick);
			this.Controls.Add(this._synEdControl);
			resources.ApplyResources(this, "$this");
			this.Name = "IECTextEditor";
			this.ResumeLayout(false);
		} // InitializeComponent

		#endregion Component Designer generated code
		#endregion

		/// <summary>
		/// Unpacks nPosition into a line id and an in-line offset. The absolute start is the line's
		/// start offset plus that offset. A positive length selects forward, a negative one selects
		/// the nLength characters before the start, and zero clears the selection. The caret always
		/// ends up at the start. For example, line start 120, offset 4 and length -3 give the range
		/// 121..124 with the caret at 124, the form GetSelection returns when the caret sits at the
		/// end of a selection.
		/// </summary>
		public void Select(long nPosition, int nLength)
		{
			// get startLine id and offset
			// calculate physical offset and length
			long nStartLineId;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nStartLineId, out nOffset);
			ITextDocument textDocument = GetTextDocument(false);
			Debug.Assert(textDocument != null);
			int nStartLineNr = textDocument.FindLineById(nStartLineId);
			if (nStartLineNr >= 0)
			{
				// Any exception while resolving offsets or talking to the watch list is swallowed;
				// the selection is then whatever was set before the failure.
				try
				{
					int nStartOffset = textDocument.GetLineStartOffset(nStartLineNr) + nOffset;
					Selection selection = null;
					if (nLength > 0)
					{
						// Both ends are clamped with LimitOffset, so a length that runs past the
						// text still gives a valid range ending at the document end.
						selection = new RangeSelection(LimitOffset(nStartOffset, textDocument), LimitOffset(nStartOffset + nLength, textDocument));
					}
					else if (nLength < 0)
					{
						selection = new RangeSelection(LimitOffset(nStartOffset + nLength, textDocument), LimitOffset(nStartOffset, textDocument));
					}
					this._synEdControl.SetSelection(selection);
					this._synEdControl.MoveCaretPosition(LimitOffset(nStartOffset, textDocument));

					// HACK to provide Optimize/Show Fragments in Watchlist editor
					// select the word at cursor in the watchlist
					if (_watchListView is IWatchListView4)
					{
						// Picks the word the watch list should select. Leading whitespace is
						// skipped, and then letters, digits and underscores are taken. For "
						// speed := 1", the word "speed" is taken from indexes 2 to 7. An empty
						// string is sent when the word is empty or reaches the line end, so "
						// speed" alone sends "".
						string stText = textDocument.GetLineText(nStartLineNr);
						int nStartIndex = 0;
						for (; nStartIndex < stText.Length; nStartIndex++)
						{
							if (!Char.IsWhiteSpace(stText[nStartIndex]))
							{
								break;
							}
						}
						int nEndIndex = nStartIndex;
						for (; nEndIndex < stText.Length; nEndIndex++)
						{
							if (!Char.IsLetterOrDigit(stText[nEndIndex]) && stText[nEndIndex] != '_')
							{
								break;
							}
						}
						int nLen = nEndIndex - nStartIndex;
						string stExp = nLen > 0 && nEndIndex < stText.Length ? stText.Substring(nStartIndex, nLen) : String.Empty;
						((IWatchListView4)_watchListView).SelectExpression(stExp);
					}
					// END of HACK
					this.Focus();
				}
				catch
				{
				}
			}
			else 
			{
				// check breakpoints, whether we have to set the cursor at the end of the text (of an implementation)
				if (OnlineState.OnlineApplication != Guid.Empty && !IsDeclarationEditor())
				{
					// A line id missing from the document can still be the implicit return
					// position reported by the breakpoint manager. That position is shown as the
					// very end of the text, which matches GetSelection mapping a caret at the end
					// back to it.
					long nImplicitReturnPosition;
					int nImplicitReturnLength;
					if (BPMgr.GetImplicitReturnPosition(ProjectHandle, ObjectGuid, out nImplicitReturnPosition, out nImplicitReturnLength))
					{
						if (nPosition == nImplicitReturnPosition)
						{
							_synEdControl.SetSelection(new RangeSelection(textDocument.Length, textDocument.Length));
							_synEdControl.MoveCaretPosition(textDocument.Length);
							this.Focus();
							return;
						}
					} // if
					this._synEdControl.Selection = null;
				}
				else
				{
					this._synEdControl.Selection = null;
				}
			} // if
		} // Select

		/// <summary>
		/// Clamps an offset into 0..Length. The document length itself is allowed because it is the
		/// position after the last character. For example, -5 becomes 0 and Length + 3 becomes
		/// Length.
		/// </summary>
		private static int LimitOffset(int nOffset, PELTELOR.ElreVia.TextDocument.ITextDocument textDocument)
		{
			Debug.Assert(textDocument != null);
			if (nOffset < 0)
			{
				nOffset = 0;
			}
			if (nOffset > textDocument.Length)
			{
				nOffset = textDocument.Length;
			}
			return nOffset;
		} // LimitOffset

		/// <summary>
		/// Removes from the buffer every mark whose stored tag equals the given one under
		/// Object.Equals, so a null tag matches marks that were added with a null tag. The buffer
		/// mark is removed by the offset and length recorded in its MarkRange.
		/// </summary>
		public void UnmarkAll(object tag)
		{
			foreach (DictionaryEntry entry in this._marks)
			{
				MarkRange markRange = (MarkRange)entry.Key;
				object objectMark = entry.Value;
				if (Object.Equals(objectMark, tag))
				{
					this._synEdControl.Buffer.RemoveMark(markRange.Offset, markRange.Length);
				} // if
			} // foreach
		} // UnmarkAll

		/// <summary>
		/// Throws ApplicationException until Initialize has stored an editor; ObjectGuid,
		/// ProjectHandle and the object accessors all go through it.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				if (!this._bInitialized)
				{
					throw new ApplicationException("This instance has not been initialized yet.");
				}
				return this._editor;
			}
		} // Editor

		/// <summary>
		/// Resolves the packed position like Select, but without checking whether the line id was
		/// found. A length below 1 is raised to 1, so a zero-length request still marks one
		/// character. A failing lookup or AddMark is swallowed and nothing is marked. The MarkRange
		/// is only recorded when the buffer returned one.
		/// </summary>
		public void Mark(long nPosition, int nLength, object tag)
		{
			// get startLine id and offset
			// calculate physical offset and length
			long nStartLineId;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nStartLineId, out nOffset);
			ITextDocument textDocument = GetTextDocument(false);
			Debug.Assert(textDocument != null);
			int nStartLineNr = textDocument.FindLineById(nStartLineId);
			try
			{
				int nStartOffset = textDocument.GetLineStartOffset(nStartLineNr) + nOffset;
				nLength = Math.Max(nLength, 1);
				MarkRange markRange = this._synEdControl.Buffer.AddMark(nStartOffset, nLength);
				if (markRange != null)
				{
					this._marks[markRange] = tag;
				} // if
			}
			catch
			{
			}
		} // Mark

		/// <summary>
		/// Returns the caret or selection as a packed position and a signed length. A positive
		/// length means the caret is at the selection start, and a negative one means it is at the
		/// end. For example, a selection from 10 to 15 with the caret at 15 gives the position of
		/// offset 15 and length -5, which Select turns back into the same selection and caret. The
		/// watch list's chosen expression is applied first, so online this reports the watch-list
		/// choice.
		/// </summary>
		public void GetSelection(out long nPosition, out int nLength)
		{
			TakeSelectionFromWatchList();

			ITextDocument textDocument = GetTextDocument(false);
			Debug.Assert(textDocument != null);

			// get current cursor line (absolute)
			int nCursorPos = this._synEdControl.CaretLine;
			// get current column
			int nCursorOffset = this._synEdControl.CaretPosition - this._synEdControl.Buffer.GetLineStartOffset(nCursorPos);

			long nStartPos;
			int nLenNextStat;
			// While online with the caret at or past the end of the buffer, the implicit return
			// position and its length from the breakpoint manager are returned. This is the
			// reverse of the end-of-text case in Select.
			if (OnlineState.OnlineApplication != Guid.Empty
				&& this._synEdControl.CaretPosition >= this._synEdControl.Buffer.Length
				&& BPMgr.GetImplicitReturnPosition(ProjectHandle, ObjectGuid, out nStartPos, out nLenNextStat))
			{
				nPosition = nStartPos;
				nLength = nLenNextStat;
			}
			else
			{

			// get start of selection
			if (this._synEdControl.CaretPosition <= this._synEdControl.Buffer.Length
				&& this._synEdControl.SelectionCount == 1) // HACK : always take first one
			{
				// Only a single selection is interpreted. When the caret is at neither end of it,
				// or there are several selections, the caret position with length 0 is returned.
				Selection selStart = this._synEdControl.Selection[0];
				int nSelStartLine = selStart.StartLine;
				int nSelStartOffset = selStart.Start - this._synEdControl.Buffer.GetLineStartOffset(nSelStartLine);

				int nSelEndLine = selStart.EndLine;
				int nSelEndOffset = selStart.End - this._synEdControl.Buffer.GetLineStartOffset(nSelEndLine);
				
				if (nSelStartLine == nCursorPos && nSelStartOffset == nCursorOffset)
				{
					nPosition = PositionHelper.CombinePosition(textDocument.GetLineId(nSelStartLine),
						(short)nSelStartOffset);
					nLength = selStart.End - selStart.Start;
					return;
				}
				if (nSelEndLine == nCursorPos && nSelEndOffset == nCursorOffset)
				{
					nPosition = PositionHelper.CombinePosition(textDocument.GetLineId(nSelEndLine),
						(short)nSelEndOffset);
					// Start minus End is negative here, marking that the caret sits at the end of
					// the selection.
					nLength = selStart.Start - selStart.End;
					return;
				}
			}
			nPosition = PositionHelper.CombinePosition(textDocument.GetLineId(nCursorPos),
				(short)nCursorOffset);
			nLength = 0;
			}
		} // GetSelection

		/// <summary>
		/// Lets the watch list's selected expression drive the editor selection. The whole editor
		/// text is scanned, and the first identifier token that equals the expression, ignoring
		/// case, is selected with the caret at its start. An empty expression, or one not found,
		/// leaves an empty selection at offset 0. Any exception is swallowed.
		/// </summary>
		private void TakeSelectionFromWatchList()
		{
			if (!(_watchListView is IWatchListView4))
			{
			    return;
			}
			try
			{
				bool bIsArray;
				string stExpr = ((IWatchListView4)_watchListView).GetSelectedExpression(true, out bIsArray);
				if (!string.IsNullOrEmpty(stExpr))
				{
					// search in this text
					IScanner scn = SystemInstances.LanguageModelMgr.CreateScanner(this._synEdControl.Text, false, false, false, false);
					// A single token object is reused; the scanner fills it on each GetNext until
					// end of input.
					IToken token = new TokenBase();
					while (scn.GetNext(ref token) != TokenType.EOF)
					{
						if (token.Type == TokenType.Identifier)
						{
							string stText = scn.GetTokenText(token);
							if (string.Equals(stText, stExpr, StringComparison.OrdinalIgnoreCase))
							{
								ITextDocument textDocument = GetTextDocument(false);
								Debug.Assert(textDocument != null);
								_synEdControl.SetSelection(new RangeSelection(LimitOffset(token.SourceOffset, textDocument), LimitOffset(token.SourceOffset + token.Length, textDocument)));
								_synEdControl.MoveCaretPosition(LimitOffset(token.SourceOffset, textDocument));
								return;
							}
						}
					}
				}
				// the identifier shown in the watchlist has not been found - take an other search strategy
				// select nothing !!!
				_synEdControl.SetSelection(new RangeSelection(0, 0));
				_synEdControl.MoveCaretPosition(0);
			}
			catch
			{
			}
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			long nStartLineId1;
			short nOffset1;
			PositionHelper.SplitPosition(nPosition1, out nStartLineId1, out nOffset1);

			long nStartLineId2;
			short nOffset2;
			PositionHelper.SplitPosition(nPosition2, out nStartLineId2, out nOffset2);

			ITextDocument textDocument = GetTextDocument(false);
			Debug.Assert(textDocument != null);
			int nStartLineNr1 = textDocument.FindLineById(nStartLineId1);
			int nStartLineNr2 = textDocument.FindLineById(nStartLineId2);

			if (nStartLineNr1 != nStartLineNr2)
			{
				return nStartLineNr1 - nStartLineNr2;
			}
			return nOffset1 - nOffset2;
		} // ComparePositions

		//##############################################################################################
		// IEditorView  Interface implementation:

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			// While the watch list replaces the control, it answers for every command, including
			// ones this class would handle itself. An unknown guid yields false.
			if (_watchListView != null)
			{
				return _watchListView.CanExecuteStandardCommand(commandGuid);
			}
			if (commandGuid == GUID_EDITUNDO)
			{
				return this._synEdControl.CanUndo;
			}
			if (commandGuid == GUID_EDITREDO)
			{
				return this._synEdControl.CanRedo;
			}
			if (commandGuid == GUID_EDITCUT)
			{
				return this._synEdControl.CanCut;
			}
			if (commandGuid == GUID_EDITCOPY)
			{
				return this._synEdControl.CanCopy;
			}
			if (commandGuid == GUID_EDITPASTE)
			{
				return this._synEdControl.CanPaste;
			}
			if (commandGuid == GUID_EDITDELETE)
			{
				return this._synEdControl.CanDelete;
			}
			if (commandGuid == GUID_EDITSELECTALL)
			{
				return this._synEdControl.CanSelectAll;
			}
			return false;
		} // CanExecuteStandardCommand

		public Control Control
		{
			get { return this; }
		} // Control

		/// <summary>
		/// A new one-element array on each access; it lists only the control, even while the watch
		/// list is the displayed child.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				Control[] aControl = new Control[1];
				aControl[0] = this._synEdControl;
				return aControl;
			}
		} // Panes

		public Icon LargeIcon
		{
			get
			{
				if (!this._bInitialized)
				{
					throw new ApplicationException("This instance has not been initialized yet.");
				}
				return this._largeIcon;
			}
		} // LargeIcon

		public string Caption
		{
			get { return string.Empty; }
		} // Caption

		/// <summary>
		/// The caption is always empty, so the text starts with a line break followed by the online
		/// state string built from the application and instance path.
		/// </summary>
		public string Description
		{
			get
			{
				return string.Format("{0}\r\n{1}", this.Caption, StringHelper.GetOnlineStateString(this._onlineState.OnlineApplication, this._onlineState.InstancePath));
			}
		} // Description

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; }
		} // DefaultDockingPosition

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			// Mirrors CanExecuteStandardCommand. With a watch list present, every command goes to
			// it, and unknown guids are ignored in both branches.
			if (_watchListView != null)
			{
				_watchListView.ExecuteStandardCommand(commandGuid);
				return;
			}
			if (commandGuid == GUID_EDITUNDO)
			{
				this._synEdControl.Undo();
			}
			else if (commandGuid == GUID_EDITREDO)
			{
				this._synEdControl.Redo();
			}
			else if (commandGuid == GUID_EDITCUT)
			{
				this._synEdControl.Cut();
			}
			else if (commandGuid == GUID_EDITCOPY)
			{
				this._synEdControl.Copy();
			}
			else if (commandGuid == GUID_EDITPASTE)
			{
				this._synEdControl.Paste();
			}
			else if (commandGuid == GUID_EDITDELETE)
			{
				this._synEdControl.Delete();
			}
			else if (commandGuid == GUID_EDITSELECTALL)
			{
				this._synEdControl.SelectAll();
			}
		} // ExecuteStandardCommand

		public Icon SmallIcon
		{
			get
			{
				if (!this._bInitialized)
				{
					throw new ApplicationException("This instance has not been initialized yet.");
				}
				return this._smallIcon;
			}
		} // SmallIcon

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document | DockingPosition.Floating | DockingPosition.Bottom | DockingPosition.Left | DockingPosition.Right | DockingPosition.Top; }
		} // PossibleDockingPositions

		public IMetaObject GetObjectToRead()
		{
			return this.Editor.GetObjectToRead();
		} // GetObjectToRead

		/// <summary>
		/// Loads the document text into the control without it flowing back. The four content
		/// handlers are detached first, so assigning Text neither writes into the document nor
		/// triggers auto-declare. ReadOnly is lifted so the assignment is allowed. The finally
		/// block reattaches the handlers and restores ReadOnly even on the early return for a
		/// missing document. AdaptOnlineMode then refreshes the online view.
		/// </summary>
		public void Reload()
		{
			Debug.Assert(this._synEdControl != null);
			bool bOldReadOnly = this._synEdControl.Buffer.ReadOnly;
			try
			{
				this._synEdControl.Buffer.ReadOnly = false;
				// Removing before adding keeps exactly one subscription per handler across
				// repeated Reload calls; removing a handler that is not attached does nothing.
				this._synEdControl.ContentInserted -= new ContentInsertedEventHandler(this.OnContentInserted);
				this._synEdControl.ContentRemoved -= new ContentRemovedEventHandler(this.OnContentRemoved);
				this._synEdControl.ContentModifying -= new ContentModifyingEventHandler(this.OnContentModifying);
				this._synEdControl.LineChangeCommitted -= new LineChangeCommittedEventHandler(this.OnLineChangeCommitted);
				ITextDocument textDocument = GetTextDocument(false);
				if (textDocument == null)
				{
					ClearContent();
					return;
				}
				else
				{
					// Only a real difference replaces the text. Then the dirty flag and undo
					// history are reset, so the loaded text is the clean baseline. Equal text
					// leaves the undo history and caret untouched.
					if (this._synEdControl.Text != textDocument.Text)
					{
						this._synEdControl.Text = textDocument.Text;
						this._synEdControl.Buffer.Dirty = false;
						this._synEdControl.Buffer.ClearUndoHistory();
					} // if
				} // if
			}
			finally
			{
				this._synEdControl.ContentInserted += new ContentInsertedEventHandler(this.OnContentInserted);
				this._synEdControl.ContentRemoved += new ContentRemovedEventHandler(this.OnContentRemoved);
				this._synEdControl.ContentModifying += new ContentModifyingEventHandler(this.OnContentModifying);
				this._synEdControl.LineChangeCommitted += new LineChangeCommittedEventHandler(this.OnLineChangeCommitted);
				this._synEdControl.Buffer.ReadOnly = bOldReadOnly;
			}
			this.AdaptOnlineMode();
		} // Reload

		public Guid ObjectGuid
		{
			get { return this.Editor.ObjectGuid; }
		} // ObjectGuid

		/// <summary>
		/// Edits reach the document through the content handlers as they happen, so neither
		/// SetObject nor Save has any work to do.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// nothing to do here
		} // SetObject

		public int ProjectHandle
		{
			get { return this.Editor.ProjectHandle; }
		} // ProjectHandle

		public void Save(bool bCommit)
		{
			// nothing to do here
		} // Save

		public IMetaObject GetObjectToModify()
		{
			return this.Editor.GetObjectToModify();
		} // GetObjectToModify

		/// <summary>
		/// Keeps exactly one child control, the editor or the watch list. Nothing happens when the
		/// wanted control is already the single child. Controls.Clear removes the previous child
		/// without disposing it.
		/// </summary>
		private void SetControl(Control control)
		{
			if (this.Controls.Count == 1 && Object.ReferenceEquals(this.Controls[0], control))
			{
				return;
			}
			this.Controls.Clear();
			this.Controls.Add(control);
		} // SetControl

		/// <summary>
		/// Applies the online state to the view and does nothing before a handle exists. Offline,
		/// the editor is shown with its own read-only flag, the watch list is disposed and inline
		/// monitoring is cleared and dropped. Online, the monitoring mode picks the view, and each
		/// online mode leaves the buffer read-only. Every run ends by invalidating the breakpoint,
		/// current-statement and implicit-return extensions, so their markers follow the new state.
		/// </summary>
		private void AdaptOnlineMode()
		{
			if (!this.IsHandleCreated)
			{
				return;
			}
			Debug.Assert(this._synEdControl != null);
			if (this._onlineState.OnlineApplication == Guid.Empty || this._onlineState.InstancePath == null)
			{
				this.SetControl(this._synEdControl);
				this._synEdControl.Buffer.ReadOnly = this._readOnly;
				if (_watchListView != null)
				{
					_watchListView.Dispose();
					_watchListView = null;
				}
				if (this._inlineMonitoring != null)
				{
					// Refilling with an empty state and a null document clears the monitoring
					// values before the handler is detached and the reference dropped, and the
					// token rebuild removes the watch boxes from the text.
					this._inlineMonitoring.Refill(new OnlineState { InstancePath = null, OnlineApplication = Guid.Empty }, null, true);
					this._inlineMonitoring.Changed -= new InlineMonitoringEventHandler(this.OnInlineMonitoringChanged);
					this._inlineMonitoring = null;
					this._synEdControl.InvalidateTokens();
				}
			}
			else
			{
				// WatchList mode creates the view once through the component manager and then
				// reconfigures it on every run. It gets a read-only, fill-docked setup, the
				// current instance path and a refill, and replaces the editor as the single child.
				switch (_monitoringMode)
				{
					case MonitoringMode.WatchList:
						if (_watchListView == null)
						{
							_watchListView = (IWatchListView)ComponentManager.Singleton.CreateInstance(GUID_WATCHLISTVIEW);
						}
						System.Diagnostics.Debug.Assert(_watchListView != null);
						System.Diagnostics.Debug.Assert(_watchListView.Control != null);
						// An empty PersistenceGuid keeps the watch-list content from being
						// persisted; newer views also receive a second persistence id.
						_watchListView.PersistenceGuid = Guid.Empty; // no persistency
						if (_watchListView is IWatchListView5)
						{
							((IWatchListView5)_watchListView).PersistenceGuid2 = GUID_WATCHLISTPERSISTENCEGUID2;
						}
						_watchListView.ReadOnly = true;
						_watchListView.Control.Dock = DockStyle.Fill;
						_watchListView.InstancePath = _onlineState.InstancePath;
						// A visibility notification enabled before the watch list existed is
						// passed on now, together with an immediate visible state.
						if (_watchListView is INotifyOnVisibilityChanged)
						{
							if (_bVisibilityChangeNotificationEnabled)
							{
								((INotifyOnVisibilityChanged)_watchListView).EnableVisibilityChangeNotification();
								((INotifyOnVisibilityChanged)_watchListView).OnVisibilityChanged(true);
							}
						}
						_watchListView.Refill();
						SetControl(_watchListView.Control);
						_synEdControl.Buffer.ReadOnly = true;
						break;
					// Inline monitoring keeps the editor visible but read-only. The monitor is
					// created and subscribed once, refilled from the current document, and given
					// the visible lines.
					case MonitoringMode.InlineMonitoring:
						_synEdControl.Buffer.ReadOnly = true;
						if (this._inlineMonitoring == null)
						{
							this._inlineMonitoring = new InlineMonitoring();
							this._inlineMonitoring.Changed += new InlineMonitoringEventHandler(this.OnInlineMonitoringChanged);
						}
						this._inlineMonitoring.Refill(this._onlineState, this.GetTextDocument(false), true);
						this._synEdControl.InvalidateTokens();
						this.OnVisiblePartChanged(this, EventArgs.Empty);
						break;
					// In Edit mode the online state only makes the buffer read-only; no monitoring
					// view is created.
					case MonitoringMode.Edit:
						_synEdControl.Buffer.ReadOnly = true;
						break;
				} // switch
			} // if
			if (_breakpointMarginExtension != null)
			{
				_breakpointMarginExtension.Invalidate(true, true);
			} // if
			if (_breakpointTextAreaExtension != null)
			{
				_breakpointTextAreaExtension.Invalidate(true, true);
			} // if
			if (_currentStatementMarginExtension != null)
			{
				_currentStatementMarginExtension.Invalidate();
			} // if
			if (_currentStatementTextAreaExtension != null)
			{
				_currentStatementTextAreaExtension.Invalidate();
			} // if
			if (_implicitReturnExtension != null)
			{
				_implicitReturnExtension.Invalidate();
			} // if
		} // AdaptOnlineMode

		/// <summary>
		/// Looked up from the instance factory by the interface's full name on every access; the
		/// result is not cached.
		/// </summary>
		private static IBPManager BPMgr
		{
			get
			{
				return (IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName);
			}
		} // BPMgr

		/// <summary>
		/// bToModify decides whether the editor's modifiable or read-only object is asked for. The
		/// content handlers use true, and display code uses false. A null meta object yields a null
		/// document. All callers depend on Initialize having run.
		/// </summary>
		public override ITextDocument GetTextDocument(bool bToModify)
		{
			if (!this._bInitialized)
			{
				throw new ApplicationException("This instance has not been initialized yet.");
			}
			IMetaObject iMetaObject = null;
			if (bToModify)
			{
				iMetaObject = this.Editor.GetObjectToModify();
			}
			else
			{
				iMetaObject = this.Editor.GetObjectToRead();
			}
			if (iMetaObject == null)
			{
				return null;
			}
			return this._textDocumentProvider.GetTextDocument(iMetaObject.Object);
		} // GetTextDocument

		/// <summary>
		/// Works in two modes. With no access path (null, blank or ".") outside a parameter list,
		/// the items come from the input assistant categories through the IntelliSense builder.
		/// Otherwise the members of the access path are looked up in the precompile context.
		/// bIncludeKeywordsIfAppropriate is false on every path.
		/// </summary>
		public override IntelliSenseItem[] GetIntelliSenseItems(string stAccessPath, bool bParameter, out bool bIncludeKeywordsIfAppropriate)
		{
			bIncludeKeywordsIfAppropriate = false;
			if (!bParameter)
			{
				if (stAccessPath == null || stAccessPath.Trim().Length == 0 || stAccessPath == ".")
				{
					// Build InputAssistant Menu gemaess input assitant options
					bool bEnableIntelliSenseWithNamespace = SmartCodingOptionsHelper.EnableIntelliSenseWithNamespace;
					IInputAssistantCategory[] aIIAC = GetInputAssistantCategories(true);
					IIntelliSenseBuilder ib = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance(GUID_INTELLISENSEBUILDER);
					ib.Categories = aIIAC;
					IInputAssistantItem[] aItems = ib.GetItems("", ProjectHandle, ObjectGuid);
					List<IntelliSenseItem> list = new List<IntelliSenseItem>();
					for (int nI = 0; nI < aItems.Length; ++nI)
					{
						IInputAssistantItem2 iItem = aItems[nI] as IInputAssistantItem2;
						string stNamespace = null;
						bool bGVLPrefix = false;
						// Builds the namespace shown with an item. A global variable flagged for a
						// GVL prefix gets that prefix after its namespace. For example, namespace
						// "Lib" with prefix "GVL" gives "Lib.GVL", and no namespace gives "GVL"
						// alone.
						if (iItem is IInputAssistantItem5)
						{
							IInputAssistantItem5 iItem5 = iItem as IInputAssistantItem5;
							if (!string.IsNullOrEmpty(iItem5.Namespace))
							{
								stNamespace = iItem5.Namespace;
							}
							if (iItem5.GetFlag(ItemFlags.VariableGlobal) && iItem5.GetFlag(ItemFlags.GVLPrefix))
							{
								bGVLPrefix = true;
								if (!string.IsNullOrEmpty(stNamespace))
								{
									stNamespace = stNamespace + "." + iItem5.GVLPrefix;
								}
								else
								{
									stNamespace = iItem5.GVLPrefix;
								}
							}
						}
						string stItemName = iItem.Name;
						// The display name is qualified when the namespace option is on, and
						// always for GVL-prefixed globals. For example, "x" becomes "Lib.GVL.x".
						// The plain name is passed as well.
						if (bEnableIntelliSenseWithNamespace || bGVLPrefix)
						{
							if (!string.IsNullOrEmpty(stNamespace))
							{
								stItemName = stNamespace + "." + stItemName;
							}
						}
						list.Add(new IntelliSenseItem((Icon)iItem.Icon, iItem.Name, stNamespace, stItemName, iItem.Comment));
					}
					return list.ToArray();
				}
			}

			// Member lookup. Inside a parameter list only variables and function blocks are
			// requested, otherwise no flags are set. A null lookup result yields null rather than
			// an empty array.
			IPreCompileContext pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
			bool bIsImplementation;
			FindSubelementsFlags flags = 0;
			if (bParameter)
			{
				flags = FindSubelementsFlags.IncludeVariables | FindSubelementsFlags.IncludeFunctionBlocks;
			}
			IIdentifierInfo[] aInfo = pcc.FindSubelements(ObjectGuid, stAccessPath, flags, out bIsImplementation);
			if (aInfo == null)
			{
				return null;
			}
			IntelliSenseItem[] aIntelliSenseItem = new IntelliSenseItem[aInfo.Length];
			for (int nI = 0; nI < aInfo.Length; ++nI)
			{
				aIntelliSenseItem[nI] = new IntelliSenseItem(Common.GetIcon(aInfo[nI]), aInfo[nI].Name, aInfo[nI].Comment);
			}
			return aIntelliSenseItem;
		} // GetIntelliSenseItems

		/// <summary>
		/// Builds a quick tip for the first identifier found for the access path, provided it
		/// exposes a containing signature; otherwise it returns null. The header reads keyword,
		/// optional parent name, name and return type. For example, a function Add with a variable
		/// named Add of type INT gives "FUNCTION Add: INT". A library line and a documentation line
		/// follow when present, and then one parameter row per input, output or in-out variable.
		/// </summary>
		public override QuickTipData GetQuickTipData(string accessPath)
		{
			IPreCompileContext pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(System.Guid.Empty);
			FindSubelementsFlags flags = FindSubelementsFlags.IncludeFunctionBlocks | FindSubelementsFlags.IncludeVariables;
			bool isImplicitCall;
			IIdentifierInfo[] idArr = pcc.FindSubelements(ObjectGuid, accessPath, flags, out isImplicitCall);
			if ((idArr != null) && (idArr.Length > 0) && idArr[0] is IIdentifierInfo2)
			{
				ISignature signature = ((IIdentifierInfo2)(idArr[0])).ContainingSignature;
				if (signature != null)
				{
					QuickTipData quickTipData = new QuickTipData();
					LStringBuilder lsbDeclSection = new LStringBuilder();
					// POU types not listed here add no keyword; the header then starts with the
					// name.
					switch (signature.POUType)
					{
						case Operator.Action:
							lsbDeclSection.Append("ACTION ");
							break;
						case Operator.FB:
							lsbDeclSection.Append("FUNCTION_BLOCK ");
							break;
						case Operator.Function:
							lsbDeclSection.Append("FUNCTION ");
							break;
						case Operator.Program:
							lsbDeclSection.Append("PROGRAM ");
							break;
						case Operator.Method:
							lsbDeclSection.Append("METHOD ");
							break;
						case Operator.Property:
							lsbDeclSection.Append("PROPERTY ");
							break;
						case Operator.Struct:
							lsbDeclSection.Append("TYPE ");
							break;
						case Operator.VarAccess:
							lsbDeclSection.Append("VAR_ACCESS ");
							break;
						case Operator.VarConfig:
							lsbDeclSection.Append("VAR_CONFIG ");
							break;
						case Operator.VarGlobal:
							lsbDeclSection.Append("VAR_GLOBAL ");
							break;
					} // switch
					if (signature.ParentObjectGuid != Guid.Empty)
					{
						ISignature sigParent = ((ICompileContextCommon)pcc).GetSignature(signature.ParentObjectGuid);
						if (sigParent != null)
						{
							lsbDeclSection.Append(sigParent.OrgName + ".");
						}
					} // if
					lsbDeclSection.Append(signature.OrgName);
					IType retType = null;
					// The return type is taken from the variable whose name equals the signature's
					// name, ignoring case; when there is none, no ": type" is appended.
					foreach (IVariable var in signature.All)
					{
						if (string.Equals(var.Name, signature.Name, StringComparison.OrdinalIgnoreCase))
						{
							retType = var.Type;
							break;
						}
					} // foreach
					if (retType != null)
					{
						lsbDeclSection.Append(": ");
						lsbDeclSection.Append(retType.ToString());
					} // if
					QuickTipHeaderLine qtHeaderLineOverview = new QuickTipHeaderLine(lsbDeclSection.ToString(), FontStyle.Regular);
					quickTipData.AddHeaderLine(qtHeaderLineOverview);
					if (!String.IsNullOrEmpty(signature.LibraryPath))
					{
						QuickTipHeaderLine qtHeaderLineOrganizer = new QuickTipHeaderLine(signature.LibraryPath, FontStyle.Regular);
						quickTipData.AddHeaderLine(qtHeaderLineOrganizer);
					}
					if (signature.HasAttribute("''DOCU__COMMENT"))
					{
						string stDocSection = signature.GetAttributeValue("''DOCU__COMMENT");
						if (!string.IsNullOrEmpty(stDocSection))
						{
							// Cleanup removes the summary tags, turns CR, LF and tab into spaces
							// and collapses repeated spaces. For example, "<summary>Adds\r\n
							// two</summary>" becomes "Adds two".
							stDocSection = stDocSection.Replace("<summary>", string.Empty).Replace("</summary>", string.Empty).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
							for (; stDocSection.IndexOf("  ") >= 0; stDocSection = stDocSection.Replace("  ", " ")) { }
							stDocSection = stDocSection.Trim();
							QuickTipHeaderLine qtHeaderLineDoc = new QuickTipHeaderLine(stDocSection, FontStyle.Italic);
							quickTipData.AddHeaderLine(qtHeaderLineDoc);
						}
					}
					// The variable that carries the return value is skipped. Each remaining input,
					// output or in-out variable becomes a row of four cells: section, bold name,
					// type and cleaned comment.
					foreach (IVariable var in signature.All)
					{
						if (var != null && !string.Equals(var.Name, signature.Name, StringComparison.OrdinalIgnoreCase))
						{
							bool bIsInput = var.GetFlag(VarFlag.Input);
							bool bIsOutput = var.GetFlag(VarFlag.Output);
							bool bIsInOut = var.GetFlag(VarFlag.InOut);
							if (bIsInput || bIsOutput || bIsInOut)
							{
								QuickTipParameterLine qtLine = new QuickTipParameterLine();
								quickTipData.AddParameterLine(qtLine);
								string stSection;
								// In-out wins over input, and input wins over output. A variable
								// flagged both input and in-out is therefore listed as VAR_IN_OUT.
								if (bIsInOut)
								{
									stSection = "VAR_IN_OUT";
								} // if
								else if (bIsInput)
								{
									stSection = "VAR_INPUT";
								} // if
								else
								{
									stSection = "VAR_OUTPUT";
								} // else if
								string stDocSecParameter = string.Empty;
								if (var.Comment != null)
								{
									stDocSecParameter = var.Comment;
									stDocSecParameter = stDocSecParameter.Replace("<summary>", string.Empty).Replace("</summary>", string.Empty).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
									for (; stDocSecParameter.IndexOf("  ") >= 0; stDocSecParameter = stDocSecParameter.Replace("  ", " ")) { }
									stDocSecParameter = stDocSecParameter.Trim();
								} // if
								qtLine.AddParameterCell(new QuickTipParameterCell(stSection, FontStyle.Regular));
								qtLine.AddParameterCell(new QuickTipParameterCell(var.OrgName, FontStyle.Bold));
								qtLine.AddParameterCell(new QuickTipParameterCell(((var.Type != null) ? var.Type.ToString() : string.Empty), FontStyle.Regular));
								qtLine.AddParameterCell(new QuickTipParameterCell(stDocSecParameter, FontStyle.Italic));
							}
						}
					} // foreach
					return quickTipData;
				}
			}
			return null;
		}

		public override AutoIndent AutoIndent
		{
			get { return OptionsHelper.AutoIndent; }
		} // AutoIndent

		public override int IndentSize
		{
			get { return OptionsHelper.IndentSize; }
		} // IndentSize

		public override bool EnableIntelliSense
		{
			get { return SmartCodingOptionsHelper.EnableIntelliSense; }
		} // EnableIntelliSense

		public override bool EnableCoolIntelliSense
		{
			get { return SmartCodingOptionsHelper.EnableCoolIntelliSense; }
		} // EnableCoolIntelliSense

		/// <summary>
		/// Declaration-line transformation is offered only when the editor runs in WatchList mode.
		/// </summary>
		public override bool EnableAutoTransformDeclLine
		{
			get
			{
				return this._monitoringMode == MonitoringMode.WatchList;
			}
		} // EnableAutoTransformDeclLine

		/// <summary>
		/// True when the caret lies after the first ":=" on its line. For "x := y" the operator is
		/// at index 2, so the caret offset must be greater than 3, which means right after the "="
		/// or later. The caret line from the control is used to index the document, so both must
		/// hold the same text, and a document must be available.
		/// </summary>
		internal bool IsRValuePos()
		{
			// get current cursor line (absolute)
			int nCursorLine = this._synEdControl.CaretLine;
			// get current column
			int nCursorOffset = this._synEdControl.CaretPosition - this._synEdControl.Buffer.GetLineStartOffset(nCursorLine);
			ITextDocument textDocument = this.GetTextDocument(false);
			string stLine = textDocument.GetLineText(nCursorLine);

			// cache the position of := in the current line if there is one
			int nAssignOffset = stLine.IndexOf(":=");
			if (nAssignOffset >= 0 && nCursorOffset > nAssignOffset + 1)
			{
				return true;
			} // if
			return false;
		} // IsRValuePos

		/// <summary>
		/// Filter for function calls in declarations: only signatures of POU type Function pass.
		/// </summary>
		internal bool OnDeclarationInputAssistantFunctionCallsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent, ISignature signCurrent)
		{
			if (sign.POUType == Operator.Function)
			{
				return true;
			} // if
			return false;
		} // OnDeclarationInputAssistantFunctionCallsAccept

		/// <summary>
		/// Filter for sub-signatures offered after an instance: actions and members carrying the
		/// property attribute are left out.
		/// </summary>
		internal bool OnDeclarationInputAssistantInstanceCallsAcceptSubSignature(IPreCompileContext pcc, ISignature signature, ISignature signSub)
		{
			if (signSub.POUType == Operator.Action)
			{
				return false;
			} // if
			if (signSub.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
			{
				return false;
			}
			return true;
		} // OnDeclarationInputAssistantInstanceCallsAcceptSubSignature

		internal bool OnImplementationInputAssistantFunctionBlockAccept(IPreCompileContext ppc, ISignature signature, ISignature signatureParent, ISignature signatureCurrent)
		{
			if (signature.POUType != Operator.FB)
			{
				return false;
			} // if
			return true;
		} // OnImplementationInputAssistantFunctionBlockAccept

		/// <summary>
		/// The parameterless form passes false; the IntelliSense path in GetIntelliSenseItems
		/// passes true.
		/// </summary>
		public override IInputAssistantCategory[] GetInputAssistantCategories()
		{
			return GetInputAssistantCategories(false);
		}

		/// <summary>
		/// Accepts programs, and actions whose parent is a program.
		/// </summary>
		public bool OnProgramsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent != null && signParent.POUType == Operator.Program && sign.POUType == Operator.Action)
			{
				return true;
			}
			if (sign.POUType == Operator.Program)
			{
				return true;
			}
			return false;
		} // OnProgramsAccept

		/// <summary>
		/// This filter and the next three accept top-level signatures only, where the parent is
		/// null, each for its own POU type.
		/// </summary>
		public bool OnFunctionBlocksAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null && sign.POUType == Operator.FB)
			{
				return true;
			}
			return false;
		} // OnFunctionBlocksAccept

		public bool OnFunctionsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null && sign.POUType == Operator.Function)
			{
				return true;
			}
			return false;
		} // OnFunctionsAccept

		public bool OnStructuresAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null && sign.POUType == Operator.Struct)
			{
				return true;
			}
			return false;
		} // OnStructuresAccept

		public bool OnInterfacesAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null && sign.POUType == Operator.Interface)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts actions whose parent is the object being edited; actions of other objects and
		/// parentless signatures are rejected.
		/// </summary>
		public bool OnLocalActionsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null)
			{
				return false;
			}
			if (sign.POUType == Operator.Action)
			{
				if (signParent.ObjectGuid == this.GetObjectToRead().ObjectGuid)
				{
					return true;
				}
			} // if
			return false;
		} // OnLocalActionsAccept

		/// <summary>
		/// Accepts methods of the edited object that carry the transition attribute.
		/// </summary>
		public bool OnLocalTransitionsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null)
			{
				return false;
			}
			if (sign.POUType == Operator.Method)
			{
				if (signParent.ObjectGuid == this.GetObjectToRead().ObjectGuid && sign.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
				{
					return true;
				}
			} // if
			return false;
		} // OnLocalTransitionsAccept

		/// <summary>
		/// Accepts programs, functions, and actions or methods of a program. The graphic variant
		/// below applies the same rule.
		/// </summary>
		public bool OnModuleCallsSTAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent != null && signParent.POUType == Operator.Program)
			{
				if (sign.POUType == Operator.Action || sign.POUType == Operator.Method)
				{
					return true;
				} // if
			}
			if (sign.POUType == Operator.Program || sign.POUType == Operator.Function)
			{
				return true;
			}
			return false;
		} // OnModuleCallsSTAccept

		public bool OnModuleCallsGraphicAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent != null && signParent.POUType == Operator.Program)
			{
				if (sign.POUType == Operator.Action || sign.POUType == Operator.Method)
				{
					return true;
				} // if
			}
			if (sign.POUType == Operator.Program || sign.POUType == Operator.Function)
			{
				return true;
			}
			return false;
		} // OnModuleCallsGraphicAccept

		/// <summary>
		/// Accepts top-level structures and function blocks as data types.
		/// </summary>
		public bool OnDataTypeCallsAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			if (signParent == null)
			{
				if (sign.POUType == Operator.Struct || sign.POUType == Operator.FB)
				{
					return true;
				}
			} // if
			return false;
		} // OnDataTypeCallsAccept

		/// <summary>
		/// The following filters accept everything; only the BOOL variable filter further down
		/// narrows its category.
		/// </summary>
		public bool OnNewStandardDataTypesAccept(Operator op, string stOperator)
		{
			return true;
		} // OnNewStandardDataTypesAccept

		public bool OnVariableInputAssistantCategorySignatureAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			return true;
		} // OnVariableInputAssistantCategorySignatureAccept

		public bool OnVariableInputAssistantCategoryVariableAccept(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			return true;
		} // OnVariableInputAssistantCategoryVariableAccept

		public bool OnBoolVariableInputAssistantCategorySignatureAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			return true;
		} // OnBoolVariableInputAssistantCategorySignatureAccept

		/// <summary>
		/// Accepts only variables whose type class is Bool; a variable without a type is rejected.
		/// </summary>
		public bool OnBoolVariableInputAssistantCategoryVariableAccept(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			if (variable.Type != null)
			{
				if (variable.Type.Class == TypeClass.Bool)
				{
					return true;
				}
			} // if
			return false;
		} // OnBoolVariableInputAssistantCategoryVariableAccept

		public bool OnWatchVariableInputAssistantCategorySignatureAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			return true;
		} // OnWatchVariableInputAssistantCategorySignatureAccept

		public bool OnWatchVariableInputAssistantCategoryVariableAccept(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			return true;
		} // OnWatchVariableInputAssistantCategoryVariableAccept

		public bool OnInstanceCallsInputAssistantCategorySignatureAccept(IPreCompileContext pcc, ISignature sign, ISignature signParent)
		{
			return true;
		} // OnInstanceCallsInputAssistantCategorySignatureAccept

		public bool OnInstanceCallsInputAssistantCategoryVariableAccept(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel)
		{
			return true;
		} // OnInstanceCallsInputAssistantCategoryVariableAccept

		public bool OnDeclarationKeywordsInputAssistantCategoryAccept(Operator op, string stOperator)
		{
			return true;
		} // OnDeclarationKeywordsInputAssistantCategoryAccept

		public bool OnSTImplementationKeywordsInputAssistantCategoryAccept(Operator op, string stOperator)
		{
			return true;
		} // OnSTImplementationKeywordsInputAssistantCategoryAccept

		public bool OnFBDImplementationKeywordsInputAssistantCategoryAccept(Operator op, string stOperator)
		{
			return true;
		} // OnFBDImplementationKeywordsInputAssistantCategoryAccept

		public bool OnILImplementationKeywordsInputAssistantCategoryAccept(Operator op, string stOperator)
		{
			return true;
		} // OnILImplementationKeywordsInputAssistantCategoryAccept

		public bool OnConversionsAssistantCategoryAccept(string stConversionOperator)
		{
			return true;
		} // OnConversionsAssistantCategoryAccept

		public bool OnLabelsAssistantCategoryAccept(ILabelStatement labelStmt)
		{
			return true;
		} // OnLabelsAssistantCategoryAccept

		/// <summary>
		/// Replaces the current selection with the chosen text, which inserts at the caret when
		/// nothing is selected.
		/// </summary>
		public override void InputAssistantCompleted(string stText)
		{
			this._synEdControl.SelectedText = stText;
		} // InputAssistantCompleted

		/// <summary>
		/// For categories that require auto-declare, the auto-declare service runs for the item
		/// first, and its declared name is inserted with the arguments. For example, item "counter"
		/// with arguments "(IN:=)" inserts the declared name followed by "(IN:=)". When the service
		/// yields nothing, or the category does not require it, the item itself is inserted.
		/// </summary>
		public override void InputAssistantCompleted(string stItem, string stArguments, IInputAssistantCategory2 category)
		{
			if (category.GetFlag(PELTELOR.ElreVia.InputAssistant.CategoryFlags.RequireAutoDeclare))
			{
				ITextDocument textDocument = this.GetTextDocument(false);
				Debug.Assert(textDocument != null);
				IAutoDeclareService3 autoDeclareService = (IAutoDeclareService3)ComponentManager.Singleton.CreateInstance(GUID_AUTODECLARESERVICE);
				Debug.Assert(autoDeclareService != null);
				IAutoDeclare autoDeclare = autoDeclareService.Invoke(this, stItem, string.Empty);
				if (autoDeclare != null)
				{
					this.InputAssistantCompleted(autoDeclare.Name + stArguments);
				} // if
				else
				{
					this.InputAssistantCompleted(stItem + stArguments);
				} // else if
			}
			else
			{
				this.InputAssistantCompleted(stItem + stArguments);
			}
		} // InputAssistantCompleted

		/// <summary>
		/// A read-only buffer disables the input assistant, and every online mode makes the buffer
		/// read-only.
		/// </summary>
		public override bool IsEnabled
		{
			get { return this._bInputAssistant && !this._synEdControl.Buffer.ReadOnly; }
		} // IsEnabled

		/// <summary>
		/// A new formatter is created on each access and flagged with IsDeclarationEditor, which is
		/// false only in InlineMonitoring mode.
		/// </summary>
		public override IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get
			{
				IInputAssistantArgumentsFormatter2 iIAAF = (IInputAssistantArgumentsFormatter2)ComponentManager.Singleton.CreateInstance(GUID_FORMATTER_STFUNCTIONBLOCK);
				iIAAF.SetFlag(FormatterFlags.IsDeclaration, this.IsDeclarationEditor());
				return iIAAF;
			} // get
		} // FunctionBlockArgumentsFormatter

		/// <summary>
		/// Empties the control and resets the dirty flag and undo history, so the empty text
		/// becomes the baseline when no document exists.
		/// </summary>
		private void ClearContent()
		{
			this._synEdControl.Text = String.Empty;
			this._synEdControl.Buffer.Dirty = false;
			this._synEdControl.Buffer.ClearUndoHistory();
		} // ClearContent

		/// <summary>
		/// Writes an insertion made in the control into the modifiable document at the same offset.
		/// This relies on Reload having made both texts equal. The inserted text is read back from
		/// the buffer after the change.
		/// </summary>
		private void OnContentInserted(object sender, PELTELOR.ElreVia.Controls.Controls.ContentChangedEventArgs e)
		{
			SynEdControl edCtrl = sender as SynEdControl;
			if (edCtrl != null && e != null)
			{
				ITextDocument textDocument = GetTextDocument(true);
				Debug.Assert(textDocument != null);
				textDocument.Insert(e.Offset, edCtrl.Buffer.GetText(e.Offset, e.Length));
			} // if
		} // OnContentInserted

		/// <summary>
		/// Mirrors a removal into the modifiable document at the same offset and length.
		/// </summary>
		private void OnContentRemoved(object sender, ContentChangedEventArgs e)
		{
			SynEdControl edCtrl = sender as SynEdControl;
			if (edCtrl != null && e != null)
			{
				ITextDocument textDocument = GetTextDocument(true);
				Debug.Assert(textDocument != null);
				textDocument.Remove(e.Offset, e.Length);
			} // if
		} // OnContentRemoved

		/// <summary>
		/// Vetoes an edit before it happens when no modifiable document can be obtained, so the
		/// control never changes text that cannot be written back.
		/// </summary>
		private void OnContentModifying(PELTELOR.ElreVia.Controls.Controls.Buffer buffer, ref bool bCancel)
		{
			ITextDocument textDocument = GetTextDocument(true);
			if (textDocument == null)
			{
				bCancel = true;
			} // if
		} // OnContentModifying

		private void OnContentModifying(object sender, CancelEventArgs e)
		{
			SynEdControl edCtrl = sender as SynEdControl;
			if (edCtrl != null && e != null)
			{
				ITextDocument textDocument = GetTextDocument(true);
				if (textDocument == null)
				{
					e.Cancel = true;
				} // if
			} // if
		} // OnContentModifying

		/// <summary>
		/// Runs after a line is committed. First, auto-declare is offered for the line's trimmed
		/// text. Then, when auto-format is on, operators, keywords and literals are upper-cased in
		/// place. _bDuringAutoFormat suppresses both steps while the formatting edits change the
		/// buffer.
		/// </summary>
		private void OnLineChangeCommitted(object sender, LineChangeCommittedEventArgs e)
		{
			SynEdControl edCtrl = sender as SynEdControl;
			if (_bAutoDeclare && edCtrl != null && e != null && SmartCodingOptionsHelper.EnableAutoDeclare && !this._bDuringAutoFormat)
			{
				ITextDocument textDocument = GetTextDocument(false);
				Debug.Assert(textDocument != null);
				long nLineId = textDocument.GetLineId(e.Line);
				int nLength = textDocument.GetLineLength(e.Line);
				string stText = textDocument.GetLineText(e.Line);
				int nHint = TextUtilities.GetLeadingWhitespace(stText);
				int nTrailingWhitespace = TextUtilities.GetTrailingWhitespace(stText);
				// The range skips leading and trailing whitespace. For example, "    foo := 1;  "
				// has length 15, 4 leading and 2 trailing spaces, giving a hint offset of 4 and a
				// length of 9.
				long nHintPos = PositionHelper.CombinePosition(nLineId, (short)nHint);
				IAutoDeclareService autoDeclareService = (IAutoDeclareService)ComponentManager.Singleton.CreateInstance(GUID_AUTODECLARESERVICE);
				Debug.Assert(autoDeclareService != null);
				autoDeclareService.Invoke(this, nHintPos, nLength - nHint - nTrailingWhitespace, false, null);
			} // if

			// Autoformat upper/lowercase of keywords & literals  !PTS 1121641
			if (edCtrl != null && e != null && SmartCodingOptionsHelper.EnableAutoFormat && !_bDuringAutoFormat)
			{
                try
                {
                    try
                    {
                        _bDuringAutoFormat = true;
                        // Token offsets are relative to the line start. ToUpperInvariant keeps the
                        // length, so a replaced token does not shift the later tokens of the same
                        // line.
                        int nLineOffset = edCtrl.Buffer.GetLineStartOffset(e.Line);
                        for (PELTELOR.ElreVia.Controls.Controls.Token tok = edCtrl.GetToken(e.Line, 0); tok != null; tok = tok.Next)
                        {
                            if (tok.Id == AbstractTokenMarker.OPERATOR
                                || tok.Id == AbstractTokenMarker.KEYWORD
                                || tok.Id == AbstractTokenMarker.DIRECT_VARIABLE
                                || tok.Id == AbstractTokenMarker.BOOLEAN
                                || tok.Id == AbstractTokenMarker.DATE
                                || tok.Id == AbstractTokenMarker.DATE_AND_TIME
                                || tok.Id == AbstractTokenMarker.DURATION
                                || tok.Id == AbstractTokenMarker.TIME_OF_DAY
                                || tok.Id == AbstractTokenMarker.INTEGER
                                || tok.Id == AbstractTokenMarker.REAL)
                            {
                                // For example, "true" becomes "TRUE" and "16#ff" becomes "16#FF".
                                // A token already in upper case is left alone, and each changed
                                // token becomes one compound undo step.
                                string sText = edCtrl.Buffer.GetText(nLineOffset + tok.Offset, tok.Length);
                                string sText2 = sText.ToUpperInvariant();
                                if (sText != sText2)
                                {
                                    try
                                    {
                                        edCtrl.Buffer.BeginCompoundAction();
                                        edCtrl.Buffer.Remove(nLineOffset + tok.Offset, tok.Length);
                                        edCtrl.Buffer.Insert(nLineOffset + tok.Offset, sText2);
                                    }
                                    finally
                                    {
                                        edCtrl.Buffer.EndCompoundAction();
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                finally
                {
                    // Reset in finally, so an exception swallowed above cannot leave formatting
                    // and auto-declare turned off.
                    _bDuringAutoFormat = false;
                }
			} // if
		} // OnLineChangeCommitted

		/// <summary>
		/// Editor options re-apply the control properties and the online view; online options only
		/// refill inline monitoring.
		/// </summary>
		private void OnOptionChanged(object sender, OptionEventArgs e)
		{
			if (e.OptionKey != null)
			{
				if (e.OptionKey.Name == OptionsHelper.SUB_KEY)
				{
					this.UpdateProperties();
					this.AdaptOnlineMode();
				} // if
				if (e.OptionKey.Name == OnlineOptionsHelper.SUB_KEY)
				{
					this.AdaptGlobalDisplayMode();
				} // if
			} // if
		} // OnOptionChanged

		/// <summary>
		/// A change of watch-box size needs all tokens rebuilt; otherwise only the one line whose
		/// value changed is redrawn.
		/// </summary>
		private void OnInlineMonitoringChanged(object sender, InlineMonitoringEventArgs e)
		{
			if (e.NeedWatchBoxSizeChange)
			{
				_synEdControl.InvalidateTokens();
			}
			else
			{
				_synEdControl.InvalidateLine(e.InvalidLine);
			} // if
		} // OnInlineMonitoringChanged

		private void OnVisiblePartChanged(object sender, EventArgs e)
		{
			if (this._inlineMonitoring != null)
			{
				this._tempLineList.Clear();
				if (_bVisible || !_bVisibilityChangeNotificationEnabled) // just update if the view is visible or visibility change notification is not enabled
				{
					for (int nLine = 0; nLine <= _synEdControl.VisibleLineCount; ++nLine)
					{
						try
						{
							int nPhysicalLine = this._synEdControl.FindPhysicalLineByScreenLine(nLine);
							this._tempLineList.Add(nPhysicalLine);
						} // try
						catch
						{
						} // catch
					} // for nLine
				}
				this._inlineMonitoring.SetMonitoringLines(this._tempLineList);
			} // if
		} // OnVisiblePartChanged

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if (uiServices == null)
			{
				throw new ArgumentNullException("uiServices");
			}
			return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
		} // SelectOnlineState


		// BEGIN CR8217
		private void OnTextAreaContextMenu(object sender, EventArgs e)
		{
			Debug.Assert(SystemInstances.Engine.Frame != null);
			// A keyboard-invoked menu opens at the centre of the text area instead of at the
			// mouse.
			Point ptAt = _synEdControl.TextArea.PointToClient(Control.MousePosition);
			if (e is ContextMenuEventArgs && ((ContextMenuEventArgs)e).InvokedByKeyboard)
			{
				ptAt = new Point(this._synEdControl.TextArea.Width / 2, this._synEdControl.TextArea.Height / 2);
			} // if
			SystemInstances.Engine.Frame.DisplayContextMenu(System.Guid.Empty, null, null, _synEdControl.TextArea, ptAt);
		} // OnTextAreaContextMenu

		private void OnMarginContextMenu(object sender, EventArgs e)
		{
			Debug.Assert(SystemInstances.Engine.Frame != null);
			// Opened from the keyboard, the margin's menu is shown at the centre of the text area
			// rather than in the margin.
			if (e is ContextMenuEventArgs && ((ContextMenuEventArgs)e).InvokedByKeyboard)
			{
				Point ptAt = new Point(this._synEdControl.TextArea.Width / 2, this._synEdControl.TextArea.Height / 2);
				SystemInstances.Engine.Frame.DisplayContextMenu(System.Guid.Empty, null, null, _synEdControl.TextArea, ptAt);
				return;
			} // if
			Point ptAtMargin = _synEdControl.MarginArea.PointToClient(Control.MousePosition);
			SystemInstances.Engine.Frame.DisplayContextMenu(System.Guid.Empty, null, null, _synEdControl.MarginArea, ptAtMargin);
		} // OnMarginContextMenu
		// END CR8217

		public OnlineState OnlineState
		{
			get { return _onlineState; }
			// Assigning the state switches the view at once through AdaptOnlineMode.
			set
			{
				_onlineState = value;
				AdaptOnlineMode();
			} // set
		} // OnlineState

		// BEGIN IBookmarksExtension  Interface implementation:

		public long ModifyPositionForBookmark(long nPosition)
		{
			// Keeps the line id and drops the in-line offset, so a bookmark always sits at the
			// start of its line.
			long nLineId;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nLineId, out nOffset);
			return PositionHelper.CombinePosition(nLineId, 0); // no offset needed for bookmarks
		} // ModifyPositionForBookmark

		// END IBookmarksExtension  Interface implementation:

		// BEGIN IPrintable  Interface implementation:

		public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
		{
			// The painter receives the read document as it is, null included, and the packed range
			// to print.
			ITextDocument textDocument = GetTextDocument(false);
			return new TextPrintPainter(textDocument, nPosition, nLength);
		} // CreatePrintPainter

		// END IPrintable  Interface implementation:

		private void HandleMouseHover()
		{
			// Builds the hover tooltip for the identifier under the mouse. bShowTextIfPossible
			// becomes true only after the tooltip is shown. Any early return or exception
			// therefore ends in the finally block, which hides the tooltip and clears its
			// rectangle.
			bool bShowTextIfPossible = false;
			try
			{
				ITextDocument textDocument = GetTextDocument(false);
				if (textDocument == null)
				{
					return;
				}
				Point ptAtClient = _synEdControl.TextArea.PointToClient(Control.MousePosition);
				// A hover inside the rectangle of the tooltip already shown keeps that tooltip
				// without rebuilding it.
				if (!_toolTipRectangle.IsEmpty && _toolTipRectangle.Contains(ptAtClient))
				{
					return;
				}
				IInlineTextBox inlineTextBox = null;
				// This overload also returns the inline text box under the point, which decides
				// the watch-box branch below.
				int nOffset = _synEdControl.XYToOffset(ptAtClient.X, ptAtClient.Y, true, out inlineTextBox);
				if (nOffset < 0 || nOffset >= textDocument.Length)
				{
					return;
				}
				int nLine = textDocument.FindLineByOffset(nOffset);
				if (nLine < 0)
				{
					return;
				}
				long nLineId = textDocument.GetLineId(nLine);
				// The in-line offset is narrowed to short because packed positions carry the
				// offset as a short.
				short shOffset = (short)(nOffset - textDocument.GetLineStartOffset(nLine));
				long nPosition = PositionHelper.CombinePosition(nLineId, shOffset);
				ISourcePosition sourcePosition = new MySourcePosition(this.ProjectHandle, this.ObjectGuid, nPosition, 0);
				IPreCompileContext ppc = null;
				IExprement expr = SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(sourcePosition, WhatToFind.IdentifierInfos, ref ppc);
				if (expr == null || ppc == null)
				{
					return;
				}
				string stIdentifier = expr.ToString();
				IIdentifierInfo[] infos = ppc.GetIdentifierInfo(this.ObjectGuid, stIdentifier);
				if (infos == null || infos.Length == 0)
				{
					return;
				}
				_toolTipText.Length = 0;
				string stComment = null;
				// A watch-box tooltip shows the value instead of a declaration. The full value is
				// shown when the box is shortened, followed by a line for an enumeration's raw
				// value. No documentation comment is added here.
				if (inlineTextBox is WatchBox)
				{
					if (((WatchBox)inlineTextBox).IsShortened())
					{
						_toolTipText.Append(((WatchBox)inlineTextBox).GetValueString());
					} // if
					try
					{
						if (((WatchBox)inlineTextBox).OnlineVarRef != null && ((WatchBox)inlineTextBox).OnlineVarRef.State == VarRefState.OK
							&& ((WatchBox)inlineTextBox).VarRef != null && ((WatchBox)inlineTextBox).VarRef.WatchExpression != null
							&& ((WatchBox)inlineTextBox).VarRef.WatchExpression.Type != null && ((WatchBox)inlineTextBox).VarRef.WatchExpression.Type.Class == TypeClass.Enum
							&& ((WatchBox)inlineTextBox).VarRef.WatchExpression.Type.BaseType != null)
						{
							// Only enumeration values displayed as a name, whose raw bytes convert
							// to the base type, get a raw-value line.
							long numVal = 0;
							ulong unumVal = 0;
							if (((WatchBox)inlineTextBox).OnlineVarRef.Value is string && SystemInstances.LanguageModelMgr.CanConvertRaw(((WatchBox)inlineTextBox).OnlineVarRef.RawValue,
								((WatchBox)inlineTextBox).VarRef.WatchExpression.Type.BaseType, ((WatchBox)inlineTextBox).VarRef.ApplicationGuid, ByteOrder.Intel))
							{
								object o = SystemInstances.LanguageModelMgr.ConvertRaw(((WatchBox)inlineTextBox).OnlineVarRef.RawValue,
								((WatchBox)inlineTextBox).VarRef.WatchExpression.Type.BaseType, ((WatchBox)inlineTextBox).VarRef.ApplicationGuid, ByteOrder.Intel);
								if (o != null)
								{
									string stVal = o.ToString();
									// The converted text must be numeric: either containing "-"
									// and parsing as long, or parsing as ulong. For example, "3"
									// and "-1" qualify.
									if ((stVal.Contains("-") && long.TryParse(stVal, out numVal))
										|| ulong.TryParse(stVal, out unumVal))
									{
										if (_toolTipText.Length > 0)
										{
											_toolTipText.Append(Environment.NewLine);
										} // if
										_toolTipText.Append(string.Format(Strings.EnumValueRepresentsRawValue, ((WatchBox)inlineTextBox).OnlineVarRef.Value, stVal));
									} // if
								} // if
							} // if
						} // if
					}
					catch
					{
					}
				}
				else if (infos[0].Variable != null)
				{
					// The storage keyword comes from the first matching flag in the order Global,
					// InOut, Input, Output, Persistent, Temp, with "VAR" otherwise. CONSTANT,
					// RETAIN and PERSISTENT are added independently. A result reads like
					// "VAR_INPUT Main.x : INT".
					if (infos[0].Variable.GetFlag(VarFlag.Global))
					{
						_toolTipText.Append("VAR_GLOBAL "); // CR9634
					} // if
					else if (infos[0].Variable.GetFlag(VarFlag.InOut))
					{
						_toolTipText.Append("VAR_IN_OUT "); // CR9634
					} // else if
					else if (infos[0].Variable.GetFlag(VarFlag.Input))
					{
						_toolTipText.Append("VAR_INPUT "); // CR9634
					} // else if
					else if (infos[0].Variable.GetFlag(VarFlag.Output))
					{
						_toolTipText.Append("VAR_OUTPUT "); // CR9634
					} // else if
					else if (infos[0].Variable.GetFlag(VarFlag.Persistent))
					{
						_toolTipText.Append("VAR_STAT "); // CR9634
					} // else if
					else if (infos[0].Variable.GetFlag(VarFlag.Temp))
					{
						_toolTipText.Append("VAR_TEMP "); // CR9634
					} // else if
					else
					{
						_toolTipText.Append("VAR "); // CR9634
					} // else
					if (infos[0].Variable.GetFlag(VarFlag.Constant))
					{
						_toolTipText.Append("CONSTANT "); // CR9634
					} // if
					if (infos[0].Variable.GetFlag(VarFlag.Retain))
					{
						_toolTipText.Append("RETAIN "); // CR9634
					} // if
					if (infos[0].Variable.GetFlag(VarFlag.RetainAndPersistent))
					{
						_toolTipText.Append("PERSISTENT "); // CR9634
					} // if
					if (infos[0].Signature != null)
					{
						_toolTipText.Append(infos[0].Signature.OrgName + ".");
					} // if
					_toolTipText.Append(infos[0].Variable.OrgName + " ");
					if (infos[0].Variable.Address != null)
					{
						_toolTipText.Append("AT " + infos[0].Variable.Address.ToString() + " ");
					} // if
					if (infos[0].Type != null)
					{
						_toolTipText.Append(": " + infos[0].Type.ToString());
					} // if
					else
					{
						_toolTipText.Append(": ?");
					} // else
					stComment = infos[0].Comment;
				}
				else if (infos[0].Signature != null)
				{
					// POU types without a case, an interface for example, return here, and the
					// finally block hides the tooltip.
					switch (infos[0].Signature.POUType)
					{
						case Operator.Action: // CR9634
							_toolTipText.Append("ACTION ");
							break;
						case Operator.FB: // CR9634
							_toolTipText.Append("FUNCTION_BLOCK ");
							break;
						case Operator.Function: // CR9634
							_toolTipText.Append("FUNCTION ");
							break;
						case Operator.Program: // CR9634
							_toolTipText.Append("PROGRAM ");
							break;
						case Operator.Method: // CR9634
							_toolTipText.Append("METHOD ");
							break;
						case Operator.Property: // CR9634
							_toolTipText.Append("PROPERTY ");
							break;
						case Operator.Struct: // CR9634
							_toolTipText.Append("TYPE ");
							break;
						case Operator.VarAccess:
							_toolTipText.Append("VAR_ACCESS ");
							break;
						case Operator.VarConfig:
							_toolTipText.Append("VAR_CONFIG ");
							break;
						case Operator.VarGlobal:
							_toolTipText.Append("VAR_GLOBAL ");
							break;
						default:
							return;
					} // switch
					if (infos[0].Signature.ParentObjectGuid != Guid.Empty)
					{
						ISignature sigParent = ((ICompileContextCommon)ppc).GetSignature(infos[0].Signature.ParentObjectGuid);
						if (sigParent != null)
						{
							_toolTipText.Append(sigParent.OrgName + ".");
						}
					} // if
					_toolTipText.Append(infos[0].Signature.OrgName);
					if (!string.IsNullOrEmpty(infos[0].Signature.LibraryPath))
					{
						_toolTipText.Append(" [" + infos[0].Signature.LibraryPath + "]");
					} // if
					if (infos[0].Signature.HasAttribute("''DOCU__COMMENT"))
					{
						stComment = infos[0].Signature.GetAttributeValue("''DOCU__COMMENT");
					} // if
				} // else if
				if (!string.IsNullOrEmpty(stComment))
				{
					// clean it up first
					// remove <summary> and </summary>
					// replace remaining whitespaces by one space
					stComment = stComment.Replace("<summary>", string.Empty).Replace("</summary>", string.Empty).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
					for (; stComment.IndexOf("  ") >= 0; stComment = stComment.Replace("  ", " ")) { }
					stComment = stComment.Trim();
					// The cleaned comment is cut to its first 80 characters, so a 100-character
					// comment shows 80.
					if (stComment.Length > 80)
					{
						stComment = stComment.Substring(0, 80);
					} // if
					if (!string.IsNullOrEmpty(stComment))
					{
						_toolTipText.Append(Environment.NewLine + stComment);
					} // if
				} // if
				// The expression's offset is relative to its line. The tooltip rectangle spans the
				// expression's width at one line height, and the tooltip appears one line below
				// its start.
				int nStartOffset = textDocument.GetLineStartOffset(nLine) + expr.Position.PositionOffset;
				int nEndOffset = nStartOffset + expr.Position.Length;
				Object objStart = _synEdControl.OffsetToXY(nStartOffset);
				Object objEnd = _synEdControl.OffsetToXY(nEndOffset);
				// An offset that maps to no screen point yields null; no tooltip is shown then.
				if (objStart == null || objEnd == null)
				{
					return;
				}
				bShowTextIfPossible = true;
				_toolTipRectangle = new Rectangle(((Point)objStart).X, ((Point)objStart).Y, ((Point)objEnd).X -
					((Point)objStart).X, _synEdControl.TextArea.LineHeight);
				_toolTip.Show(_toolTipText.ToString(), _synEdControl.TextArea, ((Point)objStart).X, ((Point)objStart).Y + _synEdControl.TextArea.LineHeight);
			}
			catch
			{
			}
			finally
			{
				if (!bShowTextIfPossible)
				{
					_toolTip.Hide(_synEdControl.TextArea);
					_toolTipRectangle = Rectangle.Empty;
				} // if
			}
		} // HandleMouseHover

		/// <summary>
		/// Appends the POU keyword, the original name and, when known, the library path in
		/// parentheses. Types without a case append nothing at all.
		/// </summary>
		private static void PutSignatureString(StringBuilder sb, ISignature signature)
		{
			Debug.Assert(sb != null);
			Debug.Assert(signature != null);
			switch (signature.POUType)
			{
				case Operator.Struct:
					sb.Append("TYPE ");
					break;
				case Operator.FB:
					sb.Append("FUNCTION_BLOCK ");
					break;
				case Operator.Program:
					sb.Append("PROGRAM ");
					break;
				case Operator.Function:
					sb.Append("FUNCTION ");
					break;
				case Operator.VarGlobal:
					sb.Append("VAR_GLOBAL ");
					break;
				case Operator.VarAccess:
					sb.Append("VAR_ACCESS ");
					break;
				case Operator.VarConfig:
					sb.Append("VAR_CONFIG ");
					break;
				default:
					return;
			} // switch
			sb.Append(signature.OrgName);
			if (signature.LibraryPath != null)
			{
				sb.Append(" (");
				sb.Append(signature.LibraryPath);
				sb.Append(")");
			} // if
		} // PutSignatureString

		/// <summary>
		/// Hides the tooltip and clears the hover state; with _bWindowInFront false the timer stops
		/// building tooltips.
		/// </summary>
		private void OnMouseLeave(object sender, EventArgs e)
		{
			this._toolTip.Hide(_synEdControl.TextArea);
			_toolTipRectangle = Rectangle.Empty;
			_currentMousePosition = Point.Empty;
			this._bWindowInFront = false;
		} // OnMouseLeave

		/// <summary>
		/// Leaving the tooltip's rectangle hides the tooltip at once. The position is recorded for
		/// the timer, and the arrow cursor is shown over an inline watch box.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (!_toolTipRectangle.IsEmpty
				&& !_toolTipRectangle.Contains(e.X, e.Y))
			{
				this._toolTip.Hide(_synEdControl.TextArea);
				_toolTipRectangle = Rectangle.Empty;
			} // if
			_currentMousePosition = new Point(e.X, e.Y);
			this._bWindowInFront = true;

			WatchBox wb = GetWatchBox(e.X, e.Y);
			if (wb != null)
			{
				this.Cursor = Cursors.Arrow;
			} // if
		} // OnMouseMove

		/// <summary>
		/// Polls the hover state every 200 ms. A tick that sees a new mouse position restarts the
		/// delay. The tooltip is built on the first tick at least 250 ms later with the mouse
		/// unmoved, so a mouse resting from t = 0 gets its tooltip at about 400 ms. _bHovered stops
		/// it repeating until the mouse moves.
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			if (_currentHoverPosition == _currentMousePosition)
			{
				if (!this._bHovered && this._bWindowInFront)
				{
					DateTime curTime = DateTime.Now;
					if ((curTime.Ticks - _hoverStartTicks) >= (250 * TimeSpan.TicksPerMillisecond))
					{
						this.HandleMouseHover();
						this._bHovered = true;
					} // if
				} // if
			}
			else
			{
				_currentHoverPosition = _currentMousePosition;
				this._hoverStartTicks = DateTime.Now.Ticks;
				this._bHovered = false;
			} // if
			// Resizes are found by polling too, and the visible monitoring lines are recomputed
			// after each one.
			if (this.Size != _currentSize)
			{
				OnVisiblePartChanged(this, EventArgs.Empty);
				this._currentSize = this.Size;
			} // if
		} // _timer_Tick

		// IGenericInterfaceExtensionProvider

		public new void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			// Forwards to the provider created in the constructor. Without it the call throws, as
			// do AttachToEvent and DetachFromEvent.
			if (this._baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			else
				throw new NotImplementedException();
		} // RaiseEvent

		public void AttachToEvent(string stEvent, PELTELOR.ElreVia.Core.GenericEventDelegate callback)
		{
			if (this._baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		} // AttachToEvent

		public void DetachFromEvent(string stEvent, PELTELOR.ElreVia.Core.GenericEventDelegate callback)
		{
			if (this._baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			else
				throw new NotImplementedException();
		} // DetachFromEvent

		/// <summary>
		/// Only "UndoableReplace" is available, and the name match is case-sensitive.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
			{
				throw new ArgumentNullException("stFunction");
			} // if
			switch (stFunction)
			{
				case "UndoableReplace":
					return true;
				default:
					break;
			} // switch
			return false;
		} // IsFunctionAvailable

		/// <summary>
		/// Reads nPosition, nLength and stReplacement as child elements of the input's root. It
		/// returns an &lt;Output&gt; root holding "true" or "false" from UndoableReplace. An
		/// unknown function returns an empty Output element. A missing child element or an
		/// unparsable number throws.
		/// </summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
			{
				throw new ArgumentNullException("stFunction");
			} // if
			if (functionData == null)
			{
				throw new ArgumentNullException("functionData");
			} // if
			XmlDocument outputData = new XmlDocument();
			outputData.AppendChild(outputData.CreateElement("Output"));
			switch (stFunction)
			{
				case "UndoableReplace":
					long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					string stReplacement = functionData.DocumentElement["stReplacement"].InnerText;
					outputData.DocumentElement.InnerText = XmlConvert.ToString(UndoableReplace(nPosition, nLength, stReplacement));
					break;
				default:
					break;
			} // switch
			return outputData;
		} // CallFunction

		/// <summary>
		/// Resolves the packed position and replaces nLength characters with the replacement inside
		/// one compound action, so a single undo reverts it. The edit goes through the buffer, and
		/// the content handlers carry it into the document. False is returned only when there is no
		/// document or the line id is unknown.
		/// </summary>
		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			long nStartLineId;
			short nOffset;
			PositionHelper.SplitPosition(nPosition, out nStartLineId, out nOffset);
			ITextDocument textDocument = GetTextDocument(false);
			if (textDocument == null)
			{
				return false;
			} // if
			int nStartLineNr = textDocument.FindLineById(nStartLineId);
			if (nStartLineNr < 0)
			{
				return false;
			} // if
			int nStartOffset = textDocument.GetLineStartOffset(nStartLineNr) + nOffset;
			try
			{
				_synEdControl.Buffer.BeginCompoundAction();
				_synEdControl.Buffer.Remove(nStartOffset, nLength);
				_synEdControl.Buffer.Insert(nStartOffset, stReplacement);
			}
			finally
			{
				_synEdControl.Buffer.EndCompoundAction();
			}
			return true;
		} // UndoableReplace

		/// <summary>
		/// Unlike the packed overload, this returns plain offsets: the first range selection's
		/// start and its non-negative length, or otherwise the caret offset with length 0.
		/// </summary>
		public override void GetSelection(out int nOffset, out int nLength)
		{
			nOffset = -1;
			nLength = 0;
			Selection[] aSelection = _synEdControl.Selection;
			if (aSelection != null && aSelection.Length > 0
				&& aSelection[0] is RangeSelection)
			{
				nOffset = ((RangeSelection)aSelection[0]).Start;
				nLength = ((RangeSelection)aSelection[0]).End - ((RangeSelection)aSelection[0]).Start;
			}
			else
			{
				nOffset = _synEdControl.CaretPosition;
				nLength = 0;
			} // if
		} // GetSelection

		#region INotifyOnVisibilityChanged

		/// <summary>
		/// Forwards the visibility to the watch list and recomputes the monitoring lines. A hidden
		/// view then monitors no lines when notification is enabled.
		/// </summary>
		public void OnVisibilityChanged(bool bVisible)
		{
			if (this._watchListView is INotifyOnVisibilityChanged)
			{
				((INotifyOnVisibilityChanged)this._watchListView).OnVisibilityChanged(bVisible);
			}
			this._bVisible = bVisible;
			// update inline monitoring ...
			this.OnVisiblePartChanged(this, EventArgs.Empty);
		} // OnVisibilityChanged

		public void EnableVisibilityChangeNotification()
		{
			// The flag is kept, so a watch list created later by AdaptOnlineMode is enabled too;
			// calling this before or after going online gives the same result.
			this._bVisibilityChangeNotificationEnabled = true;
			if (this._watchListView is INotifyOnVisibilityChanged)
			{
				((INotifyOnVisibilityChanged)this._watchListView).EnableVisibilityChangeNotification();
			}
		} // EnableVisibilityChangeNotification

		#endregion // INotifyOnVisibilityChanged

		#region IECTextEditorExtender Interface


		public bool ReadOnly
		{
			get
			{
				return _readOnly;
			}
			// The buffer follows the new value at once; the next AdaptOnlineMode run while online
			// sets it read-only again.
			set
			{
				_readOnly = value;
				_synEdControl.Buffer.ReadOnly = value;
			}
		}

		public bool FlowControlEnabled
		{
			get
			{
				return _bFlowControl;
			}
			set
			{
				// Only a real change re-runs AdaptOnlineMode.
				if (_bFlowControl != value)
				{
					_bFlowControl = value;
					this.AdaptOnlineMode();
				}
			}
		}  // FlowControlEnabled

		public bool NotifyOnly()
		{
			return false;
		}// NotifyOnly


		public bool EnableInputAssistant
		{
			get
			{
				return _bInputAssistant;
			}
			set
			{
				_bInputAssistant = value;
			}
		} // EnableInputAssistant

		public bool ControlReturnForNewline
		{
			get { return _synEdControl.ControlReturnForNewline; }
			set { _synEdControl.ControlReturnForNewline = value; }
		} // ControlReturnForNewline

		#endregion // IECTextEditorExtender Interface

		#region IHelpIndexProvider Members

		/// <summary>
		/// Turns the variable at the selection start, or at the caret, into a help keyword naming
		/// its type. Array, pointer, reference and subrange types are followed down to their base.
		/// Each case that cannot be resolved falls back to the base class. For example, POINTER TO
		/// ARRAY OF Lib.MyStruct yields "MyStruct".
		/// </summary>
		public override string GetOnlineHelpKeyword()
		{
			// check selection
			int nOffset, nLength;
			GetSelection(out nOffset, out nLength);
			if (nOffset < 0)
			{
				return base.GetOnlineHelpKeyword();
			} // if

			// get startLine id and offset
			// calculate physical offset and length
			ITextDocument textDocument = GetTextDocument(false);
			if (textDocument == null)
			{
				return base.GetOnlineHelpKeyword();
			} // if
			int nLine = textDocument.FindLineByOffset(nOffset);
			if (nLine < 0)
			{
				return base.GetOnlineHelpKeyword();
			} // if
			long nLineId = textDocument.GetLineId(nLine);
			short shOffset = (short)(nOffset - textDocument.GetLineStartOffset(nLine));
			long nPosition = PositionHelper.CombinePosition(nLineId, shOffset);

			// get the expression at position
			ISourcePosition sourcePosition = new MySourcePosition(this.ProjectHandle, this.ObjectGuid, nPosition, 0);
			IPreCompileContext ppc = null;
			IExprement expr = SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(sourcePosition, WhatToFind.IdentifierInfos, ref ppc);
			if (expr == null || ppc == null)
			{
				return base.GetOnlineHelpKeyword();
			}
			string stIdentifier = expr.ToString();

			// get the info for the name found
			IIdentifierInfo[] infos = ppc.GetIdentifierInfo(this.ObjectGuid, stIdentifier);
			if (infos == null || infos.Length == 0)
			{
				return base.GetOnlineHelpKeyword();
			} // if

			// ignore signatures
			if (infos[0].Variable == null || infos[0].Type == null)
			{
				return base.GetOnlineHelpKeyword();
			} // if

			// resolve derived and aggregated types down to the base type
			IType baseType = infos[0].Type;
			// Each pass replaces baseType with its declared base; the first type that is not a
			// wrapper, or a wrapper without a base, ends the walk with its unqualified name.
			while (baseType != null)
			{
				switch (baseType.Class)
				{
					case TypeClass.Array:
						IArrayType at = baseType as IArrayType;
						if (at != null && at.Base != null)
						{
							// An ARRAY trusts the base type that was specified in its declaration
							baseType = at.Base;
						} // if
						else
						{
							// no base type found or derivation disallowed - display information on the ARRAY
							return GetUnqualifiedTypeName(baseType);
						} // else if
						break;
					case TypeClass.Pointer:
						IPointerType pt = baseType as IPointerType;
						if (pt != null && pt.Base != null)
						{
							// A POINTER trusts the base type that was specified in its declaration
							baseType = pt.Base;
						} // if
						else
						{
							// no base type found or derivation disallowed - display information on the POINTER
							return GetUnqualifiedTypeName(baseType);
						} // else
						break;
					case TypeClass.Reference:
						IReferenceType rt = baseType as IReferenceType;
						if (rt != null && rt.Base != null)
						{
							// A REFERENCE trusts the base type that was specified in its declaration
							baseType = rt.Base;
						} // if
						else
						{
							// no base type found or derivation disallowed - display information on the REFERENCE
							return GetUnqualifiedTypeName(baseType);
						} // else
						break;
					case TypeClass.String:
						// STRINGs are an aggregation of ARRAY OF CHAR
						return "STRING";
					case TypeClass.SubRange:
						ISubrangeType2 sr = baseType as ISubrangeType2;
						if (sr != null && sr.BaseType != null)
						{
							// A Subrange trusts the base type that was specified in its declaration
							baseType = sr.BaseType;
						} // if
						else
						{
							// no base type found or derivation disallowed - display information on the Subrange
							return GetUnqualifiedTypeName(baseType);
						} // else
						break;
					default:
						// The type has no derivation - display information on it
						return GetUnqualifiedTypeName(baseType);
				} // switch
			} // while

			return base.GetOnlineHelpKeyword();
		} // GetOnlineHelpKeyword

		/// <summary>
		/// Takes the last dot-separated part of the type's text, so "Lib.Sub.T" gives "T" and a
		/// name without dots is returned unchanged.
		/// </summary>
		private static string GetUnqualifiedTypeName(IType type)
		{
			string[] aPart = type.ToString().Split('.');
			// assume the last element is the unqualified tpye name
			return aPart[aPart.Length - 1];
		} // GetUnqualifiedTypeName

		/// <summary>
		/// Attaches the selection to the drag data under the format "AP_EditorSelectionData" as six
		/// semicolon-separated fields: project handle, object guid, packed start, signed length,
		/// online application and instance path. A null path is written as "(null)". GetSelection
		/// may first apply the watch list's chosen expression.
		/// </summary>
		private void OnTextAreaBeginDragDrop(object sender, BeginDragDropEventArgs e)
		{
				long nStartPosition;
				int nLength;
				GetSelection(out nStartPosition, out nLength);
				// this selection is attached the DragDrop data object here
				e.DataObject.SetData("AP_EditorSelectionData", string.Format("{0};{1};{2};{3};{4};{5}", this._editor.ProjectHandle, this._editor.ObjectGuid, nStartPosition, nLength, this._onlineState.OnlineApplication, this._onlineState.InstancePath ?? "(null)"));
		} // OnTextAreaBeginDragDrop

		/// <summary>
		/// Raised from the control's drop query; a handler may replace TextToDrop before the text
		/// is inserted.
		/// </summary>
		public event EventHandler<QueryTextToDropEventArgs> QueryTextToDrop;

		protected virtual void OnQueryTextToDrop(QueryTextToDropEventArgs e)
		{
			if (this.QueryTextToDrop != null)
			{
				this.QueryTextToDrop(this, e);
			} // if
		} // OnQueryTextToDrop

		#endregion // IHelpIndexProvider Members

		/// <summary>
		/// Command identifiers compared in CanExecuteStandardCommand and ExecuteStandardCommand.
		/// </summary>
		private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		private static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
		/// <summary>
		/// Class identifiers passed to the component manager's CreateInstance;
		/// GUID_AUTODECLARESERVICE is public and the others are private.
		/// </summary>
		private static readonly Guid GUID_WATCHLISTVIEW = new Guid("{267A06F9-7C19-41af-9801-40D857E7E446}");
		public static readonly Guid GUID_AUTODECLARESERVICE = new Guid("{6E2568C1-9E75-4f9e-891B-A13CEE274F51}");
		private static readonly Guid GUID_CHANGEFORCEVALUESERVICE = new Guid("{781B4FAF-2BE2-4496-806E-D41836C2828D}");
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		/// <summary>
		/// Second persistence id given to newer watch-list views in AdaptOnlineMode.
		/// </summary>
		private static readonly Guid GUID_WATCHLISTPERSISTENCEGUID2 = new Guid("{9B9B157E-14F1-47E2-9E75-0948F6C3A70B}");

		#region InputAssistant CategoryGuids
		// Categories for Lists of InputAssistantItems 
		private static readonly Guid GUID_CATEGORY_USERDEFTYPES = new Guid("{4AB2883E-BB1C-481b-99D3-6358597AE9CF}");
		private static readonly Guid GUID_CATEGORY_POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
		private static readonly Guid GUID_CATEGORY_STANDARDDATATYPES = new Guid("{6922267C-ED90-4ab7-B273-8DA493EA6541}");
		private static readonly Guid GUID_CATEGORY_VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
		private static readonly Guid GUID_CATEGORY_INSTANCECALLS = new Guid("{B06828CD-F400-4f26-AB61-EE945B3E0264}");
		private static readonly Guid GUID_CATEGORY_DECLARATIONKEYWORDS = new Guid("{0A22A7C4-8378-4a21-8130-107BE8A70D91}");
		private static readonly Guid GUID_CATEGORY_STIMPLEMENTATIONKEYWORDS = new Guid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
		private static readonly Guid GUID_CATEGORY_CONVERSIONS = new Guid("{8B56A3E9-657D-4547-831F-FD3F143D9031}");
		/// <summary>
		/// Class identifiers for the IntelliSense builder used in GetIntelliSenseItems and the
		/// function-block arguments formatter.
		/// </summary>
		private static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");
		private static readonly Guid GUID_FORMATTER_STFUNCTIONBLOCK = new Guid("{026107CA-1E83-452b-988A-A66F14620C84}");
		#endregion
	} // IECTextEditor
} // PELTELOR.ElreVia.IECTextEditor
