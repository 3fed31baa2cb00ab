/*
 * Provides the editor panel for a trace record's recording settings: trigger signal, level, edge
 * and post-trigger samples, task, record condition, time resolution, autostart, comment and
 * generation of visualization code. The constructor embeds three single-line IEC editors into
 * placeholder panels and lists the project's tasks. Fill loads a RecordNode while _bInit makes the
 * change handlers return early, then runs every check. From then on each edit revalidates its
 * field and shows the result through the ErrorProvider. SaveData writes the control values back
 * into the record's ITraceRecord3, so Fill must run first. With a trace manager, a combo box
 * switches the trigger between a variable and a parameter; a device trace makes almost everything
 * read-only.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.Trace
{
  #region public class RecordSettings

  /// <summary>
  /// The help topic here is the same string as HelpURL below.
  /// </summary>
  [AssociatedOnlineHelpTopicAttribute("core.TraceEditor.Editor.chm::/trace_configuration_record_settings.htm")]
  public class RecordSettings : UserControl
  {
    public const string HelpURL = "core.TraceEditor.Editor.chm::/trace_configuration_record_settings.htm";
    private Panel _panelTriggerLevel;
    private Panel _panelTriggerVariable;
    private Button _InputAssistantLevel;
    private TextBox _tbPostTrigger;
    private Label _lbPostTrigger;
    private Label _labelTriggerLevel;
    private ComboBox _cbTriggerEdge;
    private Label _labelTriggerEdge;
    private ComboBox _EditTask;
    private Label _TaskLabel;
    private Label _TriggerLabel;
    private Button _InputAssistantTrigger;
    private Button _btAppearance;
    private Label _lbComment;
    private TextBox _tbComment;
    private GroupBox _groupBoxRecordSettings;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// True only while Fill copies record values into the controls; every change handler returns at
    /// once while it is set, so loading never re-checks the enable box or validates half-filled
    /// state.
    /// </summary>
    private bool _bInit;
    private IMetaObject _moTrace;
    private RecordNode _recordNode;
    private TraceRec _traceRecord ;
    private ISingleLineIECTextEditor3 _editorTriggerVariable;
    private ISingleLineIECTextEditor3 _editorTriggerLevel;
    private ISingleLineIECTextEditor3 _editorRecordCondition;
    private ErrorProvider _errorProvider;
    private Panel _panelRecordCondition;
    private Button _InputAssistantRecordCondition;
    private Label _labelRecordCondition;
    private CheckBox _checkBoxAutostart;
    private ComboBox _comboBoxResolution;
    private Label _labelResolution;
    private CheckBox _checkBoxGenerateVisuPOU;
    private ComboBox _cbTriggerSignal;
    private TraceManager _traceManager;
    private bool _bIsDeviceTrace;
    /// <summary>
    /// Trigger text typed in variable mode; _stTriggerParam holds the parameter location for
    /// parameter mode, and SaveData stores only the one matching the trigger signal combo.
    /// </summary>
    private string _stTriggerVar;
    private Button _btAdvanced;
    private ToolTip m_tt;
    private Label m_lbPostTriggerDur;
    private CheckBox _checkBoxEnableTrigger;
    /// <summary>
    /// Parameter location string for the trigger; set from the resolved location when the display
    /// path is found, else the raw typed text.
    /// </summary>
    private string _stTriggerParam;

    /// <summary>
    /// A device trace must come with a trace manager, as the second assertion requires.
    /// </summary>
    public RecordSettings(IMetaObject moTrace, TraceManager traceManager, bool bIsDeviceTrace)
    {
      Debug.Assert(moTrace != null);
      Debug.Assert(!bIsDeviceTrace  ||  traceManager != null);

      _bInit = false;
      _moTrace = moTrace;
      _traceManager = traceManager;
      _bIsDeviceTrace = bIsDeviceTrace;
      InitializeComponent();

      // Categories are passed as a factory, so the trigger's input assistant offers parameter or
      // variable entries according to the combo selection at the moment it opens.
      _editorTriggerVariable = ConfH.CreateIECEditor(_moTrace, _panelTriggerVariable, new EventHandler(TriggerVariable_TextChanged), true, CreateIntelliSenseCategories);
      _editorTriggerVariable.KeyDown += new KeyEventHandler(OnKeyDown);
      m_tt.SetToolTip(_editorTriggerVariable.Control, Strings.TooltipTriggerVariable);
      
      // The flag passed here is the same one that enables the trigger level's input assistant
      // button below: both are on only without a trace manager.
      _editorTriggerLevel = ConfH.CreateIECEditor(_moTrace, _panelTriggerLevel, new EventHandler(TriggerLevel_TextChanged), 
        _traceManager == null, Strings.TraceTriggerLevelCategory, ConfH.PrimitiveTypeClasses);
      _editorTriggerLevel.KeyDown += new KeyEventHandler(OnKeyDown);
      m_tt.SetToolTip(_editorTriggerLevel.Control, Strings.TooltipTriggerLevel);
      _InputAssistantLevel.Enabled = _traceManager == null;

      // With a trace manager, record conditions are limited to BOOL and integral type classes
      // through AllowedConditionTypeClasses.
      _editorRecordCondition = ConfH.CreateIECEditor(_moTrace, _panelRecordCondition, new EventHandler(RecordCondition_TextChanged), 
        true, Strings.TraceConditionCategory, AllowedConditionTypeClasses);
      _editorRecordCondition.KeyDown += new KeyEventHandler(OnKeyDown);
      m_tt.SetToolTip(_editorRecordCondition.Control, Strings.TooltipRecordCondition);
      
      List<string> taskNames = ConfH.GetTaskNames(_moTrace);
      foreach (string st in taskNames)
      {
        _EditTask.Items.Add(st);
      }

      // Runs after the editors exist, because for device traces it sets their ReadOnly flags.
      InitControlState();
    }

    /// <summary>
    /// Builds a fresh array holding one category each time the editor asks, a parameter category in
    /// parameter mode and a variable category otherwise.
    /// </summary>
    private IInputAssistantCategory[] CreateIntelliSenseCategories()
    {
      IInputAssistantCategory paramVars = IoParamForTriggerSelected  ?  ConfH.CreateParamInputCategory()  :  
                                                                        ConfH.CreateVarInputCategory(Strings.TraceVariablesCategory, ConfH.PrimitiveTypeClasses);
      return new IInputAssistantCategory[] { paramVars };
    }

    private bool TraceManagerUsed
    {
      get
      {
        return _traceManager != null;
      }
    }

    /// <summary>
    /// Without a trace manager any primitive type class is allowed; with one, only BOOL followed by
    /// the integral classes.
    /// </summary>
    private IEnumerable<TypeClass> AllowedConditionTypeClasses
    {
      get
      {
        if (! TraceManagerUsed)
        {
          return ConfH.PrimitiveTypeClasses;
        }
        return Fun.Join(Fun.Tuple(TypeClass.TYPE_CLASS_BOOL), ConfH.IntegralTypeClasses);
      }
    }
    
    /// <summary>
    /// Resolution and autostart only apply with a trace manager, and the static trigger label and
    /// the variable/parameter combo occupy the same role, so exactly one of them is visible.
    /// </summary>
    private void InitControlState()
    {
      if (_traceManager == null)
      {
        _comboBoxResolution.Visible = false;
        _labelResolution.Visible = false;
        _checkBoxAutostart.Visible = false;
      }
      _TriggerLabel.Visible = ! TraceManagerUsed;
      _cbTriggerSignal.Visible = TraceManagerUsed;

      // A device trace's settings are shown but not editable; the visualization checkbox is hidden
      // as well as disabled.
      if (_bIsDeviceTrace)
      {
        _checkBoxEnableTrigger.Enabled = false;
        _panelTriggerLevel.Enabled = false;
        _panelTriggerVariable.Enabled = false;
        _InputAssistantLevel.Enabled = false;
        _tbPostTrigger.Enabled = false;
        _cbTriggerEdge.Enabled = false;
        _EditTask.Enabled = false;
        _TaskLabel.Enabled = false;
        _InputAssistantTrigger.Enabled = false;
        _tbComment.Enabled = false;
        _panelRecordCondition.Enabled = false;
        _InputAssistantRecordCondition.Enabled = false;
        _checkBoxAutostart.Enabled = false;
        _comboBoxResolution.Enabled = false;
        _checkBoxGenerateVisuPOU.Enabled = false;
        _checkBoxGenerateVisuPOU.Hide();
        _checkBoxGenerateVisuPOU.Enabled = false;
        _cbTriggerSignal.Enabled = false;

        _editorTriggerVariable.ReadOnly = true;
        _editorTriggerLevel.ReadOnly = true;
        _editorRecordCondition.ReadOnly = true;
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordSettings));
      this._panelTriggerLevel = new System.Windows.Forms.Panel();
      this._panelTriggerVariable = new System.Windows.Forms.Panel();
      this._InputAssistantLevel = new System.Windows.Forms.Button();
      this._tbPostTrigger = new System.Windows.Forms.TextBox();
      this._lbPostTrigger = new System.Windows.Forms.Label();
      this._labelTriggerLevel = new System.Windows.Forms.Label();
      this._cbTriggerEdge = new System.Windows.Forms.ComboBox();
      this._labelTriggerEdge = new System.Windows.Forms.Label();
      this._EditTask = new System.Windows.Forms.ComboBox();
      this._TaskLabel = new System.Windows.Forms.Label();
      this._TriggerLabel = new System.Windows.Forms.Label();
      this._InputAssistantTrigger = new System.Windows.Forms.Button();
      this._btAppearance = new System.Windows.Forms.Button();
      this._lbComment = new System.Windows.Forms.Label();
      this._tbComment = new System.Windows.Forms.TextBox();
      this._groupBoxRecordSettings = new System.Windows.Forms.GroupBox();
      this._checkBoxEnableTrigger = new System.Windows.Forms.CheckBox();
      this.m_lbPostTriggerDur = new System.Windows.Forms.Label();
      this._panelRecordCondition = new System.Windows.Forms.Panel();
      this._btAdvanced = new System.Windows.Forms.Button();
      this._cbTriggerSignal = new System.Windows.Forms.ComboBox();
      this._InputAssistantRecordCondition = new System.Windows.Forms.Button();
      this._checkBoxGenerateVisuPOU = new System.Windows.Forms.CheckBox();
      this._comboBoxResolution = new System.Windows.Forms.ComboBox();
      this._labelResolution = new System.Windows.Forms.Label();
      this._checkBoxAutostart = new System.Windows.Forms.CheckBox();
      this._labelRecordCondition = new System.Windows.Forms.Label();
      this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.m_tt = new System.Windows.Forms.ToolTip(this.components);
      this._groupBoxRecordSettings.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._errorProvider))
                  .BeginInit();
      this.SuspendLayout();
      //
      // _panelTriggerLevel
      //
      this._panelTriggerLevel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this._panelTriggerLevel, "_panelTriggerLevel");
      this._panelTriggerLevel.Name = "_panelTriggerLevel";
      //
      // _panelTriggerVariable
      //
      this._panelTriggerVariable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this._panelTriggerVariable, "_panelTriggerVariable");
      this._panelTriggerVariable.Name = "_panelTriggerVariable";
      //
      // _InputAssistantLevel
      //
      resources.ApplyResources(this._InputAssistantLevel, "_InputAssistantLevel");
      this._InputAssistantLevel.Name = "_InputAssistantLevel";
      this._InputAssistantLevel.Click += new System.EventHandler(this.InputAssistantLevel_Click);
      //
      // _tbPostTrigger
      //
      resources.ApplyResources(this._tbPostTrigger, "_tbPostTrigger");
      this._tbPostTrigger.Name = "_tbPostTrigger";
      this.m_tt.SetToolTip(this._tbPostTrigger, resources.GetString("_tbPostTrigger.ToolTip"));
      this._tbPostTrigger.TextChanged += new System.EventHandler(this.tbTriggerPosition_TextChanged);
      //
      // _lbPostTrigger
      //
      resources.ApplyResources(this._lbPostTrigger, "_lbPostTrigger");
      this._lbPostTrigger.Name = "_lbPostTrigger";
      //
      // _labelTriggerLevel
      //
      resources.ApplyResources(this._labelTriggerLevel, "_labelTriggerLevel");
      this._labelTriggerLevel.Name = "_labelTriggerLevel";
      //
      // _cbTriggerEdge
      //
      this._cbTriggerEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._cbTriggerEdge.Items.AddRange(new object[] {
            resources.GetString("_cbTriggerEdge.Items"),
            resources.GetString("_cbTriggerEdge.Items1"),
            resources.GetString("_cbTriggerEdge.Items2")});
      resources.ApplyResources(this._cbTriggerEdge, "_cbTriggerEdge");
      this._cbTriggerEdge.Name = "_cbTriggerEdge";
      this.m_tt.SetToolTip(this._cbTriggerEdge, resources.GetString("_cbTriggerEdge.ToolTip"));
      this._cbTriggerEdge.SelectedIndexChanged += new System.EventHandler(this.cbTriggerEdge_SelectedIndexChanged);
      //
      // _labelTriggerEdge
      //
      resources.ApplyResources(this._labelTriggerEdge, "_labelTriggerEdge");
      this._labelTriggerEdge.Name = "_labelTriggerEdge";
      //
      // _EditTask
      //
      this._EditTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this._EditTask, "_EditTask");
      this._EditTask.Name = "_EditTask";
      this.m_tt.SetToolTip(this._EditTask, resources.GetString("_EditTask.ToolTip"));
      this._EditTask.SelectedIndexChanged += new System.EventHandler(this.OnEditTask_SelectedIndexChanged);
      //
      // _TaskLabel
      //
      resources.ApplyResources(this._TaskLabel, "_TaskLabel");
      this._TaskLabel.Name = "_TaskLabel";
      //
      // _TriggerLabel
      //
      resources.ApplyResources(this._TriggerLabel, "_TriggerLabel");
      this._TriggerLabel.Name = "_TriggerLabel";
      //
      // _InputAssistantTrigger
      //
      resources.ApplyResources(this._InputAssistantTrigger, "_InputAssistantTrigger");
      this._InputAssistantTrigger.Name = "_InputAssistantTrigger";
      this._InputAssistantTrigger.Click += new System.EventHandler(this.InputAssistantTrigger_Click);
      //
      // _btAppearance
      //
      resources.ApplyResources(this._btAppearance, "_btAppearance");
      this._btAppearance.Name = "_btAppearance";
      this._btAppearance.Click += new System.EventHandler(this.OnButtonAppearance_Click);
      //
      // _lbComment
      //
      resources.ApplyResources(this._lbComment, "_lbComment");
      this._lbComment.Name = "_lbComment";
      //
      // _tbComment
      //
      resources.ApplyResources(this._tbComment, "_tbComment");
      this._tbComment.Name = "_tbComment";
      //
      // _groupBoxRecordSettings
      //
      this._groupBoxRecordSettings.Controls.Add(this._checkBoxEnableTrigger);
      this._groupBoxRecordSettings.Controls.Add(this.m_lbPostTriggerDur);
      this._groupBoxRecordSettings.Controls.Add(this._TriggerLabel);
      this._groupBoxRecordSettings.Controls.Add(this._TaskLabel);
      this._groupBoxRecordSettings.Controls.Add(this._labelTriggerEdge);
      this._groupBoxRecordSettings.Controls.Add(this._panelTriggerVariable);
      this._groupBoxRecordSettings.Controls.Add(this._EditTask);
      this._groupBoxRecordSettings.Controls.Add(this._panelRecordCondition);
      this._groupBoxRecordSettings.Controls.Add(this._cbTriggerEdge);
      this._groupBoxRecordSettings.Controls.Add(this._tbComment);
      this._groupBoxRecordSettings.Controls.Add(this._btAdvanced);
      this._groupBoxRecordSettings.Controls.Add(this._cbTriggerSignal);
      this._groupBoxRecordSettings.Controls.Add(this._lbComment);
      this._groupBoxRecordSettings.Controls.Add(this._InputAssistantRecordCondition);
      this._groupBoxRecordSettings.Controls.Add(this._checkBoxGenerateVisuPOU);
      this._groupBoxRecordSettings.Controls.Add(this._comboBoxResolution);
      this._groupBoxRecordSettings.Controls.Add(this._labelResolution);
      this._groupBoxRecordSettings.Controls.Add(this._checkBoxAutostart);
      this._groupBoxRecordSettings.Controls.Add(this._tbPostTrigger);
      this._groupBoxRecordSettings.Controls.Add(this._lbPostTrigger);
      this._groupBoxRecordSettings.Controls.Add(this._panelTriggerLevel);
      this._groupBoxRecordSettings.Controls.Add(this._btAppearance);
      this._groupBoxRecordSettings.Controls.Add(this._labelTriggerLevel);
      this._groupBoxRecordSettings.Controls.Add(this._InputAssistantLevel);
      this._groupBoxRecordSettings.Controls.Add(this._labelRecordCondition);
      this._groupBoxRecordSettings.Controls.Add(this._InputAssistantTrigger);
      resources.ApplyResources(this._groupBoxRecordSettings, "_groupBoxRecordSettings");
      this._groupBoxRecordSettings.Name = "_groupBoxRecordSettings";
      this._groupBoxRecordSettings.TabStop = false;
      //
      // _checkBoxEnableTrigger
      //
      resources.ApplyResources(this._checkBoxEnableTrigger, "_checkBoxEnableTrigger");
      this._checkBoxEnableTrigger.Name = "_checkBoxEnableTrigger";
      this._checkBoxEnableTrigger.UseVisualStyleBackColor = true;
      this._checkBoxEnableTrigger.CheckedChanged += new System.EventHandler(this._checkBoxEnableTrigger_CheckedChanged);
      //
      // m_lbPostTriggerDur
      //
      resources.ApplyResources(this.m_lbPostTriggerDur, "m_lbPostTriggerDur");
      this.m_lbPostTriggerDur.Name = "m_lbPostTriggerDur";
      //
      // _panelRecordCondition
      //
      this._panelRecordCondition.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      resources.ApplyResources(this._panelRecordCondition, "_panelRecordCondition");
      this._panelRecordCondition.Name = "_panelRecordCondition";
      //
      // _btAdvanced
      //
      resources.ApplyResources(this._btAdvanced, "_btAdvanced");
      this._btAdvanced.Name = "_btAdvanced";
      this._btAdvanced.Click += new System.EventHandler(this._btAdvanced_Click);
      //
      // _cbTriggerSignal
      //
      this._cbTriggerSignal.BackColor = System.Drawing.SystemColors.Control;
      this._cbTriggerSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this._cbTriggerSignal, "_cbTriggerSignal");
      this._cbTriggerSignal.FormattingEnabled = true;
      this._cbTriggerSignal.Items.AddRange(new object[] {
            resources.GetString("_cbTriggerSignal.Items"),
            resources.GetString("_cbTriggerSignal.Items1")});
      this._cbTriggerSignal.Name = "_cbTriggerSignal";
      this._cbTriggerSignal.SelectedIndexChanged += new System.EventHandler(this._cbTriggerSignal_SelectedIndexChanged);
      //
      // _InputAssistantRecordCondition
      //
      resources.ApplyResources(this._InputAssistantRecordCondition, "_InputAssistantRecordCondition");
      this._InputAssistantRecordCondition.Name = "_InputAssistantRecordCondition";
      this._InputAssistantRecordCondition.Click += new System.EventHandler(this.InputAssistantRecordCondition_Click);
      //
      // _checkBoxGenerateVisuPOU
      //
      resources.ApplyResources(this._checkBoxGenerateVisuPOU, "_checkBoxGenerateVisuPOU");
      this._checkBoxGenerateVisuPOU.Name = "_checkBoxGenerateVisuPOU";
      this.m_tt.SetToolTip(this._checkBoxGenerateVisuPOU, resources.GetString("_checkBoxGenerateVisuPOU.ToolTip"));
      this._checkBoxGenerateVisuPOU.UseVisualStyleBackColor = true;
      this._checkBoxGenerateVisuPOU.CheckedChanged += new System.EventHandler(this._checkBoxGenerateVisuPOU_CheckedChanged);
      //
      // _comboBoxResolution
      //
      this._comboBoxResolution.DisplayMember = "1";
      this._comboBoxResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this._comboBoxResolution.Items.AddRange(new object[] {
            resources.GetString("_comboBoxResolution.Items"),
            resources.GetString("_comboBoxResolution.Items1")});
      resources.ApplyResources(this._comboBoxResolution, "_comboBoxResolution");
      this._comboBoxResolution.Name = "_comboBoxResolution";
      this.m_tt.SetToolTip(this._comboBoxResolution, resources.GetString("_comboBoxResolution.ToolTip"));
      this._comboBoxResolution.ValueMember = "1";
      //
      // _labelResolution
      //
      resources.ApplyResources(this._labelResolution, "_labelResolution");
      this._labelResolution.Name = "_labelResolution";
      //
      // _checkBoxAutostart
      //
      resources.ApplyResources(this._checkBoxAutostart, "_checkBoxAutostart");
      this._checkBoxAutostart.Name = "_checkBoxAutostart";
      this.m_tt.SetToolTip(this._checkBoxAutostart, resources.GetString("_checkBoxAutostart.ToolTip"));
      this._checkBoxAutostart.UseVisualStyleBackColor = true;
      //
      // _labelRecordCondition
      //
      resources.ApplyResources(this._labelRecordCondition, "_labelRecordCondition");
      this._labelRecordCondition.Name = "_labelRecordCondition";
      //
      // _errorProvider
      //
      this._errorProvider.ContainerControl = this;
      //
      // RecordSettings
      //
      this.Controls.Add(this._groupBoxRecordSettings);
      this.MinimumSize = new System.Drawing.Size(495, 370);
      this.Name = "RecordSettings";
      resources.ApplyResources(this, "$this");
      this._groupBoxRecordSettings.ResumeLayout(false);
      this._groupBoxRecordSettings.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._errorProvider))
                  .EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Lifts ReadOnly for the assignment only, so that read-only editors of a device trace can
    /// still show the record's values; the previous ReadOnly state is restored afterwards.
    /// </summary>
    private void SetText(ISingleLineIECTextEditor3 te, string st)
    {
      bool readOnly = te.ReadOnly;
      te.ReadOnly = false;
      te.Text = st;
      te.ReadOnly = readOnly;
    }
    
    /// <summary>
    /// The control is refilled for each record, so errors left from the previous record are cleared
    /// first.
    /// </summary>
    public void Fill(RecordNode recordNode)
    {
      _bInit = true;
      _errorProvider.SetError(_panelTriggerVariable, "");
      _errorProvider.SetError(_panelTriggerLevel, "");
      _errorProvider.SetError(_tbPostTrigger, "");
      _errorProvider.SetError(_EditTask, "");
      _errorProvider.SetError(_panelRecordCondition, "");

      _recordNode = recordNode;
      _traceRecord = recordNode.Record;
      FillTriggerVarOrParam(_traceRecord.TriggerVariable);
      SetText(_editorRecordCondition, _traceRecord.Condition);
      RecordCondition_TextChanged(this, null);

      // Only the Enable bit of the trigger flags drives the checkbox; SaveData sets or clears just
      // that bit and leaves the others.
      bool bEnable = (_traceRecord.TriggerFlags & TriggerFlags.Enable) != 0;
      _checkBoxEnableTrigger.Checked = bEnable;
      // Edge values start at 1 while combo indexes start at 0: edge 2 selects index 1. A value of
      // 0 or above the item count falls back to index 0. SaveData reverses this with index + 1.
      int n = (int) _traceRecord.TriggerEdge;
      if (1 <= n  && n <= _cbTriggerEdge.Items.Count)
      {
        _cbTriggerEdge.SelectedIndex = n - 1;
      }
      else
      {
        _cbTriggerEdge.SelectedIndex = 0;
      }

      SetText(_editorTriggerLevel, _traceRecord.TriggerLevel);
      // Clearing first drops the previous record's selection, so a task name not in the list
      // leaves SelectedIndex at -1 and the error branch below runs.
      _EditTask.Text = null;
      _EditTask.Text = _traceRecord.TaskName;

      // Index 1 stands for microsecond resolution and index 0 for the other setting; SaveData maps
      // it back the same way.
      if (_traceRecord.MicroSeconds)
      {
        _comboBoxResolution.SelectedIndex = 1;
      }
      else
      {
        _comboBoxResolution.SelectedIndex = 0;
      }
      
      if (_EditTask.SelectedIndex >= 0)
      {
        _errorProvider.SetError(_EditTask, "");
      }
      else if (! _bIsDeviceTrace)
      {
        string stError;
        if (_EditTask.Items.Count == 0)
        {
          stError = Strings.NoTaskDefined;
        }
        else if (_traceRecord.TaskName == "")
        {
          stError = Strings.TaskNotDefined;
        }
        else
        {
          stError = string.Format(Strings.TaskNotFound_1, _traceRecord.TaskName);
        }
        _errorProvider.SetError(_EditTask, stError);
      }
      _errorProvider.SetIconAlignment(_EditTask, ErrorIconAlignment.MiddleLeft);

      ITraceRecord3 traceRecord = _traceRecord.Record;
      _tbPostTrigger.Text = traceRecord.uiPostTriggerSamples.ToString();
      _tbComment.Text = traceRecord.stComment;
      _checkBoxGenerateVisuPOU.Checked = traceRecord.bGenerateVisuCode;
      _checkBoxAutostart.Checked = traceRecord.bAutostart;

      // _bInit is cleared before the checks so validation sees every loaded value.
      // MeasurementCycleChanged may then recompute the record's buffer entries from the selected
      // task's cycle time.
      _bInit = false;
      CheckTrigger();
      CheckCondition();
      CheckGenPOUForVisu();
      MeasurementCycleChanged();
    }

    /// <summary>
    /// Sets the trigger editor and the matching backing string from one trigger string. In
    /// parameter mode the editor shows the parameter's visible name while _stTriggerParam keeps the
    /// location string.
    /// </summary>
    private void FillTriggerVarOrParam(string stTrigger)
    {
      if (TraceManagerUsed)
      {
        if (PH.IsParamLoc(stTrigger))
        {
          // "it is a parameter"
          _cbTriggerSignal.SelectedIndexChanged -= _cbTriggerSignal_SelectedIndexChanged;
          _cbTriggerSignal.SelectedIndex = 1;
          _cbTriggerSignal.SelectedIndexChanged += _cbTriggerSignal_SelectedIndexChanged;
          _stTriggerParam = stTrigger;
          _stTriggerVar = "";
          SetText(_editorTriggerVariable, PH.VisibleName(stTrigger, false, false));
        }
        else
        {
          _cbTriggerSignal.SelectedIndexChanged -= _cbTriggerSignal_SelectedIndexChanged;
          _cbTriggerSignal.SelectedIndex = 0;
          _cbTriggerSignal.SelectedIndexChanged += _cbTriggerSignal_SelectedIndexChanged;
          _stTriggerParam = "";
          _stTriggerVar = stTrigger;
          SetText(_editorTriggerVariable, stTrigger);
        }
      }
      else
      {
        _stTriggerVar = stTrigger;
        SetText(_editorTriggerVariable, stTrigger);
      }
      CheckTrigger();
    }

    /// <summary>
    /// Copies the control values into the live ITraceRecord3 of the loaded record; nothing is
    /// validated here.
    /// </summary>
    public void SaveData()
    {
      ITraceRecord3 traceRecord = _traceRecord.Record;
      if (_checkBoxEnableTrigger.Checked)
      {
        traceRecord.tfTriggerFlags |= TriggerFlags.Enable;
      }
      else
      {
        traceRecord.tfTriggerFlags &= ~TriggerFlags.Enable;
      }
      // Only the string for the current trigger mode is stored; the other backing string is
      // ignored.
      if (IoParamForTriggerSelected)
      {
        traceRecord.stTriggerVariable = _stTriggerParam;
      }
      else
      {
        traceRecord.stTriggerVariable = _stTriggerVar;
      }
      traceRecord.stCondition = _editorRecordCondition.Text.Trim();
      traceRecord.teTriggerEdge = (TriggerEdge) (byte) (_cbTriggerEdge.SelectedIndex + 1);
      traceRecord.stTriggerLevel = _editorTriggerLevel.Text.Trim();
      if (_comboBoxResolution.SelectedIndex == 0)
      {
        traceRecord.bMicroSeconds = false;
      }
      else
      {
        traceRecord.bMicroSeconds = true;
      }

      traceRecord.bAutostart = _checkBoxAutostart.Checked;
      // With no task selected the record keeps its previous task name.
      if (_EditTask.SelectedIndex >= 0)
      {
        traceRecord.stTaskName = _EditTask.Text;
      }

      traceRecord.uiPostTriggerSamples = ConfH.ParseToUInt(_tbPostTrigger.Text);
      traceRecord.stComment = _tbComment.Text;
      // The library load or language model removal happens only when the visualization flag
      // actually changes.
      if (traceRecord.bGenerateVisuCode != _checkBoxGenerateVisuPOU.Checked)
      {
        if (_checkBoxGenerateVisuPOU.Checked)
        {
          LoadNeededLibraries();
        }
        else
        {
          RemoveLanguageModel();
        }
        traceRecord.bGenerateVisuCode = _checkBoxGenerateVisuPOU.Checked;
      }
      ICompilerVersionManager compilerVersionManager = (ICompilerVersionManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
      if (! IsTracePOUNeeded  &&  (Version) compilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 2, 0))
      {
        traceRecord.bGenerateVisuCode = false;
        _checkBoxGenerateVisuPOU.Checked = false;
        RemoveLanguageModel();
      }
    }

    /// <summary>
    /// Removes the language model stored for this trace object, identified by its project handle
    /// and object guid.
    /// </summary>
    private void RemoveLanguageModel()
    {
      ILanguageModelManager langModelMgr = SystemInstances.LanguageModelMgr;
      IMetaObject moTrace = _moTrace;
      langModelMgr.RemoveLanguageModelOfObject(moTrace.ProjectHandle, moTrace.ObjectGuid);
    }

    /// <summary>
    /// Acts only when a primary project exists and the registered library loader implements
    /// ILibraryLoader6; the placeholder library is added under the trace's parent object.
    /// </summary>
    private void LoadNeededLibraries()
    {
      if (SystemInstances.Engine.Projects.PrimaryProject != null
          && ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) is ILibraryLoader6 loader)
      {
        loader.LoadPlaceholderLibrary("TraceManager", "TraceManager, * (System)",
                                        SystemInstances.Engine.Projects.PrimaryProject.Handle, _moTrace.ParentObjectGuid,
                                        Guid.Empty, true);
      }
    }

    /// <summary>
    /// In parameter mode the typed display path is resolved to a parameter location. If no location
    /// matches, the raw text is kept so that CheckTriggerVar reports an unknown parameter.
    /// </summary>
    private void TriggerVariable_TextChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }

      string stValue = _editorTriggerVariable.Text.Trim();
      if (IoParamForTriggerSelected)
      {
        int projectHandle = _moTrace.ProjectHandle;
        Guid parent = _moTrace.ParentObjectGuid;
        ParamLoc pl = PH.FindParamLocByDisplayPath(projectHandle, parent, stValue);
        if (pl != null)
        {
          _stTriggerParam = pl.ToString();
        }
        else
        {
          _stTriggerParam = stValue;
        }
      }
      else
      {
        _stTriggerVar = stValue;
      }
      // Any edit of the trigger turns the trigger on; the checkbox handler then runs CheckTrigger
      // as well.
      _checkBoxEnableTrigger.Checked = true;
      CheckTrigger();
      // The trigger mode affects whether parameters are in use, which decides the visualization
      // checkbox state.
      CheckGenPOUForVisu();
    }

    /// <summary>
    /// Like the other trigger fields, editing the level switches the trigger on.
    /// </summary>
    private void TriggerLevel_TextChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }

      _checkBoxEnableTrigger.Checked = true;
      CheckTrigger();
    }

    private void cbTriggerEdge_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }

      _checkBoxEnableTrigger.Checked = true;
      CheckTrigger();
    }

    /// <summary>
    /// Besides validating, the post-trigger sample count refreshes the displayed buffer duration.
    /// </summary>
    private void tbTriggerPosition_TextChanged(object sender, EventArgs e)
    {
      if (_bInit)
        return;

      _checkBoxEnableTrigger.Checked = true;
      CheckTrigger();
      UpdateBufferDuration();
    }

    private void RecordCondition_TextChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }

      CheckCondition();
    }

    /// <summary>
    /// Validates the condition editor's text and shows or clears the error at its panel; returns
    /// whether it is valid.
    /// </summary>
    private bool CheckCondition()
    {
      string stError = "";
      _errorProvider.SetIconAlignment(_panelRecordCondition, ErrorIconAlignment.MiddleLeft);

      if (! CheckCondition(_editorRecordCondition.Text.Trim(), out stError))
      {
        _errorProvider.SetError(_panelRecordCondition, stError);
        return false;
      }
      else
      {
        _errorProvider.SetError(_panelRecordCondition, "");
        return true;
      }
    }

    /// <summary>
    /// Empty conditions and device traces always pass. The type check uses either the trace
    /// variable lookup or a pre-compiled expression type, and the result must be of a boolean class
    /// with no pointer dereference.
    /// </summary>
    private bool CheckCondition(string stCondition, out string stError)
    {
      stError = "";
      if (_bIsDeviceTrace  ||  stCondition.Trim() == "")
      {
        return true;
      }

      IType exprType;
      // A device without extended record conditions accepts only a plain trace variable; any error
      // text from the lookup is replaced by the generic unknown condition message.
      if (TraceManagerUsed  &&  ! _traceManager.DoesDeviceSupportExtendedRecordConditions())
      {
        if (! ConfH.IsTraceVariable(_moTrace, stCondition, true, out exprType, out stError))
        {
          stError = Strings.UnknownCondition;
          return false;
        }
      }
      else
      {
        exprType = GetExprTypePre(stCondition);
      }
      if (exprType == null)
      {
        stError = Strings.UnknownCondition;
        return false;
      }
      if (ContainsPointerDeref(stCondition))
      {
        stError = Strings.RecordConditionContainsPointerDeRef;
        return false;
      }
      if (! Helper.IsBool(exprType.Class))
      {
        stError = string.Format(Strings.RecordConditionInvalidType_1, exprType.ToString());
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Parameters count as in use when the trigger is a parameter or any signal's variable name
    /// starts with "param::". The checkbox can then still be unchecked but not newly checked:
    /// enabled = not device trace and (no parameters or already checked). An error shows only when
    /// it is visible, parameters are in use and it is checked.
    /// </summary>
    private bool CheckGenPOUForVisu()
    {
      bool signalParamExists = IoParamForTriggerSelected  ||  Fun.Exists(TraceSignals, tv => 
      {
        string stVarName = tv.VariableName.Trim();
        return stVarName.StartsWith("param::");
      });
      _checkBoxGenerateVisuPOU.Enabled = ! _bIsDeviceTrace  &&  (! signalParamExists  ||  _checkBoxGenerateVisuPOU.Checked);
      bool bVisible = IsTracePOUNeeded;
      _checkBoxGenerateVisuPOU.Visible = bVisible;
      _errorProvider.SetIconAlignment(_checkBoxGenerateVisuPOU, ErrorIconAlignment.MiddleLeft);

      if (bVisible  &&  signalParamExists  &&  _checkBoxGenerateVisuPOU.Checked)
      {
        _errorProvider.SetError(_checkBoxGenerateVisuPOU, Strings.VisuTraceDoesNotSupportParameters);
        return false;
      }
      _errorProvider.SetError(_checkBoxGenerateVisuPOU, "");
      return true;
    }

    /// <summary>
    /// Collects the Signal of each child of the loaded record node, in child order.
    /// </summary>
    private IList<TraceSignal> TraceSignals
    {
      get
      {
        List<TraceSignal> res = new List<TraceSignal>();
        for (int i = 0; i < _recordNode.ChildCount; i++)
        {
          VariableNode vn = _recordNode.GetChild(i) as VariableNode;
          res.Add(vn.Signal);
        }
        return res;
      }
    }
    /// <summary>
    /// Type of the current trigger, from the parameter definition in parameter mode or from the
    /// variable expression; null when it cannot be resolved.
    /// </summary>
    private IType GetTriggerType()
    {
      if (IoParamForTriggerSelected)
      {
        return GetParamType(_stTriggerParam);
      }
      return GetExprTypePre(_stTriggerVar);
    }

    /// <summary>
    /// Parameter mode exists only with a trace manager, and index 1 of the trigger signal combo
    /// selects it.
    /// </summary>
    private bool IoParamForTriggerSelected
    {
      get
      {
        return TraceManagerUsed  &&  _cbTriggerSignal.SelectedIndex == 1;
      }
    }

    /// <summary>
    /// Returns null when the expression yields no info, which callers treat as unknown or invalid.
    /// </summary>
    private IType GetExprTypePre(string stExpr)
    {
      IIECExprInfo expInfo = Helper.GetExprInfoPre(_moTrace, stExpr);
      if (expInfo == null)
      {
        return null;
      }
      return expInfo.Type;
    }

    private bool ContainsPointerDeref(string stExp)
    {
      return Helper.ContainsPointerDeref(_moTrace, stExp);
    }

    /// <summary>
    /// Edits a copy of the record, so the appearance is copied back only when the dialog ends with
    /// OK.
    /// </summary>
    private void OnButtonAppearance_Click(object sender, EventArgs e)
    {
      TraceRec edited = new TraceRec(_traceRecord);
      using (EditAppearanceDialog dlg = new EditAppearanceDialog(edited))
      {
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          _traceRecord.Appearance = edited.Appearance;
        }
      }
    }

    /// <summary>
    /// Picking a task from the list clears the task error set by Fill, and the new task's cycle
    /// time drives buffer sizes and duration.
    /// </summary>
    private void OnEditTask_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }
      _errorProvider.SetError(_EditTask, "");
      MeasurementCycleChanged();
    }

    /// <summary>
    /// The chosen entry goes through FillTriggerVarOrParam, which sets the combo to parameter or
    /// variable according to the result. Exceptions from the assistant are caught and leave the
    /// fields unchanged.
    /// </summary>
    private void InputAssistantTrigger_Click(object sender, EventArgs e)
    {
      try
      {
        var st = ConfH.InvokeInputAssistant(_moTrace.ProjectHandle, _moTrace.ParentObjectGuid, Strings.TraceTriggersCategory, ConfH.PrimitiveTypeClasses,
                                             TraceManagerUsed, this);
        if (! string.IsNullOrEmpty(st))
        {
          FillTriggerVarOrParam(st);
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// The condition editor is set directly and then validated by calling the change handler.
    /// </summary>
    private void InputAssistantRecordCondition_Click(object sender, EventArgs e)
    {
      try
      {
        var st = ConfH.InvokeInputAssistant(_moTrace.ProjectHandle, _moTrace.ParentObjectGuid, Strings.TraceConditionCategory, 
                                              AllowedConditionTypeClasses, false, this);
        if (! string.IsNullOrEmpty(st))
        {
          SetText(_editorRecordCondition, st);
          RecordCondition_TextChanged(this, null);
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// The level assistant offers primitive type classes; its result is validated through the level
    /// change handler, which also enables the trigger.
    /// </summary>
    private void InputAssistantLevel_Click(object sender, EventArgs e)
    {
      try
      {
        var st = ConfH.InvokeInputAssistant(_moTrace.ProjectHandle, _moTrace.ParentObjectGuid, Strings.TraceTriggerLevelCategory, ConfH.PrimitiveTypeClasses, false, this);
        if (! string.IsNullOrEmpty(st))
        {
          SetText(_editorTriggerLevel, st);
          TriggerLevel_TextChanged(this, null);
        }
      }
      catch (System.Exception)
      {
      }
    }

    /// <summary>
    /// F2 opens the assistant of the editor that raised the key, but only if that editor's
    /// assistant button is enabled. The key is marked handled in every case.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.F2)
      {
        if (sender == _editorTriggerVariable  &&  _InputAssistantTrigger.Enabled)
        {
          InputAssistantTrigger_Click(this, EventArgs.Empty);
        }
        else if (sender == _editorTriggerLevel  &&  _InputAssistantLevel.Enabled)
        {
          InputAssistantLevel_Click(this, EventArgs.Empty);
        }
        else if (sender == _editorRecordCondition  &&  _InputAssistantRecordCondition.Enabled)
        {
          InputAssistantRecordCondition_Click(this, EventArgs.Empty);
        }
        e.Handled = true;
      }
    }

    /// <summary>
    /// Code 1 marks the record condition as unknown and any other code clears that mark; code 5
    /// also opens the advanced settings dialog.
    /// </summary>
    public void SelectError(int nControl)
    {
      if (nControl == 1)
      {
        _errorProvider.SetError(_panelRecordCondition, Strings.UnknownCondition);
      }
      else
      {
        _errorProvider.SetError(_panelRecordCondition, "");
      }
      if (nControl == 5)
      {
        OpenAdvancedSettings();
      }
    }
    
    /// <summary>
    /// With the trigger disabled, its three error marks are cleared and the check passes. The
    /// variable and position are always both checked, so both errors can show at once. The level is
    /// checked only when the variable is valid, because the level's rules depend on the trigger
    /// type.
    /// </summary>
    private bool CheckTrigger()
    {
      if (_bIsDeviceTrace)
      {
        return true;
      }
      if (! _checkBoxEnableTrigger.Checked)
      {
        _errorProvider.SetError(_panelTriggerVariable, "");
        _errorProvider.SetError(_panelTriggerLevel, "");
        _errorProvider.SetError(_tbPostTrigger, "");
        return true;
      }
      bool triggerVarOk = CheckTriggerVar();
      bool triggerPositionOk = CheckTriggerPosition();
      bool triggerLevelOk = triggerVarOk  &&  CheckTriggerLevel();
      return triggerVarOk  &&  triggerLevelOk  &&  triggerPositionOk;
    }
    
    /// <summary>
    /// In variable mode the lookup supplies its own error text, and a valid variable is still
    /// rejected if it dereferences a pointer.
    /// </summary>
    private bool CheckTriggerVar()
    {
      string stError = "";
      IType type;
      if (IoParamForTriggerSelected)
      {
        if (! PH.ParameterExists(_stTriggerParam))
        {
          stError = Strings.UnknownTriggerParameter;
        }
      }
      else if (ConfH.IsTraceVariable(_moTrace, _stTriggerVar, TraceManagerUsed, out type, out stError))
      {
        if (ContainsPointerDeref(_stTriggerVar))
        {
          stError = Strings.TriggerIsPointerDeRef;
        }
      }
      if (stError != "")
      {
        _errorProvider.SetIconAlignment(_panelTriggerVariable, ErrorIconAlignment.MiddleLeft);
        _errorProvider.SetError(_panelTriggerVariable, stError);
        return false;
      }

      _errorProvider.SetError(_panelTriggerVariable, "");
      return true;
    }
    
    /// <summary>
    /// The post-trigger field must parse as an unsigned integer; for example, "-5" or "abc" shows
    /// the syntax error.
    /// </summary>
    private bool CheckTriggerPosition()
    {
      uint uiValue = 0;
      bool bOk = ConfH.ParseUInt(_tbPostTrigger.Text.Trim(), out uiValue);
      if (! bOk)
      {
        _errorProvider.SetIconAlignment(_tbPostTrigger, ErrorIconAlignment.MiddleLeft);
        _errorProvider.SetError(_tbPostTrigger, Strings.InvalidPostTriggerSyntax);
        return false;
      }

      _errorProvider.SetError(_tbPostTrigger, "");
      return true;
    }
    
    /// <summary>
    /// A boolean trigger must have no level and any other type must have one: an INT trigger with
    /// an empty level fails, and so does a BOOL trigger with level "5". When the trigger type is
    /// unknown these two rules are skipped.
    /// </summary>
    private bool CheckTriggerLevel()
    {
      string stLevel = _editorTriggerLevel.Text.Trim();
      string stError = "";
      IType tType = GetTriggerType();
      if (tType != null)
      {
        bool bTypeIsAnalog = ! Helper.IsBool(tType.Class);
        if (bTypeIsAnalog  &&  stLevel == "")
        {
          stError = Strings.ExpectedTriggerLevelForAnalogTrigger;
        }
        else if (! bTypeIsAnalog  &&  stLevel != "")
        {
          stError = Strings.NoTriggerLevelAllowedForBooleanTrigger;
        }
      }

      if (stError == ""  &&  stLevel != "")
      {
        // With a trace manager the level is judged by the manager against the trigger's type
        // class, and an unknown trigger type makes any level invalid.
        if (TraceManagerUsed)
        {
          if (tType == null  || !  _traceManager.IsTriggerLevelValid(stLevel, tType.Class))
          {
            stError = Strings.InvalidTriggerLevel;
          }
        }
        else
        {
          // Without a trace manager the level must compile as an expression, and when both types
          // are compiled types it must be assignable to the trigger's type.
          IType expType = GetExprTypePre(stLevel);
          if (expType == null)
          {
            stError = Strings.InvalidTriggerLevel;
          }
          else
          {
            ICompiledType2 exprType = expType as ICompiledType2;
            ICompiledType2 argType = tType as ICompiledType2;
            if (argType != null  && exprType != null  && ! Helper.IsAssignableTo(exprType, argType))
            {
              stError = Strings.InvalidTriggerLevelType;
            }
          }
        }
      }
      if (stError != "")
      {
        _errorProvider.SetIconAlignment(_panelTriggerLevel, ErrorIconAlignment.MiddleLeft);
        _errorProvider.SetError(_panelTriggerLevel, stError);
        return false;
      }

      _errorProvider.SetError(_panelTriggerLevel, "");
      return true;
    }

    /// <summary>
    /// Switching between variable and parameter empties the trigger editor, since text from one
    /// mode means nothing in the other.
    /// </summary>
    private void _cbTriggerSignal_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }
      SetText(_editorTriggerVariable, "");
    }
    
    /// <summary>
    /// Created once when the class is first used and shared by every instance.
    /// </summary>
    static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
    static IParser2 s_parser = SystemInstances.LanguageModelMgr.CreateParser(s_scanner) as IParser2;


    /// <summary>
    /// Resolves a parameter location string to a type: the element's base type if it has one, else
    /// its type string. Returns null when the location doesn't parse or the parameter isn't found.
    /// </summary>
    private static IType GetParamType(string stParam)
    {
      ParamLoc loc = ParamLoc.Parse(stParam);
      if (loc != null)
      {
        ParamInst param = PH.FindParameter(loc);
        if (param != null)
        {
          string stKey = param.Element.HasBaseType  ?  param.Element.BaseType  :  param.Element.GetTypeString();
          return Helper.ParseType(stKey);
        }
      }
      return null;
    }

    private void _btAdvanced_Click(object sender, EventArgs e)
    {
      OpenAdvancedSettings();
    }

    /// <summary>
    /// The task cycle is passed for display. On OK the refresh duration and per-variable buffer are
    /// always stored. The override flag, cycle divider and RTS buffer entries are stored only for
    /// non-device traces, after which the buffer sizes are recomputed.
    /// </summary>
    private void OpenAdvancedSettings()
    {
      using (AdvancedSettingsDialog dlg = new AdvancedSettingsDialog(GetTaskCycleMicros(), _traceRecord.Record, _traceRecord.Settings, TraceManagerUsed, _moTrace, _bIsDeviceTrace))
      {
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
          Debug.Assert(! dlg.InError);
          ITraceRecord3 theRec = _traceRecord.Record;
          ITraceSettings2 theSettings = _traceRecord.Settings;
          theSettings.nRefreshDuration = (int)dlg.RefreshRateMillis;
          theSettings.uiBufferPerVariable = dlg.TraceBufferSize;
          if (! _bIsDeviceTrace)
          {
            theSettings.bOverrideRTSBufferSize = dlg.OverrideRTSBufferSize;
            theRec.uiEveryNCycles = dlg.EveryNCycles;
            theRec.uiBufferEntries = dlg.RTSBufferSize;
            MeasurementCycleChanged();
          }
        }
      }
    }

    /// <summary>
    /// Null when the task's cycle time is unavailable; callers then skip buffer recalculation and
    /// hide the duration label.
    /// </summary>
    private ulong? GetTaskCycleMicros()
    {
      return ConfH.TaskCycleTimeMicros(_moTrace, _EditTask.Text);
    }

    /// <summary>
    /// Re-initializes the buffer size values according to the measurement cycle.
    /// </summary>
    private void MeasurementCycleChanged()
    {
      // Recomputes only when the RTS buffer size isn't overridden, the cycle is known and the
      // trace isn't a device trace. The refresh duration is converted from milliseconds to
      // microseconds by multiplying by 1000.
      ITraceRecord3 traceRecord = _traceRecord.Record;
      ITraceSettings2 traceSettings = _traceRecord.Settings;
      ulong? taskCycle = GetTaskCycleMicros();
      if (!traceSettings.bOverrideRTSBufferSize && taskCycle != null && !_bIsDeviceTrace)
      {
        IMetaObject moTrace = _moTrace;
        uint uiBufferEntries = ConfH.RecRTSBufferSize(taskCycle.Value,
          traceRecord.uiEveryNCycles,
          (ulong)traceSettings.nRefreshDuration * 1000,
          Helper.GetMaxVarSize(moTrace, traceRecord),
          TraceManagerUsed);
        traceRecord.uiBufferEntries = uiBufferEntries;
        // The per-variable buffer is raised to at least twice the RTS entries but never lowered:
        // 500 entries raise 800 to 1000 and leave 2000 unchanged.
        traceSettings.uiBufferPerVariable = Math.Max(traceSettings.uiBufferPerVariable, 2 * uiBufferEntries);
      }
      UpdateBufferDuration();
    }

    /// <summary>
    /// The duration is computed in microseconds and divided by 1000.0 for display in milliseconds.
    /// The label is hidden when the cycle is unknown or the post-trigger text doesn't parse.
    /// </summary>
    private void UpdateBufferDuration()
    {
      ulong? taskCycle = GetTaskCycleMicros();
      uint uiPostTriggerSamples;
      if (taskCycle != null && ConfH.ParseUInt(_tbPostTrigger.Text.Trim(), out uiPostTriggerSamples))
      {
        double bufferDurationMillis = ConfH.BufferDurationMicros(uiPostTriggerSamples,
          _traceRecord.Record.uiEveryNCycles,
          taskCycle.Value) / 1000.0;
        m_lbPostTriggerDur.Visible = true;
        m_lbPostTriggerDur.Text = AdvancedSettingsDialog.MillisToStr(bufferDurationMillis);
      }
      else
      {
        m_lbPostTriggerDur.Visible = false;
      }
    }

    private void _checkBoxGenerateVisuPOU_CheckedChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }
      CheckGenPOUForVisu();
    }

    private void _checkBoxEnableTrigger_CheckedChanged(object sender, EventArgs e)
    {
      if (_bInit)
      {
        return;
      }
      CheckTrigger();
    }

    /// <summary>
    /// True when there is no visualization profile manager or the active profile isn't an
    /// IVisualizationProfile2. Otherwise true only if the repository holds an element whose type
    /// name, name and installation library prefix all match, case-insensitively; a null element
    /// list gives false. The loop stops at the first match.
    /// </summary>
    private bool IsTracePOUNeeded
    {
      get
      {
        bool needed = true;
        IVisualizationProfileManager visManager = (IVisualizationProfileManager) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationProfileManager).FullName);
        if (visManager?.ActiveProfile is IVisualizationProfile2 vProfile)
        {
          IRepositoryProfile repo = vProfile.RepositoryProfile;
          IRepositoryContent2 repos = repo.Content;
          IVisualElementIdentification[] elems = repos.Elements;
          bool bFound = false;
          int i = 0;
          if (elems != null)
          {
            for (; !bFound && i < elems.Length; i++)
            {
              var elem = elems[i];
              bFound = ("VisuFbElemTrace".Equals(elem.TypeName, StringComparison.OrdinalIgnoreCase)) &&
                       ("Trace".Equals(elem.Name, StringComparison.OrdinalIgnoreCase)) &&
                       (elem.InstallationLibrary.StartsWith("VisuElemTrace,", StringComparison.OrdinalIgnoreCase));
            }
          }
          needed = bFound;
        }
        return needed;
      }
    }

  }

  #endregion

}
