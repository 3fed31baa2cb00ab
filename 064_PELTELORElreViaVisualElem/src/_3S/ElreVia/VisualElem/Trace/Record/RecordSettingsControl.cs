/*
 * Shows the record settings of a trace (task, trigger, record condition, resolution, autostart and
 * comment) and acts as the view half of a view/controller pair. The controller pushes values in
 * through the IRecordSettingsControlModelListener methods (SetEnabled, ShowError and the Show*
 * calls). Each Show* call that changes an input raises _bFromController for its duration, so the
 * change events it sets off are not echoed back. User edits go the other way: each handler
 * forwards the new value to the IRecordSettingsControlViewListener assigned through Controller,
 * and does nothing while no controller is set. The two IEC text editors are created lazily, so
 * InitializeTriggerVariableSelection and InitializeRecordConditionSelection must run before
 * anything that touches those editors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualElem.Trace.Record;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace.Record
{
    /// <summary>
    /// This userControl shows settings needed for containing trace within contained plc-program or -library
    /// </summary>
    [AssociatedOnlineHelpTopic(HelpURL)]
    public class RecordSettingsControl : UserControl, IRecordSettingsControlModelListener
    {
        #region Fields

        /// <summary>
        /// Declared const so it can be the argument of the AssociatedOnlineHelpTopic attribute on
        /// the class, which ties this control to that help topic.
        /// </summary>
        public const string HelpURL = "core_Visualization.chm::/visu_trace_configuration_record_settings.htm";
        
        /// <summary> Controller. </summary>
        private IRecordSettingsControlViewListener _recordSettingsControlViewListener = null;

        /// <summary>
        /// Static, so one scanner is shared by every instance and is created when the type is first
        /// initialized, through the language model manager.
        /// </summary>
        private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
        /// <summary>
        /// Built on the shared scanner; the "as" cast leaves this null if the created parser does
        /// not implement IParser2.
        /// </summary>
        private static IParser2 s_parser = SystemInstances.LanguageModelMgr.CreateParser(s_scanner) as IParser2;

        /// <summary>
        /// Write-only. Every event handler checks the stored listener for null, so without a
        /// controller the control still works but reports no changes.
        /// </summary>
        internal IRecordSettingsControlViewListener Controller
        {
            set { _recordSettingsControlViewListener = value; }
        }


        /// <summary>
        /// True only while a Show* method is updating a control. Handlers test it so that
        /// programmatic updates are not reported back to the controller as user edits. Each Show*
        /// method resets it in a finally block, so an exception cannot leave the view muted.
        /// </summary>
        private bool _bFromController = false;

        /// <summary>
        /// Display text per trigger edge, filled in the constructor. ShowTriggerEdges drops any
        /// edge that has no entry here.
        /// </summary>
        private Dictionary<TriggerEdge, string> _htTriggerEdgeNames = null;

        /// <summary>
        /// Embedded icon resource names per trigger edge. An edge is listed in the combo box only
        /// if it has both a name and an icon that loads.
        /// </summary>
        private Dictionary<TriggerEdge, string> _htTriggerEdgeIconNames = null;

        private System.Windows.Forms.Panel _panelTriggerVariable;
        private PELTELOR.ElreVia.VisualElem.Trace.Common.IntegerTextBox _tbPostTrigger;
        private System.Windows.Forms.Label _lbPostTrigger;
        private System.Windows.Forms.Label _labelTriggerLevel;
        private PELTELOR.ElreVia.Controls.Controls.IconComboBox _cmbTriggerEdge;
        private System.Windows.Forms.Label _labelTriggerEdge;
        private PELTELOR.ElreVia.Controls.Controls.IconComboBox _cmbTask;
        private System.Windows.Forms.Label _TaskLabel;
        private System.Windows.Forms.Button _btLaunchInputAssistantTrigger;
        private System.Windows.Forms.Button _btAppearance;
        private System.Windows.Forms.Label _lbComment;
        private System.Windows.Forms.TextBox _tbComment;
        private System.Windows.Forms.GroupBox _groupBoxRecordSettings;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Null until InitializeTriggerVariableSelection runs. SetEnabled(TriggerVariable) and
        /// ShowTriggerVariable dereference it without a check.
        /// </summary>
        private ISingleLineIECTextEditor3 _editorTriggerVariable;
        /// <summary>
        /// Null until InitializeRecordConditionSelection runs. ShowRecordCondition dereferences it
        /// without a check.
        /// </summary>
        private ISingleLineIECTextEditor3 _editorRecordCondition;
        /// <summary>
        /// Shows the messages from ShowError next to the input they refer to.
        /// </summary>
        private System.Windows.Forms.ErrorProvider _errorProvider;
        private System.Windows.Forms.Panel _panelRecordCondition;
        private System.Windows.Forms.Button _btLaunchInputAssistantRecordCondition;
        private System.Windows.Forms.Label _labelRecordCondition;
        private System.Windows.Forms.CheckBox _checkBoxAutostart;
        private System.Windows.Forms.ComboBox _comboBoxResolution;
        private System.Windows.Forms.Label _labelResolution;
        private System.Windows.Forms.ComboBox _cbTriggerSignal;
        private System.Windows.Forms.Button _btAdvanced;
        private System.Windows.Forms.ToolTip m_tt;
        /// <summary>
        /// Displays the duration text pushed by ShowBufferDuration. SetEnabled(PostTrigger) greys
        /// it out together with the post-trigger box.
        /// </summary>
        private System.Windows.Forms.Label m_lbPostTriggerDur;
        private System.Windows.Forms.Button _btCopyFromTrace;
        private System.Windows.Forms.TextBox _tbTriggerLevel;
        private System.Windows.Forms.Label _lblEnableTrigger;
        private System.Windows.Forms.CheckBox _cbEnableTrigger;

        #endregion


        //#############################################################################################################

        #region Constructor + init, dispose


        /// <summary>
        /// Constructs UserControl
        /// </summary>
        public RecordSettingsControl()
        {
            
            // Must run first, because the rest of the class assumes every designer field exists.
            InitializeComponent();

            // Hashtables for trigger edges
            _htTriggerEdgeNames = new Dictionary<TriggerEdge, string>();
            _htTriggerEdgeIconNames = new Dictionary<TriggerEdge, string>();

            // The names come from localized resource strings, so the combo box text follows the UI
            // language.
            _htTriggerEdgeNames.Add(TriggerEdge.Positive, Strings.TriggerEdgePositive);
            _htTriggerEdgeNames.Add(TriggerEdge.Negative, Strings.TriggerEdgeNegative);
            _htTriggerEdgeNames.Add(TriggerEdge.Both, Strings.TriggerEdgeBoth);

            // These are manifest resource names. ShowTriggerEdges resolves them through the
            // engine's ResourceManager, using this control's type.
            _htTriggerEdgeIconNames.Add(TriggerEdge.Positive, "PELTELOR.ElreVia.VisualElem.Resources.EdgeRaising.ico");
            _htTriggerEdgeIconNames.Add(TriggerEdge.Negative, "PELTELOR.ElreVia.VisualElem.Resources.EdgeFalling.ico");
            _htTriggerEdgeIconNames.Add(TriggerEdge.Both, "PELTELOR.ElreVia.VisualElem.Resources.EdgeBoth.ico");

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the error provider and the tooltip. They are released only on an
            // explicit Dispose, not when called from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordSettingsControl));
            this._panelTriggerVariable = new System.Windows.Forms.Panel();
            this._lbPostTrigger = new System.Windows.Forms.Label();
            this._labelTriggerLevel = new System.Windows.Forms.Label();
            this._cmbTriggerEdge = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelTriggerEdge = new System.Windows.Forms.Label();
            this._cmbTask = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._TaskLabel = new System.Windows.Forms.Label();
            this._btLaunchInputAssistantTrigger = new System.Windows.Forms.Button();
            this._btAppearance = new System.Windows.Forms.Button();
            this._lbComment = new System.Windows.Forms.Label();
            this._tbComment = new System.Windows.Forms.TextBox();
            this._groupBoxRecordSettings = new System.Windows.Forms.GroupBox();
            this._lblEnableTrigger = new System.Windows.Forms.Label();
            this._cbEnableTrigger = new System.Windows.Forms.CheckBox();
            this._btCopyFromTrace = new System.Windows.Forms.Button();
            this._tbTriggerLevel = new System.Windows.Forms.TextBox();
            this.m_lbPostTriggerDur = new System.Windows.Forms.Label();
            this._panelRecordCondition = new System.Windows.Forms.Panel();
            this._btAdvanced = new System.Windows.Forms.Button();
            this._cbTriggerSignal = new System.Windows.Forms.ComboBox();
            this._btLaunchInputAssistantRecordCondition = new System.Windows.Forms.Button();
            this._comboBoxResolution = new System.Windows.Forms.ComboBox();
            this._labelResolution = new System.Windows.Forms.Label();
            this._checkBoxAutostart = new System.Windows.Forms.CheckBox();
            this._tbPostTrigger = new PELTELOR.ElreVia.VisualElem.Trace.Common.IntegerTextBox();
            this._labelRecordCondition = new System.Windows.Forms.Label();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this._groupBoxRecordSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _panelTriggerVariable
            // 
            resources.ApplyResources(this._panelTriggerVariable, "_panelTriggerVariable");
            this._panelTriggerVariable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelTriggerVariable.Name = "_panelTriggerVariable";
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
            // _cmbTriggerEdge
            // 
            this._cmbTriggerEdge.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbTriggerEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbTriggerEdge, "_cmbTriggerEdge");
            this._cmbTriggerEdge.Name = "_cmbTriggerEdge";
            this.m_tt.SetToolTip(this._cmbTriggerEdge, resources.GetString("_cmbTriggerEdge.ToolTip"));
            this._cmbTriggerEdge.SelectedIndexChanged += new System.EventHandler(this._cbTriggerEdge_SelectedIndexChanged);
            // 
            // _labelTriggerEdge
            // 
            resources.ApplyResources(this._labelTriggerEdge, "_labelTriggerEdge");
            this._labelTriggerEdge.Name = "_labelTriggerEdge";
            // 
            // _cmbTask
            // 
            resources.ApplyResources(this._cmbTask, "_cmbTask");
            this._cmbTask.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbTask.Name = "_cmbTask";
            this.m_tt.SetToolTip(this._cmbTask, resources.GetString("_cmbTask.ToolTip"));
            this._cmbTask.SelectedIndexChanged += new System.EventHandler(this._cmbTask_SelectedIndexChanged);
            // 
            // _TaskLabel
            // 
            resources.ApplyResources(this._TaskLabel, "_TaskLabel");
            this._TaskLabel.Name = "_TaskLabel";
            // 
            // _btLaunchInputAssistantTrigger
            // 
            resources.ApplyResources(this._btLaunchInputAssistantTrigger, "_btLaunchInputAssistantTrigger");
            this._btLaunchInputAssistantTrigger.Name = "_btLaunchInputAssistantTrigger";
            this._btLaunchInputAssistantTrigger.Click += new System.EventHandler(this._btLaunchInputAssistantTrigger_Click);
            // 
            // _btAppearance
            // 
            resources.ApplyResources(this._btAppearance, "_btAppearance");
            this._btAppearance.Name = "_btAppearance";
            this._btAppearance.Click += new System.EventHandler(this._btAppearance_Click);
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
            this._tbComment.TextChanged += new System.EventHandler(this._tbComment_TextChanged);
            // 
            // _groupBoxRecordSettings
            // 
            this._groupBoxRecordSettings.Controls.Add(this._lblEnableTrigger);
            this._groupBoxRecordSettings.Controls.Add(this._cbEnableTrigger);
            this._groupBoxRecordSettings.Controls.Add(this._btCopyFromTrace);
            this._groupBoxRecordSettings.Controls.Add(this._tbTriggerLevel);
            this._groupBoxRecordSettings.Controls.Add(this.m_lbPostTriggerDur);
            this._groupBoxRecordSettings.Controls.Add(this._TaskLabel);
            this._groupBoxRecordSettings.Controls.Add(this._labelTriggerEdge);
            this._groupBoxRecordSettings.Controls.Add(this._panelTriggerVariable);
            this._groupBoxRecordSettings.Controls.Add(this._cmbTask);
            this._groupBoxRecordSettings.Controls.Add(this._panelRecordCondition);
            this._groupBoxRecordSettings.Controls.Add(this._cmbTriggerEdge);
            this._groupBoxRecordSettings.Controls.Add(this._tbComment);
            this._groupBoxRecordSettings.Controls.Add(this._btAdvanced);
            this._groupBoxRecordSettings.Controls.Add(this._cbTriggerSignal);
            this._groupBoxRecordSettings.Controls.Add(this._lbComment);
            this._groupBoxRecordSettings.Controls.Add(this._btLaunchInputAssistantRecordCondition);
            this._groupBoxRecordSettings.Controls.Add(this._comboBoxResolution);
            this._groupBoxRecordSettings.Controls.Add(this._labelResolution);
            this._groupBoxRecordSettings.Controls.Add(this._checkBoxAutostart);
            this._groupBoxRecordSettings.Controls.Add(this._tbPostTrigger);
            this._groupBoxRecordSettings.Controls.Add(this._lbPostTrigger);
            this._groupBoxRecordSettings.Controls.Add(this._btAppearance);
            this._groupBoxRecordSettings.Controls.Add(this._labelTriggerLevel);
            this._groupBoxRecordSettings.Controls.Add(this._labelRecordCondition);
            this._groupBoxRecordSettings.Controls.Add(this._btLaunchInputAssistantTrigger);
            resources.ApplyResources(this._groupBoxRecordSettings, "_groupBoxRecordSettings");
            this._groupBoxRecordSettings.Name = "_groupBoxRecordSettings";
            this._groupBoxRecordSettings.TabStop = false;
            // 
            // _lblEnableTrigger
            // 
            resources.ApplyResources(this._lblEnableTrigger, "_lblEnableTrigger");
            this._lblEnableTrigger.Name = "_lblEnableTrigger";
            // 
            // _cbEnableTrigger
            // 
            resources.ApplyResources(this._cbEnableTrigger, "_cbEnableTrigger");
            this._cbEnableTrigger.Name = "_cbEnableTrigger";
            this._cbEnableTrigger.UseVisualStyleBackColor = true;
            this._cbEnableTrigger.CheckedChanged += new System.EventHandler(this._cbEnableTrigger_CheckedChanged);
            // 
            // _btCopyFromTrace
            // 
            resources.ApplyResources(this._btCopyFromTrace, "_btCopyFromTrace");
            this._btCopyFromTrace.Name = "_btCopyFromTrace";
            this._btCopyFromTrace.Click += new System.EventHandler(this._btCopyFromTrace_Click);
            // 
            // _tbTriggerLevel
            // 
            resources.ApplyResources(this._tbTriggerLevel, "_tbTriggerLevel");
            this._tbTriggerLevel.Name = "_tbTriggerLevel";
            this._tbTriggerLevel.TextChanged += new System.EventHandler(this._tbTriggerLevel_TextChanged);
            this._tbTriggerLevel.KeyDown += new System.Windows.Forms.KeyEventHandler(this._tbTriggerLevel_KeyDown);
            // 
            // m_lbPostTriggerDur
            // 
            resources.ApplyResources(this.m_lbPostTriggerDur, "m_lbPostTriggerDur");
            this.m_lbPostTriggerDur.Name = "m_lbPostTriggerDur";
            // 
            // _panelRecordCondition
            // 
            resources.ApplyResources(this._panelRecordCondition, "_panelRecordCondition");
            this._panelRecordCondition.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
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
            // _btLaunchInputAssistantRecordCondition
            // 
            resources.ApplyResources(this._btLaunchInputAssistantRecordCondition, "_btLaunchInputAssistantRecordCondition");
            this._btLaunchInputAssistantRecordCondition.Name = "_btLaunchInputAssistantRecordCondition";
            this._btLaunchInputAssistantRecordCondition.Click += new System.EventHandler(this._btLaunchInputAssistantRecordCondition_Click);
            // 
            // _comboBoxResolution
            // 
            resources.ApplyResources(this._comboBoxResolution, "_comboBoxResolution");
            this._comboBoxResolution.DisplayMember = "1";
            this._comboBoxResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxResolution.Items.AddRange(new object[] {
            resources.GetString("_comboBoxResolution.Items"),
            resources.GetString("_comboBoxResolution.Items1")});
            this._comboBoxResolution.Name = "_comboBoxResolution";
            this.m_tt.SetToolTip(this._comboBoxResolution, resources.GetString("_comboBoxResolution.ToolTip"));
            this._comboBoxResolution.ValueMember = "1";
            this._comboBoxResolution.SelectedIndexChanged += new System.EventHandler(this._comboBoxResolution_SelectedIndexChanged);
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
            this._checkBoxAutostart.Visible = true;
            this._checkBoxAutostart.CheckedChanged += new System.EventHandler(this._checkBoxAutostart_CheckedChanged);
            // 
            // _tbPostTrigger
            // 
            this._tbPostTrigger.AllowNegativeValues = false;
            resources.ApplyResources(this._tbPostTrigger, "_tbPostTrigger");
            this._tbPostTrigger.Name = "_tbPostTrigger";
            this.m_tt.SetToolTip(this._tbPostTrigger, resources.GetString("_tbPostTrigger.ToolTip"));
            this._tbPostTrigger.TextChanged += new System.EventHandler(this._tbPostTrigger_TextChanged);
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
            // RecordSettingsControl
            // 
            this.Controls.Add(this._groupBoxRecordSettings);
            this.Name = "RecordSettingsControl";
            resources.ApplyResources(this, "$this");
            this._groupBoxRecordSettings.ResumeLayout(false);
            this._groupBoxRecordSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion


        //#############################################################################################################

        #region IRecordSettingsControlModelListener Member

        /// <summary>Enables/disables the <see cref="RecordSettingsControl"/>'s control referring to the specified editor position.</summary>
        /// <param name="editorPosition">Defines the editor to be disabled.</param>
        /// <param name="bEnable">New enabled status.</param>
        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            // Positions that have no case here, such as Task or RecordCondition, are ignored and
            // their controls keep their state.
            switch (editorPosition)
            {
                case EditorPosition.Trigger:
                    // Toggles the trigger enable checkbox together with its label.
                    _cbEnableTrigger.Enabled = bEnable;
                    _lblEnableTrigger.Enabled = bEnable;
                    break;
                case EditorPosition.TriggerVariable:
                    // The signal selector, the editor and the assistant button are switched as one
                    // group.
                    _cbTriggerSignal.Enabled = bEnable;

                    ((ISingleLineIECTextEditor)_editorTriggerVariable).Control.Enabled = bEnable;
                    // The editor is also made read-only; ShowTriggerVariable lifts this briefly so
                    // the controller can still set text on a disabled editor.
                    _editorTriggerVariable.ReadOnly = !bEnable;

                    // OnKeyDown checks this button's Enabled state, so disabling it also stops F2
                    // from opening the input assistant for this editor.
                    _btLaunchInputAssistantTrigger.Enabled = bEnable;
                    break;
                case EditorPosition.TriggerEdge:
                    _cmbTriggerEdge.Enabled = bEnable;
                    _labelTriggerEdge.Enabled = bEnable;
                    break;
                // The buffer duration label is included because it describes the post-trigger
                // value.
                case EditorPosition.PostTrigger:
                    _tbPostTrigger.Enabled = bEnable;
                    _lbPostTrigger.Enabled = bEnable;
                    m_lbPostTriggerDur.Enabled = bEnable;
                    break;
                case EditorPosition.TriggerLevel:
                    _tbTriggerLevel.Enabled = bEnable;
                    _labelTriggerLevel.Enabled = bEnable;
                    break;
                default:
                    break;
            }
        }

        /// <summary>Shows an error message for a specific editor position.</summary>
        /// <param name="editorPosition">Defines the editorposition for the error message.</param>
        /// <param name="stErrorMsg">Error message.</param>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
        {
            // Positions without a case, for example Trigger, get no error icon. With the standard
            // ErrorProvider, an empty message clears the icon.
            switch (editorPosition)
            {
                case EditorPosition.Task:
                    _errorProvider.SetError(_cmbTask, stErrorMsg);
                    _errorProvider.SetIconAlignment(_cmbTask, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.TriggerVariable:
                    // The error is attached to the panel rather than the editor because the IEC
                    // editor is hosted inside that panel.
                    _errorProvider.SetError(_panelTriggerVariable, stErrorMsg);
                    _errorProvider.SetIconAlignment(_panelTriggerVariable, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.TriggerLevel:
                    _errorProvider.SetError(_tbTriggerLevel, stErrorMsg);
                    _errorProvider.SetIconAlignment(_tbTriggerLevel, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.PostTrigger:
                    _errorProvider.SetError(_tbPostTrigger, stErrorMsg);
                    _errorProvider.SetIconAlignment(_tbPostTrigger, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.RecordCondition:
                    _errorProvider.SetError(_panelRecordCondition, stErrorMsg);
                    _errorProvider.SetIconAlignment(_panelRecordCondition, ErrorIconAlignment.MiddleLeft);
                    break;
                default:
                    break;
            }
        }

        /// <summary>Re-/Displays the signal's state for trigger settings: Variable or Parameter as record condition.<br/>
        /// The user control should be updated within this method.</summary>
        /// <param name="eSignal">Currently displayed trigger signal's state. </param>
        public void ShowSignal(ESignal eSignal)
        {
            // The enum value is used directly as the item index, so ESignal value 1 selects the
            // second entry. ShowTriggerSignal maps the same values explicitly instead.
            _bFromController = true;

            try
            {
                // Setting SelectedIndex raises SelectedIndexChanged synchronously; the flag set
                // above keeps that from reaching the controller.
                _cbTriggerSignal.SelectedIndex = (byte)eSignal;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Provides input assistant categories to the user control.</summary>
        /// <param name="inputAssistantCategories">InputAssistant categories which are relevant for the trigger variable editor.</param>
        /// <param name="callback">Callback method which determines the suggestions for intellisense in the IECTextEditor.</param>
        public void InitializeTriggerVariableSelection(IInputAssistantCategory[] inputAssistantCategories,
            IECTextEditor.IntelliSenseItemsCallback callback)
        {
            // Only the first call creates the editor. Later calls are ignored, so the categories
            // and callback from the first call stay in effect.
            if (_editorTriggerVariable == null)
            {
                // The editor is built inside the panel and gets TriggerVariable_TextChanged as its
                // change handler.
                _editorTriggerVariable = Utils.CreateIECEditor(_panelTriggerVariable,
                    new EventHandler(TriggerVariable_TextChanged), true, inputAssistantCategories, callback);
                // OnKeyDown reports the key to the controller and handles F2 for this editor.
                _editorTriggerVariable.KeyDown += new KeyEventHandler(OnKeyDown);
            }
        }

        /// <summary>Provides InputAssistant categories to the user control.</summary>
        /// <param name="inputAssistantCategories">InputAssistant categories which are relevant for the record condition editor.</param>
        /// <param name="callback">Callback method which determines the suggestions for intellisense in the IECTextEditor.</param>
        public void InitializeRecordConditionSelection(IInputAssistantCategory[] inputAssistantCategories,
            IECTextEditor.IntelliSenseItemsCallback callback)
        {

            // Same lazy, create-once rule as the trigger variable editor.
            if (_editorRecordCondition == null)
            {
                _editorRecordCondition = Utils.CreateIECEditor(_panelRecordCondition,
                    new EventHandler(RecordCondition_TextChanged), true, inputAssistantCategories, callback);
                // Shares OnKeyDown with the trigger editor; the handler tells the two apart by
                // comparing the sender.
                _editorRecordCondition.KeyDown += new KeyEventHandler(OnKeyDown);
            }

        }

        /// <summary>Re-/Displays if trigger is enabled or disabled.</summary>
        /// <param name="bEnabled">Enabled trigger: true, disabled trigger: false.</param>
        public void ShowTriggerEnabled(bool bEnabled)
        {
            _bFromController = true;
            try
            {
                _cbEnableTrigger.Checked = bEnabled;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the state of the trigger variable if it refers to a variable or a parameter.</summary>
        /// <param name="eSignal">State of the trigger variable.</param>
        public void ShowTriggerSignal(ESignal eSignal)
        {
            _bFromController = true;
            try
            {
                // Parameter selects item 1; every other value, including unexpected ones, falls
                // back to item 0.
                switch (eSignal)
                {
                    case ESignal.Parameter:
                        _cbTriggerSignal.SelectedIndex = 0x01;
                        break;
                    default:
                        _cbTriggerSignal.SelectedIndex = 0x00;
                        break;
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the selected trigger variable.</summary>
        /// <param name="stVariable">Selected trigger variable.</param>
        public void ShowTriggerVariable(string stVariable)
        {
            _bFromController = true;
            try
            {
                // The current read-only state is saved, lifted while the text is written, then
                // restored, so a disabled editor can still show the controller's value.
                bool readOnly = _editorTriggerVariable.ReadOnly;
                _editorTriggerVariable.ReadOnly = false;
                // The change event this raises is suppressed by _bFromController.
                _editorTriggerVariable.Text = stVariable;
                _editorTriggerVariable.ReadOnly = readOnly;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the trigger level.</summary>
        /// <param name="stValue">String of the new threshold for the trigger.</param>
        public void ShowTriggerLevel(string stValue)
        {
            _bFromController = true;
            try
            {
                // Writing Text bypasses the KeyDown filter, so the controller can display any
                // string here.
                _tbTriggerLevel.Text = stValue;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the record condition.</summary>
        /// <param name="stVariable">Selected record condition</param>
        public void ShowRecordCondition(string stVariable)
        {
            _bFromController = true;
            try
            {
                // Throws if InitializeRecordConditionSelection has not been called yet.
                _editorRecordCondition.Text = stVariable;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the state of the Autostart option.</summary>
        /// <param name="bAutostart">Autostart option state.</param>
        public void ShowAutostartOption(bool bAutostart)
        {
            _bFromController = true;
            try
            {
                _checkBoxAutostart.Checked = bAutostart;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays comment from trace settings.</summary>
        /// <param name="stComment">Comment from trace-settings</param>
        public void ShowComment(string stComment)
        {
            _bFromController = true;
            try
            {
                _tbComment.Text = stComment;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the available trigger edges.</summary>
        /// <param name="triggerEdges">The available trigger edges.</param>
        public void ShowTriggerEdges(ICollection<TriggerEdge> triggerEdges)
        {
            _bFromController = true;
            try
            {
                // Clearing drops the current selection, so ShowTriggerEdge has to follow to select
                // an edge again.
                _cmbTriggerEdge.Items.Clear();

                String stName = null;
                String stIconName = null;
                foreach (TriggerEdge currEdge in triggerEdges)
                {
                    stName = null;
                    stIconName = null;

                    // TryGetValue leaves the string null when an edge has no entry, and the check
                    // below then skips that edge.
                    _htTriggerEdgeNames.TryGetValue(currEdge, out stName);
                    _htTriggerEdgeIconNames.TryGetValue(currEdge, out stIconName);

                    // An edge is added only if both its display name and its icon resource name
                    // are known.
                    if (!String.IsNullOrEmpty(stName) && !String.IsNullOrEmpty(stIconName))
                    {
                        // A null icon, meaning the resource was not found, also keeps the edge out
                        // of the list.
                        Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), stIconName);

                        if (icon != null)
                        {
                            IconComboBoxItem itemToAdd = new IconComboBoxItem(stName, icon, currEdge);
                            _cmbTriggerEdge.Items.Add(itemToAdd);
                        }
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the currently selected trigger edge.</summary>
        /// <param name="eTriggerEdge">The trigger edge.</param>
        public void ShowTriggerEdge(TriggerEdge eTriggerEdge)
        {
            _bFromController = true;
            try
            {
                // Edges are indexed by their enum value minus one; for example, value 2 with three
                // items listed selects index 1. Zero or values above the item count clear the
                // selection (index -1).
                int iTriggerEdge = (int)eTriggerEdge;

                if (0 < iTriggerEdge && iTriggerEdge <= _cmbTriggerEdge.Items.Count)
                {
                    _cmbTriggerEdge.SelectedIndex = iTriggerEdge - 1;
                }
                else
                {
                    _cmbTriggerEdge.SelectedIndex = -1;
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the selected resolution.</summary>
        /// <param name="eResolution">Trace resolution</param>
        public void ShowResolution(Resolution eResolution)
        {
            _bFromController = true;
            try
            {
                // The enum value is used directly as the item index, so Resolution must match the
                // order of the two designer items.
                _comboBoxResolution.SelectedIndex = (byte)eResolution;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the available tasks.</summary>
        /// <param name="allTasks">Available tasks for subscribe a trace</param>
        public void ShowTasks(ICollection<ITaskObject> allTasks)
        {
            _bFromController = true;
            try
            {
                // Rebuilding the list clears the selection; ShowTask restores it.
                _cmbTask.Items.Clear();
                // One icon is loaded once and shared by every task item.
                Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.TaskSmall.ico");

                IconComboBoxItem itemToAdd;
                foreach (IObject task in allTasks)
                {
                    // The task name is the item text, and the task object itself goes into Tag,
                    // where ShowTask and _cmbTask_SelectedIndexChanged read it back.
                    itemToAdd = new IconComboBoxItem(task.MetaObject.Name, icon, task);
                    _cmbTask.Items.Add(itemToAdd);
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/Displays the selected task.</summary>
        /// <param name="task">Selected task</param>
        public void ShowTask(ITaskObject task)
        {
            _bFromController = true;
            try
            {
                // Linear search that compares task names with string.Equals, which is
                // case-sensitive. Items without an IconComboBoxItem or an ITaskObject tag are
                // skipped. The task argument must not be null, since its MetaObject is read on
                // each comparison.
                Boolean bFound = false;
                int iIndex = 0;
                while (!bFound && iIndex < _cmbTask.Items.Count)
                {
                    IconComboBoxItem item = _cmbTask.Items[iIndex] as IconComboBoxItem;
                    if (item == null) { iIndex++; continue; }

                    ITaskObject currentTask = item.Tag as ITaskObject;
                    if (currentTask == null) { iIndex++; continue; }
                                       
                    bFound = currentTask.MetaObject.Name.Equals(task.MetaObject.Name);
                    if (!bFound) { iIndex++; }
                }

                // If no task with that name is found, the previous selection stays unchanged.
                if (bFound)
                {
                    _cmbTask.SelectedIndex = iIndex;
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Re-/displays a post trigger represented by the amount of data stored after the trigger (in ms) </summary>
        /// <param name="uiValue">Post trigger value</param>
        public void ShowPostTrigger(uint uiValue)
        {
            _bFromController = true;
            try
            {
                // The value is written as plain digits, for example 500 becomes "500"; the change
                // event this raises is suppressed.
                _tbPostTrigger.Text = uiValue.ToString();
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>Display the current buffer duration for the given settings</summary>
        /// <param name="stDuration"></param>
        public void ShowBufferDuration(String stDuration)
        {
            // No flag is needed because this label has no change handler.
            m_lbPostTriggerDur.Text = stDuration;
        }
        #endregion


        //#############################################################################################################

        #region Events

        /// <summary>Notify listener if autostart option changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _checkBoxAutostart_CheckedChanged(object sender, EventArgs e)
        {
            // This guard is shared by every handler that reacts to a control the controller can
            // also set: act only on user edits, and only while a controller is attached.
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.AutostartOptionChanged(_checkBoxAutostart.Checked);
            }
        }

        /// <summary>Notify listener if comment changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _tbComment_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
               _recordSettingsControlViewListener.CommentChanged(_tbComment.Text);
            }
        }

        /// <summary>Notify listener if trigger edge changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cbTriggerEdge_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // The inverse of ShowTriggerEdge: index 0 becomes edge value 1, index 2 becomes 3.
                // A selection of -1 would map to 0.
                TriggerEdge eTriggerEdge = (TriggerEdge)(byte)(_cmbTriggerEdge.SelectedIndex + 1);
                _recordSettingsControlViewListener.TriggerEdgeChanged(eTriggerEdge);
            }
        }

        /// <summary>Notify listener if resolution changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _comboBoxResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // The index is cast straight to Resolution, the same mapping ShowResolution uses
                // in the other direction.
                Resolution eResolution = (Resolution) (byte) _comboBoxResolution.SelectedIndex;
                _recordSettingsControlViewListener.ResolutionChanged(eResolution);
            }
        }

        /// <summary>Notify listener if trigger variable changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerVariable_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // Leading and trailing whitespace is trimmed before the text goes to the
                // controller.
                _recordSettingsControlViewListener.TriggerVariableChanged(_editorTriggerVariable.Text.Trim());
            }
        }

        /// <summary>Notify listener if trigger level changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerLevel_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.TriggerLevelChanged(_tbTriggerLevel.Text.Trim());
            }
        }
        
        /// <summary>Notify listener if record condition changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecordCondition_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.RecordConditionChanged(_editorRecordCondition.Text.Trim());
            }
        }

        /// <summary>Notify listener if trace-task changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cmbTask_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // Reports nothing if the selected item is not an IconComboBoxItem. If its Tag is
                // not an ITaskObject, the controller receives null.
                IconComboBoxItem item = _cmbTask.SelectedItem as IconComboBoxItem;
                if (item != null)
                {
                    ITaskObject task = item.Tag as ITaskObject;
                    _recordSettingsControlViewListener.TaskChanged(task);
                }
            }
        }
        
        /// <summary>Notify listener if the input assistant button for the trigger variable is clicked in the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btLaunchInputAssistantTrigger_Click(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // The control itself is passed, so the controller knows which view the assistant
                // is opened for.
                _recordSettingsControlViewListener.LauchInputAssistant(this, EKindOfVariable.TriggerVariable);
            }
        }

        /// <summary>Notify listener if the input assistant button for the record condition is clicked in the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btLaunchInputAssistantRecordCondition_Click(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.LauchInputAssistant(this, EKindOfVariable.RecordCondition);
            }
        }

        /// <summary>Notify listener if keydown is fired in one of the editors in the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Stays Undefined when the sender is neither editor or when the matching assistant
            // button is disabled.
            EKindOfVariable eKindOfVariable = EKindOfVariable.Undefined;

            if (sender == _editorTriggerVariable  && _btLaunchInputAssistantTrigger.Enabled)
            {
                eKindOfVariable = EKindOfVariable.TriggerVariable;
            }
            else if (sender == _editorRecordCondition && _btLaunchInputAssistantRecordCondition.Enabled)
            {
                eKindOfVariable = EKindOfVariable.RecordCondition;
            }
           
            // will notify the controller to execute the intended validation
            if (_recordSettingsControlViewListener != null)
            {
                // Called on every key press in either editor, even when the kind is Undefined.
                _recordSettingsControlViewListener.BeforeVariableSelection(eKindOfVariable);
            }
 
            // F2 opens the input assistant only for a defined kind, but it is marked handled in
            // every case so the editor never processes F2 itself.
            if (Keys.F2 == e.KeyCode)
            {
                if (EKindOfVariable.Undefined != eKindOfVariable && _recordSettingsControlViewListener != null)
                {
                    _recordSettingsControlViewListener.LauchInputAssistant(this, eKindOfVariable);
                }
                e.Handled = true;
            }
        }

        /// <summary>Notify listener if trigger signal state changed within the view.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _cbTriggerSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // Same direct index-to-enum cast as ShowSignal, so the signal enum values must
                // match the order of the two designer items.
                ESignal eSignal = (ESignal)(byte)_cbTriggerSignal.SelectedIndex;
                _recordSettingsControlViewListener.TriggerSignalChanged(eSignal);
            }
        }

        private void _tbPostTrigger_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                // The text is sent as a trimmed string and the controller interprets it; the box
                // is set to reject negative values.
                _recordSettingsControlViewListener.PostTriggerChanged(_tbPostTrigger.Text.Trim());
            }
        }

        private void _tbTriggerLevel_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.TriggerLevelChanged(_tbTriggerLevel.Text.Trim());
            }
        }

        /// <summary>Notify listener if trace advanced settings button is pressed</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btAdvanced_Click(object sender, EventArgs e)
        {
            // Not gated by _bFromController, because only a user click can raise this event.
            if (_recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.OpenAdvancedSettingsDialog(this);
            }
        }

        /// <summary>Notify listener if trace graph appearance settings button is pressed</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btAppearance_Click(object sender, EventArgs e)
        {
            if (_recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.OpenAppearanceDialog(this);
            }
        }

        private void _btCopyFromTrace_Click(object sender, EventArgs e)
        {
            if (_recordSettingsControlViewListener != null)
            {
                // Passes this control so the controller knows which view to copy into.
                _recordSettingsControlViewListener.CopyFromTrace(this);
            }
        }

        private void _tbTriggerLevel_KeyDown(object sender, KeyEventArgs e)
        {
            // Editing and cursor keys are always allowed.
            Boolean bValidKey = Keys.Back == e.KeyCode || Keys.Left == e.KeyCode || Keys.Right == e.KeyCode || Keys.Home == e.KeyCode || Keys.End == e.KeyCode || Keys.Delete == e.KeyCode;
            // Digit keys on the main keyboard row (Keys.D0 to Keys.D9).
            if (!bValidKey) { bValidKey = (0x30 <= e.KeyValue) && (e.KeyValue <= 0x39); }
            // Digit keys on the numeric keypad (Keys.NumPad0 to Keys.NumPad9).
            if (!bValidKey) { bValidKey = (0x60 <= e.KeyValue) && (e.KeyValue <= 0x69); }
            // The period, comma and minus keys (Keys.OemPeriod, Keys.Oemcomma, Keys.OemMinus), for
            // decimal and negative levels.
            if (!bValidKey) { bValidKey = (0xBE == e.KeyValue) || (0xBC == e.KeyValue) || (0xBD == e.KeyValue); }

            // SuppressKeyPress stops the character from reaching the text box; any key not matched
            // above is dropped.
            if (!bValidKey) { e.SuppressKeyPress = true; e.Handled = true; }
        }

        private void _cbEnableTrigger_CheckedChanged(object sender, EventArgs e)
        {
            // Reports the checkbox state only for user clicks, not for changes made through
            // ShowTriggerEnabled.
            if (!_bFromController && _recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.TriggerEnabledChanged(_cbEnableTrigger.Checked);
            }
        }
        #endregion
    }
}
