using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.AlarmClass.Wizard
{
    /// <summary>
    /// The wizard page for creating an alarm class. The user may specify at creation
    /// time an alarm class template to copy properties from. An alarm configuration
    /// object must exist, to add the alarm class configuration.
    /// </summary>
    public class AlarmClassWizardPage : UserControl, IValidateableControl, IAlarmClassWizardModelListener
    {
        private System.Windows.Forms.Label _nameLabel;
        private System.Windows.Forms.TextBox _nameTextBox;
        private IconComboBox _cmbTemplates;
        private System.Windows.Forms.Label _lblCopyFromTemplate;

        IAlarmClassWizardViewListener _alarmClassWizardViewListener;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// True, if this view is updated by the controller - that e.g. avoids 
        /// vain calls to the controller, if it is already informed.
        /// </summary>
        bool _bFromController = false;

        /// <summary>
        /// Resource manager for the objectnames control
        /// </summary>
        System.Resources.ResourceManager _resourceMgr = new System.Resources.ResourceManager(typeof(Strings));

        /// <summary>
        /// The controls are created before the controller, which receives this page, is
        /// initialized.
        /// </summary>
        public AlarmClassWizardPage()
        {
            InitializeComponent();
            _alarmClassWizardViewListener = new AlarmClassWizardController(this);
            _alarmClassWizardViewListener.Initialize();
        }

        /// <summary>
        /// Returns the name control, that is used by the AlarmClassWizardFactory
        /// to restrict the character sert, and verify the object name.
        /// </summary>
        internal Control ObjectNameControl => this._nameTextBox;

        /// <summary>
        /// Release Visual misc resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// This method initializes the form design.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlarmClassWizardPage));
            this._nameLabel = new System.Windows.Forms.Label();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._cmbTemplates = new IconComboBox();
            this._lblCopyFromTemplate = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            // 
            // _cmbTemplates
            // 
            this._cmbTemplates.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbTemplates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbTemplates.FormattingEnabled = true;
            resources.ApplyResources(this._cmbTemplates, "_cmbTemplates");
            this._cmbTemplates.Name = "_cmbTemplates";
            this._cmbTemplates.SelectedIndexChanged += new System.EventHandler(this._cmbTemplates_SelectedIndexChanged);
            // 
            // _lblCopyFromTemplate
            // 
            resources.ApplyResources(this._lblCopyFromTemplate, "_lblCopyFromTemplate");
            this._lblCopyFromTemplate.Name = "_lblCopyFromTemplate";
            // 
            // AlarmClassWizardPage
            // 
            this.Controls.Add(this._lblCopyFromTemplate);
            this.Controls.Add(this._cmbTemplates);
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._nameLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "AlarmClassWizardPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #region IValidateableControl Members

        /// <summary>
        /// Validate the input.
        /// </summary>
        public bool Validate(ref string stMessage, ref Control failedControl)
        {
            // Input is always reported as valid.
            return true;
        }

        #endregion

        #region Public members

        /// <summary>
        /// All alarm class template instances contained in the application are passed here by the model
        /// for display.
        /// </summary>
        /// <param name="templates">Enumeration of all alarm class template instances</param>
        public void SetAlarmClassTemplateInstances(ICollection<IAlarmClassTemplateObject> templates)
        {
            // The flag suppresses forwarding of the SelectedIndexChanged events raised by Clear
            // and by setting SelectedIndex. The finally block resets it even if filling fails.
            _bFromController = true;
            try
            {
                _cmbTemplates.Items.Clear();

                Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.NoAlarmClassTemplateSmall.ico");
                // Entry 0 is always "no template". Its empty-string tag casts to a null template,
                // so selecting it reports no template.
                IconComboBoxItem icItemZero = new IconComboBoxItem(Strings.NoAlarmClassTemplate_Text, icon, string.Empty);
                _cmbTemplates.Items.Add(icItemZero);

                IconComboBoxItem icItem;
                if (templates != null && 0 < templates.Count)
                {
                    icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmClassTemplateSmall.ico");

                    foreach (IAlarmClassTemplateObject alarmClassTemplateObject in templates)
                    {
                        icItem = new IconComboBoxItem(alarmClassTemplateObject.MetaObject.Name, icon, alarmClassTemplateObject);
                        _cmbTemplates.Items.Add(icItem);
                    }
                }
                else
                {
                    // Without templates, the combo box and its label are hidden, and entry 0 stays
                    // selected.
                    _cmbTemplates.Visible = false;
                    _lblCopyFromTemplate.Visible = false;
                }

                _cmbTemplates.SelectedIndex = 0;
                // The selection event is suppressed here, so the controller is told explicitly
                // that no template is selected.
                _alarmClassWizardViewListener.TemplateChanged(null);
            }
            finally
            {
                _bFromController = false;
            }
        }


        /// <summary>
        /// If <see langword="null"/>, an alarm class shall be created.
        /// Otherwise the alarm class templat shall be created wiht the specific name (throug the framework - name control)
        /// </summary>
        internal IAlarmClassTemplateObject AlarmClassTemplate => _alarmClassWizardViewListener.AlarmClassTemplate;

        #endregion

        #region EventHandling

        /// <summary>
        /// Gets called when the selection in the combobox changes.
        /// The respective alarm class template shall be passed to the controller.
        /// When the programmatically change event occurs, the event shall not be forwarded
        /// by raising a flag.
        /// </summary>
        private void _cmbTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only changes made by the user are forwarded.
            if (false == _bFromController)
            {
                IconComboBoxItem item = _cmbTemplates.SelectedItem as IconComboBoxItem;
                if (item != null)
                {
                    _alarmClassWizardViewListener.TemplateChanged(item.Tag as IAlarmClassTemplateObject);
                }
            }
        }

        #endregion
    }
}
