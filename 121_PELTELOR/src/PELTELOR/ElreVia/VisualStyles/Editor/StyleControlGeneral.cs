/*
 * A user control for editing a style's general fields (name, version, company) and for choosing
 * which visualization profile the style model refers to for information. SetModel fills the text
 * boxes and the profile list from the model, or clears them when there is none. Each text edit is
 * sent to the parent StyleControl as an undoable action carrying the new and old values, and the
 * Refresh methods write data-model values back into the boxes. The _bDuringReset flag stops the
 * change handlers while the controls are being cleared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualStyles.Resources;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    public class StyleControlGeneral : UserControl, IStyleModelDisplayControl
    {
        private StyleModel _model;
        private StyleControl _parentControl;
        /// <summary>
        /// True only while SetModel(null) clears the controls, so the change handlers ignore the
        /// resulting events.
        /// </summary>
        private bool _bDuringReset;
        private IContainer components;
        private Label label1;
        private TextBoxUndoRedoByEditor _tbCompany;
        private TextBoxUndoRedoByEditor _tbVersion;
        private Label label2;
        private TextBoxUndoRedoByEditor _tbName;
        private Label label3;
        private Label label4;
        private ErrorProvider _errorProvider;
        private GroupBox groupBox2;
        private Label label6;
        private ComboBox _visuProfileSelection;
        private Label label5;
        private GroupBox groupBox1;

        #region class NoVisuProfileItem

        /// <summary>
        /// Always the first entry in the profile list. It is not a string, so selecting it makes
        /// the selection handler store a null profile.
        /// </summary>
        class NoVisuProfileItem
        {
            public override string ToString()
            {
                return Strings.NoVisuProfile;
            }
        }

        #endregion

        public StyleControlGeneral(StyleControl parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            InitializeComponent();

            _parentControl = parent;
            // Starts with no model, so the text boxes are empty and disabled and the profile list
            // is empty.
            SetModel(null);
        }

        public void SetModel(StyleModel model)
        {
            _model = model;
            if (model == null)
            {
                try
                {
                    // Clearing the boxes and the list raises change events while _model is already
                    // null. The flag makes the handlers return before they read DataModel.
                    _bDuringReset = true;

                    ResetTextControl(_tbName);
                    ResetTextControl(_tbVersion);
                    ResetTextControl(_tbCompany);

                    _visuProfileSelection.Items.Clear();
                }
                finally
                {
                    _bDuringReset = false;
                }
            }
            else
            {
                // This branch does not set _bDuringReset. The text handlers still add no action
                // here, because each box then matches its data-model value.
                RefreshName();
                RefreshCompany();
                RefreshVersion();

                _visuProfileSelection.Items.Clear();
                _visuProfileSelection.Items.Add(new NoVisuProfileItem());
                // Names are added in the order Fun.Reversed yields. They are stored as plain
                // strings, so the selection handler can tell them apart from the first entry.
                foreach (IVisualizationProfile item in Fun.Reversed<IVisualizationProfile>(Common.VisuProfileMgr.AvailableProfiles))
                {
                    _visuProfileSelection.Items.Add(item.Name);
                }

                if (_model.InformationalVisuProfile == null)
                {
                    _visuProfileSelection.SelectedIndex = 0;
                }
                else
                {
                    // Selects the entry by name, since the list holds only profile names.
                    _visuProfileSelection.SelectedItem = _model.InformationalVisuProfile.Profile.Name;
                }
            }
        }

        public StyleControl ParentControl
        {
            get { 
                return _parentControl; 
            }
        }

        /// <summary>
        /// No standard command is supported here, so ExecuteStandardCommand is not expected to be
        /// called and throws if it is.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            throw new InvalidOperationException("Unexpected call to StyleControlGeneral.ExecuteStandardCommand for "
                + commandGuid.ToString());
        }

        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public void ExecuteOptionalDeferredActions()
        {
        }

        /// <summary>
        /// Dereferences _model, so it can be used only after a non-null model has been set.
        /// </summary>
        private StyleDataModel DataModel
        {
            get
            {
                return _model.DataModel;
            }
        }

        /// <summary>
        /// A read-only model disables the box. The error text comes from the data model's
        /// Check...Valid result.
        /// </summary>
        private void FillTextControl(TextBox tb, String stText, String stErrorMsg, bool bReadOnly)
        {
            tb.Text = stText;
            tb.Enabled = !bReadOnly;
            _errorProvider.SetError(tb, stErrorMsg);
        }

        private void ResetTextControl(TextBox tb)
        {
            FillTextControl(tb, String.Empty, null, true);
        }

        private void _tbCompany_TextChanged(object sender, EventArgs e)
        {
            // The comparison skips refresh writes that leave the text unchanged, so they are not
            // recorded as undo steps.
            if (!_bDuringReset && (_tbCompany.Text != DataModel.Company))
            {
                _parentControl.PerformUndoAction(
                    new AssignCompanyAction(this, _tbCompany.Text, DataModel.Company)
                    );
            }
        }

        private void _tbName_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringReset && (_tbName.Text != DataModel.Name))
            {
                _parentControl.PerformUndoAction(
                    new AssignNameAction(this, _tbName.Text, DataModel.Name)
                    );
            }
        }

        private void _tbVersion_TextChanged(object sender, EventArgs e)
        {
            if (!_bDuringReset && (_tbVersion.Text != DataModel.VersionString))
            {
                _parentControl.PerformUndoAction(
                    new AssignVersionAction(this, _tbVersion.Text, DataModel.VersionString)
                    );
            }
        }

        internal void RefreshCompany()
        {
            FillTextControl(_tbCompany, DataModel.Company, DataModel.CheckCompanyValid(), _model.ReadOnly);
        }

        internal void RefreshName()
        {
            FillTextControl(_tbName, DataModel.Name, DataModel.CheckNameValid(), _model.ReadOnly);
        }

        internal void RefreshVersion()
        {
            FillTextControl(_tbVersion, DataModel.VersionString, DataModel.CheckVersionValid(), _model.ReadOnly);
        }

        /// <summary>
        /// A null cast result means the NoVisuProfileItem entry was chosen. Any string is looked up
        /// as a profile name.
        /// </summary>
        private void _visuProfileSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringReset)
            {
                var item = _visuProfileSelection.SelectedItem as string;
                if (item == null)
                {
                    _model.InformationalVisuProfile = null;
                }
                else
                {
                    _model.InformationalVisuProfile = Utilities.FindVisuProfileByName(item);
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the ErrorProvider.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from the class's resources. It wires the three TextChanged handlers
        /// and the SelectedIndexChanged handler, and makes the profile list a drop-down that only
        /// allows choosing from its entries.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(StyleControlGeneral));
            this.label1 = new Label();
            this._tbCompany = new TextBoxUndoRedoByEditor();
            this._tbVersion = new TextBoxUndoRedoByEditor();
            this.label2 = new Label();
            this._tbName = new TextBoxUndoRedoByEditor();
            this.label3 = new Label();
            this.label4 = new Label();
            this._errorProvider = new ErrorProvider(this.components);
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.label6 = new Label();
            this._visuProfileSelection = new ComboBox();
            this.label5 = new Label();
            ((ISupportInitialize)(this._errorProvider)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _tbCompany
            // 
            resources.ApplyResources(this._tbCompany, "_tbCompany");
            this._errorProvider.SetIconAlignment(this._tbCompany, ((ErrorIconAlignment)(resources.GetObject("_tbCompany.IconAlignment"))));
            this._tbCompany.Name = "_tbCompany";
            this._tbCompany.TextChanged += new EventHandler(this._tbCompany_TextChanged);
            // 
            // _tbVersion
            // 
            resources.ApplyResources(this._tbVersion, "_tbVersion");
            this._errorProvider.SetIconAlignment(this._tbVersion, ((ErrorIconAlignment)(resources.GetObject("_tbVersion.IconAlignment"))));
            this._tbVersion.Name = "_tbVersion";
            this._tbVersion.TextChanged += new EventHandler(this._tbVersion_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _tbName
            // 
            resources.ApplyResources(this._tbName, "_tbName");
            this._errorProvider.SetIconAlignment(this._tbName, ((ErrorIconAlignment)(resources.GetObject("_tbName.IconAlignment"))));
            this._tbName.Name = "_tbName";
            this._tbName.TextChanged += new EventHandler(this._tbName_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._tbName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this._tbCompany);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._tbVersion);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this._visuProfileSelection);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // _visuProfileSelection
            // 
            resources.ApplyResources(this._visuProfileSelection, "_visuProfileSelection");
            this._visuProfileSelection.DropDownStyle = ComboBoxStyle.DropDownList;
            this._visuProfileSelection.FormattingEnabled = true;
            this._visuProfileSelection.Name = "_visuProfileSelection";
            this._visuProfileSelection.SelectedIndexChanged += new EventHandler(this._visuProfileSelection_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // StyleControlGeneral
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new Size(515, 289);
            this.Name = "StyleControlGeneral";
            ((ISupportInitialize)(this._errorProvider)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
