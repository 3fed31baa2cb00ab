/*
 * Edits a text property in a four-row multiline TextBox that offers word completion while the user
 * types. BeginEdit keeps the new TextBox in a field and hooks its KeyPress event. Each accepted
 * key either opens an IntelliSenseView listing candidates for the space-delimited word at the
 * caret or narrows a list that is already open, and other keys close the list. When the list
 * reports Done, the chosen text, with IEC '$' escapes unmasked, replaces that word. The popup, the
 * word and its start offset are fields shared by the key and Done handlers, and the factory
 * returns one editor instance, so this state belongs to whichever TextBox was created last.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;
using Point = System.Drawing.Point;

namespace PELTELOR.ElreVia.VisualElem
{
	public class TextIntellisenseTreeTableViewEditor : IPropertyViewEditor2
	{
		#region Fields
		
		private int _nProjectHandle;
        private Guid _gdObject = Guid.Empty;
        private string _stStandardTextFile = String.Empty;
        private int _intellisensePosition = -1;
        private int _nStartIndex = -1;

        private string _stIntellisenseToken = String.Empty;
        private IntelliSenseView _intellisense = null;
		private TextBox _textBox;
		#endregion

		#region Constructors
		public TextIntellisenseTreeTableViewEditor(                                                     
            int nProjectHandle, Guid owningObjectGuid,string stStandardTextFile)
		{
			_nProjectHandle = nProjectHandle;
            _gdObject = owningObjectGuid;
            _stStandardTextFile = stStandardTextFile;

		}
		#endregion

		#region Implementation of IPropertyViewEditor

		public Control BeginEdit(
			IPropertyViewNodeDescription nodeDescription, int nColumnIndex,
			char cImmediate, ref bool bEditComplete)
		{
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");

			object value = nodeDescription.Value;
			Rectangle bounds = nodeDescription.Bounds;
			// The box is four times the cell's height so that several lines fit.
			bounds.Height = bounds.Height*4;

			TextBox textBox = new TextBox();
			textBox.BackColor = nodeDescription.BackColor;
			textBox.BorderStyle = BorderStyle.FixedSingle;
			textBox.Bounds = bounds;
			textBox.Font = (Font)nodeDescription.Font;
			textBox.ForeColor = nodeDescription.ForeColor;
			textBox.Multiline = true;
			textBox.ScrollBars = ScrollBars.Both;
			// With no immediate key the current value is shown fully selected; otherwise the typed
			// character alone replaces it and the caret follows it.
			textBox.Text = (cImmediate == '\0') ? (value != null ? value.ToString() : String.Empty) : cImmediate.ToString();
			textBox.TextAlign = nodeDescription.Alignment;
			
			// Holds the value's runtime type, or null for a null value.
			textBox.Tag = value?.GetType();

			if (cImmediate == '\0')
				textBox.SelectAll();
			else
				textBox.Select(1, 0);
				
			// Kept in a field because the key and Done handlers work on it; each BeginEdit
			// replaces it and subscribes KeyPress on the new box.
			_textBox = textBox;

            _textBox.KeyPress += _textBox_KeyPress;
			return textBox;
		}

		/// <summary>
		/// Replace 2-character sequences with 1-character sequences.
		/// </summary>
		public static string UnmaskIECString(string stSource)
		{
			// "a$$b" gives "a$b", and "x$Ty" gives x, a tab, then y. A '$' followed by a character
			// that has no replacement, including O, Q, S and M, is dropped and that character is
			// kept, so "$Q" gives "Q". A lone '$' at the end is kept, because the index is not
			// advanced past it and it then matches the '$' case.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for(int i = 0; i < stSource.Length; )
			{
				if(stSource[i] == '$')
				{
					// prevent index out of range
					if(i + 1 < stSource.Length)
						i++;

					switch(stSource[i])
					{
						case '$' :		++i;
									sb.Append('$');			break;
						case '\'' :		++i;
									sb.Append('\'');		break;
						case '"' :		++i;
									sb.Append('"');			break;
						case 'l' :
						case 'L' :		++i;
									sb.Append('\n');		break;
						case 'n' :
						case 'N' :		++i;
									sb.Append('\n');		break;
						case 'r' :
						case 'R' :		++i;
									sb.Append('\r');		break;
						case 'p' :
						case 'P' :		++i;
									sb.Append('\f');		break;
						case 't' :
						case 'T' :		++i;
									sb.Append('\t');		break;
						case 'o' :
						case 'O' :
						case 'q' :
						case 'Q' :
						case 's' :
						case 'S' :
						case 'm' :
						case 'M' :
									break;
					}
					
					continue;
				}
				
				sb.Append(stSource[i]);
				i++;
			}
			return sb.ToString();
		}
        /// <summary>
        /// Splits the line on single spaces and returns the word whose span, including the position
        /// just after its last character, contains nIndex, with nStartIndex set to the word's start
        /// within the line. For "ab cd", index 4 yields "cd" at 3 and index 2 yields "ab" at 0,
        /// because the first matching word wins. When nothing matches, the result is empty and
        /// nStartIndex is the start of the last word.
        /// </summary>
        private string FindToken(string stLine, int nIndex, out int nStartIndex)
        {
            int start = 0;
            int end = 0;
            for (int i = 0; i < stLine.Length;i++)
            {
                char ch = stLine[i];
                if (ch == ' ')
                {
                    nStartIndex = start;
                    if (start <= nIndex && end+start >= nIndex)
                    {
                        return stLine.Substring(start, end);
                    }
                    start = i + 1;
                    end = 0;
                    
                }
                else
                    end++;
            }
            nStartIndex = start;
            if (start <= nIndex && end + start >= nIndex)
            {
                return stLine.Substring(start, end);
            }
            return String.Empty;
        }
        /// <summary>
        /// Closes any open list before creating a new one, places the new list 15 pixels below the
        /// caret character, and caps its width at the smaller of nMaxWidth and the screen x of the
        /// active view's control. Done is subscribed after Show. On any exception both popup fields
        /// are reset so that the next key starts over. It returns false on every path.
        /// </summary>
        private bool OpenIntelliSense(int nPosition, IntelliSenseItem[] isits, int nMaxWidth)
        {
            try
            {
                if (_intellisense != null)
                {
                    _intellisense.Close(true);
                }
                _intellisense = new IntelliSenseView();
                _intellisensePosition = nPosition;
                _intellisense.Initialize(_textBox, isits);				
            
                Point pt = _textBox.GetPositionFromCharIndex(nPosition);
                pt.Y = pt.Y + 15;
                Control editor = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.ActiveView.Control;
                Point pos = editor.PointToScreen(new Point(0, 0));
                int width =Math.Min(pos.X, nMaxWidth);
                _intellisense.Show(pt, width);
                _intellisense.Done += OnIntelliSenseDone;
            }
            catch
            {
                _intellisense = null;
                _intellisensePosition = -1;
            }
            return false;
        }
		#endregion

        #region Event Handlers

        /// <summary>
        /// Runs once per list: it unsubscribes itself, and both the normal path and the failure
        /// path clear the popup, the position and the start offset so that the next key opens a
        /// fresh list.
        /// </summary>
        private void OnIntelliSenseDone(object sender, IntelliSenseEventArgs e)
        {
            try
            {
                System.Diagnostics.Debug.Assert(!(_intellisense == null));
                if (_intellisense == null)
                    return;

                _intellisense.Done -= new IntelliSenseEventHandler(OnIntelliSenseDone);

                if (e.SelectedItem != null && !String.IsNullOrEmpty(e.SelectedItem.MainText))
                {
                    string stNew = e.SelectedItem.MainText;
                    if (!String.IsNullOrEmpty(stNew) && stNew.IndexOf('$') >= 0)
                    {
                        stNew = UnmaskIECString(stNew);
                    }
                    // The old word is removed at _nStartIndex using the token's length; the typed
                    // characters are already in the box because nothing marks the key presses as
                    // handled. For example, text "foo bar" with start 4, token "bar" and choice
                    // "barrel" gives "foo barrel" with the caret at 10.
                    string st = _textBox.Text;
                    string stNewString = String.Empty;
                    if (!String.IsNullOrEmpty(stNew))
                    {
                        if (!String.IsNullOrEmpty(st))
                        {
                            stNewString = st.Remove(_nStartIndex, _stIntellisenseToken.Length);
                        }
                        stNewString = stNewString.Insert(_nStartIndex, stNew);

                        _textBox.Text = stNewString;
                        _textBox.SelectionStart = _nStartIndex + stNew.Length;
                        _textBox.SelectionLength = 0;
                    }
                   
                }
                _intellisense = null;
                _intellisensePosition = -1;
                _nStartIndex = -1;
            }
            catch (Exception)
            {
                _intellisense = null;
                _intellisensePosition = -1;
                _nStartIndex = -1;
            }
        }
        /// <summary>
        /// Only letters, digits, '_' and space feed completion. KeyPress fires before the character
        /// is inserted, so the word read from Lines lacks it and the handler adds ch itself.
        /// </summary>
        private void _textBox_KeyPress(object sender, KeyPressEventArgs e)
        {

            char ch = e.KeyChar;

            if (Char.IsLetterOrDigit(ch) || ch == '_' || ch == ' ')
            {
                if (_intellisense == null)
                {
                    int nIndex = _textBox.SelectionStart;
                    int nLineStartIndex = _textBox.GetFirstCharIndexOfCurrentLine();
                    int nCurrentLine= _textBox.GetLineFromCharIndex(nIndex);
                    // A space opens the list only when the caret is at the very start of its line;
                    // anywhere else the space is ignored.
                    if (ch == ' ' && nLineStartIndex - nIndex != 0)
	                {
                        return;
	                }
                    System.Drawing.Icon[] icons;
                    string[] texts, descriptions;
                    bool bIncludeKeywordsIfAppropriate;
                    string[] stLines = _textBox.Lines;
                    _stIntellisenseToken = String.Empty;

                    if (stLines.Length > nCurrentLine)
                    {
                        // FindToken works on the offset within the line; the start it returns
                        // becomes absolute once the line start is added below.
                        _stIntellisenseToken = FindToken(stLines[nCurrentLine], nIndex - nLineStartIndex, out _nStartIndex);
                    }
                    else
                        _nStartIndex = 0;
           
                    _nStartIndex = _nStartIndex + nLineStartIndex;
                    // The new character goes in front when the caret is at the word's start and at
                    // the end otherwise. For the line "foo ba" with the caret at 6, typing 'r'
                    // finds "ba" at 4 and yields the token "bar".
                    if (nIndex == _nStartIndex && _stIntellisenseToken.Length > 0)
                    {
                        _stIntellisenseToken = ch + _stIntellisenseToken;
                    }
                    else
                        _stIntellisenseToken = _stIntellisenseToken + ch;
                    // The helper fills parallel arrays, and one item is built per icon, so texts
                    // and descriptions are read at the same indexes.
                    TextIntellisenseHelper.Singleton.TextIntellisenseCallbackHelper(_stIntellisenseToken,out icons,out texts,out descriptions,out bIncludeKeywordsIfAppropriate,_nProjectHandle,_gdObject);

                    IntelliSenseItem[] isits = new IntelliSenseItem[icons.Length];
                    for(int i = 0;i<icons.Length;i++)
                    {
                        isits[i] = new IntelliSenseItem(icons[i], texts[i], descriptions[i]);
                    }
                
                    // The list is anchored at the caret with a width cap of 800, then pre-selected
                    // by the token typed so far.
                    OpenIntelliSense(nIndex, isits, 800);
                    if(_intellisense != null)
                    {
                        _intellisense.SetSelection(_stIntellisenseToken, false);
                    }
                }
                else
                {
                    // While the list is open, each accepted key only extends the token and moves
                    // the selection; the word start stays fixed.
                    _stIntellisenseToken = _stIntellisenseToken + ch;
                    _intellisense.SetSelection(_stIntellisenseToken,false);
                }
            }
            else if (_intellisense != null)
            {
                // Any other key closes an open list: Enter or line feed with Close(false),
                // everything else with Close(true).
                if (ch == '\r' || ch == '\n')
                {
                    _intellisense.Close(false);
                }
                else
                    _intellisense.Close(true);
            }
        }

        /// <summary>
        /// Returns the plain text, and only when the control is the TextBox itself.
        /// </summary>
        public object AcceptEdit(
            IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
		{
			TextBox textBox = control as TextBox;
			if (textBox != null)
			{
				return textBox.Text;
			}
			else
				return null;
		}

		public bool OneClickEdit(
			IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// Falls back to a TextBox stored in the control's Tag; the unpacked start and length are
		/// applied without clamping to the text.
		/// </summary>
		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			TextBox textBox = control as TextBox;
			if(textBox == null)
				textBox = control.Tag as TextBox;
			
			int nPosition, nLength;
			ControlPositionHelper.SplitPosition(lPositionOffset, out nPosition, out nLength);
			if(textBox != null)
				textBox.Select(nPosition, nLength);
		}

		/// <summary>
		/// Encodes start 0 and length 0 when the control is not a TextBox.
		/// </summary>
		public long GetPositionOffset(Control control)
		{
			TextBox textBox = control as TextBox;
			int nSelectionStart = 0;
			int nSelectionLength = 0;
			if(textBox != null)
			{
				nSelectionStart = textBox.SelectionStart;
				nSelectionLength = textBox.SelectionLength;
			}
			
			return ControlPositionHelper.CombinePosition(nSelectionStart, nSelectionLength);
		}
		#endregion
		
		#region Event Handlers
		private void OnPanelGotFocus(object sender, EventArgs e)
		{
			TextBox textBox = (Control)sender as TextBox;
			if (textBox != null)
			{
				textBox.Focus();
			}


		}
		#endregion

        #region TextIntellisense Callback
        private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            TextIntellisenseHelper.Singleton.TextIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject);
        }
        #endregion
    }

    /// <summary>
    /// Returns the same editor on every call, so all cells from one factory share its TextBox field
    /// and completion state.
    /// </summary>
    public class TextIntellisenseEditorFactory : IPropertyViewEditorFactory
    {
        #region Fields
        private TextIntellisenseTreeTableViewEditor _editor;
        #endregion

        public TextIntellisenseEditorFactory(int nProjectHandle, Guid owningObjectGuid,string stStandardTextFile)
        {
            _editor = new TextIntellisenseTreeTableViewEditor(nProjectHandle, owningObjectGuid, stStandardTextFile);
        }
        #region Implementation of IPropertyViewEditorFactory
        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }
        #endregion
    }
}
