/*
 * Lets the user pick a system event, enter the name of the function it should call, choose an
 * implementation language and choose whether the function interface goes to the application or to
 * POUs. One constructor fixes the event to a given one. The other offers each supplied event that
 * the config window's event model does not already hold. Both constructors fill the language list
 * through FillLanguages and then run the name check once, so the OK button starts in the right
 * state. After the dialog closes with OK, the caller reads SelectedEvent, FunctionName,
 * AddToApplication and Factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
    /// <summary>
    /// Dialog for adding new events
    /// </summary>
    public class AddEventDialog : Form
    {
        /// <summary>
        /// FillLanguages compares this with each factory type's TypeGuidAttribute, and the factory
        /// carrying it becomes the preselected language.
        /// </summary>
        readonly static Guid GUID_STIMPLEMENTATIONOBJECTFACTORY = new Guid("{CC393387-A21C-4f68-A3E3-84C36951965D}");

        SysEventsConfigWindow _configWindow = null;
        private IContainer components;

        private Button _cancelButton;
        private Button _okButton;
        private ComboBox _cbEvents;
        private Label _labelEvent;
        private Label _lbDescriptionText;
        private Label _lbDescription;
        private Label _lbFunctionToCallText;
        private TextBox _tbFunctionName;
        private Label _lbLanguage;
        private ComboBox _cbLanguage;
        private ErrorProvider _errorProvider;
        private Label label1;
        private RadioButton _radioButtonPOUs;
        private RadioButton _radioButtonApplication;

        /// <summary>
        /// Constructor. the event is fixed
        /// </summary>
        /// <param name="sysevent">the new event(that will be added if the dialog is finished by ok) </param>
        /// <param name="configWindow">current event depiction </param>
        public AddEventDialog(ISysEvent sysevent, SysEventsConfigWindow configWindow)
        {
            // Must run first, since it creates the controls and wires the combo box and text box
            // handlers used below.
            InitializeComponent();

            _configWindow = configWindow;

            // Only one entry is added and the combo box is disabled, so the event cannot be
            // changed; setting SelectedIndex to 0 raises SelectedIndexChanged, which fills the
            // description label.
            _cbEvents.Items.Add(new EventInfo(sysevent));
            _cbEvents.SelectedIndex = 0;
            _cbEvents.Enabled = false;
            _radioButtonApplication.Checked = true;
            _radioButtonPOUs.Checked = false;

            FillLanguages(_cbLanguage);

            // Starts from the event's own function name. The explicit check below is still needed
            // because the Text setter raises TextChanged only when the text actually changes, for
            // example not when an empty name is assigned to an empty box.
            _tbFunctionName.Text = sysevent.FunctionToCallName;
            OnTextBoxFunctionNameTextChanged(null, null);       // check name
        }

        /// <summary>
        /// Constructor. show a list of possible new events
        /// </summary>
        /// <param name="sysevents">all available events the user can be choosen</param>
        /// <param name="configWindow">current event depation (event already embedded are filtered)</param>
        public AddEventDialog(ICollection<ISysEvent> sysevents, SysEventsConfigWindow configWindow)
        {
            InitializeComponent();

            _configWindow = configWindow;

            // filter all existing events in current depiction
            List<ISysEvent> current_events = configWindow.EventModel.GetEventList();
            bool b_transfer;
            foreach (ISysEvent e in sysevents)
            {
                b_transfer = true;
                foreach (ISysEvent c in current_events)
                {
                    if (e.IsEqualEvent(c))
                    {
                        b_transfer = false;
                        break;
                    }
                }
                if (b_transfer)
                {
                    _cbEvents.Items.Add(new EventInfo(e));
                }
            }
            // If every event is filtered out, the list stays empty and nothing is selected, so the
            // description stays blank and the name check keeps OK disabled.
            if (_cbEvents.Items.Count > 0)
            {
                _cbEvents.SelectedIndex = 0;
            }
            _radioButtonApplication.Checked = true;
            _radioButtonPOUs.Checked = false;

            FillLanguages(_cbLanguage);

            // Here the name box keeps its designer text; this call sets OK and the error marker
            // from that text.
            OnTextBoxFunctionNameTextChanged(null, null);       // check name
        }

        /// <summary>
        /// get the selected event to insert
        /// </summary>
        public ISysEvent SelectedEvent
        {
            get
            {
                EventInfo sel = _cbEvents.SelectedItem as EventInfo;

                return sel.SystemEvent;
            }
        }

        /// <summary>
        /// get the function name to call
        /// </summary>
        public string FunctionName
        {
            get
            {
                // Surrounding whitespace is dropped, which matches the trimmed text the name check
                // validated.
                return _tbFunctionName.Text.Trim();
            }
        }

        /// <summary>
        /// should the interrupt function interface be added to the application. Otherwise it should be added to POUs
        /// </summary>
        public bool AddToApplication
        {
            get
            {
                // False means the POU option is chosen; both constructors start with the
                // application option.
                return _radioButtonApplication.Checked;
            }
        }

        /// <summary>
        /// check the interrupt function name
        /// </summary>
        void OnTextBoxFunctionNameTextChanged(object sender, EventArgs e)
        {
            // Both constructors also call this directly with null arguments, which works because
            // sender and e are not used.
            string function_name = _tbFunctionName.Text.Trim();

            // An invalid name disables OK and shows the localized error next to the box.
            if (!Helper.CheckIdentifier(function_name))
            {
                _okButton.Enabled = false;
                _errorProvider.SetError(_tbFunctionName, Helper.I18N("InvalidFunctionName"));
            }
            else
            {
                _errorProvider.SetError(_tbFunctionName, null);
                // A valid name is not enough on its own: OK also needs an event to add, so it
                // stays off while the event list is empty.
                if (_cbEvents.Items.Count > 0)
                {
                    _okButton.Enabled = true;
                }
                else
                {
                    _okButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// if event is changed, update the description label
        /// </summary>
        void OnComboBoxEventsSelectedIndexChanged(object sender, EventArgs e)
        {
            EventInfo info = _cbEvents.SelectedItem as EventInfo;

            if (info != null)
            {
                _lbDescription.Text = info.SystemEvent.Description;
            }
            else
            {
                _lbDescription.Text = "";
            }
        }

        /// <summary>
        /// language factory selected by the user as interrupt implementation
        /// </summary>
        public IImplementationObjectFactory Factory
        {
            // Casts the selected language entry; FillLanguages adds only ImplObjectFactoryEntry
            // items.
            get { return ((ImplObjectFactoryEntry)_cbLanguage.SelectedItem).Factory; }
        }

        /// <summary>
        /// collect all available implementation object languages supporting interrupts and add them into combobox
        /// </summary>
        /// <param name="languages">the combobox for user selecting</param>
        public static void FillLanguages(ComboBox languages)
        {
            // First pass instantiates every plug-in type registered for
            // IImplementationObjectFactory. A type whose creation throws is left out, so one
            // failing plug-in does not stop the list from being built.
            ArrayList factories = new ArrayList();
            foreach (Guid guid in
            ComponentManager.Singleton.PlugInCache.GetTypesFast(
                                    typeof(IImplementationObjectFactory).FullName, null))
            {
                try
                {
                    object factory = ComponentManager.Singleton.CreateInstance(guid);
                    factories.Add(factory);
                }
                catch
                {
                    // do nothing
                }
            }

            try
            {
                ImplObjectFactoryEntry entry;
                int iIndex;
                int iIndexSTObject = 0;
                // BeginUpdate suppresses repainting while the list is rebuilt, and the finally
                // block makes sure EndUpdate runs even if an add throws.
                languages.BeginUpdate();
                languages.Items.Clear();
                foreach (IImplementationObjectFactory implObjFactory in factories)
                {
                    // Factories that implement IImplementationObjectFactory2 and report
                    // IsAvailable false are not listed; other factories are always listed.
                    if (implObjFactory is IImplementationObjectFactory2 && !((IImplementationObjectFactory2)implObjFactory).IsAvailable)
                    {
                        continue;
                    }

                    entry = new ImplObjectFactoryEntry(implObjFactory);
                    iIndex = languages.Items.Add(entry);
                    // Indexes come from Items.Add, so they refer to positions after filtering. For
                    // example, if the second listed entry carries the preselect GUID, index 1 is
                    // selected; with no match, index 0 is selected.
                    if (ImplObjectFactoryEntry.TypeGuid(implObjFactory.GetType()) == AddEventDialog.GUID_STIMPLEMENTATIONOBJECTFACTORY)
                    {
                        iIndexSTObject = iIndex;
                    }
                }
                languages.SelectedIndex = iIndexSTObject;
            }
            finally
            {
                languages.EndUpdate();
            }
        }

        /// <summary>
        /// clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container holds the ErrorProvider, so disposing it also releases that
            // provider.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEventDialog));
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._cbEvents = new System.Windows.Forms.ComboBox();
            this._labelEvent = new System.Windows.Forms.Label();
            this._lbDescriptionText = new System.Windows.Forms.Label();
            this._lbDescription = new System.Windows.Forms.Label();
            this._lbFunctionToCallText = new System.Windows.Forms.Label();
            this._tbFunctionName = new System.Windows.Forms.TextBox();
            this._lbLanguage = new System.Windows.Forms.Label();
            this._cbLanguage = new System.Windows.Forms.ComboBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this._radioButtonApplication = new System.Windows.Forms.RadioButton();
            this._radioButtonPOUs = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            // 
            // _cbEvents
            // 
            this._cbEvents.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbEvents.FormattingEnabled = true;
            resources.ApplyResources(this._cbEvents, "_cbEvents");
            this._cbEvents.Name = "_cbEvents";
            this._cbEvents.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxEventsSelectedIndexChanged);
            // 
            // _labelEvent
            // 
            resources.ApplyResources(this._labelEvent, "_labelEvent");
            this._labelEvent.Name = "_labelEvent";
            // 
            // _lbDescriptionText
            // 
            resources.ApplyResources(this._lbDescriptionText, "_lbDescriptionText");
            this._lbDescriptionText.Name = "_lbDescriptionText";
            // 
            // _lbDescription
            // 
            resources.ApplyResources(this._lbDescription, "_lbDescription");
            this._lbDescription.Name = "_lbDescription";
            // 
            // _lbFunctionToCallText
            // 
            resources.ApplyResources(this._lbFunctionToCallText, "_lbFunctionToCallText");
            this._lbFunctionToCallText.Name = "_lbFunctionToCallText";
            // 
            // _tbFunctionName
            // 
            resources.ApplyResources(this._tbFunctionName, "_tbFunctionName");
            this._tbFunctionName.Name = "_tbFunctionName";
            this._tbFunctionName.TextChanged += new System.EventHandler(this.OnTextBoxFunctionNameTextChanged);
            // 
            // _lbLanguage
            // 
            resources.ApplyResources(this._lbLanguage, "_lbLanguage");
            this._lbLanguage.Name = "_lbLanguage";
            // 
            // _cbLanguage
            // 
            this._cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbLanguage.FormattingEnabled = true;
            resources.ApplyResources(this._cbLanguage, "_cbLanguage");
            this._cbLanguage.Name = "_cbLanguage";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _radioButtonApplication
            // 
            resources.ApplyResources(this._radioButtonApplication, "_radioButtonApplication");
            this._radioButtonApplication.Name = "_radioButtonApplication";
            this._radioButtonApplication.TabStop = true;
            this._radioButtonApplication.UseVisualStyleBackColor = true;
            // 
            // _radioButtonPOUs
            // 
            resources.ApplyResources(this._radioButtonPOUs, "_radioButtonPOUs");
            this._radioButtonPOUs.Name = "_radioButtonPOUs";
            this._radioButtonPOUs.TabStop = true;
            this._radioButtonPOUs.UseVisualStyleBackColor = true;
            // 
            // AddEventDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._radioButtonPOUs);
            this.Controls.Add(this._radioButtonApplication);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._lbLanguage);
            this.Controls.Add(this._cbLanguage);
            this.Controls.Add(this._tbFunctionName);
            this.Controls.Add(this._lbFunctionToCallText);
            this.Controls.Add(this._lbDescription);
            this.Controls.Add(this._lbDescriptionText);
            this.Controls.Add(this._labelEvent);
            this.Controls.Add(this._cbEvents);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddEventDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
