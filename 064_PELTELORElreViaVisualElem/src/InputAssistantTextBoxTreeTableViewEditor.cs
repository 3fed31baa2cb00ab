/*
 * Provides property-grid cell editors that pair a single-line IEC text editor with a "..." button,
 * which opens the input assistant service and writes its result back into the text. BeginEdit
 * builds a Panel holding the text editor and buttons and returns it. AcceptEdit, the position
 * methods and the string conversions each take a control and find the text editor again through
 * the Tag links set in BeginEdit. The factory keeps one editor instance and copies its
 * index-placeholder flag onto it each time an editor is requested. The derived editor stores a
 * VariableWithConversion in the panel's Tag instead, adds a second button for picking a unit
 * conversion, and on accept may return either a string or that object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using Point = System.Drawing.Point;
using System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Each BeginEdit creates fresh controls, but the fields below are shared by every edit made
	/// through one instance.
	/// </summary>
	public class InputAssistantTextBoxTreeTableViewEditor : IPropertyViewEditor3, IInputAssistantTarget
	{
		#region Fields
		private Guid _gdObject;
		private int _nProjectHandle;
        /// <summary>
        /// The "..." button passes this array to the input assistant; when it is null the button
        /// returns without opening anything.
        /// </summary>
        IInputAssistantCategory[] _category;
		
		/// <summary>
		/// Indicates wheter the supportes index placeholders or not.
		/// </summary>
		internal bool _bSupportIndexPlaceholder = false;
		#endregion

		#region Constructors
		public InputAssistantTextBoxTreeTableViewEditor(int nProjectHandle, Guid objectGuid, IInputAssistantCategory[] category)
		{
			_nProjectHandle = nProjectHandle;
			_gdObject = objectGuid;
			_category = category;
		}
		#endregion

		#region Implementation of IPropertyViewEditor

		public virtual Control BeginEdit(
			IPropertyViewNodeDescription nodeDescription, int nColumnIndex,
			char cImmediate, ref bool bEditComplete)
		{
			if (nodeDescription == null)
				throw new ArgumentNullException("nodeDescription");

			object value = nodeDescription.Value;

			//    Panel				--> contains the texteditor and the button to invoke the inputassistant
			//  |	Texteditor
			//  |	Button			--> to invoke the inputassistant  

			Panel containerPanel = new Panel();
			// The panel takes the cell's bounds, and the editor and button are placed inside it in
			// panel coordinates.
			containerPanel.Bounds = nodeDescription.Bounds;
			containerPanel.GotFocus += new EventHandler(OnPanelGotFocus);

			Button button = new Button();
			button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			button.Text = "...";
			// The button is 24 pixels wide at the right edge and the editor takes the rest: for a
			// 200-pixel cell the button sits at x = 176 and the editor is 176 wide.
			button.Size = new Size(24, containerPanel.Bounds.Height);
			button.Location = new Point(containerPanel.Bounds.Width - button.Size.Width, 0);
			button.Font = (Font)nodeDescription.Font;
			button.Click += new EventHandler(OnButtonClick);

			ISingleLineIECTextEditor textEditor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
			// The editor's own completion categories come from the project and object context,
			// separately from _category, which only the button uses.
			textEditor.InputAssistantCategories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
			
			textEditor.BackColor = nodeDescription.BackColor;
			textEditor.Bounds = new Rectangle(0, 0, containerPanel.Bounds.Width - button.Bounds.Width, containerPanel.Bounds.Height);
			textEditor.Font = nodeDescription.Font;
			textEditor.ForeColor = nodeDescription.ForeColor;
			// cImmediate is '\0' when no key started the edit; then the current value is shown,
			// otherwise the typed character alone replaces it.
			textEditor.Text = (cImmediate == '\0') ? (value != null ? value.ToString() : String.Empty) : cImmediate.ToString();
            // The two callbacks differ only in the last flag they pass to the shared helper, which
            // is true when index placeholders are supported.
            if (_bSupportIndexPlaceholder)
            {
                textEditor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallbackIndex));
            }
            else
            {
                textEditor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
            }

			// A shown value is fully selected so typing replaces it; after an immediate character
			// the caret sits just behind that character.
			if (cImmediate == '\0')
				textEditor.SelectAll();
			else
				textEditor.Select(1, 0);

			// Both Tags point at the text editor, so focus forwarding, AcceptEdit, the position
			// methods and PerformButtonClick can reach it from whichever control they receive.
			containerPanel.Tag = textEditor;
			button.Tag = textEditor;

			// Adding the text editor first makes it Controls[0], which ConvertToString falls back
			// on when Tag does not hold the editor.
			containerPanel.Controls.Add(textEditor.Control);
			containerPanel.Controls.Add(button);
			return containerPanel;
		}

		/// <summary>
		/// Returns the raw text, or null when the control's Tag is not a text editor.
		/// </summary>
		public virtual object AcceptEdit(
			IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
		{
			ISingleLineIECTextEditor textEditor = control.Tag as ISingleLineIECTextEditor;
			if (textEditor != null)
			{
				return textEditor.Text;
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
		/// The offset packs a start and a length, and both are clamped to the current text. With
		/// text "abc", start 2 and length 5 become a selection of 2,1; start 7 is reset to 0 and
		/// its length 5 is cut to 3.
		/// </summary>
		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			//control: Container --> SingleLineEditor --> Button
			ISingleLineIECTextEditor textEditor = control.Tag as ISingleLineIECTextEditor;
			if (textEditor == null)
				return;
			
			int nPosition, nLength;
			ControlPositionHelper.SplitPosition(lPositionOffset, out nPosition, out nLength);
			
			if (nPosition > textEditor.Text.Length)
				nPosition = 0;
			if (nPosition + nLength > textEditor.Text.Length)
				nLength = textEditor.Text.Length - nPosition;
			textEditor.Select(nPosition, nLength);
		}

		/// <summary>
		/// When the control carries no text editor, the result encodes start 0 and length 0.
		/// </summary>
		public long GetPositionOffset(Control control)
		{
			ISingleLineIECTextEditor textEditor = control.Tag as ISingleLineIECTextEditor;
			int nSelectionStart = 0;
			int nSelectionLength = 0;
			if (textEditor != null)
			{
				nSelectionStart = textEditor.SelectionStart;
				nSelectionLength = textEditor.SelectionLength;
			}
			
			return ControlPositionHelper.CombinePosition(nSelectionStart, nSelectionLength);
		}
		#endregion
		
		#region Event Handlers
		/// <summary>
		/// Forwards focus from the panel to the embedded editor so that keyboard input reaches the
		/// text.
		/// </summary>
		internal void OnPanelGotFocus(object sender, EventArgs e)
		{
			ISingleLineIECTextEditor textEditor = ((Control)sender).Tag as ISingleLineIECTextEditor; 
			if(textEditor != null)
				textEditor.Control.Focus();

		}

		internal void OnButtonClick(object sender, EventArgs e)
		{
			// The button serves both as the dialog owner and as the control whose Tag leads to the
			// text editor.
			PerformButtonClick(sender as Control, sender as Control);
		}
		#endregion

		#region TextIntellisense Callback
		internal void EditorIntelliSenseItemsCallback(
			string stAccessPath, out Icon[] icons, 
			out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			InputAssistantUtilities.GeneralIntellisenseCallbackHelper(
				stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, false);
		}
		
		internal void EditorIntelliSenseItemsCallbackIndex(
			string stAccessPath, out Icon[] icons,
			out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
			InputAssistantUtilities.GeneralIntellisenseCallbackHelper(
				stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, true);
		}
		#endregion

		#region Implementation of IInputAssistantTarget

		public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
		{
			get{ return null; }
		}
		
		/// <summary>
		/// Answers with the context expression categories, not with the _category array given to
		/// the constructor.
		/// </summary>
		public IInputAssistantCategory[] GetInputAssistantCategories()
		{
			return CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
		}
		
		/// <summary>
		/// Left empty: PerformButtonClick writes the assistant's result into the editor itself.
		/// </summary>
		public void InputAssistantCompleted(string stText)
		{
			
		}
		
		public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
		{
			get{ return null; }
		}
		
		public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
		{
			get{ return null; }
		}
		
		public bool IsEnabled
		{
			get{ return true; }
		}
		
		public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
		{
			get{ return null; }
		}
		
		public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
		{
			get{ return null; }
		}
		#endregion

		internal bool SupportIndexPlaceholder
		{
			set{_bSupportIndexPlaceholder = value; }
		}

		/// <summary>
		/// Returns null on every path. It stops early when the control's Tag holds no text editor,
		/// when there is no primary project, or when _category is null. A negative handle from the
		/// context helper is replaced by the primary project's handle. A null result from Invoke
		/// leaves the text unchanged, any exception is swallowed, and focus goes back to the editor
		/// once the early checks have passed.
		/// </summary>
		public Control PerformButtonClick(IWin32Window owner, Control control)
		{
			if (control == null)
				return null;

			ISingleLineIECTextEditor textEditor = control.Tag as ISingleLineIECTextEditor;
			if (textEditor == null)
				return null;
				
			if (SystemInstances.Engine.Projects.PrimaryProject == null || _category == null)
				return null;
			
			try
			{
				int nProjectHandle;
				Guid gdObject;
				InputAssistantUtilities.GetIntellisenseContext(_nProjectHandle, _gdObject, out nProjectHandle, out gdObject);
				
				IInputAssistantService svcIA = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
				int handle = (nProjectHandle >= 0) ? nProjectHandle : SystemInstances.Engine.Projects.PrimaryProject.Handle;				

				System.Diagnostics.Debug.Assert(!(svcIA == null));
				string stResult = svcIA.Invoke(this._category,
					null, null, null, null, null, handle, gdObject, owner);

				if (stResult != null)
					textEditor.Text = stResult;
			}
			catch
			{}
			
			textEditor.Control.Focus();	//force move back to textbox

			return null;
		}
		
		public bool IsTextEditable(Control control)
		{
			return true;
		}
		
		/// <summary>
		/// Looks in Tag first and then at the first child, so it also finds the editor inside the
		/// conversion editor's panel; with neither it returns an empty string.
		/// </summary>
		public string ConvertToString(Control control)
		{			
			ISingleLineIECTextEditor textEditor = (control != null) ? control.Tag as ISingleLineIECTextEditor : null;
			if (textEditor == null && control != null && control.Controls.Count > 0)
				textEditor = control.Controls[0] as ISingleLineIECTextEditor;
			if(textEditor == null)
				return String.Empty;
			
			return textEditor.Text;
		}
		
		/// <summary>
		/// Writes only when Tag holds the editor; otherwise the text stays as it is.
		/// </summary>
		public void ConvertFromString(string stText, Control control)
		{			
			ISingleLineIECTextEditor textEditor = (control != null) ? control.Tag as ISingleLineIECTextEditor : null;
			if(textEditor != null)
				textEditor.Text = stText;
		}
	}

	/// <summary>
	/// Hands out the same editor instance on every call, so all cells created through one factory
	/// share its fields.
	/// </summary>
	public class InputAssistantTextBoxEditorFactory : PELTELOR.ElreVia.PropertyView.IPropertyViewEditorFactory
	{
		#region Fields
		private InputAssistantTextBoxTreeTableViewEditor _editor;
		
		/// <summary>
		/// Indicates wheter the supportes index placeholders or not.
		/// </summary>
		private bool _bSupportIndexPlaceholder = false;
		#endregion

		public InputAssistantTextBoxEditorFactory(int nProjectHandle, Guid owningObjectGuid, IInputAssistantCategory[] category)
		{
			_editor = new InputAssistantTextBoxTreeTableViewEditor(nProjectHandle, owningObjectGuid, category);
		}
		#region Implementation of IPropertyViewEditorFactory
		public PELTELOR.ElreVia.PropertyView.IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			// The flag is copied on each request, so a value set on the factory reaches the shared
			// instance the next time an editor is requested.
			_editor.SupportIndexPlaceholder = this._bSupportIndexPlaceholder;
			return _editor;
		}
		#endregion
		
		internal bool SupportIndexPlaceholder
		{
			set{_bSupportIndexPlaceholder = value; }
		}
	}

	/// <summary>
	/// Keeps its own project handle and object Guid because the base class fields are private.
	/// </summary>
	public class InputAssistantTextBoxAndUnitConversionEditorTreeTableViewEditor : VisualElem.InputAssistantTextBoxTreeTableViewEditor
	{

		#region Fields

		private Guid _gdObject;
		private int _nProjectHandle;
		/// <summary>
		/// Refilled by every BeginEdit and read later by the conversion button, so it always
		/// reflects the most recent edit.
		/// </summary>
		private IInputAssistantCategory[] _ConvCategory;

		#endregion 

		#region Constructors
		public InputAssistantTextBoxAndUnitConversionEditorTreeTableViewEditor(int nProjectHandle, Guid objectGuid, IInputAssistantCategory[] TextBoxCategory)
			: base(nProjectHandle, objectGuid, TextBoxCategory)
		{
			_gdObject = objectGuid;
			_nProjectHandle = nProjectHandle;
		}
		#endregion

		#region overrides

		/// <summary>
		/// The panel's Tag holds the VariableWithConversion and Controls[0] holds the text editor.
		/// The text is written into the object; the result is an empty string when the text is
		/// empty, the plain text when no conversion is set, and the object itself otherwise.
		/// </summary>
		public override object AcceptEdit(
			IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
		{
			VariableWithConversion var = control.Tag as VariableWithConversion;

			ISingleLineIECTextEditor textEditor = control.Controls[0] as ISingleLineIECTextEditor;

			if (var != null && textEditor != null)
			{
				var.Variable = textEditor.Text;
				if (String.IsNullOrEmpty(var.Variable))
					return String.Empty;
				if (String.IsNullOrEmpty(var.Conversion))
					return var.Variable;
				return var;
			}
			else
				return null;
		}

		public override Control BeginEdit(
			IPropertyViewNodeDescription nodeDescription, int nColumnIndex,
			char cImmediate, ref bool bEditComplete)
		{
			if (nodeDescription == null)
			{
				throw new ArgumentNullException("nodeDescription");
			}

			object value = nodeDescription.Value;
			
			string text = null;
			VariableWithConversion conv = null;
			// Any value that is not an IVariableWithConversion is cast to string, so a null value
			// gives a new object with a null Variable and an empty editor.
			if (value is IVariableWithConversion)
				conv = (VariableWithConversion)value;
			else
			{
				conv = new VariableWithConversion();
				conv.Variable = (string)value;
			}


			int buttonSize = 24;
			bool bUnitconversionEnabled = true;
			// create conversion variable category. if there are no items, dont show the button
			_ConvCategory = null;
			_ConvCategory = InputAssistantUtilities.FillConversionCategory(_nProjectHandle, _gdObject);

			// The conversion button is left out when a conversion is already chosen or no
			// conversion category exists; buttonSize then reserves no room for it.
			if (!String.IsNullOrEmpty(conv.Conversion) || _ConvCategory == null)
			{
				buttonSize = 0;
				bUnitconversionEnabled = false;
			}
		
			text = conv.Variable;

			Panel containerPanel = new Panel();
			containerPanel.Bounds = nodeDescription.Bounds;
			containerPanel.GotFocus += new EventHandler(OnConversionPanelGotFocus);

			Button button = new Button();
			button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
			button.Text = "...";
			button.Size = new Size(24, containerPanel.Bounds.Height);

			// For a 200-pixel cell with conversion enabled, "..." sits at x = 148, the conversion
			// button at x = 174 and the editor is 148 wide; without conversion, "..." moves to x =
			// 172 and the editor is 172 wide.
			button.Location = new Point(containerPanel.Bounds.Width - button.Size.Width - buttonSize - 4, 0);
			button.Font = (Font)nodeDescription.Font;
			button.Click += new EventHandler(OnButtonClick);
			
			Button conversionButton = null ;
			if (bUnitconversionEnabled)
			{
				conversionButton = new Button();
				conversionButton.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
				conversionButton.BackgroundImage = SystemInstances.Engine.ResourceManager.GetBitmap(
					GetType(), "PELTELOR.ElreVia.VisualElem.Resources.UnitConversion_Editor.ico");
				conversionButton.BackgroundImageLayout = ImageLayout.Stretch;
				conversionButton.Size = new Size(24, containerPanel.Bounds.Height);

				conversionButton.Location = new Point(
					containerPanel.Bounds.Width - (button.Size.Width) - 2, 0);
				conversionButton.Font = (Font)nodeDescription.Font;				
				conversionButton.Click += new EventHandler(ConversionButton_Click);
			}			
			
			ISingleLineIECTextEditor textEditor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
			
			textEditor.BackColor = nodeDescription.BackColor;
			textEditor.Bounds = new Rectangle(
				0,0,
				containerPanel.Bounds.Width - button.Bounds.Width - buttonSize - 4,
				containerPanel.Bounds.Height);
			textEditor.Font = nodeDescription.Font;
			textEditor.ForeColor = nodeDescription.ForeColor;
			textEditor.Text = (cImmediate == '\0') ? (text != null ? text : String.Empty) : cImmediate.ToString();
            if (_bSupportIndexPlaceholder)
            {
                textEditor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallbackIndex));
            }
            else
            {
                textEditor.SetIntelliSenseItemsCallback(new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback));
            }

			if (cImmediate == '\0')
				textEditor.SelectAll();
			else
				textEditor.Select(1, 0);

			// The panel's Tag carries the conversion object rather than the editor, so code that
			// starts from the panel reaches the editor through Controls[0]; the conversion
			// button's Tag leads back to the panel.
			containerPanel.Tag = conv;
			button.Tag = textEditor;
			if (conversionButton != null)
				conversionButton.Tag = containerPanel;

			containerPanel.Controls.Add(textEditor.Control);
			containerPanel.Controls.Add(button);
			if (conversionButton != null)
				containerPanel.Controls.Add(conversionButton);
			return containerPanel;

		}

		#endregion

		/// <summary>
		/// Takes the editor from the panel's first child because this panel's Tag is the conversion
		/// object.
		/// </summary>
		internal void OnConversionPanelGotFocus(object sender, EventArgs e)
		{
			Panel container = (Control)sender as Panel;
			if (container != null)
			{
				ISingleLineIECTextEditor textEditor = container.Controls[0] as ISingleLineIECTextEditor;
				if (textEditor != null)
					textEditor.Control.Focus();
			}
		}

		public void ConversionButton_Click(object sender, EventArgs e)
		{
			PerformConversionButtonClick(sender as Control, sender as Control);
		}

		/// <summary>
		/// The control is the conversion button, whose Tag is the panel built in BeginEdit. A
		/// non-null result from the assistant becomes the conversion, and the current text is saved
		/// as the variable at the same moment; exceptions are swallowed. Once a conversion is set,
		/// focus moves to the panel's parent.
		/// </summary>
		public Control PerformConversionButtonClick(IWin32Window owner, Control control)
		{
			if (control == null)
				return null;
			Panel container = control.Tag as Panel;
			ISingleLineIECTextEditor textEditor = container.Controls[0] as ISingleLineIECTextEditor;
			VariableWithConversion conv = container.Tag as VariableWithConversion;
			if (textEditor == null || conv == null)
				return null;

			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return null;

			try
			{
				int nProjectHandle;
				Guid gdObject;
				InputAssistantUtilities.GetIntellisenseContext(_nProjectHandle, _gdObject, out nProjectHandle, out gdObject);

				IInputAssistantService svcIA = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
				int handle = (nProjectHandle >= 0) ? nProjectHandle : SystemInstances.Engine.Projects.PrimaryProject.Handle;

				System.Diagnostics.Debug.Assert(!(svcIA == null));
				string stResult = svcIA.Invoke(this._ConvCategory,
					null, null, null, null, null, handle, gdObject, owner);

				if (stResult != null)
				{
					conv.Conversion = stResult;
					conv.Variable = textEditor.Text;
				}
			}
			catch
			{ }

			if (!String.IsNullOrEmpty(conv.Conversion) && control.Parent.Parent != null)
				control.Parent.Parent.Focus();
			return null;

		}
	}


}
