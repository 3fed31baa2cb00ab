using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Implements a shape specific control for the Input Box Element, with which the user can
	/// configurate this Input Box.
	/// </summary>
    public partial class InputBoxInputControl : UserControl, IInputActionControl
    {
        /// <summary>
        /// Constant for the dialog 'VisuDialogs.TextinputWithLimits'.
        /// </summary>
        const string VISUDIALOGWITHLIMITS = "VisuDialogs.TextinputWithLimits";

        /// <summary>
        /// Control to show and to input the text.
        /// </summary>
        private TextBox _tbVar;

		/// <summary>
		/// Button to show the dialog for editing the Input variable.
		/// </summary>
		private Button _btVar;

		/// <summary>
		/// Editor control to show and input the variable.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEd;

		/// <summary>
		/// Editor control to show and input the minimum.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEdMin;

		/// <summary>
		/// Editor control to show and input the maximum.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEdMax;

		/// <summary>
		/// Control to edit the dialog title.
		/// </summary>
		private ISingleLineIECTextEditor _iecTextEdDialogTitle;

		/// <summary>
        /// Control to edit the conversion.
        /// </summary>
        private ISingleLineIECTextEditor _iecTextConversion;

        /// <summary>
		/// Checks if the Control should be visible or not.
		/// </summary>
        private bool _bShowConversionControl = true;

		/// <summary>
		/// Panel with the checkboxes of the editor.
		/// </summary>
		private Panel _pnConfiguration;

		/// <summary>
		/// Handle of the node's project
		/// </summary>
		private int _nProjectHandle;

		/// <summary>
		/// Button to input the dialog titel.
		/// </summary>
		private Button _btDialogTitle;

		/// <summary>
		/// Label to display the title of the dialog title text box.
		/// </summary>
		private Label _lbDialogTitle;

		/// <summary>
		/// Control to show the dialog title set for the window.
		/// </summary>
		private TextBox _tbDialogTitle;

		/// <summary>
		/// Button to input the maximum.
		/// </summary>
		private Button _btMax;

		/// <summary>
		/// Label to display the title of the maximum text box.
		/// </summary>
		private Label _lbMax;

		/// <summary>
		/// Control to show the maximum input for the window.
		/// </summary>
		private TextBox _tbMax;

		/// <summary>
		/// Button to input the minimum.
		/// </summary>
		private Button _btMin;

		/// <summary>
		/// Label to display the title of the minimum text box.
		/// </summary>
		private Label _lbMin;

		/// <summary>
		/// Control to show the minimum input for the window.
		/// </summary>
		private TextBox _tbMin;

		/// <summary>
		/// Checkbox to select for password input.
		/// </summary>
		private CheckBox _cbPassword;

		/// <summary>
		/// Radio button with which one can decides which conversion is used for either input/output or 
		/// only for the text variable output conversion.
		/// </summary>
		private RadioButton _rbUseTextVariable;

		/// <summary>
		/// Radio button with which one can decide which conversion should be used for the input/output conversion.
		/// </summary>
		private RadioButton _rbUseSpecificVariable;

		/// <summary>
		/// Variable edit box.
		/// </summary>
		private GroupBox _gbEditVar;

		/// <summary>
		/// Label for the combobox.
		/// </summary>
		private Label _lbEditType;

		/// <summary>
		/// The object guid. 
		/// </summary>
		private Guid _gdObject;

		/// <summary>
		/// Combobox to select the type of the input field.
		/// </summary>
		private PELTELOR.ElreVia.Controls.Controls.IconComboBox _cbNewEditType;

		/// <summary>
		/// Defines if numpad or keypad is in the project libraries.
		/// </summary>
		private bool _bNoPad;

		/// <summary>
		/// Button to show the dialog for editing the conversion application.
		/// </summary>
		private Button _btConversion;

		/// <summary>
		/// Control to show and to input the conversion application.
		/// </summary>
		private TextBox _tbConversion;

		/// <summary>
		/// Label of the converion control.
		/// </summary>
		private Label _lbConversion;

		/// <summary>
		/// Container to split the main panel on top and a panel at the bottom.
		/// </summary>
		private SplitContainer _splitContVariable;

		/// <summary>
		/// Panel to lay around the conversion controls.
		/// </summary>
		private Panel _panelConversion;

		/// <summary>
		/// Checks if the conversion control is hide already.
		/// </summary>
		private bool _bAdjustedConversionControl;

		#region Construction and Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public InputBoxInputControl()
		{
			InitializeComponent();
            string[] stDialogs = Utilities.GetAllDialogs(DialogSearchType.OnlyNumpadsKeypads, true);
            // Item order is Default (only for GE_V35_4), Edit, the limits type, then the dialogs.
            // With nothing selected, InputType returns the same type as this first entry.
            if (CompilerVersions.GE_V35_4)
            {
                //Set a defined IconComboBoxItem as first Item for default input selection.
                _cbNewEditType.Items.Add(new PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem(Strings.InputTypeDefault, null, InputEditTypes.Default.ToString()));
            }
            //Add default edit control for the selection.
            _cbNewEditType.Items.Add(new PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem(Strings.InputTypeEdit, null, InputEditTypes.Edit.ToString()));

            // Without any numpad or keypad dialog in the project libraries, fixed VisuDialogs
            // entries are offered. _bNoPad then makes InputType add that library whenever a
            // non-Edit type is read.
            if (stDialogs.Length == 0)
            {
				_bNoPad = true;
                if (CompilerVersions.GE_V35_4)
                {
                    _cbNewEditType.Items.Add(new PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem(Strings.InputTypeEditwithLimits, null, InputEditTypes.InputWithLimits.ToString()));
                }
				_cbNewEditType.Items.Add("VisuDialogs.Numpad");
				_cbNewEditType.Items.Add("VisuDialogs.Keypad");
                return;
            }

			for(var i = 0; i < stDialogs.Length; i++)
			{
                // Any dialog whose name contains the limits dialog name yields a single "with
                // limits" item. The break keeps that item from being added more than once.
                if (stDialogs[i].Equals(VISUDIALOGWITHLIMITS) || stDialogs[i].Contains(VISUDIALOGWITHLIMITS))
				{
                    _cbNewEditType.Items.Add(new PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem(Strings.InputTypeEditwithLimits, null, InputEditTypes.InputWithLimits.ToString()));
					break;
				}
			}

			for (var i = 0; i < stDialogs.Length; i++)
			{
				// Dialogs containing the limits name are covered by the item added above, so they
				// are skipped here. All other dialogs are added as plain strings, which InputType
				// reads through ToString.
				if (!stDialogs[i].Contains(VISUDIALOGWITHLIMITS))
                {
                    _cbNewEditType.Items.Add(stDialogs[i].ToString());
                }
			}
        }

		/// <summary>
		/// Initializes intellisense for the editor with the given object as context.
		/// </summary>
		/// <param name="nProjectHandle"></param>
		/// <param name="gdObject"></param>
		public void InitializeIntellisense(int nProjectHandle, Guid gdObject)
		{
			PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory[] categories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, gdObject);
			// Each editor is created only once, so repeated calls keep the existing editors. Each
			// one replaces its text box and button pair.
			if (_iecTextEd == null)
			{
                _iecTextEd = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbVar, _btVar, categories, new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback), nProjectHandle, gdObject);

				// Only this interface version exposes TextChanged. The handler keeps the
				// conversion panel's enabled state in step with the variable text.
				if (_iecTextEd is ISingleLineIECTextEditor3)
				{
					ISingleLineIECTextEditor3 iecTextEd = (ISingleLineIECTextEditor3)_iecTextEd;
					iecTextEd.TextChanged += new EventHandler(VariableChanged);
				}
			}

			if (_iecTextEdMin == null)
			{
				_iecTextEdMin = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbMin, _btMin, categories, new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback), nProjectHandle, gdObject);
			}
			if (_iecTextEdMax == null)
			{
				_iecTextEdMax = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbMax, _btMax, categories, new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback), nProjectHandle, gdObject);
			}
			if (_iecTextEdDialogTitle == null)
			{
				_iecTextEdDialogTitle = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditorOfNonAppObject(_tbDialogTitle, _btDialogTitle, categories, new IntelliSenseItemsCallback(EditorIntelliSenseItemsCallback), nProjectHandle, gdObject);
			}
            if (_iecTextConversion == null)
            {
				// From here on the categories are the conversion ones. The expression categories
				// were only needed for the four editors above.
				categories = null;
				categories = InputAssistantUtilities.FillConversionCategory(nProjectHandle, gdObject);

				// No conversion categories means the conversion panel is hidden. Nothing in this
				// class sets the flag back to true, so the panel stays hidden for the lifetime of
				// the control.
				if(categories == null)
				{
					_bShowConversionControl = false;
				}

	            if (_bShowConversionControl)
                {
		            _iecTextConversion = InputAssistantUtilities.ReplaceControlsWithSingleLineIecTextEditor(_tbConversion, _btConversion, categories, new IntelliSenseItemsCallback(EditorIntelliSenseConversionItemsCallback), nProjectHandle, gdObject);
	            }

				UpdateConversionControl();
            }

			// These are stored after the editors are built. The completion callbacks read these
			// fields when they run, not when they are created.
			_nProjectHandle = nProjectHandle;
			_gdObject = gdObject;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The currently set variable.
		/// </summary>
		/// <remarks>
		/// The value is never null, but can be an empty string.
		/// </remarks>
		public string Variable
		{
			get
			{
				if (_iecTextEd != null)
					return _iecTextEd.Text;
				return _tbVar.Text;
			}
			set
			{
				// Null is stored as empty so the getter never returns null. Before
				// InitializeIntellisense, the plain text box holds the value.
				string stValue = value == null ? string.Empty : value;
				if (_iecTextEd != null)
					_iecTextEd.Text = stValue;
				else
					_tbVar.Text = stValue;
			}
        }

        /// <summary>
        /// The currently set conversion.
        /// </summary>
        /// <remarks>
        /// The value is never null, but can be an empty string.
        /// </remarks>
        public string Conversion
        {
            get
            {
                if (_iecTextConversion != null)
                    return _iecTextConversion.Text;
                return _tbConversion.Text;
            }
            set
            {
				string stValue = value == null ? string.Empty : value;
                if (_iecTextConversion != null)
                    _iecTextConversion.Text = stValue;
                else
                    _tbConversion.Text = stValue;
            }
        }

        /// <summary>
        /// The currently set Input type.
        /// </summary>
        /// <remarks>
        /// The value is never null, but can be an empty string.
        /// </remarks>
        public string InputType
        {
            get 
            {
                if (_cbNewEditType.SelectedItem != null)
                {
                    //Use the tag parameter to get The type name.
                   PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem cboItem = _cbNewEditType.SelectedItem as PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem;

                   string stType;

                   if (cboItem != null)//An IconComboBoxItem was selected.
                   {
                       // Tags hold the InputEditTypes name as a string.
                       stType = cboItem.Tag.ToString();
                   }
                   else
                   {
                       stType = _cbNewEditType.SelectedItem.ToString();//Old pre 3.5.4 behaviour.
                   }

					// Reading this property has a side effect. When the constructor found no
					// numpad or keypad dialog, any selection other than Edit (including Default
					// and the limits type) adds the VisuDialogs library to the project, and it
					// does so on every read. It uses the handle and object stored by
					// InitializeIntellisense.
					if(_bNoPad && !stType.Equals(InputEditTypes.Edit.ToString()))
					{
						InputUtilities.AddVisuDialogsLibrary(_nProjectHandle, _gdObject);
					}

                    return stType;
                }
                //Return 'default' when no type was selected.
                if (CompilerVersions.GE_V35_4)
                {
                    return InputEditTypes.Default.ToString();
                }

                return InputEditTypes.Edit.ToString(); 
            }
            set 
            {
				string stValue = value == null ? string.Empty : value.ToString();
                // Null or empty selects the default type for the compiler version. If no entry
                // matches, the selection is left unchanged and no error is raised.
                if (string.IsNullOrEmpty(stValue))
                {
                    if (CompilerVersions.GE_V35_4)
                    {
                        stValue = InputEditTypes.Default.ToString();//Default Input type -> No InputType set.
                    }
                    else
                    {
                        stValue = InputEditTypes.Edit.ToString();
                    }
                }
                for (int i = 0; i < _cbNewEditType.Items.Count; i++)
                {
                    PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem cboItem = _cbNewEditType.Items[i] as PELTELOR.ElreVia.Controls.Controls.IconComboBoxItem;
                    string stType;
                    if (cboItem != null)//An IconComboBoxItem was selected.
                    {
                        stType = cboItem.Tag.ToString();
                    }
                    else
                    {
                        stType = _cbNewEditType.Items[i].ToString();//Old pre 3.5.4 behaviour.
                    }

                    if (stType.Equals(stValue))
                    {
                        _cbNewEditType.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

		/// <summary>
		/// The currently set minimum variable.
		/// </summary>
		/// <remarks>
		/// The value is never null, but can be an empty string.
		/// </remarks>
		public string Min
		{
			get
			{
				if (_iecTextEdMin != null)
					return _iecTextEdMin.Text;
				return _tbMin.Text;
			}
			set
			{
				string stValue = value == null ? string.Empty : value;
				if (_iecTextEdMin != null)
					_iecTextEdMin.Text = stValue;
				else
					_tbMin.Text = stValue;
            }
        }

		/// <summary>
		/// The currently set maximum variable.
		/// </summary>
		/// <remarks>
		/// The value is never null, but can be an empty string.
		/// </remarks>
		public string Max
		{
			get
			{
				if (_iecTextEdMax != null)
					return _iecTextEdMax.Text;
				return _tbMax.Text;
			}
			set
			{
				string stValue = value == null ? string.Empty : value;
				if (_iecTextEdMax != null)
					_iecTextEdMax.Text = stValue;
				else
					_tbMax.Text = stValue;
            }
        }

		/// <summary>
		/// The currently set dialog title text.
		/// </summary>
		/// <remarks>
		/// The value is never null, but can be an empty string.
		/// </remarks>
		public string DialogTitle
		{
			get
			{
				if (_iecTextEdDialogTitle != null)
					return _iecTextEdDialogTitle.Text;
				return _tbDialogTitle.Text;
			}
			set
			{
				string stValue = value == null ? string.Empty : value;
				if (_iecTextEdDialogTitle != null)
					_iecTextEdDialogTitle.Text = stValue;
				else
					_tbDialogTitle.Text = stValue;
            }
        }

        /// <summary>
		/// defines if passwort input is activated.
		/// </summary>
		public bool PasswordInput
		{
			get 
			{
				return _cbPassword.Checked;
			}
			set
			{
				_cbPassword.Checked = value;
			}
        }

		/// <summary>
		/// Determins if output conversion used is defined by the input or by the text output.
		/// </summary>
        public bool UseTextOutputVariable
        {
            get
            {
                return _rbUseTextVariable.Checked;
            }
            set
            {
                _rbUseTextVariable.Checked = value;
				UpdateControlStates(value);
            }
        }
		#endregion

		#region Callbacks

		/// <summary>
		/// Callback function for the configuration editor.
		/// </summary>
		/// <param name="stAccessPath"></param>
		/// <param name="icons"></param>
		/// <param name="texts"></param>
		/// <param name="descriptions"></param>
		/// <param name="bIncludeKeywordsIfAppropriate"></param>
		private void EditorIntelliSenseItemsCallback(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
		{
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject,false);            
        }

        /// <summary>
        /// Callback function for the configuration editor
        /// to handle conversions
        /// </summary>
        /// <param name="stAccessPath"></param>
        /// <param name="icons"></param>
        /// <param name="texts"></param>
        /// <param name="descriptions"></param>
        /// <param name="bIncludeKeywordsIfAppropriate"></param>
        private void EditorIntelliSenseConversionItemsCallback(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            // Conversion categories are rebuilt from the project on every completion request.
            InputAssistantUtilities.EditorConversionIntelliSenseItemsCallback(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, false, InputAssistantUtilities.FillConversionCategory(_nProjectHandle, _gdObject));
        }

		#endregion

		#region Shape specific members

		/// <summary>
		/// Initializes the design control to show the entire configuration control.
		/// </summary>
		/// <param name="nodeBounds">The shape bounds in the parent coordinate system.</param>
		/// <param name="viewBounds">The view bounds in the parent coordinate system.</param>
		public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
		{
			// Places the control at (20, 30), grows it by 20 pixels in each direction and moves
			// the configuration panel 10 pixels right and down. For example, a 300 x 200 control
			// becomes 320 x 220.
			this.Location = new Point(20, 30);
			this.Size = new Size(this.Size.Width+20, this.Size.Height+20);
			_pnConfiguration.Location = new Point(_pnConfiguration.Location.X + 10, _pnConfiguration.Location.Y+10);
			BorderStyle = BorderStyle.FixedSingle;
		}

		/// <summary>
		/// Sets the given position offset as caret position / selection in the control and forces focus to it
		/// </summary>
		/// <param name="lPositionOffset"></param>
		/// <param name="control"></param>
		public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
		{
			int nPos = 0;
			int nLen = 0;
			// The offset packs caret position and selection length into one long.
			// GetPositionOffset builds it with CombinePosition.
			ControlPositionHelper.SplitPosition(lPositionOffset, out nPos, out nLen);
			Focus();
			if (_iecTextEd != null)
				_iecTextEd.Select(nPos, nLen);
			else
			{
				_tbVar.Focus();
				_tbVar.Select(nPos, nLen);
			}
		}
		
		/// <summary>
		/// Returns the current position offset with sub component encoding or -1 if the underlying control doesn't support that
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public long GetPositionOffset(System.Windows.Forms.Control control )
		{
			// The plain text box values are the fallback. The IEC editor's selection takes
			// precedence once the editor exists.
			int nPos = _tbVar.SelectionStart;
			int nLen = _tbVar.SelectionLength;
			if (_iecTextEd != null)
			{
				nPos = _iecTextEd.SelectionStart;
				nLen = _iecTextEd.SelectionLength;
			}
            return ControlPositionHelper.CombinePosition(nPos, nLen);
		}
		#endregion

        #region Event handlers

        /// <summary>
		/// Handles the change event of the usage of a TextOutputVariable.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void _rbUseTextVariable_CheckedChanged(object sender, EventArgs e)
        {
			UpdateControlStates(_rbUseTextVariable.Checked);
        }

		/// <summary>
		/// Handles the change event of the usage of Input/Output Variables.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void _rbUseSpecificVariable_CheckedChanged(object sender, EventArgs e)
        {
            // Both handlers read _rbUseTextVariable, so the resulting state is the same whichever
            // button raised the event.
            UpdateControlStates(_rbUseTextVariable.Checked);
        }

        /// <summary>
        /// Handles the change event of usage for either TextOutput conversion or Input/Output conversion.
        /// </summary>
        /// <param name="bUseTextVariable"></param>
        private void UpdateControlStates(bool bUseTextVariable)
        {
            // Setting both buttons raises their CheckedChanged handlers, which call back into this
            // method with the same value. The recursion ends because assigning an unchanged
            // Checked value raises no further event.
            _rbUseTextVariable.Checked = bUseTextVariable;
            _rbUseSpecificVariable.Checked = !bUseTextVariable;

            _tbVar.Enabled = !bUseTextVariable;
            _btVar.Enabled = !bUseTextVariable;
            // Expects InitializeIntellisense to have created the variable editor, since it is
            // dereferenced here without a check.
            _iecTextEd.Control.Visible = !bUseTextVariable;  
            
            UpdateConversionControl();
        }

		/// <summary>
		/// Updates the conversion control according to the use and the empty character of the variable.
		/// </summary>
        private void UpdateConversionControl()
        {
			if(!_bShowConversionControl)
			{
				// The flag makes the height reduction happen only once. InitializeIntellisense
				// re-enters this path on every call while the conversion editor stays null, and
				// shrinking again would take the same height off a second time.
				if(!_bAdjustedConversionControl)
				{
					_panelConversion.Hide();
					// Close the gap left by the hidden panel. For example, a 30 pixel panel in a
					// 150 pixel group box leaves 120, and the splitter moves up by the same 30.
					_gbEditVar.Height = _gbEditVar.Height - _panelConversion.Height;
					_splitContVariable.SplitterDistance = _splitContVariable.SplitterDistance - _panelConversion.Height;
					_bAdjustedConversionControl = true;
				}
				return;
			}

			// From here on the conversion editor is expected to exist, since it is created
			// whenever the conversion control is shown.
			_panelConversion.Show();

			bool bEnable = true;

			// The conversion is editable only when a specific variable is selected and that
			// variable is not empty.
			if (_rbUseSpecificVariable.Checked)
			{
				if(string.IsNullOrEmpty(Variable))
				{
					bEnable = false;
				}
				else
				{
					bEnable = true;
				}
			}
			else
			{
				bEnable = false;
			}

			if (bEnable == false)
			{
				/*Disable complete panel*/
				_lbConversion.Enabled = false;
				_tbConversion.Enabled = false;
				_btConversion.Enabled = false;
				_iecTextConversion.Control.Visible = false;
				_tbConversion.Hide();
			}
			else
			{
				_lbConversion.Enabled = true;
				_tbConversion.Enabled = true;
				_btConversion.Enabled = true;
				_iecTextConversion.Control.Visible = true;
				_tbConversion.Show();
			}
        }

        /// <summary>
        /// Wired both to the plain text box in the designer and to the IEC editor's TextChanged.
        /// </summary>
        public void VariableChanged(object sender, EventArgs e)
        {
            UpdateConversionControl();
        }
		#endregion
    }
}
