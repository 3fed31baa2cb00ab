/*
 * A WinForms user control edits one trace signal: its variable or parameter name, graph colour,
 * line and point style, and the minimum and maximum warning areas with their limits and colours.
 * Fill loads a VariableNode's signal into the controls while _bInInit is set, so the change
 * handlers, which write back into the signal, stay silent during loading. After that, each style,
 * colour and warning handler writes the edit to the current signal and copies it to the other
 * nodes in the dialog's SelectedVariables. Name edits go only to the current signal and are
 * checked by CheckTraceVar, which shows errors through the ErrorProvider on the editor panel. Fill
 * must run before any handler, since the handlers dereference _tv and _varNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.DeviceObject;
using static PELTELOR.ElreVia.FPlot.PlotConfig;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;
using C = PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>Part of the property sheet for variables.</summary>
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic ("core.TraceEditor.Editor.chm::/trace_configuration_variable_settings.htm")]
	public class VariableSettings : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Same topic string as the AssociatedOnlineHelpTopic attribute on the class.
		/// </summary>
		public const string HelpURL = "core.TraceEditor.Editor.chm::/trace_configuration_variable_settings.htm";
		TraceConfigDialog   _configDialog;
		VariableNode        _varNode;
		TraceSignal         _tv;
		/// <summary>
		/// Set by Fill while it writes the controls; every change handler returns at once while it
		/// is true, so loading neither rewrites the signal nor spreads values to other selected
		/// nodes.
		/// </summary>
		private bool _bInInit = false;
		static readonly Guid GUID_SINGLELINEIECTEXTEDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}") ;
  		/// <summary>
  		/// Single-line editor created in the constructor inside _panelTraceVariable; for a
  		/// parameter its Text holds the visible name, not the stored location.
  		/// </summary>
  		private ISingleLineIECTextEditor3	_editorTraceVariable = null ;

		private System.Windows.Forms.Panel _panelTraceVariable;
		private System.Windows.Forms.ComboBox _cbLineType;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _GraphColorPicker;
		private System.Windows.Forms.Label _VariableLabel;
		private System.Windows.Forms.Button _InputAssistantVariable;
		private System.Windows.Forms.GroupBox _groupBoxVariableSettings;
		private System.Windows.Forms.Label _labelGraphColor;
		private System.Windows.Forms.Label _labelGraphType;
		private System.Windows.Forms.CheckBox _checkBoxActivateMinWarningArea;
		private System.Windows.Forms.Label _labelMinWarningColor;
		private System.Windows.Forms.TextBox _textBoxCriticalLowerLimit;
		private System.Windows.Forms.Label _labelCriticalLowerLimit;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _colorPickerMinWarningColor;
		private System.Windows.Forms.Label _labelMaxWarningColor;
		private System.Windows.Forms.TextBox _textBoxCriticalUpperLimit;
		private System.Windows.Forms.Label _labelCriticalUpperLimit;
		private PELTELOR.ElreVia.Controls.Controls.ColorPicker _colorPickerMaxWarningColor;
		private System.Windows.Forms.CheckBox _checkBoxActivateMaxWarningArea;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Windows.Forms.Button _btAppearance;
		private System.Windows.Forms.ComboBox _cbSignal;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// When true, _cbSignal replaces _VariableLabel and chooses between a variable (index 0)
		/// and a parameter (index 1).
		/// </summary>
		bool		_bAllowParams = false;
		string		_stTraceVar;

		private System.Windows.Forms.ToolTip m_tt;
		private System.Windows.Forms.ComboBox _cbPointType;
		private System.Windows.Forms.Label _labelPointType;
		
		/// <summary>
		/// InitializeComponent must run first, because the editor is placed into
		/// _panelTraceVariable and gets its tooltip from m_tt; InitControlState comes last because
		/// it touches the editor control.
		/// </summary>
		public VariableSettings(TraceConfigDialog configDialog, bool bAllowParams)
		{
			_configDialog = configDialog;
			_bAllowParams = bAllowParams;
			InitializeComponent(); 
			
            _editorTraceVariable = ConfH.CreateIECEditor(_configDialog.MetaObject, _panelTraceVariable, TraceVariable_TextChanged
				, true	// don't allow more than one line
				, CreateIntelliSenseCategories
				) ;
            _editorTraceVariable.KeyDown += OnKeyDown;
            m_tt.SetToolTip(_editorTraceVariable.Control, Strings.TooltipTraceVariable);

			InitControlState();
		}
		
		/// <summary>
		/// Passed to the editor as a delegate; it reads IoParamSelected when invoked, so the
		/// offered category follows the current _cbSignal choice.
		/// </summary>
		IInputAssistantCategory[] CreateIntelliSenseCategories()
		{
			IInputAssistantCategory category1 = 
				IoParamSelected
				? ConfH.CreateParamInputCategory()
				: ConfH.CreateVarInputCategory(Strings.TraceVariablesCategory, ConfH.PrimitiveTypeClasses);
			return new IInputAssistantCategory[] { category1 };
		}
		
		/// <summary>
		/// A device trace disables both ways of editing the name: typing and the input assistant.
		/// </summary>
		void InitControlState()
		{
			if (_configDialog.IsDeviceTrace())
			{
				_InputAssistantVariable.Enabled = false;
				_editorTraceVariable.Control.Enabled = false;
			}
			_VariableLabel.Visible = !_bAllowParams;
			_cbSignal.Visible = _bAllowParams;
		}
		
		/// <summary>
		/// False whenever parameters are not allowed, whatever index the hidden combo holds.
		/// </summary>
		bool IoParamSelected
		{
			get { return _bAllowParams && _cbSignal.SelectedIndex == 1; }
		}
		
		/// <summary>
		/// nGraphType packs line and point type together, and TH splits it for the two combos;
		/// limits are shown as LReal IEC text. CheckLimits is not guarded by _bInInit, so its final
		/// call still marks stored limits that are out of order.
		/// </summary>
		public void Fill(VariableNode varNode, RecordNode recordNode)
		{
			_bInInit = true;
			try
			{
			    _errorProvider.SetError(_panelTraceVariable, "");
			
			    _errorProvider.SetError(_textBoxCriticalLowerLimit, "");
			    _errorProvider.SetError(_textBoxCriticalUpperLimit, "");
			
			    this._varNode			= varNode;
                
                this._tv                = varNode.Signal;

				// bSave is false so that loading does not write the name back into the signal.
				FillTraceVarOrParam(_tv.VariableName, false);
				
			    _GraphColorPicker.Color = Color.FromArgb(_tv.nGraphColor);
   			    _cbLineType.SelectedIndex = IndexFromLineType(TH.CvtToLineType(_tv.nGraphType));
				_cbPointType.SelectedIndex = IndexFromPointType(TH.CvtToPointType(_tv.nGraphType));
			
			    _checkBoxActivateMinWarningArea.Checked = _tv.bActivateMinWarning;
			    _textBoxCriticalLowerLimit.Text = ConfH.ConvertToIEC(_tv.fMinWarningArea, TypeClass.LReal);
			    _textBoxCriticalLowerLimit.Enabled = _tv.bActivateMinWarning;
			
			    _colorPickerMinWarningColor.Color = Color.FromArgb(_tv.nMinColor);
			    _colorPickerMinWarningColor.Enabled = _tv.bActivateMinWarning;
			
			    _checkBoxActivateMaxWarningArea.Checked = _tv.bActivateMaxWarning;
			    _textBoxCriticalUpperLimit.Text = ConfH.ConvertToIEC(_tv.fMaxWarningArea, TypeClass.LReal);
			    _textBoxCriticalUpperLimit.Enabled = _tv.bActivateMaxWarning;
			
			    _colorPickerMaxWarningColor.Color = Color.FromArgb(_tv.nMaxColor);
			    _colorPickerMaxWarningColor.Enabled = _tv.bActivateMaxWarning;

			    _editorTraceVariable.Control.Select() ;
			
			    double limit; 
			    CheckLimits(true, out limit);
			}
			finally
			{
				_bInInit = false;
			}

		}

		/// <summary>
		/// PH.IsParamLoc decides whether stTrace is shown as a parameter or a variable; the other
		/// name field is emptied so only one kind is held at a time. With bSave, the parameter
		/// branch writes the stored location into the signal directly, because the editor shows
		/// only its visible name.
		/// </summary>
		void FillTraceVarOrParam(string stTrace, bool bSave)
		{
			if (_bAllowParams)
			{
				if (PH.IsParamLoc(stTrace))
				{
					// Detached while setting the index so _cbSignal_SelectedIndexChanged does not
					// clear the editor text.
					_cbSignal.SelectedIndexChanged -= _cbSignal_SelectedIndexChanged;
					_cbSignal.SelectedIndex = 1;
					_cbSignal.SelectedIndexChanged += _cbSignal_SelectedIndexChanged;
					_stTraceParam = stTrace;
					_stTraceVar = "";
					_editorTraceVariable.Text = PH.VisibleName(stTrace, false, false);
					if (bSave)
					{
						_tv.VariableName = _stTraceParam;
						_varNode.Invalidate();
					}
				}
				else
				{
					_cbSignal.SelectedIndexChanged -= _cbSignal_SelectedIndexChanged;
					_cbSignal.SelectedIndex = 0;
					_cbSignal.SelectedIndexChanged += _cbSignal_SelectedIndexChanged;
					_stTraceParam = "";
					_stTraceVar = stTrace;
					_editorTraceVariable.Text = stTrace;
				}
			}
			else
			{
				_stTraceVar = stTrace;
				_editorTraceVariable.Text = stTrace;
			}
			// Re-validates the newly shown name and refreshes the panel's error icon.
			CheckTraceVar();
		}

		public void SaveData()
		{
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
      		this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariableSettings));
            this._panelTraceVariable = new System.Windows.Forms.Panel();
            this._cbLineType = new System.Windows.Forms.ComboBox();
            this._labelGraphType = new System.Windows.Forms.Label();
            this._GraphColorPicker = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._labelGraphColor = new System.Windows.Forms.Label();
            this._VariableLabel = new System.Windows.Forms.Label();
            this._InputAssistantVariable = new System.Windows.Forms.Button();
            this._groupBoxVariableSettings = new System.Windows.Forms.GroupBox();
            this._cbPointType = new System.Windows.Forms.ComboBox();
            this._labelPointType = new System.Windows.Forms.Label();
            this._cbSignal = new System.Windows.Forms.ComboBox();
            this._btAppearance = new System.Windows.Forms.Button();
            this._colorPickerMaxWarningColor = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
            this._labelMaxWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalUpperLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMaxWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalUpperLimit = new System.Windows.Forms.Label();
            this._labelMinWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalLowerLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMinWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalLowerLimit = new System.Windows.Forms.Label();
            this._colorPickerMinWarningColor = new PELTELOR.ElreVia.Controls.Controls.ColorPicker();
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
            // _cbLineType
            // 
            this._cbLineType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbLineType.Items.AddRange(new object[] {
            resources.GetString("_cbLineType.Items"),
            resources.GetString("_cbLineType.Items1"),
            resources.GetString("_cbLineType.Items2")});
            resources.ApplyResources(this._cbLineType, "_cbLineType");
            this._cbLineType.Name = "_cbLineType";
            this.m_tt.SetToolTip(this._cbLineType, resources.GetString("_cbLineType.ToolTip"));
            this._cbLineType.SelectedIndexChanged += new System.EventHandler(this.OnLineOrPointTypeChanged);
            // 
            // _labelGraphType
            // 
            resources.ApplyResources(this._labelGraphType, "_labelGraphType");
            this._labelGraphType.Name = "_labelGraphType";
            // 
            // _GraphColorPicker
            // 
            this._GraphColorPicker.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._GraphColorPicker, "_GraphColorPicker");
            this._GraphColorPicker.Name = "_GraphColorPicker";
            this._GraphColorPicker.SelectedNamedColor = null;
            this.m_tt.SetToolTip(this._GraphColorPicker, resources.GetString("_GraphColorPicker.ToolTip"));
            this._GraphColorPicker.SelectedColorChanged += new System.EventHandler(this.GraphColorPicker_SelectedColorChanged);
            // 
            // _labelGraphColor
            // 
            resources.ApplyResources(this._labelGraphColor, "_labelGraphColor");
            this._labelGraphColor.Name = "_labelGraphColor";
            // 
            // _VariableLabel
            // 
            resources.ApplyResources(this._VariableLabel, "_VariableLabel");
            this._VariableLabel.Name = "_VariableLabel";
            // 
            // _InputAssistantVariable
            // 
            resources.ApplyResources(this._InputAssistantVariable, "_InputAssistantVariable");
            this._InputAssistantVariable.Name = "_InputAssistantVariable";
            this._InputAssistantVariable.Click += new System.EventHandler(this.InputAssistantVariable_Click);
            // 
            // _groupBoxVariableSettings
            // 
            this._groupBoxVariableSettings.Controls.Add(this._cbPointType);
            this._groupBoxVariableSettings.Controls.Add(this._labelPointType);
            this._groupBoxVariableSettings.Controls.Add(this._panelTraceVariable);
            this._groupBoxVariableSettings.Controls.Add(this._cbSignal);
            this._groupBoxVariableSettings.Controls.Add(this._cbLineType);
            this._groupBoxVariableSettings.Controls.Add(this._btAppearance);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphType);
            this._groupBoxVariableSettings.Controls.Add(this._colorPickerMaxWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._GraphColorPicker);
            this._groupBoxVariableSettings.Controls.Add(this._labelMaxWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._InputAssistantVariable);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMaxWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._VariableLabel);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._labelMinWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalLowerLimit);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMinWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalLowerLimit);
            this._groupBoxVariableSettings.Controls.Add(this._colorPickerMinWarningColor);
            resources.ApplyResources(this._groupBoxVariableSettings, "_groupBoxVariableSettings");
            this._groupBoxVariableSettings.Name = "_groupBoxVariableSettings";
            this._groupBoxVariableSettings.TabStop = false;
            // 
            // _cbPointType
            // 
            this._cbPointType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbPointType.Items.AddRange(new object[] {
            resources.GetString("_cbPointType.Items"),
            resources.GetString("_cbPointType.Items1"),
            resources.GetString("_cbPointType.Items2")});
            resources.ApplyResources(this._cbPointType, "_cbPointType");
            this._cbPointType.Name = "_cbPointType";
            this.m_tt.SetToolTip(this._cbPointType, resources.GetString("_cbPointType.ToolTip"));
            this._cbPointType.SelectedIndexChanged += new System.EventHandler(this.OnLineOrPointTypeChanged);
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
            // _btAppearance
            // 
            resources.ApplyResources(this._btAppearance, "_btAppearance");
            this._btAppearance.Name = "_btAppearance";
            this._btAppearance.Click += new System.EventHandler(this.OnButtonAppearanceClick);
            // 
            // _colorPickerMaxWarningColor
            // 
            this._colorPickerMaxWarningColor.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._colorPickerMaxWarningColor, "_colorPickerMaxWarningColor");
            this._colorPickerMaxWarningColor.Name = "_colorPickerMaxWarningColor";
            this._colorPickerMaxWarningColor.SelectedNamedColor = null;
            this._colorPickerMaxWarningColor.SelectedColorChanged += new System.EventHandler(this.OnColorPickerMaxWarningColor_SelectedColorChanged);
            // 
            // _labelMaxWarningColor
            // 
            resources.ApplyResources(this._labelMaxWarningColor, "_labelMaxWarningColor");
            this._labelMaxWarningColor.Name = "_labelMaxWarningColor";
            // 
            // _textBoxCriticalUpperLimit
            // 
            this._errorProvider.SetIconAlignment(this._textBoxCriticalUpperLimit, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxCriticalUpperLimit.IconAlignment"))));
            resources.ApplyResources(this._textBoxCriticalUpperLimit, "_textBoxCriticalUpperLimit");
            this._textBoxCriticalUpperLimit.Name = "_textBoxCriticalUpperLimit";
            this._textBoxCriticalUpperLimit.TextChanged += new System.EventHandler(this.OnTextBoxCriticalUpperLimit_TextChanged);
            // 
            // _checkBoxActivateMaxWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMaxWarningArea, "_checkBoxActivateMaxWarningArea");
            this._checkBoxActivateMaxWarningArea.Name = "_checkBoxActivateMaxWarningArea";
            this._checkBoxActivateMaxWarningArea.CheckedChanged += new System.EventHandler(this.OncheckBoxActivateMaxWarningArea_CheckedChanged);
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
            this._errorProvider.SetIconAlignment(this._textBoxCriticalLowerLimit, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxCriticalLowerLimit.IconAlignment"))));
            resources.ApplyResources(this._textBoxCriticalLowerLimit, "_textBoxCriticalLowerLimit");
            this._textBoxCriticalLowerLimit.Name = "_textBoxCriticalLowerLimit";
            this._textBoxCriticalLowerLimit.TextChanged += new System.EventHandler(this.OnTextBoxCriticalLowerLimit_TextChanged);
            // 
            // _checkBoxActivateMinWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMinWarningArea, "_checkBoxActivateMinWarningArea");
            this._checkBoxActivateMinWarningArea.Name = "_checkBoxActivateMinWarningArea";
            this._checkBoxActivateMinWarningArea.CheckedChanged += new System.EventHandler(this.OncheckBoxActivateMinWarningArea_CheckedChanged);
            // 
            // _labelCriticalLowerLimit
            // 
            resources.ApplyResources(this._labelCriticalLowerLimit, "_labelCriticalLowerLimit");
            this._labelCriticalLowerLimit.Name = "_labelCriticalLowerLimit";
            // 
            // _colorPickerMinWarningColor
            // 
            this._colorPickerMinWarningColor.Color = System.Drawing.Color.Black;
            resources.ApplyResources(this._colorPickerMinWarningColor, "_colorPickerMinWarningColor");
            this._colorPickerMinWarningColor.Name = "_colorPickerMinWarningColor";
            this._colorPickerMinWarningColor.SelectedNamedColor = null;
            this._colorPickerMinWarningColor.SelectedColorChanged += new System.EventHandler(this.OnColorPickerMinWarningColor_SelectedColorChanged);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // VariableSettings
            // 
            this.Controls.Add(this._groupBoxVariableSettings);
            resources.ApplyResources(this, "$this");
            this.MinimumSize = new System.Drawing.Size(400, 370);
            this.Name = "VariableSettings";
            this._groupBoxVariableSettings.ResumeLayout(false);
            this._groupBoxVariableSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Colour is stored as an ARGB int; each other selected node receives the same value and is
		/// repainted.
		/// </summary>
		private void GraphColorPicker_SelectedColorChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			_tv.nGraphColor = _GraphColorPicker.Color.ToArgb();
			_varNode.Invalidate();
			foreach (VariableNode node in _configDialog.SelectedVariables)
			{
				if (node != _varNode)
				{
					node.Signal.nGraphColor = _tv.nGraphColor;
					node.Invalidate();
				}
			}
		}

		private void TraceVariable_TextChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
				
			string stTrace = _editorTraceVariable.Text.Trim();

			// The typed display path is resolved to a ParamLoc; if none is found, the raw text is
			// stored, which CheckTraceVar then reports as an unknown parameter.
			if (IoParamSelected)
			{
            	int handle = _configDialog.MetaObject.ProjectHandle;
            	Guid guidContext = _configDialog.MetaObject.ParentObjectGuid;
				ParamLoc pl = PH.FindParamLocByDisplayPath(handle, guidContext, stTrace);
				if (pl != null)
					_stTraceParam = pl.ToString();
				else
					_stTraceParam = stTrace;
				_tv.VariableName = _stTraceParam;
				_varNode.Invalidate();
			}
			else
			{
				_stTraceVar = stTrace;
				_tv.VariableName = _stTraceVar;
				_varNode.Invalidate();
			}
			CheckTraceVar();
		}

		/// <summary>
		/// Skipped for device traces, where the name cannot be edited. The non-ASCII check comes
		/// before the existence or type check, so a name with such characters shows only that
		/// error.
		/// </summary>
		void CheckTraceVar()
		{
			if (_configDialog.IsDeviceTrace())
				return;

			string stErr = "";
			if (IoParamSelected)
			{
				if (!IsASCII(_stTraceParam))
					_errorProvider.SetError(_panelTraceVariable, Strings.Err_NonASCIICharacters);
				else if (!PH.ParameterExists(_stTraceParam))
					_errorProvider.SetError(_panelTraceVariable, Strings.UnknownTraceParameter);
				else
					_errorProvider.SetError(_panelTraceVariable, "");
			}
			else if (!IsASCII(_stTraceVar))
			{
				_errorProvider.SetError(_panelTraceVariable, Strings.Err_NonASCIICharacters);
			}
			else
			{
				IType type;
				if (!ConfH.IsTraceVariable(_configDialog.MetaObject, _stTraceVar, _bAllowParams, out type, out stErr))
					_errorProvider.SetError(_panelTraceVariable, stErr);
				else
					_errorProvider.SetError(_panelTraceVariable, "");
			}
			_errorProvider.SetIconAlignment(_panelTraceVariable, ErrorIconAlignment.MiddleLeft);
		}
		
		/// <summary>
		/// Stored parameter location string; emptied when a variable is shown.
		/// </summary>
		string _stTraceParam;
		
		/// <summary>
		/// Each UTF-8 character below U+0080 takes one byte and every other character takes more,
		/// so the counts match only for pure ASCII: "Temp" gives 4 bytes for 4 chars, while "Tämp"
		/// gives 5 bytes for 4 chars.
		/// </summary>
		static bool IsASCII(string st)
		{
			return System.Text.Encoding.UTF8.GetByteCount(st) == st.Length;
		}

		/// <summary>
		/// One handler serves both combos and rebuilds the packed graph type from both current
		/// selections.
		/// </summary>
		private void OnLineOrPointTypeChanged(object sender, System.EventArgs e)
		{
			if (_bInInit)
				return;
					
			_tv.nGraphType = TH.CvtToGraphType(IndexToLineType(_cbLineType.SelectedIndex)
					, IndexToPointType(_cbPointType.SelectedIndex));
			foreach (VariableNode node in _configDialog.SelectedVariables)
				if (node != _varNode)
					node.Signal.nGraphType = _tv.nGraphType;
		}

		/// <summary>
		/// The indices must match the order of the resource-loaded combo items. An unknown value
		/// fails only in debug builds and falls back to index 0.
		/// </summary>
		static int IndexFromLineType(ELineType eLineType)
		{
			switch (eLineType)
			{
				case ELineType.linear: return 0;
				case ELineType.smooth: return 1;
				case ELineType.none: return 2;
				default: 
					Debug.Fail("Internal error");
					return 0;
			}
		}

		static int IndexFromPointType(EPointType ePointType)
		{
			switch (ePointType)
			{
				case EPointType.small: return 0;
				case EPointType.big: return 1;
				case EPointType.none: return 2;
				default: 
					Debug.Fail("Internal error");
					return 0;
			}
		}

		/// <summary>
		/// Inverse of IndexFromLineType for 0..2, so linear becomes 0 and 0 becomes linear again;
		/// an out-of-range index falls back to none rather than to index 0's value.
		/// </summary>
		static ELineType IndexToLineType(int idx)
		{
			switch (idx)
			{
				case 0: return ELineType.linear;
				case 1: return ELineType.smooth;
				case 2: return ELineType.none;
				default: 
					Debug.Fail("Internal error");
					return ELineType.none;
			}
		}

		static EPointType IndexToPointType(int idx)
		{
			switch (idx)
			{
				case 0: return EPointType.small;
				case 1: return EPointType.big;
				case 2: return EPointType.none;
				default: 
					Debug.Fail("Internal error");
					return EPointType.none;
			}
		}

		/// <summary>
		/// Same pattern as the graph colour, but other nodes are not repainted here.
		/// </summary>
		private void OnColorPickerMinWarningColor_SelectedColorChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			_tv.nMinColor = _colorPickerMinWarningColor.Color.ToArgb();
			foreach (VariableNode node in _configDialog.SelectedVariables)
				if (node != _varNode)
					node.Signal.nMinColor = _tv.nMinColor;
		}

		private void OnColorPickerMaxWarningColor_SelectedColorChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			_tv.nMaxColor = _colorPickerMaxWarningColor.Color.ToArgb();
			foreach (VariableNode node in _configDialog.SelectedVariables)
				if (node != _varNode)
					node.Signal.nMaxColor = _tv.nMaxColor;
		}

		/// <summary>
		/// The limit box and colour picker follow the checkbox. CheckLimits then refreshes the
		/// limit errors, with the lower box treated as the changed one.
		/// </summary>
		private void OncheckBoxActivateMinWarningArea_CheckedChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			_textBoxCriticalLowerLimit.Enabled = _checkBoxActivateMinWarningArea.Checked;
			_colorPickerMinWarningColor.Enabled = _checkBoxActivateMinWarningArea.Checked;
			_tv.bActivateMinWarning = _checkBoxActivateMinWarningArea.Checked;
			foreach (VariableNode node in _configDialog.SelectedVariables)
				if (node != _varNode)
					node.Signal.bActivateMinWarning = _tv.bActivateMinWarning;
			double limit;
			CheckLimits(true, out limit);
		}

		private void OncheckBoxActivateMaxWarningArea_CheckedChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			_textBoxCriticalUpperLimit.Enabled = _checkBoxActivateMaxWarningArea.Checked;
			_colorPickerMaxWarningColor.Enabled = _checkBoxActivateMaxWarningArea.Checked;
			_tv.bActivateMaxWarning = _checkBoxActivateMaxWarningArea.Checked;
			foreach (VariableNode node in _configDialog.SelectedVariables)
				if (node != _varNode)
					node.Signal.bActivateMaxWarning = _tv.bActivateMaxWarning;
			double limit;
			CheckLimits(false, out limit);
		}

		/// <summary>
		/// The value is stored, as a float, only when both boxes parse and low is not above high;
		/// otherwise the signal keeps its old limit.
		/// </summary>
		private void OnTextBoxCriticalLowerLimit_TextChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			double limit;
			if (CheckLimits(true, out limit))
			{
				_tv.fMinWarningArea = (float) limit;
				foreach (VariableNode node in _configDialog.SelectedVariables)
					if (node != _varNode)
						node.Signal.fMinWarningArea = _tv.fMinWarningArea;
			}
		}

		private void OnTextBoxCriticalUpperLimit_TextChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			double limit;
			if (CheckLimits(false, out limit))
			{
				_errorProvider.SetError(_textBoxCriticalUpperLimit, "");
				_tv.fMaxWarningArea = (float) limit;
				foreach (VariableNode node in _configDialog.SelectedVariables)
					if (node != _varNode)
						node.Signal.fMaxWarningArea = _tv.fMaxWarningArea;
			}
		}

		/// <summary>
		/// Both boxes are parsed on every call, whichever one changed, and whether or not the areas
		/// are active. A parse error is shown on each box that failed. An order error is shown only
		/// on the box that changed: with low "10" and high "5" after editing the upper box, the
		/// upper box gets the error, the lower box is cleared, and the method returns false with
		/// dVal 0. Equal limits pass.
		/// </summary>
		bool CheckLimits(bool bLowerChanged, out double dVal)
		{
			dVal = 0.0;
			bool bErr1, bErr2;
			double dLow = ConfH.ConvertFromIEC(_textBoxCriticalLowerLimit.Text.Trim(), out bErr1);
			double dHigh = ConfH.ConvertFromIEC(_textBoxCriticalUpperLimit.Text.Trim(), out bErr2);
			if (bErr1 || bErr2)
			{
				_errorProvider.SetError(_textBoxCriticalLowerLimit, bErr1 ? Strings.NumericValueExpected : "");
				_errorProvider.SetError(_textBoxCriticalUpperLimit, bErr2 ? Strings.NumericValueExpected : "");
				return false;
			}
			if (dLow > dHigh)
			{
				_errorProvider.SetError(_textBoxCriticalLowerLimit, bLowerChanged ? Strings.LowerLimitGTUpperLimit : "");
				_errorProvider.SetError(_textBoxCriticalUpperLimit, !bLowerChanged ? Strings.LowerLimitGTUpperLimit : "");
				return false;
			}
			dVal = bLowerChanged ? dLow : dHigh;
			_errorProvider.SetError(_textBoxCriticalLowerLimit, "");
			_errorProvider.SetError(_textBoxCriticalUpperLimit, "");
			return true;
		}

		/// <summary>
		/// The last argument tells the assistant whether the configuration belongs to a device. A
		/// null or empty result changes nothing, and any exception is caught so the name stays as
		/// it was.
		/// </summary>
		private void InputAssistantVariable_Click(object sender, System.EventArgs e)
		{
            try
            {
				string stVal = ConfH.InvokeInputAssistant(_configDialog.MetaObject.ProjectHandle, _configDialog.MetaObject.ParentObjectGuid
					, Strings.TraceVariablesCategory, ConfH.PrimitiveTypeClasses
					, _configDialog.Manager != null /*cfg is in device*/, this);
				if (stVal != null && stVal != "")
					FillTraceVarOrParam(stVal, true);
            }
            catch (System.Exception)
            {
            }
		}
		/// <summary>
		/// F2 opens the assistant only when its button is enabled, which is not the case for device
		/// traces.
		/// </summary>
		void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2 && sender == _editorTraceVariable && _InputAssistantVariable.Enabled)
			{
				InputAssistantVariable_Click(this, new EventArgs());
				e.Handled = true;
			}
		}

		/*<summary>Call the Appearance dialog</summary> */
		private void OnButtonAppearanceClick(object sender, System.EventArgs e)
		{
			List<IAxisSettings2> settings = new List<IAxisSettings2>();
			settings.Add((IAxisSettings2)((ICloneable)_tv.Variable.YAxisSettings).Clone());
			List<VariableNode> variables = _configDialog.SelectedVariables;
			foreach (VariableNode node in variables)
				if (node != _varNode)
					settings.Add((IAxisSettings2)((ICloneable)node.Signal.Variable.YAxisSettings).Clone());
			using (VariableAppearanceDialog dlg = new VariableAppearanceDialog(settings))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					_tv.Variable.YAxisSettings = settings[0];
					int i=1;
					foreach (VariableNode node in variables)
						if (node != _varNode)
						{
							node.Signal.Variable.YAxisSettings = settings[i];
							i++;
						}
				}
			}
		}
		/// <summary>
		/// Either choice empties the editor text; any other index is reported only in debug builds.
		/// </summary>
		private void _cbSignal_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_bInInit)
				return;
			
			if (_cbSignal.SelectedIndex == 0)
			{
				_editorTraceVariable.Text = "";
			}
			else if (_cbSignal.SelectedIndex == 1)
			{
				_editorTraceVariable.Text = "";
			}
			else
				Debug.Fail("Internal error");
		}
	}
}
