#region Using directives
//----------------------------------------------------------------------------
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using ApplicationObject = PELTELOR.ElreVia.ApplicationObject;
using GVLObject = PELTELOR.ElreVia.GVLObject;
using LanguageModel = PELTELOR.ElreVia.Core.LanguageModel;

//----------------------------------------------------------------------------
#endregion

namespace PELTELOR.ElreVia.GVLEditor
{
	#region class NetVarPropertiesControl -------------------------------

	/// <summary>
	/// class NetVarPropertiesControl
	/// </summary>
	public class NetVarPropertiesControl 
		: UserControl, PELTELOR.ElreVia.Core.Views.IPropertiesEditorView, PELTELOR.ElreVia.Core.Objects.IEditor
	{
		#region Construction, Destruction

		//------------------------------------------------------

		public NetVarPropertiesControl()
		{
			// The constructor only builds the child controls; no editor is attached until
			// Initialize is called, so every member that reaches the object through _editor needs
			// Initialize first.
			InitializeComponent();
		}

		//--------------- composition -------------------------------

		protected override void Dispose( bool disposing )
		{
			// The components container owns the ErrorProvider, so disposing it also releases the
			// error icons before the base control disposes the child controls.
			if (disposing && components!=null)
				components.Dispose();
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Layout, texts and error-icon settings come from the localized resources for this type.
		/// Every input control gets a change handler here, and each handler returns early while
		/// _bDuringReload is set.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetVarPropertiesControl));
			this._labelNetworktype = new System.Windows.Forms.Label();
			this._comboBoxNetworktype = new System.Windows.Forms.ComboBox();
			this._buttonNetworkSettings = new System.Windows.Forms.Button();
			this._labelListIdentifier = new System.Windows.Forms.Label();
			this._textBoxListIdentifier = new System.Windows.Forms.TextBox();
			this._checkBoxPackVariables = new System.Windows.Forms.CheckBox();
			this._checkBoxTransmitChecksum = new System.Windows.Forms.CheckBox();
			this._checkBoxAcknowledgement = new System.Windows.Forms.CheckBox();
			this._checkBoxCyclecTransmission = new System.Windows.Forms.CheckBox();
			this._checkBoxTransmitOnChange = new System.Windows.Forms.CheckBox();
			this._checkBoxTransmitOnEvent = new System.Windows.Forms.CheckBox();
			this._labelInterval = new System.Windows.Forms.Label();
			this._textBoxInterval = new System.Windows.Forms.TextBox();
			this._textBoxMinimumGap = new System.Windows.Forms.TextBox();
			this._labelMinimumGap = new System.Windows.Forms.Label();
			this._textBoxVariable = new System.Windows.Forms.TextBox();
			this._labelVariable = new System.Windows.Forms.Label();
			this._comboBoxTask = new System.Windows.Forms.ComboBox();
			this._labelTask = new System.Windows.Forms.Label();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _labelNetworktype
			// 
			this._labelNetworktype.AccessibleDescription = null;
			this._labelNetworktype.AccessibleName = null;
			resources.ApplyResources(this._labelNetworktype, "_labelNetworktype");
			this._errorProvider.SetError(this._labelNetworktype, resources.GetString("_labelNetworktype.Error"));
			this._labelNetworktype.Font = null;
			this._errorProvider.SetIconAlignment(this._labelNetworktype, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelNetworktype.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelNetworktype, ((int)(resources.GetObject("_labelNetworktype.IconPadding"))));
			this._labelNetworktype.Name = "_labelNetworktype";
			// 
			// _comboBoxNetworktype
			// 
			this._comboBoxNetworktype.AccessibleDescription = null;
			this._comboBoxNetworktype.AccessibleName = null;
			resources.ApplyResources(this._comboBoxNetworktype, "_comboBoxNetworktype");
			this._comboBoxNetworktype.BackgroundImage = null;
			this._errorProvider.SetError(this._comboBoxNetworktype, resources.GetString("_comboBoxNetworktype.Error"));
			this._comboBoxNetworktype.Font = null;
			this._errorProvider.SetIconAlignment(this._comboBoxNetworktype, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_comboBoxNetworktype.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._comboBoxNetworktype, ((int)(resources.GetObject("_comboBoxNetworktype.IconPadding"))));
			this._comboBoxNetworktype.SelectedIndexChanged += new System.EventHandler(this._comboBoxNetworktype_SelectedIndexChanged);
			// 
			// _buttonNetworkSettings
			// 
			this._buttonNetworkSettings.AccessibleDescription = null;
			this._buttonNetworkSettings.AccessibleName = null;
			resources.ApplyResources(this._buttonNetworkSettings, "_buttonNetworkSettings");
			this._buttonNetworkSettings.BackgroundImage = null;
			this._errorProvider.SetError(this._buttonNetworkSettings, resources.GetString("_buttonNetworkSettings.Error"));
			this._buttonNetworkSettings.Font = null;
			this._errorProvider.SetIconAlignment(this._buttonNetworkSettings, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_buttonNetworkSettings.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._buttonNetworkSettings, ((int)(resources.GetObject("_buttonNetworkSettings.IconPadding"))));
			this._buttonNetworkSettings.Click += new System.EventHandler(this._buttonNetworkSettings_Click);
			// 
			// _labelListIdentifier
			// 
			this._labelListIdentifier.AccessibleDescription = null;
			this._labelListIdentifier.AccessibleName = null;
			resources.ApplyResources(this._labelListIdentifier, "_labelListIdentifier");
			this._errorProvider.SetError(this._labelListIdentifier, resources.GetString("_labelListIdentifier.Error"));
			this._labelListIdentifier.Font = null;
			this._errorProvider.SetIconAlignment(this._labelListIdentifier, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelListIdentifier.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelListIdentifier, ((int)(resources.GetObject("_labelListIdentifier.IconPadding"))));
			// 
			// _textBoxListIdentifier
			// 
			this._textBoxListIdentifier.AccessibleDescription = null;
			this._textBoxListIdentifier.AccessibleName = null;
			resources.ApplyResources(this._textBoxListIdentifier, "_textBoxListIdentifier");
			this._textBoxListIdentifier.BackgroundImage = null;
			this._errorProvider.SetError(this._textBoxListIdentifier, resources.GetString("_textBoxListIdentifier.Error"));
			this._textBoxListIdentifier.Font = null;
			this._errorProvider.SetIconAlignment(this._textBoxListIdentifier, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxListIdentifier.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._textBoxListIdentifier, ((int)(resources.GetObject("_textBoxListIdentifier.IconPadding"))));
			this._textBoxListIdentifier.TextChanged += new System.EventHandler(this._textBoxListIdentifier_TextChanged);
			// 
			// _checkBoxPackVariables
			// 
			this._checkBoxPackVariables.AccessibleDescription = null;
			this._checkBoxPackVariables.AccessibleName = null;
			resources.ApplyResources(this._checkBoxPackVariables, "_checkBoxPackVariables");
			this._checkBoxPackVariables.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxPackVariables, resources.GetString("_checkBoxPackVariables.Error"));
			this._checkBoxPackVariables.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxPackVariables, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxPackVariables.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxPackVariables, ((int)(resources.GetObject("_checkBoxPackVariables.IconPadding"))));
			this._checkBoxPackVariables.CheckedChanged += new System.EventHandler(this._checkBoxPackVariables_CheckedChanged);
			// 
			// _checkBoxTransmitChecksum
			// 
			this._checkBoxTransmitChecksum.AccessibleDescription = null;
			this._checkBoxTransmitChecksum.AccessibleName = null;
			resources.ApplyResources(this._checkBoxTransmitChecksum, "_checkBoxTransmitChecksum");
			this._checkBoxTransmitChecksum.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxTransmitChecksum, resources.GetString("_checkBoxTransmitChecksum.Error"));
			this._checkBoxTransmitChecksum.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxTransmitChecksum, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxTransmitChecksum.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxTransmitChecksum, ((int)(resources.GetObject("_checkBoxTransmitChecksum.IconPadding"))));
			this._checkBoxTransmitChecksum.CheckedChanged += new System.EventHandler(this._checkBoxTransmitChecksum_CheckedChanged);
			// 
			// _checkBoxAcknowledgement
			// 
			this._checkBoxAcknowledgement.AccessibleDescription = null;
			this._checkBoxAcknowledgement.AccessibleName = null;
			resources.ApplyResources(this._checkBoxAcknowledgement, "_checkBoxAcknowledgement");
			this._checkBoxAcknowledgement.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxAcknowledgement, resources.GetString("_checkBoxAcknowledgement.Error"));
			this._checkBoxAcknowledgement.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxAcknowledgement, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxAcknowledgement.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxAcknowledgement, ((int)(resources.GetObject("_checkBoxAcknowledgement.IconPadding"))));
			this._checkBoxAcknowledgement.CheckedChanged += new System.EventHandler(this._checkBoxAcknowledgement_CheckedChanged);
			// 
			// _checkBoxCyclecTransmission
			// 
			this._checkBoxCyclecTransmission.AccessibleDescription = null;
			this._checkBoxCyclecTransmission.AccessibleName = null;
			resources.ApplyResources(this._checkBoxCyclecTransmission, "_checkBoxCyclecTransmission");
			this._checkBoxCyclecTransmission.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxCyclecTransmission, resources.GetString("_checkBoxCyclecTransmission.Error"));
			this._checkBoxCyclecTransmission.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxCyclecTransmission, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxCyclecTransmission.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxCyclecTransmission, ((int)(resources.GetObject("_checkBoxCyclecTransmission.IconPadding"))));
			this._checkBoxCyclecTransmission.CheckedChanged += new System.EventHandler(this._checkBoxCyclecTransmission_CheckedChanged);
			// 
			// _checkBoxTransmitOnChange
			// 
			this._checkBoxTransmitOnChange.AccessibleDescription = null;
			this._checkBoxTransmitOnChange.AccessibleName = null;
			resources.ApplyResources(this._checkBoxTransmitOnChange, "_checkBoxTransmitOnChange");
			this._checkBoxTransmitOnChange.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxTransmitOnChange, resources.GetString("_checkBoxTransmitOnChange.Error"));
			this._checkBoxTransmitOnChange.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxTransmitOnChange, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxTransmitOnChange.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxTransmitOnChange, ((int)(resources.GetObject("_checkBoxTransmitOnChange.IconPadding"))));
			this._checkBoxTransmitOnChange.CheckedChanged += new System.EventHandler(this._checkBoxTransmitOnChange_CheckedChanged);
			// 
			// _checkBoxTransmitOnEvent
			// 
			this._checkBoxTransmitOnEvent.AccessibleDescription = null;
			this._checkBoxTransmitOnEvent.AccessibleName = null;
			resources.ApplyResources(this._checkBoxTransmitOnEvent, "_checkBoxTransmitOnEvent");
			this._checkBoxTransmitOnEvent.BackgroundImage = null;
			this._errorProvider.SetError(this._checkBoxTransmitOnEvent, resources.GetString("_checkBoxTransmitOnEvent.Error"));
			this._checkBoxTransmitOnEvent.Font = null;
			this._errorProvider.SetIconAlignment(this._checkBoxTransmitOnEvent, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_checkBoxTransmitOnEvent.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._checkBoxTransmitOnEvent, ((int)(resources.GetObject("_checkBoxTransmitOnEvent.IconPadding"))));
			this._checkBoxTransmitOnEvent.CheckedChanged += new System.EventHandler(this._checkBoxTransmitOnEvent_CheckedChanged);
			// 
			// _labelInterval
			// 
			this._labelInterval.AccessibleDescription = null;
			this._labelInterval.AccessibleName = null;
			resources.ApplyResources(this._labelInterval, "_labelInterval");
			this._errorProvider.SetError(this._labelInterval, resources.GetString("_labelInterval.Error"));
			this._labelInterval.Font = null;
			this._errorProvider.SetIconAlignment(this._labelInterval, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelInterval.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelInterval, ((int)(resources.GetObject("_labelInterval.IconPadding"))));
			// 
			// _textBoxInterval
			// 
			this._textBoxInterval.AccessibleDescription = null;
			this._textBoxInterval.AccessibleName = null;
			resources.ApplyResources(this._textBoxInterval, "_textBoxInterval");
			this._textBoxInterval.BackgroundImage = null;
			this._errorProvider.SetError(this._textBoxInterval, resources.GetString("_textBoxInterval.Error"));
			this._textBoxInterval.Font = null;
			this._errorProvider.SetIconAlignment(this._textBoxInterval, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxInterval.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._textBoxInterval, ((int)(resources.GetObject("_textBoxInterval.IconPadding"))));
			this._textBoxInterval.TextChanged += new System.EventHandler(this._textBoxInterval_TextChanged);
			// 
			// _textBoxMinimumGap
			// 
			this._textBoxMinimumGap.AccessibleDescription = null;
			this._textBoxMinimumGap.AccessibleName = null;
			resources.ApplyResources(this._textBoxMinimumGap, "_textBoxMinimumGap");
			this._textBoxMinimumGap.BackgroundImage = null;
			this._errorProvider.SetError(this._textBoxMinimumGap, resources.GetString("_textBoxMinimumGap.Error"));
			this._textBoxMinimumGap.Font = null;
			this._errorProvider.SetIconAlignment(this._textBoxMinimumGap, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxMinimumGap.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._textBoxMinimumGap, ((int)(resources.GetObject("_textBoxMinimumGap.IconPadding"))));
			this._textBoxMinimumGap.TextChanged += new System.EventHandler(this._textBoxMinimumGap_TextChanged);
			// 
			// _labelMinimumGap
			// 
			this._labelMinimumGap.AccessibleDescription = null;
			this._labelMinimumGap.AccessibleName = null;
			resources.ApplyResources(this._labelMinimumGap, "_labelMinimumGap");
			this._errorProvider.SetError(this._labelMinimumGap, resources.GetString("_labelMinimumGap.Error"));
			this._labelMinimumGap.Font = null;
			this._errorProvider.SetIconAlignment(this._labelMinimumGap, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelMinimumGap.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelMinimumGap, ((int)(resources.GetObject("_labelMinimumGap.IconPadding"))));
			// 
			// _textBoxVariable
			// 
			this._textBoxVariable.AccessibleDescription = null;
			this._textBoxVariable.AccessibleName = null;
			resources.ApplyResources(this._textBoxVariable, "_textBoxVariable");
			this._textBoxVariable.BackgroundImage = null;
			this._errorProvider.SetError(this._textBoxVariable, resources.GetString("_textBoxVariable.Error"));
			this._textBoxVariable.Font = null;
			this._errorProvider.SetIconAlignment(this._textBoxVariable, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_textBoxVariable.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._textBoxVariable, ((int)(resources.GetObject("_textBoxVariable.IconPadding"))));
			this._textBoxVariable.TextChanged += new System.EventHandler(this._textBoxVariable_TextChanged);
			// 
			// _labelVariable
			// 
			this._labelVariable.AccessibleDescription = null;
			this._labelVariable.AccessibleName = null;
			resources.ApplyResources(this._labelVariable, "_labelVariable");
			this._errorProvider.SetError(this._labelVariable, resources.GetString("_labelVariable.Error"));
			this._labelVariable.Font = null;
			this._errorProvider.SetIconAlignment(this._labelVariable, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelVariable.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelVariable, ((int)(resources.GetObject("_labelVariable.IconPadding"))));
			// 
			// _comboBoxTask
			// 
			this._comboBoxTask.AccessibleDescription = null;
			this._comboBoxTask.AccessibleName = null;
			resources.ApplyResources(this._comboBoxTask, "_comboBoxTask");
			this._comboBoxTask.BackgroundImage = null;
			this._errorProvider.SetError(this._comboBoxTask, resources.GetString("_comboBoxTask.Error"));
			this._comboBoxTask.Font = null;
			this._errorProvider.SetIconAlignment(this._comboBoxTask, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_comboBoxTask.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._comboBoxTask, ((int)(resources.GetObject("_comboBoxTask.IconPadding"))));
			this._comboBoxTask.SelectedIndexChanged += new System.EventHandler(this._comboBoxTask_SelectedIndexChanged);
			// 
			// _labelTask
			// 
			this._labelTask.AccessibleDescription = null;
			this._labelTask.AccessibleName = null;
			resources.ApplyResources(this._labelTask, "_labelTask");
			this._errorProvider.SetError(this._labelTask, resources.GetString("_labelTask.Error"));
			this._labelTask.Font = null;
			this._errorProvider.SetIconAlignment(this._labelTask, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_labelTask.IconAlignment"))));
			this._errorProvider.SetIconPadding(this._labelTask, ((int)(resources.GetObject("_labelTask.IconPadding"))));
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			resources.ApplyResources(this._errorProvider, "_errorProvider");
			// 
			// NetVarPropertiesControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this._labelTask);
			this.Controls.Add(this._comboBoxTask);
			this.Controls.Add(this._textBoxVariable);
			this.Controls.Add(this._labelVariable);
			this.Controls.Add(this._textBoxMinimumGap);
			this.Controls.Add(this._labelMinimumGap);
			this.Controls.Add(this._textBoxInterval);
			this.Controls.Add(this._labelInterval);
			this.Controls.Add(this._checkBoxTransmitOnEvent);
			this.Controls.Add(this._checkBoxTransmitOnChange);
			this.Controls.Add(this._checkBoxCyclecTransmission);
			this.Controls.Add(this._checkBoxAcknowledgement);
			this.Controls.Add(this._checkBoxTransmitChecksum);
			this.Controls.Add(this._checkBoxPackVariables);
			this.Controls.Add(this._textBoxListIdentifier);
			this.Controls.Add(this._labelListIdentifier);
			this.Controls.Add(this._buttonNetworkSettings);
			this.Controls.Add(this._comboBoxNetworktype);
			this.Controls.Add(this._labelNetworktype);
			this._errorProvider.SetError(this, resources.GetString("$this.Error"));
			this.Font = null;
			this._errorProvider.SetIconAlignment(this, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("$this.IconAlignment"))));
			this._errorProvider.SetIconPadding(this, ((int)(resources.GetObject("$this.IconPadding"))));
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
		#endregion

		#region Parameter and data

		private System.Windows.Forms.Label _labelNetworktype;
		/// <summary>
		/// Filled by Reload with the target's protocol names plus one empty entry. SelectedIndex
		/// stays -1 when the stored name is not in the list, and CheckInputs reports that.
		/// </summary>
		private System.Windows.Forms.ComboBox _comboBoxNetworktype;
		private System.Windows.Forms.Button _buttonNetworkSettings;
		private System.Windows.Forms.Label _labelListIdentifier;
		private System.Windows.Forms.TextBox _textBoxListIdentifier;
		private System.Windows.Forms.CheckBox _checkBoxPackVariables;
		private System.Windows.Forms.CheckBox _checkBoxTransmitChecksum;
		private System.Windows.Forms.CheckBox _checkBoxAcknowledgement;
		private System.Windows.Forms.CheckBox _checkBoxCyclecTransmission;
		private System.Windows.Forms.CheckBox _checkBoxTransmitOnChange;
		private System.Windows.Forms.CheckBox _checkBoxTransmitOnEvent;
		private System.Windows.Forms.Label _labelInterval;
		private System.Windows.Forms.TextBox _textBoxInterval;
		private System.Windows.Forms.TextBox _textBoxMinimumGap;
		private System.Windows.Forms.Label _labelMinimumGap;
		private System.Windows.Forms.TextBox _textBoxVariable;
		private System.Windows.Forms.Label _labelVariable;
		private System.Windows.Forms.ComboBox _comboBoxTask;
		private System.Windows.Forms.Label _labelTask;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		
		private static readonly Guid GUID_NWVAROBJECT = new Guid("{8F15AD89-8DD4-4cde-8CE8-E2F84059ACB3}");

		/// <summary>
		/// Set once by Initialize; every read and write of the edited object goes through it.
		/// </summary>
		private Core.Objects.IEditor _editor;

		/// <summary>
		/// Cached by Reload and used only by CheckInputs for the interval and minimum-gap range
		/// checks. Before the first Reload it is null, so the `is` tests fail and only the syntax
		/// check applies.
		/// </summary>
		private ApplicationObject.INetVarTargetSettings _nwTarget;
		/// <summary>
		/// Set while Reload fills the controls, so the change events raised by those assignments do
		/// not write the same values back into the object being edited.
		/// </summary>
		private bool _bDuringReload = false;

		/// <summary>
		/// One scanner and token are shared by every instance of the control. CheckDuration
		/// re-initializes the scanner with new text on each call, so no scan state carries over
		/// between calls.
		/// </summary>
		private static Core.LanguageModel.IScanner s_scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
		private static Core.LanguageModel.IToken s_token;

		#endregion

		#region IView Member
		//-----------------------------------
		/// <summary>
		/// Gets the editors Window control 
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			// The view is this control itself, so the host embeds it directly.
			get
			{
				return this;
			}
		}

		#endregion

		#region IPropertiesEditorView Member
		//------------------------------------
		
		public void Initialize(Core.Objects.IEditor editor)
		{
			// A null editor is rejected at once, rather than failing later on the first delegated
			// call.
			if (editor==null)
				throw new ArgumentNullException("editor");

			_editor = editor;
		}

		/// <summary>
		/// Reload, the settings dialog, CheckVariable and GetTaskNames read through this. Writes go
		/// through GetObjectToModify instead.
		/// </summary>
		public Core.Objects.IMetaObject GetObjectToRead()
		{			
			return _editor.GetObjectToRead();
		}

		/// <summary>
		/// Can return null. GetNetVarPropertiesToModify and the settings button both check for that
		/// and then store nothing.
		/// </summary>
		public Core.Objects.IMetaObject GetObjectToModify()
		{			
			return _editor.GetObjectToModify();
		}

		public Guid ObjectGuid
		{
			get { return _editor.ObjectGuid; }
		}

		/// <summary>
		/// Copies the network-variable settings of the list into the controls. It also rebuilds the
		/// task and protocol lists, updates the enabled states and validates. The flag is set
		/// first, and the finally block clears it even if a lookup throws.
		/// </summary>
		public void Reload()
		{
			try
			{
				_bDuringReload = true;
				Core.Objects.IMetaObject metaObject = GetObjectToRead();
				Debug.Assert(metaObject!=null);
				// Reload expects the read object to be an IGVLObject2 with a parent application;
				// the later calls use both results without a null check.
				GVLObject.IGVLObject2 gvlObject = metaObject.Object as GVLObject.IGVLObject2;
				ApplicationObject.IApplicationObject2 app = FindApplication(gvlObject);
				GVLObject.INetVarProperties netvarProp = gvlObject.NetVarProperties;
				// When no settings exist yet, a fresh set is created only to supply display
				// values. Unlike GetNetVarPropertiesToModify, it is not assigned back, so
				// reloading leaves the object unchanged.
				if (netvarProp == null)
					netvarProp = gvlObject.CreateNetVarProperties();

				// The settings button is enabled only when a protocol is named and its library
				// exposes at least one parameter. With an empty name, or a library that is null or
				// has an empty parameter array, the button stays disabled.
				if (netvarProp.ProtocolName!=string.Empty)
				{
					ApplicationObject.INetVarLibrary library = app.InsertLibrary(netvarProp.ProtocolName);
					if (library != null && library.Parameter != null && library.Parameter.Length > 0)
						_buttonNetworkSettings.Enabled = true;
					else
						_buttonNetworkSettings.Enabled = false;
				}
				else
				{
					_buttonNetworkSettings.Enabled = false;
				}
				
				// Kept for CheckInputs, which asks it for protocol-specific minimum and maximum
				// intervals.
				_nwTarget = app.NetVarTargetSettings;
				Debug.Assert(_nwTarget!=null);
				// The task list is rebuilt on every Reload, so tasks added or removed in the
				// project appear after the next reload.
				_comboBoxTask.Items.Clear();
				ArrayList taskNames = GetTaskNames();
				foreach (string taskName in taskNames)
				{
					_comboBoxTask.Items.Add(taskName);
				}
				// Assigning Text selects the matching list item if there is one. Otherwise
				// SelectedIndex stays -1, and CheckInputs flags the task when any transmission
				// mode is on.
				_comboBoxTask.Text = netvarProp.TaskName;
				
				ArrayList protocolNames = _nwTarget.GetProtocolNames();   
				
				
				_comboBoxNetworktype.Items.Clear();
				foreach (string protocolName in protocolNames)
				{
					_comboBoxNetworktype.Items.Add(protocolName);
				}
				// The trailing empty entry lets the user choose no protocol. Picking it stores an
				// empty protocol name and disables the settings button.
				_comboBoxNetworktype.Items.Add(string.Empty);

				_comboBoxNetworktype.Text = netvarProp.ProtocolName;

				_textBoxListIdentifier.Text = netvarProp.ListIdentifier;

				_checkBoxPackVariables.Checked = netvarProp.PackVariables;
				_checkBoxTransmitChecksum.Checked = netvarProp.Checksum;
				_checkBoxAcknowledgement.Checked = netvarProp.Acknowledge;

				_checkBoxCyclecTransmission.Checked = netvarProp.TransmitCyclic;
				_checkBoxTransmitOnChange.Checked = netvarProp.TransmitOnChange;
				_checkBoxTransmitOnEvent.Checked = netvarProp.TransmitOnEvent;
				_textBoxInterval.Text = netvarProp.Interval;
				_textBoxMinimumGap.Text = netvarProp.MinimumGap;
				_textBoxVariable.Text = netvarProp.EventVariable;
				// Enabled states must follow the checkbox values just loaded, because the checkbox
				// handlers that normally update them return early during reload.
				InitTransmissionTypeControls();

				this.CheckInputs();
			}
			finally 
			{
				_bDuringReload = false;
			}
		}

		/// <summary>
		/// Has no body; this view uses the editor given to Initialize and never binds its own
		/// object.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
		}

		public int ProjectHandle
		{
			get { return _editor.ProjectHandle; }
		}

		/// <summary>
		/// Has no body because each change handler writes its value into the modifiable object as
		/// soon as the control changes.
		/// </summary>
		public void Save(bool bCommit)
		{
		}

		//---------------------------------------
		#endregion
		
		#region private Methods
		
		private GVLObject.INetVarProperties GetNetVarPropertiesToModify()
		{			
			// Returns null when the editor cannot provide a modifiable object, and every handler
			// then skips its write. If the list has no settings yet, it creates them and attaches
			// them, so the first edit is kept.
			Core.Objects.IMetaObject gvl = GetObjectToModify();
			if (gvl == null)
				return null;
			GVLObject.IGVLObject2 gvlObject = (GVLObject.IGVLObject2)gvl.Object;
			GVLObject.INetVarProperties netvarProp = gvlObject.NetVarProperties;
			if (netvarProp == null)
			{
				netvarProp = gvlObject.CreateNetVarProperties();
				gvlObject.NetVarProperties = netvarProp;
			}
			return netvarProp;
		}

		/// <summary>
		/// Builds the parameter array from the protocol library and overlays the values already
		/// stored in the list. It then shows the dialog, and on OK writes the whole array back
		/// through the modifiable object.
		/// </summary>
		private void _buttonNetworkSettings_Click(object sender, System.EventArgs e)
		{
			Core.Objects.IMetaObject gvl = GetObjectToRead();
			Debug.Assert(gvl!=null);
			GVLObject.IGVLObject2 gvlObject = gvl.Object as GVLObject.IGVLObject2;
			ApplicationObject.IApplicationObject2 app = FindApplication(gvlObject);
			ApplicationObject.INetVarLibrary library = app.InsertLibrary(gvlObject.NetVarProperties.ProtocolName);
			if (library==null)
				return;
			ApplicationObject.INetVarParameter[] aVarParam = library.Parameter;
			if (aVarParam.Length==0)
				return;
			foreach (ApplicationObject.INetVarParameter varParam in aVarParam)
			{
				string stParamValue = string.Empty;
				// A parameter keeps the library's value unless the list stores a value under the
				// same name.
				if (gvlObject.NetVarProperties.GetParameterValue(varParam.Name, out stParamValue))
					varParam.Value = stParamValue;
					
			}
			NetworkProtocolSettings dialog = new NetworkProtocolSettings(aVarParam);
			// Appends the list's name to the dialog's resource-defined caption.
			dialog.Text += gvlObject.MetaObject.Name;
			DialogResult result = dialog.ShowDialog();
			// The result is captured before disposal, so closing the dialog does not lose it; the
			// edited values live in aVarParam, not in the dialog.
			dialog.Dispose();
			if (result == DialogResult.OK)
			{
				// The object is fetched again for modification. When none is available, the
				// dialog's edits are discarded.
				gvl = GetObjectToModify();
				if (gvl != null)
				{
					gvlObject = gvl.Object as GVLObject.IGVLObject2;
					gvlObject.NetVarProperties.Parameter = aVarParam;
				}
			}
		}
		/// <summary>
		/// Writes the chosen protocol and makes sure its library is inserted into the application.
		/// It then sets the settings button the same way Reload does and revalidates.
		/// </summary>
		private void _comboBoxNetworktype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			// Text typed into the combo box that matches no item leaves SelectedIndex at -1, so
			// nothing is written, but CheckInputs still runs.
			if (_comboBoxNetworktype.SelectedIndex >=0)
			{
				netvarprop.ProtocolName = _comboBoxNetworktype.Text.Trim();

				if (netvarprop.ProtocolName != string.Empty)
				{
					Core.Objects.IMetaObject gvl = GetObjectToRead();
					Debug.Assert(gvl!=null);
					GVLObject.IGVLObject2 gvlObject = gvl.Object as GVLObject.IGVLObject2;
					ApplicationObject.IApplicationObject2 app = FindApplication(gvlObject);
					ApplicationObject.INetVarLibrary library = app.InsertLibrary(gvlObject.NetVarProperties.ProtocolName);
					// Queued library precompile contexts are processed only when the language
					// model manager supports ILanguageModelManager9; with other managers this step
					// is skipped.
					if (Core.SystemInstances.LanguageModelMgr is LanguageModel.ILanguageModelManager9)
					    (Core.SystemInstances.LanguageModelMgr as LanguageModel.ILanguageModelManager9).ProcessQueuedLibraryPreCompileContexts(true);
					if (library != null && library.Parameter != null && library.Parameter.Length > 0)
						_buttonNetworkSettings.Enabled = true;
					else
						_buttonNetworkSettings.Enabled = false;
				}
				else
				{
					_buttonNetworkSettings.Enabled = false;
				}
			}
			CheckInputs();
		}

		/// <summary>
		/// Like the protocol combo box, only a selected list item is stored, trimmed; CheckInputs
		/// then updates the task error icon.
		/// </summary>
		private void _comboBoxTask_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			if (_comboBoxTask.SelectedIndex >=0)
			{
				netvarprop.TaskName = _comboBoxTask.Text.Trim();
			}
			CheckInputs();
		}

		/// <summary>
		/// Each transmission-mode handler stores its flag, then updates which text boxes are
		/// editable, then revalidates. Validation reads the checkboxes, so the order does not
		/// change the result.
		/// </summary>
		private void _checkBoxCyclecTransmission_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.TransmitCyclic = _checkBoxCyclecTransmission.Checked;
			InitTransmissionTypeControls();
			CheckInputs();
		}

		private void _checkBoxTransmitOnChange_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.TransmitOnChange = _checkBoxTransmitOnChange.Checked;
			InitTransmissionTypeControls();
			CheckInputs();
		}
		private void _checkBoxTransmitOnEvent_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.TransmitOnEvent = _checkBoxTransmitOnEvent.Checked;
			InitTransmissionTypeControls();
			CheckInputs();
		}

		/// <summary>
		/// The trimmed text is stored on every keystroke, valid or not; CheckInputs only shows an
		/// error icon and does not block the write.
		/// </summary>
		private void _textBoxInterval_TextChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.Interval = _textBoxInterval.Text.Trim();
			CheckInputs();
		}

		private void _textBoxMinimumGap_TextChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			// Like the interval, the minimum gap is stored trimmed before validation.
			netvarprop.MinimumGap = _textBoxMinimumGap.Text.Trim();
			CheckInputs();
		}

		private void _textBoxVariable_TextChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			// The variable name is stored trimmed; CheckVariable later resolves this same trimmed
			// text.
			netvarprop.EventVariable = _textBoxVariable.Text.Trim();
			CheckInputs();
		}

		private void _textBoxListIdentifier_TextChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			// The list identifier is stored as text; CheckWORD only marks it when it is not a
			// 16-bit unsigned number.
			netvarprop.ListIdentifier = _textBoxListIdentifier.Text.Trim();
			CheckInputs();
		}

		/// <summary>
		/// The pack, checksum and acknowledgement handlers skip CheckInputs because no rule there
		/// depends on these three flags.
		/// </summary>
		private void _checkBoxPackVariables_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.PackVariables = _checkBoxPackVariables.Checked;
		}

		private void _checkBoxTransmitChecksum_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.Checksum = _checkBoxTransmitChecksum.Checked;
		}

		private void _checkBoxAcknowledgement_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_bDuringReload)
				return;
			GVLObject.INetVarProperties netvarprop = GetNetVarPropertiesToModify();
			if (netvarprop == null)
				return;
			netvarprop.Acknowledge = _checkBoxAcknowledgement.Checked;
		}
		/// <summary>
		/// Recomputes the error icon of every checked field from the current control state alone.
		/// An empty message clears an icon. The alignment is set only when an error is shown.
		/// </summary>
		private void CheckInputs()
		{
			string stMessage;
			// A protocol and a task are required only while at least one transmission mode is
			// checked; with all three unchecked, both icons are cleared.
			if (_comboBoxNetworktype.SelectedIndex >=0 || !NetVarsEnabled())
			{
				_errorProvider.SetError(_comboBoxNetworktype, "");
			}
			else
			{
                // Reload always adds the empty protocol entry, so after a reload the count is at
                // least one and the second message is the one shown.
                if (_comboBoxNetworktype.Items.Count == 0)
                {
                    stMessage =
                        I18N("NoNetworkProtocolDefined");
                }
                else
                {
                    stMessage =
                        I18N("NetworkProtocolNotDefined");
                }

                _errorProvider.SetError(_comboBoxNetworktype, stMessage);
				_errorProvider.SetIconAlignment(_comboBoxNetworktype, ErrorIconAlignment.MiddleLeft);
			}
			if (_comboBoxTask.SelectedIndex >=0 || !NetVarsEnabled())
			{
				_errorProvider.SetError(_comboBoxTask, "");
			}
			else
			{
                if (_comboBoxTask.Items.Count == 0)
                {
                    stMessage =
                        I18N("NoTaskDefined");
                }
                else
                {
                    stMessage =
                        I18N("TaskNotDefined");
                }

                _errorProvider.SetError(_comboBoxTask, stMessage);
                _errorProvider.SetIconAlignment(_comboBoxTask, ErrorIconAlignment.MiddleLeft);
			}
			
			// The interval is checked only when cyclic transmission is on. First it must be a
			// duration literal. Then, if the target supports INetVarTargetSetting2, it is compared
			// with the protocol's bounds.
			if (_checkBoxCyclecTransmission.Checked)
			{
                if (!CheckDuration(_textBoxInterval.Text.Trim()))
                {
                    _errorProvider.SetError(_textBoxInterval,I18N("TimeConstantExpected"));
					_errorProvider.SetIconAlignment(_textBoxInterval, ErrorIconAlignment.MiddleLeft);
				}
				else
				{
					Boolean bOutOfRange = false;
					if (_nwTarget is ApplicationObject.INetVarTargetSetting2)
					{
						ApplicationObject.INetVarTargetSetting2 nwTarget = _nwTarget as ApplicationObject.INetVarTargetSetting2;
						
						UInt32 interval = nwTarget.ScanDuration(_textBoxInterval.Text.Trim());
						
						if (interval == 0)
						{
							_errorProvider.SetError(_textBoxInterval,I18N("TimeConstantExpected"));
							_errorProvider.SetIconAlignment(_textBoxInterval, ErrorIconAlignment.MiddleLeft);
						}
						else
						{
							string stMinInterval = nwTarget.GetMinInterval(_comboBoxNetworktype.Text);
							if (!String.IsNullOrEmpty(stMinInterval))
							{
								UInt32 minInterval = nwTarget.ScanDuration(stMinInterval);
								// A bound that is empty or scans to 0 is ignored. When both bounds
								// fail, the maximum message, set later, replaces the minimum one.
								if (minInterval > 0 && interval < minInterval) 
								{
									bOutOfRange = true;
									_errorProvider.SetError(_textBoxInterval,I18N("MinInterval", stMinInterval));
									_errorProvider.SetIconAlignment(_textBoxInterval, ErrorIconAlignment.MiddleLeft);
								}
							}
							string stMaxInterval = nwTarget.GetMaxInterval(_comboBoxNetworktype.Text);
							if (!String.IsNullOrEmpty(stMaxInterval))
							{
								UInt32 maxInterval = nwTarget.ScanDuration(stMaxInterval);
								if (maxInterval > 0 && interval > maxInterval) 
								{
									bOutOfRange = true;
									_errorProvider.SetError(_textBoxInterval,I18N("MaxInterval", stMaxInterval));
									_errorProvider.SetIconAlignment(_textBoxInterval, ErrorIconAlignment.MiddleLeft);
								}
							}
						}
						
						
					}
					// The icon is cleared only when neither bound was crossed; for a target
					// without INetVarTargetSetting2, passing CheckDuration alone clears it.
					if (!bOutOfRange)
						_errorProvider.SetError(_textBoxInterval,"");
				}
			}
			else
			{
				_errorProvider.SetError(_textBoxInterval, "");
			}

			if (_checkBoxTransmitOnChange.Checked)
			{
				
				// The minimum gap is optional: empty text clears its icon. Non-empty text goes
				// through the same syntax and range checks as the interval.
				if (_textBoxMinimumGap.Text.Trim() != string.Empty)
				{
					if (!CheckDuration(_textBoxMinimumGap.Text))
					{
						_errorProvider.SetError(_textBoxMinimumGap,I18N("TimeConstantExpected"));
						_errorProvider.SetIconAlignment(_textBoxMinimumGap, ErrorIconAlignment.MiddleLeft);
					}
					else
					{
						Boolean bOutOfRange = false;
						if (_nwTarget is ApplicationObject.INetVarTargetSetting2)
						{
							ApplicationObject.INetVarTargetSetting2 nwTarget = _nwTarget as ApplicationObject.INetVarTargetSetting2;
							
							UInt32 interval = nwTarget.ScanDuration(_textBoxMinimumGap.Text.Trim());
							
							if (interval == 0)
							{
								_errorProvider.SetError(_textBoxMinimumGap,I18N("TimeConstantExpected"));
								_errorProvider.SetIconAlignment(_textBoxMinimumGap, ErrorIconAlignment.MiddleLeft);
							}
							else
							{
								string stMinInterval = nwTarget.GetMinInterval(_comboBoxNetworktype.Text);
								if (!String.IsNullOrEmpty(stMinInterval))
								{
									UInt32 minInterval = nwTarget.ScanDuration(stMinInterval);
									if (minInterval > 0 && interval < minInterval) 
									{
										bOutOfRange = true;
										_errorProvider.SetError(_textBoxMinimumGap,I18N("MinInterval", stMinInterval));
										_errorProvider.SetIconAlignment(_textBoxMinimumGap, ErrorIconAlignment.MiddleLeft);
									}
								}
								string stMaxInterval = nwTarget.GetMaxInterval(_comboBoxNetworktype.Text);
								if (!String.IsNullOrEmpty(stMaxInterval))
								{
									UInt32 maxInterval = nwTarget.ScanDuration(stMaxInterval);
									if (maxInterval > 0 && interval > maxInterval) 
									{
										bOutOfRange = true;
										_errorProvider.SetError(_textBoxMinimumGap,I18N("MaxInterval", stMaxInterval));
										_errorProvider.SetIconAlignment(_textBoxMinimumGap, ErrorIconAlignment.MiddleLeft);
									}
								}
							}
						}
						
						if (!bOutOfRange)
							_errorProvider.SetError(_textBoxMinimumGap,"");
					}
				}
				else
				{
					_errorProvider.SetError(_textBoxMinimumGap,"");
				}
			}
			else
			{
				_errorProvider.SetError(_textBoxMinimumGap, "");
			}

			if (_checkBoxTransmitOnEvent.Checked)
			{
				// On-event transmission needs a variable that resolves to a single BOOL, or to an
				// array whose base type is BOOL; see CheckVariable.
				if (!CheckVariable(_textBoxVariable.Text.Trim()))
				{
					_errorProvider.SetError(_textBoxVariable,I18N("VarOfTypeBOOLExpected"));
					_errorProvider.SetIconAlignment(_textBoxVariable, ErrorIconAlignment.MiddleLeft);
				}
				else
				{
					_errorProvider.SetError(_textBoxVariable,"");
				}
			}
			else
			{
				_errorProvider.SetError(_textBoxVariable, "");
			}

			// The list identifier is checked whatever modes are on. For example, "65535" passes,
			// while "65536", "-1" and an empty box fail.
			if (!CheckWORD(_textBoxListIdentifier.Text.Trim()))
			{
				_errorProvider.SetError(_textBoxListIdentifier,I18N("IntegerConstantExpected"));
				_errorProvider.SetIconAlignment(_textBoxListIdentifier, ErrorIconAlignment.MiddleLeft);
			}
			else
			{
				_errorProvider.SetError(_textBoxListIdentifier,"");
			}
		}

		private bool CheckWORD(string stDWORD)
		{
			try{
				// ushort.Parse throws on empty, non-numeric or out-of-range text, and the catch
				// turns every such exception into false.
				ushort nTemp = ushort.Parse(stDWORD);
				return true;
			} catch{
				return false;
			}
		}
		
		/// <summary>
		/// Accepts only text that scans as exactly one time literal with a non-zero duration. A
		/// leading non-time token, a true flag from GetDuration, or any trailing token makes it
		/// fail.
		/// </summary>
		private bool CheckDuration(string stDuration)
		{
			uint nResult = 0;
			s_scanner.Initialize(stDuration);
			if(s_scanner.GetNext(ref s_token) == LanguageModel.TokenType.Time)
			{
				bool t = false;
				s_scanner.GetDuration(s_token, ref nResult, ref t);
				if(t==true)
					return false;
				// Requiring EOF after the literal rejects text with anything following the
				// literal.
				if (s_scanner.GetNext(ref s_token)!= LanguageModel.TokenType.EOF)
					return false;
				if (nResult==0)
					return false;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Resolves the name in the precompile context of the list's parent object. No match or
		/// several matches fail, and so does a missing type. Any exception during lookup also
		/// counts as failure.
		/// </summary>
		private bool CheckVariable(string stVarName)
		{
			if (stVarName.Length == 0)
				return false;

			try{
				LanguageModel.IPreCompileContext context = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(_editor.GetObjectToRead().ParentObjectGuid);
				LanguageModel.IIdentifierInfo[] infos = context.GetIdentifierInfo(Guid.Empty, stVarName);
				if (infos.Length != 1)
					return false;

				if (infos[0].Type == null)
					return false;
				
				string stType;
				// For an array, the element type is compared, so an array of BOOL is accepted as
				// well as a plain BOOL.
				if (LanguageModel.TypeClass.Array == infos[0].Type.Class)
					stType = ((LanguageModel.IArrayType)infos[0].Type).Base.ToString();
				else
					stType = infos[0].Type.ToString();
				// The type name is compared upper-cased, so any letter case of bool matches.
				if (stType.ToUpperInvariant() != "BOOL")
					return false;
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// True when at least one of the three transmission modes is checked; CheckInputs uses it
		/// to decide whether a protocol and a task are required.
		/// </summary>
		private bool NetVarsEnabled()
		{
			return (_checkBoxCyclecTransmission.Checked || _checkBoxTransmitOnChange.Checked || _checkBoxTransmitOnEvent.Checked);
		}
		
		/// <summary>
		/// Each text box is editable exactly when its transmission-mode checkbox is checked:
		/// interval with cyclic, minimum gap with on-change, variable with on-event.
		/// </summary>
		private void InitTransmissionTypeControls()
		{
			if (_checkBoxCyclecTransmission.Checked)
			{
				_textBoxInterval.Enabled = true;
			}
			else
			{
				_textBoxInterval.Enabled = false;
			}
			if (_checkBoxTransmitOnChange.Checked)
				_textBoxMinimumGap.Enabled = true;
			else
				_textBoxMinimumGap.Enabled = false;
			if (_checkBoxTransmitOnEvent.Checked)
			{
				_textBoxVariable.Enabled = true;
			}
			else
			{
				_textBoxVariable.Enabled = false;
			}
		}
		
		/// <summary>
		/// Gathers the task names from every task-configuration child of the list's parent
		/// application. It returns an empty list when the parent is not an application. Names from
		/// several task configurations are all appended, duplicates included.
		/// </summary>
		public System.Collections.ArrayList GetTaskNames()
		{
			ArrayList taskNames = new ArrayList();
			Core.Objects.IMetaObject gvlMetaObject = GetObjectToRead();
			Core.Objects.IMetaObjectStub parentApp = 
				Core.SystemInstances.ObjectMgr.GetMetaObjectStub(gvlMetaObject.ProjectHandle, gvlMetaObject.ParentObjectGuid);
			if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(parentApp.ObjectType)) 
			{
				Core.Objects.IMetaObject app = Core.SystemInstances.ObjectMgr.GetObjectToRead(gvlMetaObject.ProjectHandle, gvlMetaObject.ParentObjectGuid);
				Guid[] subobjectGuids = app.SubObjectGuids;
				foreach (Guid child in subobjectGuids)
				{
					Core.Objects.IMetaObjectStub metaTaskConfig = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(gvlMetaObject.ProjectHandle, child);
					Type runtimeType = metaTaskConfig.ObjectType;
					if (typeof(TaskConfig.ITaskConfigObject).IsAssignableFrom(runtimeType)) 
					{
						Core.Objects.IMetaObject taskConfigMetaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(gvlMetaObject.ProjectHandle, child);
						TaskConfig.ITaskConfigObject configTask = (TaskConfig.ITaskConfigObject)taskConfigMetaObject.Object;
						foreach (TaskConfig.ITaskObject task in configTask.Tasks)
						{
							taskNames.Add(task.Name);
						}
					}
				}
			}
			return taskNames;
        }
		/// <summary>
		/// The string is formatted only when arguments are given, so a resource text containing
		/// braces is returned as is when called without arguments.
		/// </summary>
		private string I18N(string st, params object[] args)
		{
		    if (args == null || args.Length == 0)
    			return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
		    else
    			return String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st), args);
		}
		/// <summary>
		/// Returns null when the parent is not an application or cannot be read. It also returns
		/// null when the parent does not implement IApplicationObject2.
		/// </summary>
		private static ApplicationObject.IApplicationObject2 FindApplication(GVLObject.IGVLObject gvl)
		{
			int projectHandle = gvl.MetaObject.ProjectHandle;
			Core.Objects.IMetaObjectStub parentApp = 
				Core.SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, gvl.MetaObject.ParentObjectGuid);
			if (typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(parentApp.ObjectType)) 
			{
				Core.Objects.IMetaObject app = Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, gvl.MetaObject.ParentObjectGuid);
				if (app == null)
					return null;
				return app.Object as ApplicationObject.IApplicationObject2;
			}
			return null;
		}
		#endregion
	}

	#endregion

}
