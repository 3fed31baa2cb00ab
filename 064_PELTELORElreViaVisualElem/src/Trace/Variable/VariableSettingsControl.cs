/*
 * A WinForms view for editing the settings of one trace variable: its expression, its signal, its
 * graph colour, its line and point types, and optional lower and upper warning areas with limits
 * and colours. A controller pushes values in through the Show*, SetEnabled and ShowError methods,
 * and the user's edits flow back out through the listener assigned via Controller. Every Show*
 * method raises _bFromController around its assignment, so the change events the assignment fires
 * are not echoed back to the controller. InitializeVariableSelection must run before ShowVariable,
 * because it creates the IEC text editor that ShowVariable writes to. The line and point type
 * combo boxes are filled from the lookup dictionaries built in the constructor, and their selected
 * indices are cast directly to and from the enum values.
 */
namespace PELTELOR.ElreVia.VisualElem.Trace.Variable
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.IECTextEditor;
    using PELTELOR.ElreVia.InputAssistant;
    using PELTELOR.ElreVia.VisualElem.Trace.Common;
    using PELTELOR.ElreVia.VisualStyles;

    /// <summary>
    /// Links the control to the help topic named by HelpURL, so the help system can resolve the
    /// page for this control.
    /// </summary>
    [AssociatedOnlineHelpTopicAttribute(HelpURL)]
    public class VariableSettingsControl : UserControl, IVariableSettingsControlModelListener
    {
        #region Consts

        public const string HelpURL = "core_Visualization.chm::/visu_trace_configuration_variable_settings.htm";

        #endregion

        #region IVariableSettingsControlModelListener Members

        /// <summary>
        /// Write-only hook for the object that receives user edits. Until it is set, the guarded
        /// change handlers send nothing. The input assistant button and the F2 handler call it
        /// without a null check, so it has to be assigned before the user can click or press F2.
        /// </summary>
        internal IVariableSettingsControlViewListener Controller
        {
            set { _variableSettingsControlViewListener = value; }
        }

        #endregion

        #region Constructor and Dispose

        /// <summary>
        /// Designer setup comes first. Then the constructor builds the four lookup tables that
        /// ShowLineTypes and ShowPointTypes use to turn each enum value into a display text and an
        /// embedded icon resource name. Both "None" entries share the same icon resource.
        /// </summary>
        public VariableSettingsControl()
        {
            InitializeComponent();

            _htLineTypeNames = new Dictionary<ELineType, string>();
            _htLineTypeIconNames = new Dictionary<ELineType, string>();

            _htLineTypeNames.Add(ELineType.EL_Line, Strings.LineTypeLine);
            _htLineTypeNames.Add(ELineType.EL_Step, Strings.LineTypeStep);
            _htLineTypeNames.Add(ELineType.EL_None, Strings.LineTypeNone);

            _htLineTypeIconNames.Add(ELineType.EL_Line, "PELTELOR.ElreVia.VisualElem.Resources.LineLine.ico");
            _htLineTypeIconNames.Add(ELineType.EL_Step, "PELTELOR.ElreVia.VisualElem.Resources.LineStep.ico");
            _htLineTypeIconNames.Add(ELineType.EL_None, "PELTELOR.ElreVia.VisualElem.Resources.None.ico");

            _htPointTypeNames = new Dictionary<EPointType, string>();
            _htPointTypeIconNames = new Dictionary<EPointType, string>();

            _htPointTypeNames.Add(EPointType.EP_Dot, Strings.PointTypeDot);
            _htPointTypeNames.Add(EPointType.EP_Cross, Strings.PointTypeCross);
            _htPointTypeNames.Add(EPointType.EP_None, Strings.PointTypeNone);

            _htPointTypeIconNames.Add(EPointType.EP_Dot, "PELTELOR.ElreVia.VisualElem.Resources.PointDot.ico");
            _htPointTypeIconNames.Add(EPointType.EP_Cross, "PELTELOR.ElreVia.VisualElem.Resources.PointCross.ico");
            _htPointTypeIconNames.Add(EPointType.EP_None, "PELTELOR.ElreVia.VisualElem.Resources.None.ico");
        }
        /// <summary>
        /// The components container owns the error provider and the tooltip, so disposing it
        /// releases them together with this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Designer-generated layout: sizes, texts and positions come from the resource file, and
        /// every editing control is wired to its handler below. The three resource items put into
        /// _cmbPointType here are replaced when ShowPointTypes clears the list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariableSettingsControl));
            this._panelTraceVariable = new System.Windows.Forms.Panel();
            this._cmbLineType = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelGraphType = new System.Windows.Forms.Label();
            this._labelGraphColor = new System.Windows.Forms.Label();
            this._btLauchInputAssistant = new System.Windows.Forms.Button();
            this._groupBoxVariableSettings = new System.Windows.Forms.GroupBox();
            this._MaxWarningColorSelectionControl = new PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl();
            this._MinWarningColorSelectionControl = new PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl();
            this._GraphColorSelectionControl = new PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl();
            this._cmbPointType = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelPointType = new System.Windows.Forms.Label();
            this._cbSignal = new System.Windows.Forms.ComboBox();
            this._labelMaxWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalUpperLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMaxWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalUpperLimit = new System.Windows.Forms.Label();
            this._labelMinWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalLowerLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMinWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalLowerLimit = new System.Windows.Forms.Label();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this._groupBoxVariableSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _panelTraceVariable
            // 
            resources.ApplyResources(this._panelTraceVariable, "_panelTraceVariable");
            this._panelTraceVariable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelTraceVariable.Name = "_panelTraceVariable";
            // 
            // _cmbLineType
            // 
            this._cmbLineType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbLineType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbLineType, "_cmbLineType");
            this._cmbLineType.Name = "_cmbLineType";
            this.m_tt.SetToolTip(this._cmbLineType, resources.GetString("_cmbLineType.ToolTip"));
            this._cmbLineType.SelectedIndexChanged += new System.EventHandler(this._cbLineType_SelectedIndexChanged);
            // 
            // _labelGraphType
            // 
            resources.ApplyResources(this._labelGraphType, "_labelGraphType");
            this._labelGraphType.Name = "_labelGraphType";
            // 
            // _labelGraphColor
            // 
            resources.ApplyResources(this._labelGraphColor, "_labelGraphColor");
            this._labelGraphColor.Name = "_labelGraphColor";
            // 
            // _btLauchInputAssistant
            // 
            resources.ApplyResources(this._btLauchInputAssistant, "_btLauchInputAssistant");
            this._btLauchInputAssistant.Name = "_btLauchInputAssistant";
            this._btLauchInputAssistant.Click += new System.EventHandler(this._btLauchInputAssistant_Click);
            // 
            // _groupBoxVariableSettings
            // 
            this._groupBoxVariableSettings.Controls.Add(this._MaxWarningColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._MinWarningColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._GraphColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._cmbPointType);
            this._groupBoxVariableSettings.Controls.Add(this._labelPointType);
            this._groupBoxVariableSettings.Controls.Add(this._panelTraceVariable);
            this._groupBoxVariableSettings.Controls.Add(this._cbSignal);
            this._groupBoxVariableSettings.Controls.Add(this._cmbLineType);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphType);
            this._groupBoxVariableSettings.Controls.Add(this._labelMaxWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._btLauchInputAssistant);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMaxWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._labelMinWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalLowerLimit);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMinWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalLowerLimit);
            resources.ApplyResources(this._groupBoxVariableSettings, "_groupBoxVariableSettings");
            this._groupBoxVariableSettings.Name = "_groupBoxVariableSettings";
            this._groupBoxVariableSettings.TabStop = false;
            // 
            // _MaxWarningColorSelectionControl
            // 
            resources.ApplyResources(this._MaxWarningColorSelectionControl, "_MaxWarningColorSelectionControl");
            this._MaxWarningColorSelectionControl.Name = "_MaxWarningColorSelectionControl";
            this._MaxWarningColorSelectionControl.OwningWindow = this;
            this._MaxWarningColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._colorPickerMaxWarningColor_SelectedColorChanged);
            // 
            // _MinWarningColorSelectionControl
            // 
            resources.ApplyResources(this._MinWarningColorSelectionControl, "_MinWarningColorSelectionControl");
            this._MinWarningColorSelectionControl.Name = "_MinWarningColorSelectionControl";
            this._MinWarningColorSelectionControl.OwningWindow = this;
            this._MinWarningColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._colorPickerMinWarningColor_SelectedColorChanged);
            // 
            // _GraphColorSelectionControl
            // 
            resources.ApplyResources(this._GraphColorSelectionControl, "_GraphColorSelectionControl");
            this._GraphColorSelectionControl.Name = "_GraphColorSelectionControl";
            this._GraphColorSelectionControl.OwningWindow = this;
            this._GraphColorSelectionControl.SelectedColorChanged += new System.EventHandler(this.GraphColorPicker_SelectedColorChanged);
            // 
            // _cmbPointType
            // 
            this._cmbPointType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbPointType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbPointType.Items.AddRange(new object[] {
            resources.GetString("_cmbPointType.Items"),
            resources.GetString("_cmbPointType.Items1"),
            resources.GetString("_cmbPointType.Items2")});
            resources.ApplyResources(this._cmbPointType, "_cmbPointType");
            this._cmbPointType.Name = "_cmbPointType";
            this.m_tt.SetToolTip(this._cmbPointType, resources.GetString("_cmbPointType.ToolTip"));
            this._cmbPointType.SelectedIndexChanged += new System.EventHandler(this._cbPointType_SelectedIndexChanged);
            // 
            // _labelPointType
            // 
            resources.ApplyResources(this._labelPointType, "_labelPointType");
            this._labelPointType.Name = "_labelPointType";
            // 
            // _cbSignal
            // 
            this._cbSignal.BackColor = System.Drawing.SystemColors.Control;
            this._cbSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbSignal, "_cbSignal");
            this._cbSignal.FormattingEnabled = true;
            this._cbSignal.Items.AddRange(new object[] {
            resources.GetString("_cbSignal.Items"),
            resources.GetString("_cbSignal.Items1")});
            this._cbSignal.Name = "_cbSignal";
            this._cbSignal.SelectedIndexChanged += new System.EventHandler(this._cbSignal_SelectedIndexChanged);
            // 
            // _labelMaxWarningColor
            // 
            resources.ApplyResources(this._labelMaxWarningColor, "_labelMaxWarningColor");
            this._labelMaxWarningColor.Name = "_labelMaxWarningColor";
            // 
            // _textBoxCriticalUpperLimit
            // 
            resources.ApplyResources(this._textBoxCriticalUpperLimit, "_textBoxCriticalUpperLimit");
            this._textBoxCriticalUpperLimit.Name = "_textBoxCriticalUpperLimit";
            this._textBoxCriticalUpperLimit.TextChanged += new System.EventHandler(this._textBoxCriticalUpperLimit_TextChanged);
            // 
            // _checkBoxActivateMaxWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMaxWarningArea, "_checkBoxActivateMaxWarningArea");
            this._checkBoxActivateMaxWarningArea.Name = "_checkBoxActivateMaxWarningArea";
            this._checkBoxActivateMaxWarningArea.CheckedChanged += new System.EventHandler(this._checkBoxActivateMaxWarningArea_CheckedChanged);
            // 
            // _labelCriticalUpperLimit
            // 
            resources.ApplyResources(this._labelCriticalUpperLimit, "_labelCriticalUpperLimit");
            this._labelCriticalUpperLimit.Name = "_labelCriticalUpperLimit";
            // 
            // _labelMinWarningColor
            // 
            resources.ApplyResources(this._labelMinWarningColor, "_labelMinWarningColor");
            this._labelMinWarningColor.Name = "_labelMinWarningColor";
            // 
            // _textBoxCriticalLowerLimit
            // 
            resources.ApplyResources(this._textBoxCriticalLowerLimit, "_textBoxCriticalLowerLimit");
            this._textBoxCriticalLowerLimit.Name = "_textBoxCriticalLowerLimit";
            this._textBoxCriticalLowerLimit.TextChanged += new System.EventHandler(this._textBoxCriticalLowerLimit_TextChanged);
            // 
            // _checkBoxActivateMinWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMinWarningArea, "_checkBoxActivateMinWarningArea");
            this._checkBoxActivateMinWarningArea.Name = "_checkBoxActivateMinWarningArea";
            this._checkBoxActivateMinWarningArea.CheckedChanged += new System.EventHandler(this._checkBoxActivateMinWarningArea_CheckedChanged);
            // 
            // _labelCriticalLowerLimit
            // 
            resources.ApplyResources(this._labelCriticalLowerLimit, "_labelCriticalLowerLimit");
            this._labelCriticalLowerLimit.Name = "_labelCriticalLowerLimit";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // VariableSettingsControl
            // 
            this.Controls.Add(this._groupBoxVariableSettings);
            resources.ApplyResources(this, "$this");
            this.Name = "VariableSettingsControl";
            this._groupBoxVariableSettings.ResumeLayout(false);
            this._groupBoxVariableSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Enables or disables a label together with its editor, so the controller can grey out a
        /// warning area's limit or colour. Only the four listed positions are handled; any other
        /// EditorPosition does nothing.
        /// </summary>
        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            switch (editorPosition)
            {
                case EditorPosition.MinWarningArea:
                    _labelCriticalLowerLimit.Enabled = bEnable;
                    _textBoxCriticalLowerLimit.Enabled = bEnable;
                    break;
                case EditorPosition.MinColor:
                    _labelMinWarningColor.Enabled = bEnable;
                    _MinWarningColorSelectionControl.Enabled = bEnable;
                    break;
                case EditorPosition.MaxWarningArea:
                    _labelCriticalUpperLimit.Enabled = bEnable;
                    _textBoxCriticalUpperLimit.Enabled = bEnable;
                    break;
                case EditorPosition.MaxColor:
                    _labelMaxWarningColor.Enabled = bEnable;
                    _MaxWarningColorSelectionControl.Enabled = bEnable;
                    break;
            }
        }

        /// <summary>
        /// Attaches the error icon next to the matching editor. For Variable the icon goes on the
        /// panel that hosts the IEC editor, because the editor itself is not a field of this form.
        /// With ErrorProvider, an empty message clears the icon. Positions other than the three
        /// listed are ignored.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
        {
            switch (editorPosition)
            {
                case EditorPosition.Variable:
                    _errorProvider.SetError(this._panelTraceVariable, stErrorMsg);
                    _errorProvider.SetIconAlignment(this._panelTraceVariable, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.MinWarningArea:
                    _errorProvider.SetError(this._textBoxCriticalLowerLimit, stErrorMsg);
                    _errorProvider.SetIconAlignment(this._textBoxCriticalLowerLimit, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.MaxWarningArea:
                    _errorProvider.SetError(this._textBoxCriticalUpperLimit, stErrorMsg);
                    _errorProvider.SetIconAlignment(this._textBoxCriticalUpperLimit, ErrorIconAlignment.MiddleLeft);
                    break;
            }
        }

        public void InitializeVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
        {
            // The editor is created only once, so later calls keep the first editor and ignore the
            // new categories and callback.
            if (null == _editorTraceVariable)
            {
                // The editor is placed inside _panelTraceVariable, and its text changes are routed
                // to TraceVariable_TextChanged.
                _editorTraceVariable = Utils.CreateIECEditor(_panelTraceVariable, new EventHandler(TraceVariable_TextChanged), true, inputAssistantCategories, callback);
                // Hooks KeyDown so that F2 in the editor can open the input assistant; see
                // OnKeyDown.
                _editorTraceVariable.KeyDown += new KeyEventHandler(OnKeyDown);
            }
        }

        public void ShowVariable(string stVariable)
        {
            // The flag makes TraceVariable_TextChanged ignore the change this assignment raises.
            // The finally block resets it even if the assignment throws; otherwise every later
            // user edit would be silently dropped.
            _bFromController = true;
            try
            {
                _editorTraceVariable.Text = stVariable;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowSignal(ESignal eSignal)
        {
            _bFromController = true;
            try
            {
                // The enum's numeric value is used directly as the list index, so the signal combo
                // box items must appear in enum order. For example, a value of 1 selects the
                // second resource item.
                _cbSignal.SelectedIndex = (int)eSignal;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowGraphColor(INamedStyleColor styleColor, int iColor)
        {
            _bFromController = true;
            try
            {
                _GraphColorSelectionControl.SetSelectedNamedColor(styleColor, iColor);
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// Rebuilds the line type list from the given collection, in the collection's order. A type
        /// is skipped if it has no name or icon mapping, or if its icon cannot be loaded. Clearing
        /// the items may reset the selection; the flag keeps that from reaching the listener.
        /// </summary>
        public void ShowLineTypes(ICollection<ELineType> lineTypes)
        {
            _bFromController = true;
            try
            {
                _cmbLineType.Items.Clear();
                string stItem;
                string stIconName;
                foreach (ELineType eLineType in lineTypes)
                {
                    stItem = null;
                    stIconName = null;
                    _htLineTypeNames.TryGetValue(eLineType, out stItem);
                    _htLineTypeIconNames.TryGetValue(eLineType, out stIconName);

                    if (false == string.IsNullOrEmpty(stItem) && false == string.IsNullOrEmpty(stIconName) )
                    {
                        // The icon is looked up by resource name through the engine's resource
                        // manager. A null result skips the entry instead of adding an item without
                        // an icon.
                        System.Drawing.Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), stIconName);
                        if (icon != null)
                        {
                            IconComboBoxItem cbItem = new IconComboBoxItem(stItem, icon, eLineType);
                            _cmbLineType.Items.Add(cbItem);
                        }
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowLineType(ELineType eLineType)
        {
            _bFromController = true;
            try
            {
                // Selects by numeric value rather than by searching the items, so the correct
                // entry is selected only when ShowLineTypes received every line type in enum order
                // with none skipped.
                _cmbLineType.SelectedIndex = (int)eLineType;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// Works the same way as ShowLineTypes, using the point type dictionaries and
        /// _cmbPointType.
        /// </summary>
        public void ShowPointTypes(ICollection<EPointType> pointTypes)
        {
            _bFromController = true;
            try
            {
                _cmbPointType.Items.Clear();
                string stItem;
                string stIconName;
                foreach (EPointType ePointType in pointTypes)
                {
                    stItem = null;
                    stIconName = null;
                    _htPointTypeNames.TryGetValue(ePointType, out stItem);
                    _htPointTypeIconNames.TryGetValue(ePointType, out stIconName);

                    if (false == string.IsNullOrEmpty(stItem) && false == string.IsNullOrEmpty(stIconName))
                    {
                        System.Drawing.Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), stIconName);
                        if (icon != null)
                        {
                            IconComboBoxItem cbItem = new IconComboBoxItem(stItem, icon, ePointType);
                            _cmbPointType.Items.Add(cbItem);
                        }
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowPointType(EPointType ePointType)
        {
            _bFromController = true;
            try
            {
                // The same index-equals-enum-value rule as ShowLineType applies to the point type
                // list.
                _cmbPointType.SelectedIndex = (int)ePointType;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowActivateMinWarningOption(bool bActiveWarning)
        {
            _bFromController = true;
            try
            {
                // Setting Checked raises CheckedChanged only when the value actually changes;
                // either way the flag suppresses the callback.
                _checkBoxActivateMinWarningArea.Checked = bActiveWarning;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowLowerLimit(string stLimit)
        {
            _bFromController = true;
            try
            {
                // Replaces the text without raising LowerLimitChanged, so the controller can show
                // a formatted or corrected value without a feedback loop.
                _textBoxCriticalLowerLimit.Text = stLimit;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowMinWarningColor(INamedStyleColor styleColor, int iColor)
        {
            _bFromController = true;
            try
            {
                // Selects the named style colour and colour index in the lower warning colour
                // picker without notifying the listener.
                _MinWarningColorSelectionControl.SetSelectedNamedColor(styleColor, iColor);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowActivateMaxWarningOption(bool bActiveWarning)
        {
            _bFromController = true;
            try
            {
                _checkBoxActivateMaxWarningArea.Checked = bActiveWarning;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowUpperLimit(string stLimit)
        {
            _bFromController = true;
            try
            {
                // Replaces the upper limit text without raising UpperLimitChanged, as
                // ShowLowerLimit does for the lower limit.
                _textBoxCriticalUpperLimit.Text = stLimit;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowMaxWarningColor(INamedStyleColor styleColor, int iColor)
        {
            _bFromController = true;
            try
            {
                _MaxWarningColorSelectionControl.SetSelectedNamedColor(styleColor, iColor);
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// All three colour pickers receive the same style colour collection, so the graph and
        /// warning colours are chosen from one shared set.
        /// </summary>
        public void ShowStyleColors(ICollection<IVisualizationStyleEntry> styleColors)
        {
            _bFromController = true;
            try
            {
                _GraphColorSelectionControl.SetStyleColors(styleColors);
                _MinWarningColorSelectionControl.SetStyleColors(styleColors);
                _MaxWarningColorSelectionControl.SetStyleColors(styleColors);
            }
            finally
            {
                _bFromController = false;
            }
        }

        #endregion

        #region event handlers

        // this happens when one types in the textbox
        private void TraceVariable_TextChanged(object sender, EventArgs e)
        {
            // Fires on every text change in the editor and passes the trimmed text; for example, "
            // a.b " is sent as "a.b".
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                _variableSettingsControlViewListener.VariableChanged(_editorTraceVariable.Text.Trim());
            }
        }

        private void _checkBoxActivateMinWarningArea_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Passes only the checkbox state. Enabling or disabling the limit and colour
                // fields is left to the listener, through SetEnabled.
                _variableSettingsControlViewListener.ActivateMinWarningOptionChanged(_checkBoxActivateMinWarningArea.Checked);
            }
        }

        private void _checkBoxActivateMaxWarningArea_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                _variableSettingsControlViewListener.ActivateMaxWarningOptionChanged(_checkBoxActivateMaxWarningArea.Checked);
            }
        }

        private void GraphColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Reads the picker's current named colour rather than using the event arguments,
                // which carry no colour.
                INamedStyleColor colorType = _GraphColorSelectionControl.SelectedNamedColor;
                _variableSettingsControlViewListener.GraphColorChanged(colorType);
            }
        }

        private void _cbLineType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Casts the index back to the enum, mirroring ShowLineType. This is only correct
                // when the items follow enum order. Index -1 from Items.Clear happens only inside
                // ShowLineTypes, where the flag blocks it.
                _variableSettingsControlViewListener.LineTypeChanged((ELineType)_cmbLineType.SelectedIndex);
            }
        }

        private void _cbPointType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Uses the same index-to-enum cast as the line type handler and relies on the same
                // ordering rule.
                _variableSettingsControlViewListener.PointTypeChanged((EPointType)_cmbPointType.SelectedIndex);
            }
        }

        private void _colorPickerMinWarningColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                INamedStyleColor colorType = _MinWarningColorSelectionControl.SelectedNamedColor;
                _variableSettingsControlViewListener.MinWarningColorChanged(colorType);
            }
        }

        private void _colorPickerMaxWarningColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                INamedStyleColor colorType = _MaxWarningColorSelectionControl.SelectedNamedColor;
                _variableSettingsControlViewListener.MaxWarningColorChanged(colorType);
            }
        }

        private void _textBoxCriticalLowerLimit_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Sends the trimmed raw text without parsing it; interpreting the number is left
                // to the listener.
                _variableSettingsControlViewListener.LowerLimitChanged(_textBoxCriticalLowerLimit.Text.Trim());
            }
        }

        private void _textBoxCriticalUpperLimit_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // Works like the lower limit handler: trimmed text only, no parsing in the view.
                _variableSettingsControlViewListener.UpperLimitChanged(_textBoxCriticalUpperLimit.Text.Trim());
            }
        }

        private void _cbSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _variableSettingsControlViewListener != null)
            {
                // The index maps to the enum in the same order as ShowSignal's cast.
                ESignal eSignal = (ESignal)_cbSignal.SelectedIndex;
                _variableSettingsControlViewListener.SignalChanged(eSignal);
            }
        }

        private void _btLauchInputAssistant_Click(object sender, EventArgs e)
        {
            // Not guarded by _bFromController, because a button click only ever comes from the
            // user. The view is passed as the owner of the assistant.
            _variableSettingsControlViewListener.LauchInputAssistant(this);
        }

        /// <summary>
        /// Send F2 events manually to LauchInputAssistant since the button click and 
        /// F2 shortcut eat each other (the first one that takes over... the other one is discarded later on).
        /// The IECTextEditor eats the F2 event even when it closes the IntelliSense window using F2.
        /// Since the button does not eat the event it must be fired manually.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The handler is subscribed only on the trace editor, so the sender check simply ties
            // the shortcut to that editor.
            if (Keys.F2 == e.KeyCode && sender == _editorTraceVariable)
            {
                _variableSettingsControlViewListener.LauchInputAssistant(this);
            }
        }

        #endregion

        #region Attributes

        private static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
        private IVariableSettingsControlViewListener _variableSettingsControlViewListener = null;
        /// <summary>
        /// Every Show* method sets this flag inside try/finally, and every change handler except
        /// the two input assistant triggers checks it.
        /// </summary>
        private bool _bFromController = false; // true when the setting is from the controller, false from the view itself
        /// <summary>
        /// Created lazily by InitializeVariableSelection and hosted in _panelTraceVariable; it is
        /// null until that method runs.
        /// </summary>
        private ISingleLineIECTextEditor3 _editorTraceVariable;
        /// <summary>
        /// Display names and icon resource names keyed by line type. A key missing from either map
        /// makes ShowLineTypes skip that type.
        /// </summary>
        private Dictionary<ELineType, string> _htLineTypeNames;
        private Dictionary<ELineType, string> _htLineTypeIconNames;
        /// <summary>
        /// The point type counterparts of the line type maps, read by ShowPointTypes in the same
        /// way.
        /// </summary>
        private Dictionary<EPointType, string> _htPointTypeNames;
        private Dictionary<EPointType, string> _htPointTypeIconNames;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel _panelTraceVariable;
        private PELTELOR.ElreVia.Controls.Controls.IconComboBox _cmbLineType;
        private System.Windows.Forms.Button _btLauchInputAssistant;
        private System.Windows.Forms.GroupBox _groupBoxVariableSettings;
        private System.Windows.Forms.Label _labelGraphColor;
        private System.Windows.Forms.Label _labelGraphType;
        private System.Windows.Forms.CheckBox _checkBoxActivateMinWarningArea;
        private System.Windows.Forms.Label _labelMinWarningColor;
        private System.Windows.Forms.TextBox _textBoxCriticalLowerLimit;
        private System.Windows.Forms.Label _labelCriticalLowerLimit;
        private System.Windows.Forms.Label _labelMaxWarningColor;
        private System.Windows.Forms.TextBox _textBoxCriticalUpperLimit;
        private System.Windows.Forms.Label _labelCriticalUpperLimit;
        private System.Windows.Forms.CheckBox _checkBoxActivateMaxWarningArea;
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.ComboBox _cbSignal;
        private System.Windows.Forms.ToolTip m_tt;
        private PELTELOR.ElreVia.Controls.Controls.IconComboBox _cmbPointType;
        private System.Windows.Forms.Label _labelPointType;
        private PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl _MaxWarningColorSelectionControl;
        private PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl _MinWarningColorSelectionControl;
        private PELTELOR.ElreVia.VisualElem.Trace.Common.StyleColorSelectionControl _GraphColorSelectionControl;
        #endregion
    }
}
