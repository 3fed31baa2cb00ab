/*
 * Modal dialog that collects a folder and a file name for a new visual style file, plus an
 * optional visualization profile. On load it fills the location list from the recent-folder
 * history in OptionsHelper and the profile list from the profile manager. Every change to location
 * or name re-runs UpdateControlStates, which proposes an unused default name until the user edits
 * the name. It enables OK only for an existing folder and a file that does not exist yet. The OK
 * handler re-checks the folder and asks before an existing file is reused. It then records the
 * folder as recent and sets DialogResult.OK, after which callers read Path and
 * OptionalVisuProfile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.VisualStylesEditor
{
    /// <summary>
    /// Dialog for specifying a new visual style.
    /// </summary>
    public class NewStyleDlg : Form
    {
        /// <summary>
        /// Creates a new dialog box.
        /// </summary>
        public NewStyleDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the path specified by the user.
        /// </summary>
        public String Path
        {
            get
            {
                // Any extension the user typed is dropped and the fixed double extension is added,
                // e.g. "Blue.txt" in folder C:\Styles gives C:\Styles\Blue.visustyle.xml.
                string stFile = System.IO.Path.GetFileNameWithoutExtension(_name.Text) + ".visustyle.xml";
                return System.IO.Path.Combine(_location.Text, stFile);
            }
        }

        private void NewStyleDlg_Load(object sender, EventArgs e)
        {
            // Recent folders arrive most recent first, so index 0 is the last folder used; with no
            // history, the user's documents folder is the only entry.
            foreach (string stFolder in OptionsHelper.RecentNewStyleFolders)
                _location.Items.Add(stFolder);
            if (_location.Items.Count == 0)
                _location.Items.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // Setting the index raises SelectedIndexChanged and so already runs
            // UpdateControlStates.
            _location.SelectedIndex = 0;

            // The no-profile entry is an object, not a string, so choosing it makes
            // OptionalVisuProfile return null.
            _visuProfile.Items.Add(new NoVisuProfileItem());
            foreach (IVisualizationProfile profile in Common.VisualProfileManager.AvailableProfiles.Reversed())
                _visuProfile.Items.Add(profile.Name);

            // Preselects index 1, the first listed profile, when any exists, and the no-profile
            // entry otherwise; because the list is filled in reverse, that is the last of
            // AvailableProfiles.
            _visuProfile.SelectedIndex = _visuProfile.Items.Count <= 1 ? 0 : 1;

            UpdateControlStates();
        }

        private void _location_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _location_TextUpdate(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _name_TextChanged(object sender, EventArgs e)
        {
            // Any text that differs from the computed default latches _manuallyModified, and
            // nothing clears it, so from then on location changes no longer rewrite the name.
            // Assignments made by UpdateControlStates equal the default and do not latch it.
            if (_name.Text != DefaultFileName)
                _manuallyModified = true;
            UpdateControlStates();
        }

        private void _selectLocation_Click(object sender, EventArgs e)
        {
            // The browser opens at the folder currently typed in the location box.
            _folderBrowser.SelectedPath = _location.Text;
            if (_folderBrowser.ShowDialog(this) == DialogResult.OK)
            {
                _location.Text = _folderBrowser.SelectedPath;
            }
        }

        private void _ok_Click(object sender, EventArgs e)
        {
            // The folder's existence is checked again at click time rather than relying only on
            // the enabled state of OK.
            if (!Directory.Exists(_location.Text))
            {
                ElreVia.Core.SystemInstances.Engine.MessageService.Error(Properties.Resources.LocationNotExisting);
                // The dialog stays open (the OK button carries no DialogResult: Mono closes a modal
                // form as soon as a button sets it, before this handler runs).
                this.DialogResult = DialogResult.None;
                return;
            }

            // An existing target file needs confirmation; the prompt defaults to No, and answering
            // No keeps the dialog open.
            if (File.Exists(Path))
            {
                ElreVia.Core.PromptResult pr
                    = ElreVia.Core.SystemInstances.Engine.MessageService.Prompt(Properties.Resources.FileAlreadyExisting,
                                                                                 ElreVia.Core.PromptChoice.YesNo,
                                                                                 ElreVia.Core.PromptResult.No);
                if (pr == ElreVia.Core.PromptResult.No)
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }

            // The folder enters the recent list only on a confirmed OK, so cancelled or rejected
            // attempts leave the history unchanged.
            OptionsHelper.AddNewRecentStylesFolder(_location.Text);
            this.DialogResult = DialogResult.OK;
        }

        #region Private stuff

        private void UpdateControlStates()
        {
            // Until the user edits the name, it follows the location: each update recomputes the
            // first unused default name for the current folder. The assignment raises TextChanged,
            // which calls back into this method once. The nested call assigns the same text again,
            // so the recursion stops there.
            if (!_manuallyModified)
                _name.Text = DefaultFileName;

            string stTrimmedName = _name.Text.Trim();
            string stTrimmedLocation = _location.Text.Trim();

            string stFileError = null;
            if (stTrimmedName == string.Empty)
                stFileError = Properties.Resources.NoFileNameSpecified;

            string stLocationError = null;
            if (stTrimmedLocation == string.Empty)
                stLocationError = Properties.Resources.LocationNotSpecified;

            // OK needs a non-blank existing folder, a non-blank name and no file at Path yet. The
            // error icons below only report blank fields, so a missing folder or an existing file
            // just leaves OK disabled with no message.
            _ok.Enabled = string.Empty != stTrimmedLocation
                          && Directory.Exists(stTrimmedLocation)
                          && string.Empty != stTrimmedName
                          && !File.Exists(Path);

            // A null error text clears the icon for that control.
            _errorProvider.SetError(_name, stFileError);
            _errorProvider.SetError(_location, stLocationError);
        }

        private string DefaultFileName
        {
            get
            {
                try
                {
                    // Tries the base name without a number first, then with 1, 2, 3 and so on
                    // until no such file exists in the location; e.g. if the base and base1 files
                    // exist, the loop stops at base2.
                    int nSuffix = 0;
                    string stFile;
                    do
                    {
                        stFile = string.Format("{0}{1}.visustyle.xml",
                                               System.IO.Path.GetFileNameWithoutExtension(Properties.Resources.Untitled),
                                               nSuffix == 0 ? string.Empty : nSuffix.ToString());
                        ++nSuffix;
                    } while (File.Exists(System.IO.Path.Combine(_location.Text, stFile)));
                    // Both extensions are stripped, so base2.visustyle.xml becomes base2.
                    return System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(stFile));
                }
                catch { } // intentionally

                // Any exception while probing, for instance from an invalid location text, yields
                // an empty name, which in turn disables OK and flags the name field.
                return string.Empty;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewStyleDlg));
            this._ok = new System.Windows.Forms.Button();
            this._cancel = new System.Windows.Forms.Button();
            this._location = new System.Windows.Forms.ComboBox();
            this._visuProfile = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this._selectLocation = new System.Windows.Forms.Button();
            this._name = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._divider = new System.Windows.Forms.Label();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _ok
            // 
            resources.ApplyResources(this._ok, "_ok");
            this._ok.Name = "_ok";
            this._ok.UseVisualStyleBackColor = true;
            this._ok.Click += new System.EventHandler(this._ok_Click);
            // 
            // _cancel
            // 
            resources.ApplyResources(this._cancel, "_cancel");
            this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancel.Name = "_cancel";
            this._cancel.UseVisualStyleBackColor = true;
            // 
            // _location
            // 
            resources.ApplyResources(this._location, "_location");
            this._location.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this._location.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._location.FormattingEnabled = true;
            this._errorProvider.SetIconAlignment(this._location, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_location.IconAlignment"))));
            this._location.Name = "_location";
            this._location.SelectedIndexChanged += new System.EventHandler(this._location_SelectedIndexChanged);
            this._location.TextUpdate += new System.EventHandler(this._location_TextUpdate);
            // 
            // _visuProfile
            // 
            resources.ApplyResources(this._visuProfile, "_visuProfile");
            this._visuProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._visuProfile.FormattingEnabled = true;
            this._visuProfile.Name = "_visuProfile";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _selectLocation
            // 
            resources.ApplyResources(this._selectLocation, "_selectLocation");
            this._selectLocation.Name = "_selectLocation";
            this._selectLocation.UseVisualStyleBackColor = true;
            this._selectLocation.Click += new System.EventHandler(this._selectLocation_Click);
            // 
            // _name
            // 
            resources.ApplyResources(this._name, "_name");
            this._errorProvider.SetIconAlignment(this._name, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("_name.IconAlignment"))));
            this._name.Name = "_name";
            this._name.TextChanged += new System.EventHandler(this._name_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _folderBrowser
            // 
            resources.ApplyResources(this._folderBrowser, "_folderBrowser");
            // 
            // NewStyleDlg
            // 
            this.AcceptButton = this._ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancel;
            this.Controls.Add(this._divider);
            this.Controls.Add(this._location);
            this.Controls.Add(this._visuProfile);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._selectLocation);
            this.Controls.Add(this._name);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._cancel);
            this.Controls.Add(this._ok);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewStyleDlg";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.NewStyleDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Entry for choosing no profile; its ToString supplies the text the combo box displays.
        /// </summary>
        class NoVisuProfileItem
        {
            #region Object Members

            public override string ToString()
            {
                return Properties.Resources.NoVisuProfile;
            }

            #endregion
        }

        /// <summary>
        /// Set once the user has changed the name away from the default; see _name_TextChanged.
        /// </summary>
        bool _manuallyModified = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _ok;
        private System.Windows.Forms.Button _cancel;
        private ComboBox _location;
        private ComboBox _visuProfile;
        private Label label3;
        private Button _selectLocation;
        private TextBox _name;
        private Label label2;
        private Label label1;
        private Label _divider;
        private ErrorProvider _errorProvider;
        private FolderBrowserDialog _folderBrowser;

        /// <summary>
        /// Returns the name of the selected visualization profile, or null if none is selected.
        /// </summary>
        public string OptionalVisuProfile
        {
            // The cast yields null for the no-profile entry and when nothing is selected, and the
            // profile name otherwise.
            get { return _visuProfile.SelectedItem as string; }
        }
    }
}
