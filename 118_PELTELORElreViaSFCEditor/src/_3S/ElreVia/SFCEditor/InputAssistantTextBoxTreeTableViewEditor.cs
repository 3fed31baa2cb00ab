/*
 * Edits one property view cell as a single-line IEC text box, with a "..." button that opens the
 * input assistant. BeginEdit builds a panel holding the text box and the button and stores the
 * text box in both controls' Tag. AcceptEdit, the position methods, the string conversions and the
 * button handler all find the text box again through that Tag. The text box's IntelliSense
 * callback lists global items for an empty path and variable subelements for any other path.
 * Categories are kept only when the editor is not read-only, and that decides whether the button
 * shows.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.CommonUtility;

namespace PELTELOR.ElreVia.SFCEditor
{
	public class InputAssistantTextBoxTreeTableViewEditor : IPropertyViewEditor3, IInputAssistantTarget
	{	
		/// <summary>
		/// Component identifier passed to CreateInstance to obtain the IntelliSense builder used
		/// for global items.
		/// </summary>
		private static readonly Guid GUID_INTELLISENSEBUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");
		Guid _gdObject;
		int _nProjectHandle;
		IInputAssistantCategory[] _categories;
		bool _bReadOnly;

		/// <summary>
		/// When bReadOnly is true, _categories stays null, so no button is shown and neither the
		/// text box nor the assistant gets any categories.
		/// </summary>
		public InputAssistantTextBoxTreeTableViewEditor(IInputAssistantCategory[] categories, bool bReadOnly, int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_gdObject = objectGuid;
			_bReadOnly = bReadOnly;
			if( !_bReadOnly )
				_categories = categories;
		}
		
		/// <summary>
		/// cImmediate is '\0' when editing starts without a typed key; otherwise it is the key that
		/// started the edit and replaces the current value.
		/// </summary>
		public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if( nodeDescription == null )
				throw new ArgumentNullException("nodeDescription");
			object content = nodeDescription.Value;
			
			Panel panel = new Panel();

			panel.Bounds = nodeDescription.Bounds;
			panel.GotFocus += OnPanelGotFocus;
			
			// bEmpty is true only when there are categories; it gives the button its 24-pixel
			// width and makes it visible.
			bool bEmpty = (_categories != null && _categories.Length > 0);
			
			int nVisual = 0;
			if( bEmpty )
				nVisual = 24;
			
			Button button = new Button();
			button.FlatStyle = FlatStyle.Standard;
			button.Text = "...";
			button.Size = new Size(nVisual, panel.Bounds.Height);
			// The button sits flush with the right edge: a 200-pixel-wide panel puts it at x =
			// 176. With no categories it is 0 wide at x = 200.
			button.Location = new Point(panel.Bounds.Width - button.Size.Width, 0);
			button.Font = (Font)nodeDescription.Font;
			button.Click += OnButtonClick;
			button.Visible = bEmpty;

			ISingleLineIECTextEditor textBox = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Common.GUID_SINGLELINEIECTEXTEDITOR);

			textBox.InputAssistantCategories = _categories;
			textBox.BackColor = (Color)nodeDescription.BackColor;
			// This uses the button width set above, so the text box fills what is left: 176
			// pixels, or the full 200 when there are no categories.
			textBox.Bounds = new Rectangle(0, 0, panel.Bounds.Width - button.Bounds.Width, panel.Bounds.Height);
			textBox.Font = (Font)nodeDescription.Font;
			textBox.ForeColor = (Color)nodeDescription.ForeColor;
			textBox.Text = cImmediate == '\0' ? (content == null ? string.Empty : content.ToString()) : cImmediate.ToString();
			textBox.SetIntelliSenseItemsCallback(EditorIntelliSenseItemsCallback);
			
			if(textBox is ISingleLineIECTextEditor2)
				((ISingleLineIECTextEditor2)textBox).ReadOnly = _bReadOnly;
			
			// Select all of an existing value so typing replaces it. A typed first key leaves the
			// caret after that one character.
			if (cImmediate == '\0')
				textBox.SelectAll();
			else
				textBox.Select(1, 0);

			// Both the panel and the button carry the text box so focus, click and accept handlers
			// can reach it from either control.
			panel.Tag = textBox;
			button.Tag = textBox;
			panel.Controls.Add(textBox.Control);
			panel.Controls.Add(button);
			return panel;
		}

		/// <summary>
		/// Returns the text box's raw text, or null when the control carries no text box.
		/// </summary>
		public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
		{
			ISingleLineIECTextEditor textBox = control.Tag as ISingleLineIECTextEditor;

			if( textBox != null )
				return textBox.Text;
			return null;
		}

		public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// The combined offset is split into selection start and length. This reverses
		/// GetPositionOffset, so a selection can be put back after the control is rebuilt.
		/// </summary>
		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			ISingleLineIECTextEditor textBox = control.Tag as ISingleLineIECTextEditor;

			int nSelectionStart = 0, nSelectionLength = 0;

			PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.SplitPosition( lPositionOffset, out nSelectionStart, out nSelectionLength);

			if( textBox != null )
				textBox.Select(nSelectionStart, nSelectionLength);
		}

		public long GetPositionOffset(Control control)
		{
			ISingleLineIECTextEditor textBox = control.Tag as ISingleLineIECTextEditor;

			int nSelectionStart = 0, nSelectionLength = 0;

			if( textBox != null )
			{
				nSelectionStart = textBox.SelectionStart;
				nSelectionLength = textBox.SelectionLength;
			}

			return PELTELOR.ElreVia.Controls.Controls.ControlPositionHelper.CombinePosition(nSelectionStart, nSelectionLength);
		}
		
		/// <summary>
		/// Passes focus from the panel to the text box inside it.
		/// </summary>
		private void OnPanelGotFocus(object sender, EventArgs e)
		{
			ISingleLineIECTextEditor textbox = ((Control)sender).Tag as ISingleLineIECTextEditor;
			if (textbox != null)
				textbox.Control.Focus();
		}
		
		/// <summary>
		/// The sender serves as both the dialog owner and the control whose Tag holds the text box.
		/// </summary>
		private void OnButtonClick(object sender, EventArgs e)
		{
			PerformButtonClick(sender as Control, sender as Control);
		}
		
		/// <summary>
		/// All outputs start as null, and keywords are never requested. If no identifiers are found
		/// for a path, the arrays stay null.
		/// </summary>
		private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			icons = null;
			texts = null;
			descriptions = null;
			bIncludeKeywordsIfAppropriate = false;

			// A null, blank or "." path lists global items from the builder, limited to this
			// editor's categories.
			if (stAccessPath == null || stAccessPath.Trim().Length == 0 || stAccessPath == ".") // then show globals
			{		
				IInputAssistantCategory[] categories = _categories;
				IIntelliSenseBuilder builder = (IIntelliSenseBuilder)ComponentManager.Singleton.CreateInstance(GUID_INTELLISENSEBUILDER);
				builder.Categories = categories;

				IInputAssistantItem[] items = builder.GetItems(string.Empty, _nProjectHandle, _gdObject);
				
				int nLength = items.Length;
				icons = new Icon[nLength];
				texts = new string[nLength];
				descriptions = new string[nLength];
				
				for (int i = 0; i < nLength; i++)
				{
					IInputAssistantItem2 item = items[i] as IInputAssistantItem2;
					icons[i] = item.Icon;
					texts[i] = item.Name;
					// A missing comment becomes an empty string so each description slot holds
					// text.
					if (item.Comment != null)
						descriptions[i] = item.Comment;
					else
						descriptions[i] = String.Empty;
				}
			}
			else
			{
				IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty );
				bool bWithIEC;
				// Any other path, such as a variable name before a dot, lists only the variables
				// below it, resolved in the context of the owning object.
				IIdentifierInfo[] aIdentifierInfo = context.FindSubelements(_gdObject,stAccessPath, FindSubelementsFlags.Variables, out bWithIEC);
				if (aIdentifierInfo != null)
				{
					icons = new Icon[aIdentifierInfo.Length];
					texts = new string[aIdentifierInfo.Length];
					descriptions = new string[aIdentifierInfo.Length];
					for (int i = 0; i < aIdentifierInfo.Length; i++)
					{
						icons[i] = Common.GetIcon(aIdentifierInfo[i]);
						texts[i] = aIdentifierInfo[i].Name;
						if (aIdentifierInfo[i].Comment != null)
							descriptions[i] = aIdentifierInfo[i].Comment;
						else
							descriptions[i] = String.Empty;

					}
				}
			}
		}
		//Input-Assistance
		public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Null when the editor is read-only.
		/// </summary>
		public IInputAssistantCategory[] GetInputAssistantCategories()
		{
			return _categories;
		}

		public void InputAssistantCompleted(string stText)
		{
		}
		
		public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
		{
			get
			{
				return null;
			}
		}
		public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
		{
			get
			{
				return null;
			}
		}
		public bool IsEnabled
		{
			get
			{
				return true;
			}
		}
		
		public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
		{
			get
			{
				return null;
			}
		}
			
		public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
		{
			get 
			{
				return null;
			}
		}
		/// <summary>
		/// Returns null on every path. It does nothing when the control has no text box in its Tag
		/// or no primary project is open.
		/// </summary>
		public Control PerformButtonClick(IWin32Window owner, Control control)
		{
			if( control == null )
				return null;
			
			ISingleLineIECTextEditor textbox = control.Tag as ISingleLineIECTextEditor;

			if( textbox == null )
				return null;
			
			if( SystemInstances.Engine.Projects.PrimaryProject == null)
				return null;

			IInputAssistantService iias = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(Common.GUID_INPUTASSISTANTSERVICE);
			Debug.Assert(iias != null);			

			// A null result is treated as cancel and leaves the text unchanged. Focus goes back to
			// the text box either way.
			string stText = iias.Invoke( _categories, null, null, null, null, null, _nProjectHandle, _gdObject, owner );
			if (stText != null)
				textbox.Text = stText;
			
			textbox.Control.Focus();
			
			return null;
		}

		public bool IsTextEditable(Control control)
		{
			return true;
		}

		/// <summary>
		/// Returns an empty string rather than null when there is no control or no text box.
		/// </summary>
		public string ConvertToString(Control control)
		{
			ISingleLineIECTextEditor textBox = control == null ? null : control.Tag as ISingleLineIECTextEditor;
			
			if (textBox == null)
				return string.Empty;
			
			return textBox.Text;
		}
		
		public void ConvertFromString(string stText, Control control)
		{
			ISingleLineIECTextEditor textBox = control == null ? null : control.Tag as ISingleLineIECTextEditor;
			
			if (textBox != null)
				textBox.Text = stText;
		}
	}
}
