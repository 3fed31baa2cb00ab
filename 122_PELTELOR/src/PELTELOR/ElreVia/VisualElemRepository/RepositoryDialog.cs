/*
 * Shows a modal dialog for browsing visual element repositories. The user picks a location, either
 * one repository source or the all-locations entry, then a profile or an extension in it, and can
 * create, copy or delete those in a single writable source. The constructor probes for a
 * conversion service component and a licence dongle; without both, the available-elements tab and
 * its checkboxes are removed and New is disabled. OnLoad fills the location combo, and that
 * selection change runs OnLocationComboBoxSelectedIndexChanged, which refills the profile and
 * extension combos and raises this dialog's events. While a combo is being refilled, the
 * _bDuringFilling flags make its selection handler skip its work, so only the caller decides when
 * ProfileChanged fires. Child controls start long work through StartLengthyOperation, which
 * disables input until the progress control's Finished event turns it back on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Ties the dialog to a help topic in the online help, so help requested from it opens that
	/// page.
	/// </summary>
	[AssociatedOnlineHelpTopic(@"core.VisualElemRepository.Installation.chm::/Visual_Element_Repository.htm")]
	public class RepositoryDialog : Form
	{
        /// <summary>
        /// True only while FillAccordingProfiles rebuilds the profile combo; while it is set,
        /// OnProfileComboBoxSelectedIndexChanged does not move the location, reload elements or
        /// raise ProfileChanged.
        /// </summary>
        private bool _bDuringFillingProfiles = false;
        /// <summary>
        /// Same guard as _bDuringFillingProfiles, set by FillAccordingExtensions and checked by
        /// extensionComboBox_SelectedIndexChanged.
        /// </summary>
        private bool _bDuringFillingExtensions = false;
        private System.Windows.Forms.ComboBox _locationComboBox;
        private System.Windows.Forms.Label _locationLabel;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.Label _locationPathLabel;
        private System.Windows.Forms.Label _divider2;
        private System.Windows.Forms.Label _divider;
        private System.Windows.Forms.TabControl _tabControl;
        private System.Windows.Forms.TabPage _tabPageElements;
        private System.Windows.Forms.TabPage _tabPageAvailableElements;
        private InstalledElementsControl _installedElementsControl;
        private AvailableElementsControl _availableElementsControl;
        private LocalProgressControl _progressControl;
        private System.Windows.Forms.CheckBox _cbOnlyRecentLibs;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox _profileComboBox;
        private System.Windows.Forms.Button _editLocationsButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button _btnDelete;
        private System.Windows.Forms.Button _btnCopy;
        private System.Windows.Forms.Button _btnNew;
        private System.Windows.Forms.CheckBox _cbOverwriteWithoutPrompt;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _extensionComboBox;
        private System.Windows.Forms.RadioButton _extensionRadioButton;
        private System.Windows.Forms.RadioButton _profileRadioButton;
        /// <summary>
        /// Set once in the constructor and never updated, so it reflects the dongle and component
        /// state at the time the dialog opened.
        /// </summary>
        private bool _bVisuElementToolkitAvailable;
        /// <summary>
        /// Y position of the New, Copy and Delete buttons in profile mode, read in OnLoad from the
        /// resource layout; UpdateProfileExtensionSelection places the buttons relative to this
        /// value.
        /// </summary>
        private int nYPosButtons;
        private System.Windows.Forms.Label _lblVisuElementToolkitMissing;
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public RepositoryDialog()
		{
			// Must run first, because every later statement uses controls that are created here.
			InitializeComponent();

            try
            {
                // Throws TypeNotFoundException when the conversion service component cannot be
                // created; in that case the dongle is never queried and the toolkit counts as
                // unavailable.
                object ret = ComponentManager.Singleton.CreateInstance(Guids.ConversionService);
                _bVisuElementToolkitAvailable = IsVisuElementToolkitDongleAvailable;
            }
            catch (TypeNotFoundException)
            {
                _bVisuElementToolkitAvailable = false;
            }


            // The installed-elements control is always created; it receives the availability flag
            // so it can restrict itself.
            _installedElementsControl = new InstalledElementsControl(this, _bVisuElementToolkitAvailable);
			_installedElementsControl.Dock = DockStyle.Fill;
			_tabPageElements.Controls.Add(_installedElementsControl);

            // _availableElementsControl is created only in this branch and stays null otherwise,
            // which is why the handlers check it for null before use.
            if (_bVisuElementToolkitAvailable)
            {
                _availableElementsControl = new AvailableElementsControl(this);
                _availableElementsControl.Dock = DockStyle.Fill;
                _tabPageAvailableElements.Controls.Add(_availableElementsControl);
                _lblVisuElementToolkitMissing.Visible = false;
            }
            else
            {
                // Index 1 is _tabPageAvailableElements, as added second in InitializeComponent.
                // With only one page left, SelectedIndex can never exceed 0, so
                // _tabControl_SelectedIndexChanged never reaches the null control.
                this._tabControl.TabPages.RemoveAt(1);
                this._cbOnlyRecentLibs.Visible = false;
                this._cbOverwriteWithoutPrompt.Visible = false;
                this._lblVisuElementToolkitMissing.Text = Strings.VisualElementToolkitNotAvailable_Error;
            }
		}

		/// <summary>
		/// Frees the component container when disposing, then lets Form release the controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The wait cursor is restored in the finally block even when loading throws.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			try
			{
				Cursor = Cursors.WaitCursor;

			    // On first load nothing is selected yet, so RefillLocations selects the first
			    // entry; that fires the location handler, which fills the profile and extension
			    // combos.
			    RefillLocations();
                UpdateControlStates();
			    // Must be read before the next line: checking the profile radio button fires
			    // UpdateProfileExtensionSelection, which moves the buttons relative to this value.
			    nYPosButtons = this._btnNew.Location.Y;
                _profileRadioButton.Checked = true;
			    // Restoring the stored options fires the CheckedChanged handlers only when the
			    // stored value differs from the current check state; those handlers write the same
			    // value back.
			    _cbOnlyRecentLibs.Checked = DialogOptionsHelper.OnlyRecentLibraries;
			    _cbOverwriteWithoutPrompt.Checked = DialogOptionsHelper.OverwriteProfileWithoutPrompt;
				_installedElementsControl.FillContent();
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

        /// <summary>
        /// Unsubscribes from the sources' profile events so that sources outliving the dialog no
        /// longer call OnProfilesChanged on the closed form.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            DetachFromLocationsInComboBox();
        }
	
        /// <summary>
        /// Raised from the location handler before the profile and extension lists are refilled.
        /// </summary>
        public event EventHandler SelectedRepositoryChanged;
        /// <summary>
        /// Raised after location changes, selection changes, mode switches and New, Copy and
        /// Delete, even when the user cancels; when anyone listens, focus also moves to the combo
        /// of the current mode.
        /// </summary>
        public event EventHandler ProfileChanged;


        /// <summary>
        /// Reports presence by whether a dongle matching the product code can be found. The found
        /// dongle is disposed at once because only its existence matters, and a CodeMeterException
        /// means not present. The check runs again on every read, so a dongle removed after the
        /// dialog opened is still detected.
        /// </summary>
        private static bool IsVisuElementToolkitDongleAvailable
        {
            get
            {
                bool bPresent = false;
                try
                {
                    uint nSubsystemId = 101597;
                    uint nProductId = 4196;
                    CodeMeterDongle dongle = CodeMeterDongle.FindByProductCode(nSubsystemId, nProductId, false);
                    dongle.Dispose();
                    bPresent = true;
                }
                catch (CodeMeterException)
                {
                    // do nothing; bPresent is false
                }

                return bPresent;
            }
        }

        /// <summary>
        /// Returns true and shows the error when the dongle is absent, so a caller can simply
        /// return; _btnNew_Click uses it to recheck at click time.
        /// </summary>
        internal static bool CheckVisuElementToolkitDongleMissing()
        {
            if (!IsVisuElementToolkitDongleAvailable)
            {
                SystemInstances.Engine.MessageService.Error(Strings.VisualElementToolkitNotAvailable_Error);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the location list from the repository sources. The previous selection is kept,
        /// or on the first call the first entry is selected. The all-locations entry is always
        /// appended last, so the list is never empty.
        /// </summary>
        private void RefillLocations()
        {
            IRepositorySource current = this._locationComboBox.SelectedItem as IRepositorySource;
            try
            {
                this._locationComboBox.BeginUpdate();

                // Detaching before re-attaching keeps one ProfileAdded/ProfileRemoved subscription
                // per source across repeated refills, instead of one more on every call.
                DetachFromLocationsInComboBox();
                this._locationComboBox.Items.Clear();
                IRepositorySourceCollection sources = Common.VisualElementRepository.Sources;
                Debug.Assert(sources != null);
                foreach (IRepositorySource source in sources)
                {
                    this._locationComboBox.Items.Add(source);
                }
                AttachToLocationsInComboBox();

                // Added after AttachToLocationsInComboBox and excluded there, so the combined
                // entry is never subscribed to profile events.
                this._locationComboBox.Items.Add(AllRepositoryLocations.Singleton);
            }
            finally
            {
                this._locationComboBox.EndUpdate();
                // Example: when the dialog first loads, current is null, so item 0 is chosen (the
                // first source, or the all-locations entry when there are no sources); setting
                // SelectedItem fires the location handler.
                if (current == null && this._locationComboBox.Items.Count > 0)
                {
                    current = this._locationComboBox.Items[0] as IRepositorySource;
                }
                if (current != null)
                {
                    this._locationComboBox.SelectedItem = current;
                }
            }
        }

        /// <summary>
        /// Both this method and AttachToLocationsInComboBox walk the repository's current Sources
        /// and skip entries that are not RepositorySource or are the all-locations singleton; the
        /// two must stay symmetric so each -= removes exactly what a += added.
        /// </summary>
        private void DetachFromLocationsInComboBox()
        {
            foreach (IRepositorySource source in Common.VisualElementRepository.Sources)
            {
                RepositorySource repoSource = source as RepositorySource;
                if (repoSource != null && repoSource != AllRepositoryLocations.Singleton)
                {
                    repoSource.ProfileAdded -= new VisualizationProfileEventHandler(OnProfilesChanged);
                    repoSource.ProfileRemoved -= new VisualizationProfileEventHandler(OnProfilesChanged);
                }
            }
        }

        private void AttachToLocationsInComboBox()
        {
            foreach (IRepositorySource source in Common.VisualElementRepository.Sources)
            {
                RepositorySource repoSource = source as RepositorySource;
                if (repoSource != null && repoSource != AllRepositoryLocations.Singleton)
                {
                    repoSource.ProfileAdded += new VisualizationProfileEventHandler(OnProfilesChanged);
                    repoSource.ProfileRemoved += new VisualizationProfileEventHandler(OnProfilesChanged);
                }
            }
        }

        /// <summary>
        /// Rebuilds the profile combo for the selected location and tries to reselect
        /// optSelectedProfile. If it is not in the new list, the first (newest) entry is selected;
        /// with an empty list nothing is selected.
        /// </summary>
        private void FillAccordingProfiles(VisualizationProfile optSelectedProfile)
        {
            try
            {
                // The flag stays set through the reselection in the finally block, so neither the
                // clearing nor the final selection triggers the profile handler's work.
                _bDuringFillingProfiles = true;
                this._profileComboBox.BeginUpdate();

                // content according selected location
                this._profileComboBox.Items.Clear();
                List<VisualizationProfile> profilelist = new List<VisualizationProfile>();
                // The all-locations entry lists every profile the profile manager knows. A single
                // RepositorySource lists its preloaded and creating profiles. Any other kind of
                // source leaves the list empty.
                if (this._locationComboBox.SelectedItem == AllRepositoryLocations.Singleton)
                {
                    foreach (VisualizationProfile profile in VisualProfileManager.Singleton._AvailableProfiles)
                    {
                        profilelist.Add(profile);
                    }
                }
                else
                {
                    RepositorySource selectedRepositorySource = this._locationComboBox.SelectedItem as RepositorySource;
                    if (selectedRepositorySource != null)
                    {
                        VisualizationProfile[] profiles = selectedRepositorySource.PreloadedAndCreatingProfiles();
                        foreach (VisualizationProfile profile in profiles)
                        {
                            profilelist.Add(profile);
                        }
                    }
                }
                // Sort relies on VisualizationProfile's own ordering; reversing afterwards puts
                // the entries that sort last at the top.
                profilelist.Sort();
                profilelist.Reverse(); // most recent profiles at top
                this._profileComboBox.Items.AddRange(profilelist.ToArray());
            }
            finally
            {
                this._profileComboBox.EndUpdate();
                // tricky to guess which profile should be selected
                if (optSelectedProfile != null && this._profileComboBox.Items.Contains(optSelectedProfile))
                {
                    this._profileComboBox.SelectedItem = optSelectedProfile;
				}
				else if (this._profileComboBox.Items.Count > 0)
                {
                    this._profileComboBox.SelectedIndex = 0;
                }
                _bDuringFillingProfiles = false;
            }
            // Runs after the flag is cleared, so the buttons reflect the final selection.
            UpdateControlStates();
        }

        /// <summary>
        /// Works like FillAccordingProfiles for the extension combo, with two differences: only
        /// VisualizationExtension objects are kept, and the list is not sorted, so it keeps the
        /// source's order.
        /// </summary>
        private void FillAccordingExtensions(VisualizationProfile optSelectedExtension)
        {
            try
            {
                _bDuringFillingExtensions = true;
                this._extensionComboBox.BeginUpdate();

                // content according selected location
                this._extensionComboBox.Items.Clear();
                List<VisualizationExtension> extensionlist = new List<VisualizationExtension>();
                if (this._locationComboBox.SelectedItem == AllRepositoryLocations.Singleton)
                {
                    foreach (IVisualizationProfile extension in VisualProfileManager.Singleton.AvailableExtensions)
                    {
                        // Entries that are not VisualizationProfile become null here and fail the
                        // is test, so they are skipped.
                        VisualizationProfile profile = extension as VisualizationProfile;
                        if (profile is VisualizationExtension)
                        {
                            extensionlist.Add(profile as VisualizationExtension);
                        }
                    }
                }
                else
                {
                    RepositorySource selectedRepositorySource = this._locationComboBox.SelectedItem as RepositorySource;
                    if (selectedRepositorySource != null)
                    {
                        VisualizationProfile[] extensions = selectedRepositorySource.PreloadedAndCreatingExtensions();
                        foreach (VisualizationProfile profile in extensions)
                        {
                            if (profile is VisualizationExtension)
                            {
                                extensionlist.Add(profile as VisualizationExtension);
                            }
                        }
                    }
                }
                this._extensionComboBox.Items.AddRange(extensionlist.ToArray());
            }
            finally
            {
                this._extensionComboBox.EndUpdate();
                // tricky to guess which profile should be selected
                if (optSelectedExtension != null && this._extensionComboBox.Items.Contains(optSelectedExtension))
                {
                    this._extensionComboBox.SelectedItem = optSelectedExtension;
				}
				else if (this._extensionComboBox.Items.Count > 0)
                {
                    this._extensionComboBox.SelectedIndex = 0;
                }
                _bDuringFillingExtensions = false;
            }
            UpdateControlStates();
        }


        /// <summary>
        /// Recomputes the path label and the New, Copy and Delete buttons from the current location
        /// and mode. A writable repository here means a single RepositorySource, not the
        /// all-locations entry.
        /// </summary>
        private void UpdateControlStates()
        {
            IRepositorySource currentRepo = this.SelectedRepository;
			if (currentRepo != null && currentRepo != AllRepositoryLocations.Singleton)
			{
				// The path appears only for a single repository; the all-locations entry or no
				// selection clears the label.
				this._locationPathLabel.Text = "(" + Utilities.NormalizePath(currentRepo.RootFolder) + ")";
			}
			else
			{
				this._locationPathLabel.Text = string.Empty;
			}

            bool haveWritableRepo = currentRepo != null && currentRepo != AllRepositoryLocations.Singleton && currentRepo is RepositorySource;
            this._btnCopy.Enabled = haveWritableRepo && SelectedActiveProfile != null;
            this._btnNew.Enabled = haveWritableRepo && this._bVisuElementToolkitAvailable;
            // Delete is also disabled when a primary project is open and the selected profile or
            // extension equals the project's active profile as reported by
            // ActiveProfileNoAutomaticAssign.
            this._btnDelete.Enabled = haveWritableRepo && this.SelectedActiveProfile != null
                // Is currently active profile? => delete disabled
                && !(SystemInstances.Engine.Projects.PrimaryProject != null && VisualProfileManager.Singleton.ActiveProfileNoAutomaticAssign != null &&
                    SelectedActiveProfile.IsEqual(VisualProfileManager.Singleton.ActiveProfileNoAutomaticAssign, true));
        }

        /// <summary>
        /// The setter falls back to the first entry whenever the combo ends up with no selection,
        /// for example when value is null; any real change fires the location handler.
        /// </summary>
        internal IRepositorySource SelectedRepository
        {
            get
            {
                return this._locationComboBox.SelectedItem as IRepositorySource;
            }
            set
            {
                this._locationComboBox.SelectedItem = value;
                if (this._locationComboBox.SelectedItem == null && this._locationComboBox.Items.Count > 0)
                {
                    this._locationComboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Gives the display text of whichever combo the radio buttons currently select.
        /// </summary>
        internal string SelectedActiveProfileText
        {
            get
            {
                if (UseExtension)
                {
                    return SelectedExtensionText;
                }
                return SelectedProfileText;
            }
        }

        internal string SelectedProfileText
		{
            get
            {
                // The profile combo uses DropDownList style, so Text is the display text of the
                // selected item, or empty when nothing is selected.
                return this._profileComboBox.Text;
            }
		}

		internal VisualizationProfile SelectedProfile
		{
            get
            {
                return this._profileComboBox.SelectedItem as VisualizationProfile;
            }
		}

        internal string SelectedExtensionText
        {
            get
            {
                return this._extensionComboBox.Text;
            }
        }

		internal VisualizationProfile SelectedExtension
		{
            get
            {
                return this._extensionComboBox.SelectedItem as VisualizationProfile;
            }
		}

        /// <summary>
        /// Disables all input and hands the progress control to the caller as its progress
        /// callback; input comes back only through _progressControl_Finished.
        /// </summary>
        internal IProgressCallback StartLengthyOperation()
        {
            EnableInput(false);
            _progressControl.StartLengthyOperation();
            return _progressControl;
        }

        /// <summary>
        /// Returns true without asking when the overwrite checkbox is set, or when the profile was
        /// made in this dialog by New or Copy (NewlyCreated). Otherwise it asks a Yes/No question
        /// that defaults to No and returns true only for Yes.
        /// </summary>
        internal bool PromptOverwriteProfile(VisualizationProfile profile, string stRepository)
        {
            Debug.Assert(profile != null);
            Debug.Assert(stRepository != null);

            if (this._cbOverwriteWithoutPrompt.Checked)
            {
                return true;
            }

            if (profile.NewlyCreated)
            {
                return true;
            }

            string prompt = String.Format(Strings.PromptOverwriteProfile_Pattern, profile.Name, stRepository);
            PromptResult result = SystemInstances.Engine.MessageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No);
            return result == PromptResult.Yes;
        }

        // does only check the AvailableElements
		public bool OnlyLookAtRecentLibs
		{
			// Reads the checkbox live on every call; when the toolkit is missing the box is hidden
			// but still keeps its checked value.
			get { return this._cbOnlyRecentLibs.Checked; }
		} 

        /// <summary>
        /// Creates the controls, applies their layout and texts from the form's resources, and
        /// wires every event handler in this class. The available-elements page is added second
        /// here, which the constructor relies on when it removes index 1.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RepositoryDialog));
            this._locationComboBox = new System.Windows.Forms.ComboBox();
            this._locationLabel = new System.Windows.Forms.Label();
            this._divider2 = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._divider = new System.Windows.Forms.Label();
            this._locationPathLabel = new System.Windows.Forms.Label();
            this._tabControl = new System.Windows.Forms.TabControl();
            this._tabPageElements = new System.Windows.Forms.TabPage();
            this._tabPageAvailableElements = new System.Windows.Forms.TabPage();
            this._cbOnlyRecentLibs = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this._profileComboBox = new System.Windows.Forms.ComboBox();
            this._editLocationsButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._extensionRadioButton = new System.Windows.Forms.RadioButton();
            this._profileRadioButton = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this._extensionComboBox = new System.Windows.Forms.ComboBox();
            this._btnDelete = new System.Windows.Forms.Button();
            this._btnCopy = new System.Windows.Forms.Button();
            this._btnNew = new System.Windows.Forms.Button();
            this._progressControl = new LocalProgressControl();
            this._cbOverwriteWithoutPrompt = new System.Windows.Forms.CheckBox();
            this._lblVisuElementToolkitMissing = new System.Windows.Forms.Label();
            this._tabControl.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _locationComboBox
            // 
            resources.ApplyResources(this._locationComboBox, "_locationComboBox");
            this._locationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._locationComboBox.Name = "_locationComboBox";
            this._locationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnLocationComboBoxSelectedIndexChanged);
            // 
            // _locationLabel
            // 
            resources.ApplyResources(this._locationLabel, "_locationLabel");
            this._locationLabel.Name = "_locationLabel";
            // 
            // _divider2
            // 
            resources.ApplyResources(this._divider2, "_divider2");
            this._divider2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider2.Name = "_divider2";
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _locationPathLabel
            // 
            resources.ApplyResources(this._locationPathLabel, "_locationPathLabel");
            this._locationPathLabel.Name = "_locationPathLabel";
            // 
            // _tabControl
            // 
            resources.ApplyResources(this._tabControl, "_tabControl");
            this._tabControl.Controls.Add(this._tabPageElements);
            this._tabControl.Controls.Add(this._tabPageAvailableElements);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.SelectedIndexChanged += new System.EventHandler(this._tabControl_SelectedIndexChanged);
            // 
            // _tabPageElements
            // 
            resources.ApplyResources(this._tabPageElements, "_tabPageElements");
            this._tabPageElements.Name = "_tabPageElements";
            this._tabPageElements.UseVisualStyleBackColor = true;
            // 
            // _tabPageAvailableElements
            // 
            resources.ApplyResources(this._tabPageAvailableElements, "_tabPageAvailableElements");
            this._tabPageAvailableElements.Name = "_tabPageAvailableElements";
            this._tabPageAvailableElements.UseVisualStyleBackColor = true;
            // 
            // _cbOnlyRecentLibs
            // 
            resources.ApplyResources(this._cbOnlyRecentLibs, "_cbOnlyRecentLibs");
            this._cbOnlyRecentLibs.Checked = true;
            this._cbOnlyRecentLibs.CheckState = System.Windows.Forms.CheckState.Checked;
            this._cbOnlyRecentLibs.Name = "_cbOnlyRecentLibs";
            this._cbOnlyRecentLibs.UseVisualStyleBackColor = true;
            this._cbOnlyRecentLibs.CheckedChanged += new System.EventHandler(this._cbOnlyRecentLibs_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _profileComboBox
            // 
            resources.ApplyResources(this._profileComboBox, "_profileComboBox");
            this._profileComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._profileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._profileComboBox.Name = "_profileComboBox";
            this._profileComboBox.SelectedIndexChanged += new System.EventHandler(this.OnProfileComboBoxSelectedIndexChanged);
            // 
            // _editLocationsButton
            // 
            resources.ApplyResources(this._editLocationsButton, "_editLocationsButton");
            this._editLocationsButton.Name = "_editLocationsButton";
            this._editLocationsButton.Click += new System.EventHandler(this.OnEditLocationsButtonClick);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._extensionRadioButton);
            this.groupBox1.Controls.Add(this._profileRadioButton);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._extensionComboBox);
            this.groupBox1.Controls.Add(this._btnDelete);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._btnCopy);
            this.groupBox1.Controls.Add(this._profileComboBox);
            this.groupBox1.Controls.Add(this._btnNew);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _extensionRadioButton
            // 
            resources.ApplyResources(this._extensionRadioButton, "_extensionRadioButton");
            this._extensionRadioButton.Name = "_extensionRadioButton";
            this._extensionRadioButton.TabStop = true;
            this._extensionRadioButton.UseVisualStyleBackColor = true;
            this._extensionRadioButton.CheckedChanged += new System.EventHandler(this.extensionRadioButton_CheckedChanged);
            // 
            // _profileRadioButton
            // 
            resources.ApplyResources(this._profileRadioButton, "_profileRadioButton");
            this._profileRadioButton.Name = "_profileRadioButton";
            this._profileRadioButton.TabStop = true;
            this._profileRadioButton.UseVisualStyleBackColor = true;
            this._profileRadioButton.CheckedChanged += new System.EventHandler(this.profileRadioButton_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _extensionComboBox
            // 
            resources.ApplyResources(this._extensionComboBox, "_extensionComboBox");
            this._extensionComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this._extensionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._extensionComboBox.Name = "_extensionComboBox";
            this._extensionComboBox.SelectedIndexChanged += new System.EventHandler(this.extensionComboBox_SelectedIndexChanged);
            // 
            // _btnDelete
            // 
            resources.ApplyResources(this._btnDelete, "_btnDelete");
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.UseVisualStyleBackColor = true;
            this._btnDelete.Click += new System.EventHandler(this._btnDelete_Click);
            // 
            // _btnCopy
            // 
            resources.ApplyResources(this._btnCopy, "_btnCopy");
            this._btnCopy.Name = "_btnCopy";
            this._btnCopy.UseVisualStyleBackColor = true;
            this._btnCopy.Click += new System.EventHandler(this._btnCopy_Click);
            // 
            // _btnNew
            // 
            resources.ApplyResources(this._btnNew, "_btnNew");
            this._btnNew.Name = "_btnNew";
            this._btnNew.UseVisualStyleBackColor = true;
            this._btnNew.Click += new System.EventHandler(this._btnNew_Click);
            // 
            // _progressControl
            // 
            this._progressControl.Abortable = true;
            resources.ApplyResources(this._progressControl, "_progressControl");
            this._progressControl.Name = "_progressControl";
            this._progressControl.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
            this._progressControl.Finished += new System.EventHandler(this._progressControl_Finished);
            // 
            // _cbOverwriteWithoutPrompt
            // 
            resources.ApplyResources(this._cbOverwriteWithoutPrompt, "_cbOverwriteWithoutPrompt");
            this._cbOverwriteWithoutPrompt.Name = "_cbOverwriteWithoutPrompt";
            this._cbOverwriteWithoutPrompt.UseVisualStyleBackColor = true;
            this._cbOverwriteWithoutPrompt.CheckedChanged += new System.EventHandler(this._cbOverwriteWithoutPrompt_CheckedChanged);
            // 
            // _lblVisuElementToolkitMissing
            // 
            resources.ApplyResources(this._lblVisuElementToolkitMissing, "_lblVisuElementToolkitMissing");
            this._lblVisuElementToolkitMissing.Name = "_lblVisuElementToolkitMissing";
            // 
            // RepositoryDialog
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._lblVisuElementToolkitMissing);
            this.Controls.Add(this._cbOverwriteWithoutPrompt);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._cbOnlyRecentLibs);
            this.Controls.Add(this._progressControl);
            this.Controls.Add(this._locationPathLabel);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._divider2);
            this.Controls.Add(this._locationLabel);
            this.Controls.Add(this._locationComboBox);
            this.Controls.Add(this._editLocationsButton);
            this.Controls.Add(this._tabControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepositoryDialog";
            this.ShowInTaskbar = false;
            this._tabControl.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /////////////////////////////////////////////////////////////////////
    #region Exit the dialog

        private void OnLocationComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Steps run in this order: notify the new repository, refill profiles keeping the
            // current one if it exists there, refill extensions keeping the current one if it
            // exists there, re-evaluate the buttons, then raise ProfileChanged.
            try
            {
                Cursor = Cursors.WaitCursor;
                RaiseSelectedRepositoryChanged();
                // Passing the current selections lets the same profile and extension stay selected
                // when the new location also contains them.
                FillAccordingProfiles(this.SelectedProfile);
                FillAccordingExtensions(this.SelectedExtension);
                UpdateControlStates();
                // Raised here even when the selection stayed the same, because the fills above
                // suppress the combo handlers that would otherwise raise it.
                RaiseProfileChanged(UseExtension);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Opens the location editor with its saved window state, then stores that state again
        /// under the same key. The sources may change in the editor, so the list is rebuilt and the
        /// previous location restored, falling back to the first entry.
        /// </summary>
        private void OnEditLocationsButtonClick(object sender, EventArgs e)
        {
            IRepositorySource cur = this.SelectedRepository;
            EditRepositoryLocationsDialog dialog = new EditRepositoryLocationsDialog();
            Guid guid = new Guid("{A4D0FDBD-7ADF-4c25-AF55-7E8A618942D6}");
            DialogHelper.RestoreStateWithPosition(dialog, guid);
            dialog.ShowDialog(this);
            DialogHelper.StoreState(dialog, guid);
            dialog.Dispose();

            RefillLocations();
            this.SelectedRepository = cur;
        }

        /// <summary>
        /// Called when any attached source adds or removes a profile. Only the combo of the current
        /// mode is refilled, keeping the selection if it still exists; ProfileChanged is not raised
        /// here.
        /// </summary>
        private void OnProfilesChanged(object sender, VisualizationProfileEventArgs e)
        {
            if (UseExtension)
            {
                FillAccordingExtensions(this.SelectedActiveProfile);
            }
            else
            {
                FillAccordingProfiles(this.SelectedActiveProfile);
            }
        }


        private void RaiseSelectedRepositoryChanged()
        {
            if (this.SelectedRepositoryChanged != null)
            {
                this.SelectedRepositoryChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Focus is moved only when ProfileChanged has subscribers; with none, nothing happens at
        /// all.
        /// </summary>
        private void RaiseProfileChanged(bool bExtension)
        {
            if (this.ProfileChanged != null)
            {
                this.ProfileChanged(this, EventArgs.Empty);
                if (bExtension)
                {
                    _extensionComboBox.Focus();
                }
                else
                {
                    _profileComboBox.Focus();
                }
            }
        }


        /// <summary>
        /// Turns input on or off as a group. The extension combo is enabled only in extension mode.
        /// The buttons are set without their usual conditions, so after re-enabling,
        /// UpdateControlStates must run to narrow them again.
        /// </summary>
        private void EnableInput(bool bEnable)
        {
            this._tabControl.Enabled = bEnable;
            this._closeButton.Enabled = bEnable;
            this._locationComboBox.Enabled = bEnable;
            this._editLocationsButton.Enabled = bEnable;
            this._btnCopy.Enabled = bEnable;
            this._btnNew.Enabled = bEnable;
            this._btnDelete.Enabled = bEnable;
            this._cbOnlyRecentLibs.Enabled = bEnable;
            this._cbOverwriteWithoutPrompt.Enabled = bEnable;
            this._locationComboBox.Enabled = bEnable;
            this._profileComboBox.Enabled = bEnable;
            this._extensionComboBox.Enabled = bEnable && UseExtension;
        }
        private void _progressControl_Finished(object sender, EventArgs e)
        {
            // Re-enables input after a lengthy operation, then restores the button rules that
            // EnableInput(true) overrode.
            EnableInput(true);
            UpdateControlStates();
        }

        private void _tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Clears any earlier progress display on every tab switch; any index above 0 is the
            // available-elements page, which is reloaded.
            this._progressControl.Reset();
            if (this._tabControl.SelectedIndex > 0)
            // available elements
            {
                this._availableElementsControl.ReloadContent();
            }
        }

        private void _cbOnlyRecentLibs_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this._availableElementsControl != null)
            {
                // Marks the available elements as needing a reload so the next view uses the new
                // filter; the choice is stored in the options at once.
                this._availableElementsControl.ResetLoad();
            }
            DialogOptionsHelper.OnlyRecentLibraries = this._cbOnlyRecentLibs.Checked;
        }

        private void _cbOverwriteWithoutPrompt_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            DialogOptionsHelper.OverwriteProfileWithoutPrompt = this._cbOverwriteWithoutPrompt.Checked;
        }

        /// <summary>
        /// On a selection made by the user, the location combo moves to the source that contains
        /// SelectedActiveProfile. If that changes the location, the location handler runs and
        /// refills both lists, passing the current profile and extension for reselection. Then the
        /// available elements are reloaded and ProfileChanged is raised.
        /// </summary>
        private void OnProfileComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_bDuringFillingProfiles)
            {
                if (this.SelectedActiveProfile != null)
                {
					this._locationComboBox.SelectedItem = this.SelectedActiveProfile.ContainingSource;
                }
                if (this._availableElementsControl != null)
                {
                    _availableElementsControl.ReloadContent();
                }
                RaiseProfileChanged(false);
            }
            // Runs even during a refill, so the buttons always track the current selection.
            UpdateControlStates();
        }

        /// <summary>
        /// All used names of profiles.
        /// </summary>
        private string[] CurrentProfileNames
        {
            // Lists the names of the profiles now in the combo; they go to the name dialog as
            // names already used and are checked by CalculateNameProposal for collisions.
            get
            {
                List<string> proposals = new List<string>();
                foreach (object item in this._profileComboBox.Items)
                {
                    VisualizationProfile profile = item as VisualizationProfile;
                    if (profile != null)
                    {
                        proposals.Add(profile.Name);
                    }
                }
                return proposals.ToArray();
            }
        }

        /// <summary>
        /// Same as CurrentProfileNames, for the extension combo.
        /// </summary>
        private string[] CurrentExtensionNames
        {
            get
            {
                List<string> proposals = new List<string>();
                foreach (object item in this._extensionComboBox.Items)
                {
                    VisualizationProfile profile = item as VisualizationProfile;
                    if (profile != null)
                    {
                        proposals.Add(profile.Name);
                    }
                }
                return proposals.ToArray();
            }
        }

        /// <summary>
        /// Uses DisplayName rather than Name; these are what EnterExtensionNameDialog receives as
        /// the names already in use.
        /// </summary>
        private string[] CurrentExtensionDisplayNames
        {
            get
            {
                List<string> proposals = new List<string>();
                foreach (object item in this._extensionComboBox.Items)
                {
                    IVisualizationExtension extension = item as IVisualizationExtension;
                    if (extension != null)
                    {
                        proposals.Add(extension.DisplayName);
                    }
                }
                return proposals.ToArray();
            }
        }

        /// <summary>
        /// Builds a free name from the selected item's name plus an underscore and a digit 0 to 9,
        /// compared without regard to case. In extension mode the base is the extension's Name, if
        /// the selected item is an IVisualizationExtension. Example: base "Std" with "Std_0" and
        /// "STD_1" present returns "Std_2". It returns empty when nothing is selected or all ten
        /// suffixes are taken.
        /// </summary>
        private string CalculateNameProposal()
        {
            if (this.SelectedActiveProfile == null)
            {
                return string.Empty;
            }

            string proposalBase = this.SelectedProfileText;
            IVisualizationExtension ext;

            if (UseExtension)
            {
                ext = this.SelectedExtension as IVisualizationExtension;
                if (ext != null)
                {
                    proposalBase = ((IVisualizationProfile)ext).Name;
                }
            }


            string stProposal = proposalBase + "_{0}";
            string[] arNames = UseExtension ? CurrentExtensionNames : CurrentProfileNames;
            for (int i = 0; i < 10; i++)
            {
                string stTrial = string.Format(stProposal, i.ToString());
                string stFound = Array.Find<string>(arNames, delegate(string stProfile)
                                            {
                                                return stProfile.Equals(stTrial, StringComparison.OrdinalIgnoreCase);
                                            });
                if (stFound == null)
                {
                    return stTrial;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same suffix search as CalculateNameProposal, always based on the extension combo's text
        /// and compared with extension names.
        /// </summary>
        private string CalculateNameProposalExtension()
        {
            if (this.SelectedExtension == null)
            {
                return string.Empty;
            }

            string stProposal = this.SelectedExtensionText + "_{0}";
            string[] arNames = CurrentExtensionNames;
            for (int i = 0; i < 10; i++)
            {
                string stTrial = string.Format(stProposal, i.ToString());
                string stFound = Array.Find<string>(arNames, delegate(string stExtension)
                {
                    return stExtension.Equals(stTrial, StringComparison.OrdinalIgnoreCase);
                });
                if (stFound == null)
                {
                    return stTrial;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Extension mode is on exactly when the extension radio button is checked; the profile
        /// radio button is not read.
        /// </summary>
        public bool UseExtension
        {
            get
            {
                return this._extensionRadioButton.Checked;
            }
        }

        /// <summary>
        /// The item that New, Copy and Delete act on: the selected extension in extension mode,
        /// otherwise the selected profile; null when that combo has no selection.
        /// </summary>
        public VisualizationProfile SelectedActiveProfile
        {
            get
            {
                if (UseExtension)
                    return SelectedExtension;
                else
                    return SelectedProfile;
            }
        }

        #endregion
        /////////////////////////////////////////////////////////////////////
    #region Handlers for buttons
        private void _btnNew_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Checks the dongle again at click time, since the availability flag was fixed
                // when the dialog was constructed.
                if (CheckVisuElementToolkitDongleMissing())
                {
                    return;
                }

                // These asserts repeat the conditions under which UpdateControlStates enables New;
                // they are checked only in debug builds.
                Debug.Assert(this.SelectedRepository != null);
                Debug.Assert(this.SelectedRepository != AllRepositoryLocations.Singleton);
                Debug.Assert(this.SelectedRepository is RepositorySource);
                RepositorySource currentRepository = (RepositorySource)this.SelectedRepository;

                if (UseExtension)
                {
                    // Company and version are prefilled from the selected extension, and the name
                    // from CalculateNameProposal; when no extension is selected the dialog opens
                    // empty.
                    EnterExtensionNameDialog dialog = new EnterExtensionNameDialog(this.CurrentExtensionDisplayNames);
                    IVisualizationExtension proposalBase = this.SelectedExtension as IVisualizationExtension;
                    if (proposalBase != null)
                    {
                        dialog.Company = proposalBase.Company;
                        dialog.Extension = this.CalculateNameProposal();
                        dialog.Version = proposalBase.Version;
                    }
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        VisualizationProfile ext = currentRepository.GetVisualizationProfile(dialog.Extension, false, dialog.Company, dialog.Version);
                        // NewlyCreated lets PromptOverwriteProfile skip its question for this
                        // profile.
                        ext.NewlyCreated = true;
                        FillAccordingExtensions(ext);
                    }
                }
                else
                {
                    EnterProfileNameDialog dialog = new EnterProfileNameDialog(this.CurrentProfileNames);
                    dialog.Profile = CalculateNameProposal();
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        VisualizationProfile profile = currentRepository.GetVisualizationProfile(dialog.Profile);
                        profile.NewlyCreated = true;
                        FillAccordingProfiles(profile);
                    }
                }
                // Raised whether or not the user confirmed the dialog, so listeners refresh either
                // way.
                RaiseProfileChanged(UseExtension);
            }
            catch (Exception ex)
            {
                // Any failure during creation is shown to the user as a message instead of leaving
                // the handler.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Works like _btnNew_Click, but also copies the content of the selected item into the
        /// newly obtained one; no dongle check is made here. The wait cursor stays on while the
        /// name dialog is open and is reset in finally.
        /// </summary>
        private void _btnCopy_Click(object sender, System.EventArgs e)
        {
            try
            {
                Debug.Assert(this.SelectedRepository != null);
                Debug.Assert(this.SelectedRepository != AllRepositoryLocations.Singleton);
                Debug.Assert(this.SelectedRepository is RepositorySource);
                Debug.Assert(this.SelectedActiveProfile != null);

                Cursor = Cursors.WaitCursor;
                
                RepositorySource currentRepository = (RepositorySource)this.SelectedRepository;
                if (UseExtension)
                {
                    EnterExtensionNameDialog dialog = new EnterExtensionNameDialog(this.CurrentExtensionDisplayNames);
                    IVisualizationExtension proposalBase = this.SelectedExtension as IVisualizationExtension;
                    if (proposalBase != null)
                    {
                        dialog.Company = proposalBase.Company;
                        dialog.Extension = this.CalculateNameProposal();
                        dialog.Version = proposalBase.Version;
                    }
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        VisualizationProfile addprofile;
                        addprofile = currentRepository.GetVisualizationProfile(dialog.Extension, false, dialog.Company, dialog.Version);
                        // The copy runs before NewlyCreated is set and before the list is
                        // refilled, so the refilled combo selects the finished copy.
                        currentRepository.DuplicateExtension(this.SelectedExtension, addprofile);
                        addprofile.NewlyCreated = true;
                        FillAccordingExtensions(addprofile);
                    }
                }
                else
                {
                    EnterProfileNameDialog dialog = new EnterProfileNameDialog(this.CurrentProfileNames);
                    dialog.Profile = this.CalculateNameProposal();
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        VisualizationProfile addprofile;
                        addprofile = currentRepository.GetVisualizationProfile(dialog.Profile);
                        currentRepository.DuplicateProfile(this.SelectedProfile, addprofile);
                        addprofile.NewlyCreated = true;
                        FillAccordingProfiles(addprofile);
                    }
                }
                RaiseProfileChanged(UseExtension);
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting the selected profile or extension from the current
        /// source. ProfileChanged is raised even when the user says No, and errors are shown as
        /// messages.
        /// </summary>
        void _btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                Debug.Assert(this.SelectedRepository != null);
                Debug.Assert(this.SelectedRepository != AllRepositoryLocations.Singleton);
                Debug.Assert(this.SelectedRepository is RepositorySource);
                Debug.Assert(this.SelectedActiveProfile != null);

                RepositorySource currentRepository = (RepositorySource)this.SelectedRepository;
                string pattern = UseExtension ? Strings.PromptDeleteExtension_Pattern : Strings.PromptDeleteProfile_Pattern;
                // The prompt is filled with the item's ToString text and the repository name.
                string prompt = String.Format(pattern, this.SelectedActiveProfile.ToString(), this.SelectedRepository.Name);

                IMessageService messageService = SystemInstances.Engine.MessageService;
                IMessageService3 messageService3 = messageService as IMessageService3;
                PromptResult result;
                // When the message service supports IMessageService3, the prompt also gets the key
                // "PromptDeleteProfile"; otherwise the plain Yes/No prompt is used. Both default
                // to No.
                if (messageService3 != null)
                {
                    result = messageService3.Prompt(prompt, PromptChoice.YesNo, PromptResult.No, "PromptDeleteProfile");
                }
                else
                {
                    result = messageService.Prompt(prompt, PromptChoice.YesNo, PromptResult.No);
                }

                if (result == PromptResult.Yes)
                {
                    currentRepository.DeleteProfile(this.SelectedActiveProfile, UseExtension);
                }
                RaiseProfileChanged(UseExtension);
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors OnProfileComboBoxSelectedIndexChanged for the extension combo, raising
        /// ProfileChanged in extension mode.
        /// </summary>
        private void extensionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_bDuringFillingExtensions) // avoid calling by Fill()
            {
                if (this.SelectedExtension != null)
                {
                    this._locationComboBox.SelectedItem = this.SelectedActiveProfile.ContainingSource;
                }

                if (this._availableElementsControl != null)
                {
                    this._availableElementsControl.ReloadContent();
                }
                RaiseProfileChanged(true);
            }
            UpdateControlStates();
        }

        /// <summary>
        /// Switching modes unchecks one radio button and checks the other, and each raises
        /// CheckedChanged, so UpdateProfileExtensionSelection runs twice per switch; it sets
        /// absolute state, so running it twice gives the same result.
        /// </summary>
        private void profileRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateProfileExtensionSelection();
        }

        private void extensionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateProfileExtensionSelection();
        }
        /// <summary>
        /// Shows the extension row only in extension mode and moves the buttons down to make room.
        /// Example: with nYPosButtons 100, the buttons sit at Y 126 in extension mode and back at
        /// 100 in profile mode. Positions are computed from the stored value rather than the
        /// current one, so repeated calls never add up.
        /// </summary>
        private void UpdateProfileExtensionSelection()
        {
            _extensionComboBox.Enabled = !_profileRadioButton.Checked;
            UpdateControlStates();

            int XPos = 0; // no shift
            if (UseExtension)
                XPos = 26;
            if (UseExtension)
            {
                this.label2.Visible = true;
                this._extensionComboBox.Visible = true;
            }
            else
            {
                this.label2.Visible = false;
                this._extensionComboBox.Visible = false;
            }
            this._btnDelete.Location = new System.Drawing.Point(this._btnDelete.Location.X, nYPosButtons + XPos);
            this._btnCopy.Location = new System.Drawing.Point(this._btnCopy.Location.X, nYPosButtons + XPos);
            this._btnNew.Location = new System.Drawing.Point(this._btnNew.Location.X, nYPosButtons + XPos);

            RaiseProfileChanged(UseExtension);
        }
        #endregion
	}
}
