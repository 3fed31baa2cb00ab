/*
 * Text cells for an SFC graphics editor, covering text measurement and drawing with a lazily built
 * StringFormat, in-place editing, IntelliSense lists and keyboard neighbour navigation for action
 * and qualifier cells. A click on a selected cell calls BeginEdit. BeginEdit first closes any open
 * editor, then places a Panel on the hosting control holding a single-line IEC text editor and an
 * optional "..." input-assistant button. Editing ends through EndEdit, called on focus loss, line
 * feed or Escape. EndEdit reads the typed text, disposes the panel and raises AfterEdit, which can
 * reject the text and reopen the editor. The open editor is reachable only through _panel.Tag, so
 * _panel being non-null is what marks a cell as being in edit mode.
 */
namespace PELTELOR.ElreVia.SFCEditor
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.ComponentModel;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.SFCObject;
	using PELTELOR.ElreVia.IECTextEditor;
	using PELTELOR.ElreVia.InputAssistant;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.LanguageModel;

	/// <summary>
	/// common functions for all "text" cells - like ALWAYS:, priority(...), descriptions...
	/// </summary>
	public abstract class SFCTextCell : SFCCell
	{
		/// <summary>
		/// Read by BeginEdit; when false, BeginEdit still commits any open edit but then returns
		/// false without opening an editor.
		/// </summary>
		private bool _bEditable = true;
		/// <summary>
		/// Non-null exactly while the in-place editor is open; EndEdit and InlineEditor test it,
		/// and its Tag holds the editor instance.
		/// </summary>
		private Panel _panel; // panel + (optional) button + (optional) wrapped IECTextEditor-control create "in-place" editor 
		private bool _bFixedSize = true;
		/// <summary>
		/// When true, no input-assistant categories are requested (so the button stays hidden), and
		/// an ISingleLineIECTextEditor2 editor is switched to read-only.
		/// </summary>
		private bool _bReadOnly;
		/// <summary>
		/// Null means it must be rebuilt; the alignment setters null it before calling InitFormat
		/// so the new alignment takes effect.
		/// </summary>
		protected StringFormat _format; // created by InitFormat
		protected StringAlignment _alignment = StringAlignment.Center;
		protected StringAlignment _lineAlignment = StringAlignment.Center;

		/// <summary>
		/// Component id passed to ComponentManager to create the IIntelliSenseBuilder in
		/// EditorIntelliSenseItemsCallback.
		/// </summary>
		private static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");

		public SFCTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		/// <summary>
		/// Each concrete text cell decides which cell keyboard navigation reaches in each
		/// direction; returning null means no move.
		/// </summary>
		public abstract override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative);

		/// <summary>
		/// can this cell be edited?
		/// </summary>
		public bool Editable 
		{
			// Checked only when an edit starts; changing it while an editor is open does not close
			// that editor.
			get { return _bEditable; }
			set { _bEditable = value; }
		}

		public bool ReadOnly
		{
			get { return _bReadOnly; }
			set { _bReadOnly = value; }
		}

		/// <summary>
		/// user can resize cell individually (only width)
		/// </summary>
		public bool FixedSize
		{
			get { return _bFixedSize; }
			set { _bFixedSize = value; }
		}

		public StringAlignment Alignment
		{
			get { return _alignment; }
			set
			{
				// Dropping the cached format is required because InitFormat only builds a format
				// when _format is null.
				_alignment = value;
				_format = null;
				InitFormat();
			}
		}

		public StringAlignment LineAlignment
		{
			get { return _lineAlignment; }
			set
			{
				_lineAlignment = value;
				_format = null;
				InitFormat();
			}
		}

		/// <summary>
		/// Builds the format once and reuses it until an alignment setter clears it.
		/// HotkeyPrefix.None draws '&amp;' literally, and NoWrap with EllipsisCharacter trimming
		/// keeps text on one line, cutting overflow with "...".
		/// </summary>
		protected void InitFormat()
		{
			if (null == _format)
			{
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
				_format.LineAlignment = _lineAlignment;
				_format.Trimming = StringTrimming.EllipsisCharacter;
				_format.FormatFlags |= StringFormatFlags.NoWrap;
			}
		}

		#region Size and position 

		/// <summary>
		/// display area of the cell
		/// </summary>
		public override System.Drawing.Rectangle DisplayRectangle
		{
			// Bounds in the cell's own coordinates, origin at zero; AbsoluteBounds is used for
			// painting instead.
			get { return new System.Drawing.Rectangle(Point.Empty, Size); }
		}

		public override System.Drawing.Size PreferredSize
		{
			get
			{
				// Measures FullText unformatted with no width limit and adds 5 to the width.
				// SizeF.ToSize truncates, so a 42.7 x 13.2 measurement becomes 47 x 13. In print
				// mode the graphics unit is 0.1 mm, so the result is in tenths of a millimetre
				// rather than pixels.
				GfxEdControl graphicControl = Control;
				if (null != graphicControl)
				{
					InitFormat();
					using (Graphics graphics = graphicControl.CreateGraphics())
					{
						if (Adapter.PrintMode)
						{
							graphics.PageUnit = GraphicsUnit.Millimeter;
							graphics.PageScale = 0.1f;
						}
						SizeF size = graphics.MeasureString(FullText, Font, -1);
						size.Width += 5; // somehow text needs a little space
						return size.ToSize();
					}
				}
				else
				{
					// we desperately try to find wether we need this control or not
					return Size;
				}
			}
		}

		/// <summary>
		/// the height of a multi-line textcell can depend on the cell-width -> calculate it...
		/// </summary>
		/// <param name="nWidth"></param>
		/// <returns></returns>
		public int GetPreferredHeight(int nWidth)
		{
			// Measures FullText at the given width using _format, so InitFormat must run first.
			// Print mode again switches to units of 0.1 mm. Without a hosting control, one grid
			// step (Adapter.GridSize) is returned as the height.
			GfxEdControl graphicControl = Control;
			if (null != graphicControl)
			{
				InitFormat();
				using (Graphics graphics = graphicControl.CreateGraphics())
				{
					if (Adapter.PrintMode)
					{
						graphics.PageUnit = GraphicsUnit.Millimeter;
						graphics.PageScale = 0.1f;
					}
					SizeF size = graphics.MeasureString(FullText, Font, nWidth, _format);
					return size.ToSize().Height;
				}
			}
			else
			{
				// we desperately try to find wether we need this control or not
				return Adapter.GridSize;
			}
		}

		#endregion // Size and position

		/// <summary>
		/// Text cells can be selected and edited but never dragged or resized by the user.
		/// </summary>
		public override bool UserCanMove
		{
			get { 
				return false; 
			}
		}

		public override bool UserCanResize
		{
			get { return false; }
		}

		public override bool UserCanSelect
		{
			get { return true; }
		}

		/// <summary>
		/// A text cell is itself the editing target, so it redirects input assistance to no other
		/// cell.
		/// </summary>
		public override SFCTextCell GetInputAssistantTargetCell()
		{
			return null;
		}

		#region Events

		public event CancelEventHandler BeforeEdit;
		public event AfterEditCancelEventHandler AfterEdit;

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);
			// _format may have been cleared by an alignment setter, so it is rebuilt before
			// DrawString uses it.
			InitFormat();
			string stText = FullText;
			Brush brush = null;
			if (Selected)
			{
				using (brush = new SolidBrush(SelectionFaceColor))
				{
					e.Graphics.FillRectangle(brush, AbsoluteBounds);
				}
			}
			// Text colour precedence: selected cells use SelectedDarkBackColor, online-active
			// cells use the adapter's FaceColor, and all others use ForeColor.
			using (brush = new SolidBrush(Selected ? SelectedDarkBackColor : OnlineActive ? SFCGfxAdapter.FaceColor : ForeColor))
			{
				e.Graphics.DrawString(stText, Font, brush, AbsoluteBounds, _format);
			}
		}

		protected override void OnPaintAboveCellLayer(PaintEventArgs e)
		{
			base.OnPaintAboveCellLayer(e);
			if (Focused)
			{
				Rectangle r = AbsoluteBounds;
				// Shrinking by one pixel keeps the right and bottom edges of the focus rectangle
				// inside the cell bounds.
				r.Width -= 1;
				r.Height -= 1;
				ControlPaint.DrawFocusRectangle(e.Graphics, r);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// Editing starts only if the cell is selected after base.OnClick has run; a click on
			// an unselected cell does not open the editor here.
			if (Selected)
			{
				BeginEdit();
			}
		}

		/// <summary>
		/// some cell types can be loosely bound to the element - so that cell identity can change during edit
		/// </summary>
		virtual protected void OnBeforeEdit(CancelEventArgs e)
		{
			// Handlers may set Cancel to veto opening the editor; BeginEdit then returns false
			// before creating any control.
			if (BeforeEdit != null)
			{
				BeforeEdit(this, e);
			}
		}

		/// <summary>
		/// during post-validation the cell can cancel the edit-event
		/// </summary>
		virtual protected void OnAfterEdit(AfterEditCancelEventArgs e)
		{
			// Handlers receive the typed text and may set Cancel to reject it; EndEdit then
			// discards the text and reopens the editor.
			if (AfterEdit != null)
			{
				AfterEdit(this, e);
			}
		}
		#endregion // Events

		/// <summary>
		/// editing cell-text
		/// </summary>
		/// <returns>successfully started editing?</returns>
		public bool BeginEdit()
		{
			// EndEdit(false) commits any editor already open on this cell. If AfterEdit rejects
			// that text, EndEdit has already reopened the editor and returns false, so this call
			// returns false while the reopened editor stays open.
			if (EndEdit(false))
			{
				if (Editable)
				{
					ISFCItem item = Item;
					if (null == item)
					{
						return false;
					}
					CancelEventArgs e = new CancelEventArgs();
					OnBeforeEdit(e);
					if (e.Cancel)
					{
						return false;
					}
									
					// Without a hosting control there is nowhere to place the panel, so editing
					// fails and false is returned.
					if (null != Control)
					{
						ISFCElement element = Adapter.Implementation.GetElement(item);
						if (element is ISFCJump)
						{
							// For a jump element, the editor of the frontmost editor view is saved
							// with Save(true) before the in-place editor opens.
							SystemInstances.Engine.Frame.EditorViewInFront.Editor.Save(true);
						}

						IInputAssistantCategory[] categories = null;
						// Categories are requested only for writable cells with IntelliSense
						// enabled; an empty array counts as no input assistant.
						if (!ReadOnly && SmartCodingOptionsHelper.EnableIntelliSense)
						{
							categories = InputAssistantCategories;
						}
						bool bIncludeInputAssistant = ((null != categories) && (categories.Length > 0));

						int nButtonSize = 0;
						if (bIncludeInputAssistant)
						{
							// The panel is widened by the button width so the editor keeps the
							// full cell width. Example: for a 100x18 cell with assistant, the
							// panel is 124x19, the button 24x19 at x=100 and the editor 100x19.
							// Without assistant, the button has width 0 and is hidden.
							nButtonSize = 24; // a litte bit fantasy: the button in is first wrapped into a textbox, later this textbox into a panel...
						}

						GfxEdControl c = Control;
						// AbsoluteBounds is converted into the hosting control's client
						// coordinates, where the panel is placed.
						System.Drawing.Rectangle rect = c.RectangleToControl(AbsoluteBounds);
						_panel = new Panel();
						// the height given for the texteditinplace control is little wrong - should be fixed in IECTextEditor-control; so give it some extra space 
						_panel.Bounds = new Rectangle(rect.X, rect.Y, rect.Width + nButtonSize, rect.Height + 1); 
						// Focus given to the panel is passed on to the editor by OnPanelGotFocus.
						_panel.GotFocus += new EventHandler(OnPanelGotFocus);

						Button btn = new Button();
						btn.FlatStyle = FlatStyle.Standard;
						btn.Text = "...";
						btn.Size = new Size(nButtonSize, _panel.Bounds.Height);
						btn.Location = new Point(_panel.Bounds.Width - btn.Size.Width, 0);
						btn.Click += new EventHandler(OnButtonClick);
						btn.Visible = bIncludeInputAssistant;

						// Created through ComponentManager; the cast throws if the component is
						// not an ISingleLineIECTextEditor.
						ISingleLineIECTextEditor _editor = (ISingleLineIECTextEditor) ComponentManager.Singleton.CreateInstance(Common.GUID_SINGLELINEIECTEXTEDITOR); 
						Debug.Assert(null != _editor);
						_editor.InputAssistantCategories = categories;

						// A transparent cell background is replaced by white for the editor.
						_editor.BackColor = (BackColor == Color.Transparent) ? Color.White : BackColor;
						_editor.Bounds = new Rectangle(0, 0, 
							_panel.Bounds.Width - btn.Bounds.Width, 
							_panel.Bounds.Height);
						_editor.Font = Font;
						_editor.ForeColor = ForeColor;
						_editor.Text = Text;

						// The IntelliSense callback is set whenever categories is non-null, even
						// if the array is empty.
						if (null != categories)
						{
							_editor.SetIntelliSenseItemsCallback(EditorIntelliSenseItemsCallback);
						}
						// This callback turns line feed into commit and Escape into cancel (see
						// EditorUserInputCallback).
						_editor.SetUserInputCallback(EditorUserInputCallback);
						_editor.SelectAll();

						if (_editor is ISingleLineIECTextEditor2)
						{
							((ISingleLineIECTextEditor2)_editor).ReadOnly = ReadOnly;
						}
						// Both Tags point to the same editor; InlineEditor reads the panel's Tag
						// and OnButtonClick reads the button's Tag.
						_panel.Tag = _editor;
						btn.Tag = _editor;
						_panel.Controls.Add(_editor.Control);
						_panel.Controls.Add(btn);
					
						Control.Controls.Add(_panel);

						_editor.Control.Focus();
						// From now on, any focus change on the hosting control that leaves this
						// cell unfocused commits the edit; EndEdit removes this handler.
						Control.FocusChanged += new EventHandler(OnControlSelectionChanged);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// start with initial character in the edit box (like on some Windows-controls when we edit immediately)
		/// </summary>
		/// <param name="cInitial"></param>
		/// <returns></returns>
		public bool BeginEdit(char cInitial)
		{
			// Replaces the selected initial text with the single typed character and puts the
			// caret after it. For example, typing 'x' gives editor text "x" with the caret at 1.
			// Any exception makes the call return false.
			try
			{
				if (BeginEdit())
				{
					Debug.Assert(null != InlineEditor);
					InlineEditor.Text = new string(cInitial, 1);
					InlineEditor.Select(1, 0);
					return true;
				}
				return false;
			}
			catch // if we have been in edit-mode before - we can not select elements in it
			{
				return false;
			}
		}

		/// <summary>
		/// start with specific selection (for conversion from single to multi-line
		/// </summary>
		/// <param name="nSelectionStart"></param>
		/// <param name="nSelectionLength"></param>
		/// <returns></returns>
		public bool BeginEdit(int nSelectionStart, int nSelectionLength)
		{
			// Opens the editor and then applies the given selection; an exception, such as from an
			// invalid range, yields false.
			try
			{
				if (BeginEdit())
				{
					Debug.Assert(null != InlineEditor);
					InlineEditor.Select(nSelectionStart, nSelectionLength);
					return true;
				}
				return false;
			}
			catch // if we have been in edit-mode before - we can not select elements in it
			{
				return false;
			}
		}
		
		/// <summary>
		/// end edit mode
		/// </summary>
		public bool EndEdit(bool bCancel)
		{
			// Returns true when no editor was open, when the edit was cancelled, or when the text
			// was accepted. Returns false only when AfterEdit rejected the text, in which case the
			// editor has been reopened.
			String stNewText = null;

			// only for keyboard-enter and edit-end
			if (null != _panel && null != Control)
			{
				GfxEdControl Control;

				// Store all information
				Control = this.Control;
				Debug.Assert(Control != null);

				// The handler is removed before focus moves, so Control.Focus below cannot
				// re-enter EndEdit through OnControlSelectionChanged.
				Control.FocusChanged -= new EventHandler(OnControlSelectionChanged);
				Control.Controls.Remove(_panel);
				Control.Focus(); // so that the text control does not have the focus anymore

				if (null != InlineEditor)
				{
					// The text must be read here; once the panel is disposed and cleared,
					// InlineEditor returns null.
					stNewText = InlineEditor.Text;
				}
				
				_panel.Dispose(); // also disposes the button and the editor control it contains
				// _panel is cleared before AfterEdit is raised, so the BeginEdit call that follows
				// a rejection finds no open editor. The reopened editor then shows the unchanged
				// Text, and the rejected text is lost.
				_panel = null;
				if (!bCancel)
				{
					AfterEditCancelEventArgs e = new AfterEditCancelEventArgs(stNewText);
					OnAfterEdit(e);
					if (e.Cancel)
					{
						BeginEdit();
						return false;
					}
				}
			}

			// Text changes only when an editor was open, the edit was not cancelled and the text
			// was accepted; Escape leaves the old text in place.
			if (null != stNewText)
			{
				if (!bCancel)
				{
					Text = stNewText;
				}
			}
			return true;
		}

		/// <summary>
		/// starts edit and ends edit with new text - so that change is sent to implementation
		/// </summary>
		/// <param name="stNewText"></param>
		public void DoEdit(string stNewText)
		{
			// Sets the text programmatically through the same path as a user edit, so OnBeforeEdit
			// and OnAfterEdit run. If either cancels, the text is not applied.
			if (!BeginEdit())
			{
				return;
			}
			Debug.Assert(null != InlineEditor);
			InlineEditor.Text = stNewText;
			EndEdit(false);
		}

		public int SelectionStart
		{
			get 
			{
				// Without an open editor the result is 0. A negative editor position is reported
				// as the end of the text, e.g. 5 for "Step1".
				if (null != InlineEditor)
				{
					if (InlineEditor.SelectionStart >= 0)
					{
						return InlineEditor.SelectionStart;
					}
					else // after edit...
					{
						return InlineEditor.Text.Length;
					}
				}
				return 0;
			}
		}

		public int SelectionLength
		{
			get 
			{
				// Without an open editor, the length of the whole base text is reported, as if
				// everything were selected.
				if (null != InlineEditor)
				{
					return InlineEditor.SelectionLength;
				}
				return base.Text.Length;
			}
		}

		#region Inplace-editor-control handling

		/// <summary>
		/// editing control
		/// </summary>
		private ISingleLineIECTextEditor InlineEditor
		{
			// Returns null whenever no edit is in progress, so callers check for null first.
			get 
			{ 
				if (null != _panel)
				{
					return _panel.Tag as ISingleLineIECTextEditor;
				}
				return null;
			}
		}

		/// <summary>
		/// on paint needs focus - editor loses his
		/// </summary>
		private void OnPanelGotFocus(object sender, EventArgs e)
		{
			// Keeps keyboard focus inside the editor when the surrounding panel is focused.
			if ((null != InlineEditor))
			{
				InlineEditor.Control.Focus();
			}
		}

		/// <summary>
		/// leave edit-mode automatically if we loose focus
		/// </summary>
		private void OnControlSelectionChanged(object sender, EventArgs e)
		{
			// Commits the edit, rather than discarding it, once focus moves away from this cell.
			if (!Focused)
			{
				EndEdit(false);
			}
		}

		/// <summary>
		/// end edit on Enter - cancel edit on Esc
		/// </summary>
		private void OnInlineTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					EndEdit(false);
					break;
				case Keys.Escape:
					EndEdit(true);
					break;
			}
		}

		/// <summary>
		/// called by input-assistant-control
		/// </summary>
		private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, 
			out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			// INTELLISENSE
			icons = null;
			// All outputs start as null and stay null if nothing is found;
			// bIncludeKeywordsIfAppropriate is always returned false.
			texts = null;
			descriptions = null;
			bIncludeKeywordsIfAppropriate = false;

			// An empty, blank or "." access path lists top-level items from the input-assistant
			// categories; any other path asks the precompile context for sub-elements of that
			// path.
			if ((null == stAccessPath) || 
				(stAccessPath.Trim().Length == 0) || (stAccessPath == "."))
			{
				LDictionary<string, IInputAssistantItem> selectables = new LDictionary<string, IInputAssistantItem>();

				IInputAssistantCategory[] categories = InputAssistantCategories;
				if (null != categories)
				{
					IIntelliSenseBuilder builder = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance(GUID_INTELLISENSEBUILDER);
					builder.Categories = categories;
					IInputAssistantItem[] items = builder.GetItems("", Adapter.ProjectHandle, Adapter.ObjectGuid);
					foreach (IInputAssistantItem item in items)
					{
						if (item.Selectable)
						{
							string stName = item.Name;
							// Items are keyed by name, so two selectable items with the same name
							// collapse into one and the later one wins.
							selectables[stName] =  item;
						}
					}
			
					// The arrays are sized to the unique selectable names, not to all builder
					// items; descriptions are left empty.
					int nCount = selectables.Count;
					int i = 0;
					icons = new Icon[nCount];
					texts = new string[nCount];
					descriptions = new string[nCount];
					foreach (KeyValuePair<string, IInputAssistantItem> kvp in selectables)
					{
						icons[i] = kvp.Value.Icon;
						texts[i] = kvp.Key;
						descriptions[i] = string.Empty;
						i++;
					}
				}
			}
			else
			{
				IPreCompileContext precompile = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
				// The keyword flag from FindSubelements is discarded; this callback always reports
				// false for keywords.
				bool bIncludeKeywordsIfAppropriateDummy;
				IIdentifierInfo[] variables = precompile.FindSubelements(Adapter.ObjectGuid, stAccessPath, FindSubelementsFlags.None, out bIncludeKeywordsIfAppropriateDummy);
				if (null != variables)
				{
					icons = new Icon[variables.Length];
					texts = new string[variables.Length];
					descriptions = new string[variables.Length];

					for (int i = 0; i < variables.Length; i++)
					{
						icons[i] = Common.GetIcon(variables[i]);
						texts[i] = variables[i].Name;
						descriptions[i] = string.Empty;
					}
				}
			}
			// INTELLISENSE END
		}

		/// <summary>
		/// called by input-assistant-control
		/// </summary>
		/// <returns>InputAssistant should cancel character-input?</returns>
		private bool EditorUserInputCallback(char c)
		{
			// Keys.LineFeed (10) commits and Keys.Escape (27) cancels. Returning true tells the
			// input assistant to drop the character; every other character returns false and is
			// typed normally.
			switch ((int)c)
			{
				case (int)Keys.LineFeed:
					EndEdit(false);
					return true;
				case (int)Keys.Escape:
					EndEdit(true);
					return true;
				default:
					return false;
			}
		}

		#endregion // Inplace-editor-control handling

		#region Input-assistant-button-handling

		private void OnButtonClick(object sender, EventArgs e)
		{
			// The editor is found through the sender's Tag, which BeginEdit set to the open
			// editor.
			ISingleLineIECTextEditor _editor = ((Control)sender).Tag as ISingleLineIECTextEditor;
			ISFCImplementationObject impl = Adapter.Implementation;
			if ((null == _editor))
			{
				return;
			}
			IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(Common.GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(null != service);
			IInputAssistantCategory[] categories = InputAssistantCategories;
			// Null categories are replaced by an empty array before the input assistant service is
			// invoked.
			if (null == categories)
			{
				categories = new IInputAssistantCategory[] { };
			}
			String stResult = service.Invoke(
				categories, 
				null, null, null, null, null,
				Adapter.ProjectHandle, Adapter.ObjectGuid,
				(Control)sender
				);
			// A null result means the dialog produced nothing, so the editor text is kept;
			// otherwise the whole text is replaced.
			if (null != stResult)
			{
				_editor.Text = stResult;
			}

			_editor.Control.Focus();
		}

		#endregion // Input-assistant-button-handling

		#region Multi-line

		/// <summary>
		/// The text that is drawn and measured; by default the cell's Text, which subclasses can
		/// extend.
		/// </summary>
		virtual public string FullText 
		{ 
			get { return Text; } 
		}
		#endregion // Multi-line
	}

	/// <summary>
	/// Read-only label cell showing "name: value". It cannot be selected, has no hover effect and
	/// no navigation neighbours.
	/// </summary>
	public class SFCPropertyTextCell : SFCTextCell
	{
		private string _stName;
		private Guid _attributeGuid;

		public SFCPropertyTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		public override bool UserCanSelect
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// access-path, type, etc.
		/// </summary>
		public string PropertyName
		{
			get { return _stName; }
			set { _stName = value; }
		}

		/// <summary>
		/// used on system-attributes
		/// </summary>
		public Guid AttributeGuid
		{
			get { return _attributeGuid; }
			set { _attributeGuid = value; }
		}

		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			return null;
		}

		#region multi-line implementation details

		override public string FullText
		{ 
			get 
			{ 
				string stText;
				if (null != _stName)
				{
					if (null != Text)
					{
						// For example, name "Type" with Text "BOOL" gives "Type: BOOL", a null
						// Text gives "Type:", and a null name shows Text alone.
						stText = string.Format("{0}: {1}", _stName, Text);
					}
					else
					{
						stText = string.Format("{0}:", _stName);
					}
				}
				else
				{
					stText = Text;
				}
				return stText;
			} 
		}

		protected override bool CanHoover
		{
			get { return false; }
		}
		#endregion // multi-line implementation details

	}

	/// <summary>
	/// Non-selectable monitoring cell that draws the current online value of a variable reference,
	/// measured and painted like the text cells above.
	/// </summary>
	public class SFCMonitoringTextCell : SFCMonitoringCell
	{
		protected StringFormat _format;
		protected StringAlignment _alignment = StringAlignment.Center;

		public SFCMonitoringTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		public StringAlignment Alignment
		{
			get { return _alignment; }
			set
			{
				_alignment = value;
				_format = null;
				InitFormat();
			}
		}

		protected void InitFormat()
		{
			if (null == _format)
			{
				// Same format as SFCTextCell.InitFormat, except that vertical alignment is always
				// centred.
				_format = new StringFormat(StringFormat.GenericDefault);
				_format.Alignment = _alignment;
				_format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
				_format.LineAlignment = StringAlignment.Center;
				_format.Trimming = StringTrimming.EllipsisCharacter;
				_format.FormatFlags |= StringFormatFlags.NoWrap;
			}
		}

		#region Size and position 

		/// <summary>
		/// display area of the cell
		/// </summary>
		public override System.Drawing.Rectangle DisplayRectangle
		{
			get { return new System.Drawing.Rectangle(Point.Empty, Size); }
		}

		public override System.Drawing.Size PreferredSize
		{
			get
			{
				GfxEdControl graphicControl = Control;
				if (null != graphicControl)
				{
					InitFormat();
					using (Graphics graphics = graphicControl.CreateGraphics())
					{
						if (Adapter.PrintMode)
						{
							graphics.PageUnit = GraphicsUnit.Millimeter;
							graphics.PageScale = 0.1f;
						}
						// Same measurement as SFCTextCell.PreferredSize: FullText unformatted,
						// width plus 5, truncated by ToSize.
						SizeF size = graphics.MeasureString(FullText, Font, -1);
						size.Width += 5; // somehow text needs a little space
						return size.ToSize();
					}
				}
				else
				{
					// we desperately try to find wether we need this control or not
					return Size;
				}
			}
		}

		#endregion // Size and position

		public override bool UserCanMove
		{
			get { 
				return false; 
			}
		}

		public override bool UserCanResize
		{
			get { return false; }
		}

		public override bool UserCanSelect
		{
			get { return false; }
		}

		public override SFCTextCell GetInputAssistantTargetCell()
		{
			return null;
		}

		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			return null;
		}

		#region Events

		protected override bool CanHoover
		{
			get { return false; }
		}

		protected override void OnPaintCellLayer(PaintEventArgs e)
		{
			base.OnPaintCellLayer(e);
			InitFormat();
			string stText = FullText;
			Brush brush = null;
			if (Selected)
			{
				using (brush = new SolidBrush(SelectionFaceColor))
				{
					e.Graphics.FillRectangle(brush, AbsoluteBounds);
				}
			}
			using (brush = new SolidBrush(Selected ? SelectedDarkBackColor : OnlineActive ? SFCGfxAdapter.FaceColor : ForeColor))
			{
				e.Graphics.DrawString(stText, Font, brush, AbsoluteBounds, _format);
			}
		}

		#endregion // Events

		protected string FullText
		{
			get
			{
				IOnlineVarRef onlVarRef = OnlineVarRef;
				// Only a reference in state Ok is converted to an IEC literal by its type class; a
				// missing or non-Ok reference shows "???".
				if ((null != onlVarRef) && (VarRefState.Ok == onlVarRef.State))
				{
					return SFCGfxAdapter.ConverterToIec.GetLiteralText(onlVarRef.Value, onlVarRef.Expression.Type.Class);		
				}
				return "???";
			}
		}

	}

	/// <summary>
	/// on actions we need the qualifier-cell to return the action-state as online-state
	/// </summary>
	public abstract class SFCParentMonitoringTextCell : SFCTextCell
	{
		public SFCParentMonitoringTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		/// <summary>
		/// The online state is taken from the parent cell; a parent that is not an SFCCell gives
		/// false.
		/// </summary>
		public override bool OnlineActive
		{
			get 
			{
				SFCCell cell = Parent as SFCCell;
				if (null != cell)
				{
					return cell.OnlineActive;
				}
				return false;
			}
		}
	}

	/// <summary>
	/// Action-name cell of an action association. Left and Up reach the association's name and
	/// qualifier cells, or with bAlternative the association's parent. Below reaches the next
	/// element.
	/// </summary>
	public class SFCActionTextCell : SFCParentMonitoringTextCell
	{
		public SFCActionTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			switch (direction)
			{
				// to action...
				case GfxDirection.Left:
					ISFCActionAssociation action = Adapter.Implementation.GetElement(ItemId) as ISFCActionAssociation;
					if (bAlternative)
					{
						return Adapter.GetCell(action.IdParent);
					}
					return Adapter.GetCell(((ISFCItem)action.Name).Id);

				// ... or qualifier cell
				case GfxDirection.Up:
					ISFCActionAssociation action2 = Adapter.Implementation.GetElement(ItemId) as ISFCActionAssociation;
					if (bAlternative)
					{
						return Adapter.GetCell(action2.IdParent);
					}
					return Adapter.GetCell(((ISFCItem)action2.Qualifier).Id);
				case GfxDirection.Below:
					bool bNextElementIsActionAssociation = false;
					// if there is an element and its participating in 
					ISFCElement nextElemnt = FindSuccessor(Item, out bNextElementIsActionAssociation);
					if (null != nextElemnt)
					{
						if (bNextElementIsActionAssociation)
						{
							ISFCActionAssociation nextAction = nextElemnt as ISFCActionAssociation;
							if (null != nextAction)
							{
								if (bAlternative)
								{
									return Adapter.GetCell(nextAction.Id);
								}
								return Adapter.GetCell(((ISFCItem)nextAction.Name).Id);
							}
						}
						else
						{
							return Adapter.GetCell(((ISFCItem)nextElemnt).Id);
						}
					}
					break;
			}
			return null;
		}
	}

	/// <summary>
	/// Qualifier cell of an action association, navigating among the association, its name cell,
	/// its parent and the next element.
	/// </summary>
	public class SFCQualifierTextCell : SFCTextCell
	{
		public SFCQualifierTextCell(SFCGfxAdapter adapter) : base(adapter)
		{
		}

		public override GfxCell GetNeighborCell(GfxDirection direction, bool bAlternative)
		{
			switch (direction)
			{
				case GfxDirection.Left:
					ISFCActionAssociation action = Adapter.Implementation.GetElement(ItemId) as ISFCActionAssociation;
					// Left reaches the association cell, or with bAlternative the association's
					// parent.
					if (bAlternative)
					{
						return Adapter.GetCell(action.IdParent);
					}
					return Adapter.GetCell(action.Id);
				
				// to action-name...
				case GfxDirection.Right:
					ISFCActionAssociation action2 = Adapter.Implementation.GetElement(ItemId) as ISFCActionAssociation;
					// Right reaches the action-name cell only without bAlternative; with it, the
					// break leads to null.
					if (!bAlternative)
					{
						return Adapter.GetCell(((ISFCItem)action2.Name).Id);					
					}
					break;
				case GfxDirection.Up:
					ISFCElement element = Adapter.Implementation.GetElement(ItemId);
					// Up always reaches the parent cell, whether or not bAlternative is set.
					return Adapter.GetCell(((ISFCItem)element).IdParent);

				case GfxDirection.Below:
					bool bNextElementIsActionAssociation = false;
					// if there is an element and its participating in 
					ISFCElement nextElemnt = FindSuccessor(Item, out bNextElementIsActionAssociation);
					if (null != nextElemnt)
					{
						// Mirrors SFCActionTextCell, but a following association is entered at its
						// qualifier cell, or with bAlternative at the association cell.
						if (bNextElementIsActionAssociation)
						{
							ISFCActionAssociation nextAction = nextElemnt as ISFCActionAssociation;
							if (null != nextAction)
							{
								if (bAlternative)
								{
									return Adapter.GetCell(nextAction.Id);
								}
								return Adapter.GetCell(((ISFCItem)nextAction.Qualifier).Id);
							}
						}
						else
						{
							return Adapter.GetCell(((ISFCItem)nextElemnt).Id);
						}
					}
					break;
			}
			return null;
		}
	}
}
