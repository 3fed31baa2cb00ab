/*
 * Presents the user-level visualization style options: three radio buttons choose the style usage
 * mode, and two drop-down lists pick the explicit style and the automatic fallback style. On load
 * it reads every value from OptionsHelper into the controls while _bDuringLoad mutes the change
 * handlers. After that, each radio or list change is written straight back to OptionsHelper, with
 * no separate save step. UpdateControlStates enables only the list that belongs to the stored
 * mode, and a description label shows help text for the hovered control, falling back to an italic
 * hint when the mouse leaves.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualStyles
{
    public class OptionControlUser : UserControl
    {
        public OptionControlUser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the Load event. Setting Checked and SelectedIndex here raises CheckedChanged and
        /// SelectedIndexChanged, and _bDuringLoad makes those handlers return early so loading does
        /// not write the same values back or touch the last-used style key. The finally block
        /// restores the cursor and clears the flag even if filling a list throws.
        /// </summary>
        private void OnLoad(object sender, System.EventArgs e)
        {
            try
            {
                _bDuringLoad = true;
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;    
                switch (OptionsHelper.POULibStyleUsage)
                {
                    case POULibStyleUsage.None:
                        _rbNoStyle.Checked = true;
                        break;
                    case POULibStyleUsage.Automatic:
                        _rbAutomatic.Checked = true;
                        break;
                    case POULibStyleUsage.Explicit:
                        _rbExplicitStyle.Checked = true;
                        break;
                    // A stored value outside the three known modes leaves every radio button
                    // unchecked, and UpdateControlStates then disables both lists.
                    default:
                        break;
                }  
                FillStylesComboBox(_cbAutomaticFallback, OptionsHelper.POULibStyleUsageAutoFallback);
                FillStylesComboBox(_cbExplicitStyle , OptionsHelper.POULibStyleUsageExplicit);
          
                UpdateControlStates();

                _descriptionLabel.Font = ItalicFont;
                _descriptionLabel.Text = Resources.Strings.UserOptionEditor_Hover;
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
                _bDuringLoad = false;
            }
        }

        /// <summary>
        /// Created on first use from the control's current Font and cached in _italicFont, which
        /// Dispose releases.
        /// </summary>
        private Font ItalicFont
        {
            get
            {
                if (_italicFont == null)
                {
                    _italicFont = new Font(this.Font, FontStyle.Italic);
                }
                return _italicFont;
            }
        }

        /// <summary>
        /// Rebuilds the list as a NoStyleItem at index 0, then an UnavailableStyleItem only when
        /// stSelection names a style that is not available, then all available styles.
        /// localPosition is -2 when nothing is stored, -1 when the stored name is not found, and
        /// otherwise the style's index in allAvailableStyles.
        /// </summary>
        private void FillStylesComboBox(ComboBox cb, string stSelection)
        {
            try
            {
                // BeginUpdate and EndUpdate stop the list from redrawing for each added item;
                // EndUpdate sits in finally so drawing resumes even if a step throws.
                cb.BeginUpdate();

                List<IStyleListItem> allAvailableStyles = new List<IStyleListItem>(new StyleListHelper().GetAllAvailableStyles(stSelection, true));
                int localPosition = -2;
                if(stSelection != null)
                    localPosition = allAvailableStyles.FindIndex(item => item.DisplayNameToStore == stSelection);

                cb.Items.Clear();
                cb.Items.Add(new NoStyleItem());

                if (localPosition == -1)
                    cb.Items.Add(new UnavailableStyleItem(stSelection));

                foreach (IStyleListItem item in allAvailableStyles)
                    cb.Items.Add(item);

                bool bShowError = false;

                // Example: with available styles [X, A], a stored "A" gives localPosition 1 and
                // selects index 2, just past the NoStyleItem. A stored "Q" inserts "Q <not
                // installed>" at index 1, selects it and shows the error. A null selection selects
                // the NoStyleItem.
                if (localPosition == -2)
                    cb.SelectedIndex = 0;
                else if (localPosition == -1)
                {
                    cb.SelectedIndex = 1;
                    bShowError = true;
                }
                else // local position >= 0
                    cb.SelectedIndex = localPosition + 1;
                
                SetNotInstalledError(cb, bShowError);
            }
            finally
            {
                cb.EndUpdate();
            }
        }

        /// <summary>
        /// ErrorProvider.SetError with an empty string removes the icon, so the same call both
        /// shows and clears the not-installed mark.
        /// </summary>
        private void SetNotInstalledError(ComboBox cb, bool bShowError)
        {
            if (bShowError)
                _errorProvider.SetError(cb, Resources.Strings.StyleNotInstalled);
            else
                _errorProvider.SetError(cb, string.Empty);
        }

        /// <summary>
        /// CheckedChanged fires for the button being cleared as well as the one being set. Only the
        /// sender that is now checked writes its mode, and the lists are then enabled from the
        /// stored value.
        /// </summary>
        private void OnStyleUsageTypeCheckedChanged(object sender, System.EventArgs e)
        {
            if(_bDuringLoad)
                return;

            if(sender == _rbAutomatic && _rbAutomatic.Checked)
                OptionsHelper.POULibStyleUsage = POULibStyleUsage.Automatic;
            else if(sender == _rbExplicitStyle && _rbExplicitStyle.Checked)
                OptionsHelper.POULibStyleUsage = POULibStyleUsage.Explicit;
            else if(sender == _rbNoStyle && _rbNoStyle.Checked)
                OptionsHelper.POULibStyleUsage = POULibStyleUsage.None;

            UpdateControlStates();
        }

        /// <summary>
        /// Reads the mode from OptionsHelper, not from the radio buttons, so the enabled list
        /// always follows what is stored.
        /// </summary>
        private void UpdateControlStates()
        {
            _cbAutomaticFallback.Enabled = (OptionsHelper.POULibStyleUsage == POULibStyleUsage.Automatic);
            _cbExplicitStyle.Enabled = (OptionsHelper.POULibStyleUsage == POULibStyleUsage.Explicit);
        }

        /// <summary>
        /// Choosing the NoStyleItem stores null. Choosing an UnavailableStyleItem stores its own
        /// name, so the missing style stays stored while the error stays shown. The same name is
        /// also written as LastUsedVisualizationStyle under a fixed per-user subkey.
        /// </summary>
        private void OnStyleSelectionChanged(object sender, System.EventArgs e)
        {
            if(_bDuringLoad)
                return;

            ComboBox senderComboBox = sender as ComboBox;
            if(senderComboBox == null)
                return;

            IStyleListItem selectedItem = senderComboBox.SelectedItem as IStyleListItem;
            string newStyleName = selectedItem == null ? null : selectedItem.DisplayNameToStore;

            if(senderComboBox == _cbAutomaticFallback)
                OptionsHelper.POULibStyleUsageAutoFallback = newStyleName;
            else if(senderComboBox == _cbExplicitStyle)
                OptionsHelper.POULibStyleUsageExplicit = newStyleName;

            SetNotInstalledError(senderComboBox, selectedItem is UnavailableStyleItem);
            // The style picked last is the one a new visualization manager takes where its device names none (part 073).
            PELTELOR.ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(PELTELOR.ElreVia.Core.Options.OptionRoot.User)
                .CreateSubKey("{246001F4-279D-43AC-B241-948EB31120E1}")["LastUsedVisualizationStyle"] = newStyleName;
        }

        /// <summary>
        /// Stands for a stored style name that is not among the available styles. ToString shows
        /// the name with a not-installed marker in the list, while DisplayNameToStore returns the
        /// bare name, so selecting it keeps the stored value unchanged.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("UnavailableStyleItem: {ToString()}")]
        class UnavailableStyleItem : IStyleListItem
        {
            public UnavailableStyleItem(string stDisplayName)
            {
                _stDisplayName = stDisplayName;
            }

            public override string ToString()
            {
                return string.Format("{0} <{1}>", _stDisplayName, Resources.Strings.NotInstalled);
            }

            public string DisplayNameToStore
            {
                get { return _stDisplayName; }
            }

            private string _stDisplayName;
        }

        /// <summary>
        /// First entry of every list; its null DisplayNameToStore is the value stored when no style
        /// is chosen.
        /// </summary>
        private class NoStyleItem : IStyleListItem
        {
            public override string ToString()
            {
                return Resources.Strings.NothingSelected;
            }

            public string DisplayNameToStore
            {
                get { return null; }
            }
        }

        /// <summary>
        /// Each hoverable control carries a resource key in Tag, such as
        /// "ExplicitStyle_Description", and the text is looked up through the engine's
        /// ResourceManager. A sender without a string Tag leaves the label unchanged.
        /// </summary>
        private void OnMouseEnter(object sender, System.EventArgs e)
        {
            Control ctl = sender as Control;
            string stResourceName = ctl == null ? null : ctl.Tag as string;

            if(stResourceName != null)
            {
                _descriptionLabel.Font = this.Font;
                _descriptionLabel.Text = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof (Resources.Strings), stResourceName);
            }
        }

        private void OnMouseLeave(object sender, System.EventArgs e)
        {
            _descriptionLabel.Font = ItalicFont;
            _descriptionLabel.Text = Resources.Strings.UserOptionEditor_Hover;
        }


        /// <summary>
        /// Also releases the cached italic font, which this control creates and owns. Nulling it
        /// keeps a later ItalicFont call from returning a disposed font.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (_italicFont != null))
            {
                _italicFont.Dispose();
                _italicFont = null;
            }
            base.Dispose(disposing);
        }

        #region Vom Designer generiert

        /// <summary> 
        /// Die für den Designer erforderliche Eigenschaft.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionControlUser));
            this._descriptionLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._cbAutomaticFallback = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._rbAutomatic = new System.Windows.Forms.RadioButton();
            this._cbExplicitStyle = new System.Windows.Forms.ComboBox();
            this._rbExplicitStyle = new System.Windows.Forms.RadioButton();
            this._rbNoStyle = new System.Windows.Forms.RadioButton();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _descriptionLabel
            // 
            resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
            this._descriptionLabel.BackColor = System.Drawing.SystemColors.Info;
            this._descriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._descriptionLabel.ForeColor = System.Drawing.SystemColors.InfoText;
            this._descriptionLabel.Name = "_descriptionLabel";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._cbAutomaticFallback);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._rbAutomatic);
            this.groupBox1.Controls.Add(this._cbExplicitStyle);
            this.groupBox1.Controls.Add(this._rbExplicitStyle);
            this.groupBox1.Controls.Add(this._rbNoStyle);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _cbAutomaticFallback
            // 
            resources.ApplyResources(this._cbAutomaticFallback, "_cbAutomaticFallback");
            this._cbAutomaticFallback.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbAutomaticFallback.FormattingEnabled = true;
            this._errorProvider.SetIconAlignment(this._cbAutomaticFallback, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_cbAutomaticFallback.IconAlignment"))));
            this._cbAutomaticFallback.Name = "_cbAutomaticFallback";
            this._cbAutomaticFallback.Tag = "AutomaticStyle_Description";
            this._cbAutomaticFallback.SelectedIndexChanged += new System.EventHandler(this.OnStyleSelectionChanged);
            this._cbAutomaticFallback.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this._cbAutomaticFallback.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.Tag = "AutomaticStyle_Description";
            this.label1.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.label1.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // _rbAutomatic
            // 
            resources.ApplyResources(this._rbAutomatic, "_rbAutomatic");
            this._rbAutomatic.Name = "_rbAutomatic";
            this._rbAutomatic.TabStop = true;
            this._rbAutomatic.Tag = "AutomaticStyle_Description";
            this._rbAutomatic.UseVisualStyleBackColor = true;
            this._rbAutomatic.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this._rbAutomatic.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this._rbAutomatic.CheckedChanged += new System.EventHandler(this.OnStyleUsageTypeCheckedChanged);
            // 
            // _cbExplicitStyle
            // 
            resources.ApplyResources(this._cbExplicitStyle, "_cbExplicitStyle");
            this._cbExplicitStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbExplicitStyle.FormattingEnabled = true;
            this._errorProvider.SetIconAlignment(this._cbExplicitStyle, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_cbExplicitStyle.IconAlignment"))));
            this._cbExplicitStyle.Name = "_cbExplicitStyle";
            this._cbExplicitStyle.Tag = "ExplicitStyle_Description";
            this._cbExplicitStyle.SelectedIndexChanged += new System.EventHandler(this.OnStyleSelectionChanged);
            this._cbExplicitStyle.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this._cbExplicitStyle.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            // 
            // _rbExplicitStyle
            // 
            resources.ApplyResources(this._rbExplicitStyle, "_rbExplicitStyle");
            this._rbExplicitStyle.Name = "_rbExplicitStyle";
            this._rbExplicitStyle.TabStop = true;
            this._rbExplicitStyle.Tag = "ExplicitStyle_Description";
            this._rbExplicitStyle.UseVisualStyleBackColor = true;
            this._rbExplicitStyle.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this._rbExplicitStyle.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this._rbExplicitStyle.CheckedChanged += new System.EventHandler(this.OnStyleUsageTypeCheckedChanged);
            // 
            // _rbNoStyle
            // 
            resources.ApplyResources(this._rbNoStyle, "_rbNoStyle");
            this._rbNoStyle.Name = "_rbNoStyle";
            this._rbNoStyle.TabStop = true;
            this._rbNoStyle.Tag = "NoStyle_Description";
            this._rbNoStyle.UseVisualStyleBackColor = true;
            this._rbNoStyle.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this._rbNoStyle.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this._rbNoStyle.CheckedChanged += new System.EventHandler(this.OnStyleUsageTypeCheckedChanged);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // OptionControlUser
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._descriptionLabel);
            this.Name = "OptionControlUser";
            this.Load += new System.EventHandler(this.OnLoad);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label _descriptionLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton _rbNoStyle;
        private System.Windows.Forms.ComboBox _cbAutomaticFallback;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton _rbAutomatic;
        private System.Windows.Forms.ComboBox _cbExplicitStyle;
        private System.Windows.Forms.RadioButton _rbExplicitStyle;
        private System.Windows.Forms.ErrorProvider _errorProvider;

        #endregion

        /// <summary>
        /// Created lazily by ItalicFont; null until first needed and again after Dispose.
        /// </summary>
        private Font _italicFont = null;
        /// <summary>
        /// True only while OnLoad fills the controls; the change handlers check it and skip writing
        /// to the options.
        /// </summary>
        private bool _bDuringLoad;
    }
}
