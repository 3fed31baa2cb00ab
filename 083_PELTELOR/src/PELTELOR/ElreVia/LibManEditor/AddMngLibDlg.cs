/*
 * Lets the user pick one or more managed libraries, or a placeholder name plus a default library,
 * and hands them back as strings through SelectedLibraries after OK. Initialize must run before
 * the dialog is shown. It finds the device object above the given object, loads an optional
 * target-defined LibraryManagerFilter, and sets up both library browsers with
 * LibraryBrowserFilterCallback, which chains a device filter, an application/use-case filter and
 * plug-in provider filters. A search box added in the constructor narrows whichever browser
 * belongs to the selected tab. Selection, text and tab events all feed UpdateControlStates, which
 * enables or disables OK and Details. LibraryManagerFilter turns target "filter-entry" sections
 * into a show/hide verdict in which an explicit show beats a hide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.LibManObject;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.ProjectInfoObject;
using System.IO;

namespace PELTELOR.ElreVia.LibManEditor
{
	[AssociatedOnlineHelpTopic("core.LibManEditor.LibraryManager.chm::/Add_Library.htm")]
	public class AddManagedLibraryDialog
		: Form
    {
		

    #region Constructor and dispose
        /// <summary>
        /// Builds the search box by hand after the designer code, at the tab control's original
        /// top-left and with its width. The tab control is then pushed down, and shrunk, by the box
        /// height plus that original top. For example, a tab control at top 12 with a box 20 pixels
        /// high moves to top 44 and loses 32 pixels of height, leaving a 12-pixel gap below the
        /// box.
        /// </summary>
        public AddManagedLibraryDialog()
        {
            InitializeComponent();

			// search text box
			_searchTextBox = new TextBox();
			_searchTextBox.AcceptsReturn = false;
			_searchTextBox.AcceptsTab = false;
			_searchTextBox.Anchor = 
				 AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_searchTextBox.Bounds = new System.Drawing.Rectangle(
				_tabControl.Left, _tabControl.Top, _tabControl.Width, 50);
			_searchTextBox.Enabled = true;
			_searchTextBox.HideSelection = true;
			_searchTextBox.Multiline = false;
			_searchTextBox.TabIndex = 0;
			_searchTextBox.TabStop = true;
			_searchTextBox.TextAlign = HorizontalAlignment.Left;
			_searchTextBox.Visible = true;
			// Every text change re-runs the search on the active browser, including the reset done
			// when the tab changes.
			_searchTextBox.TextChanged += new System.EventHandler(this.OnSearchTextBoxTextChanged);
			Controls.Add(_searchTextBox);

			int nTop = _tabControl.Top;
			_tabControl.Top += _searchTextBox.Height + nTop;
			_tabControl.Height -= _searchTextBox.Height + nTop;
        }

        /// <summary>
        /// Child controls are disposed by the base Form; only the designer container is handled
        /// here, and only when called through Dispose().
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion


		/// <summary>
		/// Win32 SendMessage with a wide-string lParam, used only to set the search box's cue
		/// banner.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam,
			[MarshalAs(UnmanagedType.LPWStr)] string lParam);
		
		private const uint ECM_FIRST = 0x1500;               // Edit control messages
		private const uint EM_SETCUEBANNER = ECM_FIRST + 1;  // Set the cue banner with the lParam = LPCWSTR
		/// <summary>
		/// Sets the hint text the edit control shows while it is empty; wParam 0 means the hint is
		/// hidden once the box has focus. The text comes from the Strings resource.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			SendMessage(this._searchTextBox.Handle, EM_SETCUEBANNER, 0, Strings.SearchCue);
		}

		private TextBox _searchTextBox;

		
	#region Properties

		/// <summary>
		/// Null until OK is clicked. It then holds either the selected display names from the
		/// library tab or a single "#placeholder#library" entry from the placeholder tab.
		/// </summary>
		private string[] _selectedLibraries;
        public string[] SelectedLibraries
        {
            get { return _selectedLibraries; }
        }
		#endregion


#region Method FilterCallback

        /// <summary>
        /// Target-defined filter for the device found by Initialize; when set, it alone decides
        /// DeviceSpecificFilter.
        /// </summary>
        private LibraryManagerFilter _filter;
        /// <summary>
        /// Set by Initialize when a device object lies at or above the object. With no target
        /// filter, it makes DeviceSpecificFilter show every library.
        /// </summary>
        private bool _bBelowDevice;

        #region Device specific filter

        /// <summary>
        /// Called to be able to filter libraries from the managed library lists
        /// </summary>
        /// <param name="library">Library to examine</param>
        /// <param name="libraryManager">Library manager</param>
        /// <returns>true, if the library shall be shown, false otherwise</returns>
        private bool DeviceSpecificFilter(IManagedLibrary2 library, IManagedLibraryManager2 libraryManager)
        {
            // Precedence: a target-supplied filter answers first, then being below a device shows
            // everything, then a missing primary project or one whose path ends in ".library"
            // shows everything. Only after that are category ancestors checked.
            if (_filter != null)
                return this._filter.Match(library, libraryManager);

            if (_bBelowDevice)
                return true; // show all libraries below a device

            // hide all libraries without a device below the categories "Targets" and "Target-specific Libraries"

            if (SystemInstances.Engine.Projects.PrimaryProject == null || Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path) == ".library")
                return true;
                

            Guid[] categoryIds = library.CategoryIds;
            if (categoryIds == null) // CategoryIds allowed to be null -> Don't filter these libraries
                return true;
            // hide libraries which are below parent category "Target"

            foreach (Guid categoryId in categoryIds)
            {
                // Each category id is resolved by walking up ParentCategoryId until
                // GetLibraryCategory returns null. If the category or any ancestor has DefaultName
                // "Target", the library is hidden. The answer is cached per starting id in a
                // static dictionary, so it is shared by all dialog instances for the life of the
                // process.
                bool bIsTarget;

                // Cache results that don't depend on the current library
                if (s_categoryIsTarget.TryGetValue(categoryId, out bIsTarget))
                {
                    if (bIsTarget)
                        return false;
                }
                else
                {
                    // Fall back to the standard method, cache the result for future use
                    for (ILibraryCategory category = libraryManager.GetLibraryCategory(categoryId);
                        category != null; category = libraryManager.GetLibraryCategory(category.ParentCategoryId))
                    {
                        // Example: library category A whose parent B is named "Target". The walk
                        // visits A, then B, caches A as true and hides the library. A library
                        // whose category chains all end without "Target" is shown.
                        if (category.DefaultName == "Target")
                        {
                            s_categoryIsTarget[categoryId] = true;
                            return false;
                        }
                    }
                    // Reached only when the whole chain was walked without a match.
                    s_categoryIsTarget[categoryId] = false;
                }
            }
            return true; // none of the categories is below "target-specific"
        }

        /// <summary>
        /// Get a dictionary that tells for each library category whether it has a parent category named "Target". 
        /// Used to filter all categories below a target/device out of the list of selectable libraries.
        /// </summary>
        private static LDictionary<Guid, bool> s_categoryIsTarget = new LDictionary<Guid, bool>();

        #endregion

        #region Usecase-specific filter

        /// <summary>
        /// Filter out libraries with usecase category when under "Application"
        /// </summary>
        /// <param name="library">Library to examine</param>
        /// <param name="libraryManager">Library manager</param>
        /// <returns>true, if the library shall be shown, false otherwise</returns>
        private bool ApplicationAndUseCaseFilter(IManagedLibrary2 library, IManagedLibraryManager2 libraryManager)
        {
            // Inactive unless simplified library handling is on. In that mode a library is shown
            // only if at least one of its categories is, or descends from, one named "Application"
            // or "Use Cases". A library with no categories is always shown.
            if (!Common.EnableSimplifiedLibraryHandling)
                return true;

            Guid[] categoryIds = library.CategoryIds;
            if (categoryIds == null || categoryIds.Length == 0)
                return true;

            foreach (Guid categoryId in categoryIds)
            {
                bool bIsApplicationOrUseCase;

                // A cached true shows the library at once; any other case walks the ancestor
                // chain.
                if (s_categoryIsApplicationOrUseCase.TryGetValue(categoryId, out bIsApplicationOrUseCase))
                {
                    if (bIsApplicationOrUseCase)
                        return true;
                }

                // Fall back to the standard method, cache the result for future use
                for (ILibraryCategory category = libraryManager.GetLibraryCategory(categoryId);
                    category != null; category = libraryManager.GetLibraryCategory(category.ParentCategoryId))
                {
                    if (category.DefaultName == "Application" || category.DefaultName == "Use Cases")
                    {
                        s_categoryIsApplicationOrUseCase[category.Id] = true;
                        return true;
                    }
                }
                s_categoryIsApplicationOrUseCase[categoryId] = false;
            }

            // Every category's chain ended without a match, so the library is hidden.
            return false;
        }

        /// <summary>
        /// Get a dictionary that tells for each library category whether it has a parent category 
        /// named "Application" or "Use Cases". 
        /// Used to filter all libraries having "Use Cases" category (above "Application" in the tree) 
        /// out of the list of selectable libraries.
        /// </summary>
        private static LDictionary<Guid, bool> s_categoryIsApplicationOrUseCase = new LDictionary<Guid, bool>();

        #endregion

        // Instance of ILibraryFilterProviders - do not refetch for each library
        private static LList<ILibraryFilterProvider> _filterProviders;

        /// <summary>
        /// Persistency keys for the two browsers, and the component id of the optional device
        /// catalogue filter used by FillPlaceholderComboBox.
        /// </summary>
        private static readonly Guid GUID_PERSISTENCYKEY = new Guid("{D29042DC-59ED-4894-9AE6-4AEEA9A11397}");
        private static readonly Guid GUID_PERSISTENCYKEY2 = new Guid("{B03F0533-0867-4b3c-BAB1-49EE7BEE05BC}");
        private static readonly Guid GUID_PLCFILTER = new Guid("{03C2B5AE-3177-4457-8F3F-24B86BB94F8B}");

        /// <summary>
        /// Device identification type accepted by the fallback device checks in
        /// FillPlaceholderComboBox.
        /// </summary>
        private const int RuntimeDeviceType = 4096;
                
        #region Filter provider filter

        /// <summary>
        /// Called to be able to filter libraries from the managed library lists
        /// </summary>
        /// <param name="library">Library to examine</param>
        /// <param name="libraryManager">Library manager</param>
        /// <param name="bExpertMode">true, if expert mode is activated</param>
        /// <returns>true, if the library shall be shown, false otherwise</returns>
        private bool FilterProviderFilter(IManagedLibrary2 library, IManagedLibraryManager2 libraryManager, bool bExpertMode)
        {
            // Providers are created once, on first use, and kept in a static list shared by all
            // dialogs. A provider whose creation throws is skipped silently.
            if (_filterProviders == null)
            {
                _filterProviders = new LList<ILibraryFilterProvider>();

                foreach (Guid ids in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ILibraryFilterProvider).FullName, null))
                {
                    try
                    {
                        ILibraryFilterProvider provider = (ILibraryFilterProvider)ComponentManager.Singleton.CreateInstance(ids);
                        _filterProviders.Add(provider);
                    }
                    catch
                    {
                    }
                }
            }

            foreach (ILibraryFilterProvider provider in _filterProviders)
            {
                // Any single provider can veto: the first one returning false hides the library.
                // The project handle and object guid come from Initialize, so this must not run
                // before it.
                if (!provider.DisplayLibrary(_nProjectHandle, _objectGuid, library.DisplayName, bExpertMode))
                    return false;
            }
            return true;
        }
        
        #endregion
        
		// Called to be able to filter libraries from the managed library lists
        private bool LibraryBrowserFilterCallback(IManagedLibrary library, IManagedLibraryManager libraryManager, bool bExpertMode)
        {
			// A null library is hidden. A null manager, or objects that do not implement
			// IManagedLibrary2 and IManagedLibraryManager2, are shown unfiltered, because the
			// filters below need those interfaces.
			if (library == null)
				return false;

			if (libraryManager == null)
				return true;

			IManagedLibrary2 managedLibrary2 = library as IManagedLibrary2;
			if (managedLibrary2 == null)
				return true;

			IManagedLibraryManager2 managedLibraryManager2 = libraryManager as IManagedLibraryManager2;
			if (managedLibraryManager2 == null)
				return true;

			// The && chain short-circuits, so providers are only asked about libraries that the
			// device and application filters already accept.
			return this.DeviceSpecificFilter(managedLibrary2, managedLibraryManager2) &&
				   this.ApplicationAndUseCaseFilter(managedLibrary2, managedLibraryManager2) &&
				   this.FilterProviderFilter(managedLibrary2, managedLibraryManager2, bExpertMode);
        }

        #endregion

        #region Method Initialize

    /// <summary>
        /// Initialize this instance
        /// </summary>
        internal void Initialize(string stCaption, string stDescription, bool bShowPlaceholderTab, int nProjectHandle, Guid objectGuid)
        {
            // look up the device object below which the object resides
            IDeviceObject devobj = null;
            // With a non-negative project handle, climbs from objectGuid through ParentObjectGuid
            // until it finds an object whose type implements IDeviceObject, or until the guid
            // becomes empty. Afterwards objectGuid holds the device's guid, or Guid.Empty when no
            // device was found, and that value is what gets stored. A negative handle leaves
            // objectGuid unchanged.
            if (nProjectHandle >= 0)
            {
                while(objectGuid != Guid.Empty)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                    Debug.Assert(stub != null);
                    if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    {
                        IObjectHandle handle = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                        devobj = handle.Object as IDeviceObject;
                        break;
                    }
                    // continue search for device object in the parent
                    objectGuid = stub.ParentObjectGuid;
                }
            }
            // Cleared first so a repeated Initialize does not keep a filter from an earlier
            // device.
            _filter = null;
            if (devobj != null)
            {
                _bBelowDevice = true;
                ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devobj.DeviceIdentification);
                // A filter is built only if the device's target settings contain the
                // "library-manager-filter" subsection of "library-management". Each level is
                // null-checked because any of them may be absent.
                if (settings != null && settings.Sections != null && settings.Sections["library-management"] != null &&
                    settings.Sections["library-management"].SubSections != null &&
                    settings.Sections["library-management"].SubSections["library-manager-filter"] != null)
                {
                    ITargetSection filterSection = settings.Sections["library-management"].SubSections["library-manager-filter"];
                    _filter = new LibraryManagerFilter(filterSection);
                }
            }
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;

            // Both browsers share the filter callback but use different persistency keys, so their
            // persisted settings stay apart.
            _libraryBrowser.Initialize(true, true, GUID_PERSISTENCYKEY, LibraryBrowserFilterCallback);
            _defaultLibraryBrowser.Initialize(true, true, GUID_PERSISTENCYKEY2, LibraryBrowserFilterCallback);

            if (stCaption != null)
                Text = stCaption;

            // Simplified handling removes the placeholder tab regardless of the caller's flag.
            if (Common.EnableSimplifiedLibraryHandling)
                bShowPlaceholderTab = false;

            _libraryRepositoryButton.Visible = Common.EnableRepositoryDialog;

            // Without the placeholder tab, the library browser is lifted out of its tab page and
            // placed directly on the form, in the tab control's bounds, which already sit below
            // the search box. The detached tab control still has its first tab selected, which is
            // what ActiveLibraryBrowser and UpdateControlStates consult.
            if (!bShowPlaceholderTab)
            {
                LibraryBrowserControl c = _libraryBrowser;
                c.Parent.Controls.Remove(_libraryBrowser);
                Rectangle r = _tabControl.Bounds;
                this.Controls.Remove(_tabControl);
                this.Controls.Add(c);
                c.Bounds = r;
            }
        }

        #endregion

		/// <summary>
		/// Saved by Initialize for FilterProviderFilter.
		/// </summary>
		private int _nProjectHandle;
		private Guid _objectGuid;

        #region Form entries

        private Button _okButton;
        private Button _cancelButton;
        private Button _libraryRepositoryButton;
        private TabControl _tabControl;
        private TabPage _libraryTabPage;
        private TabPage _placeholderTabPage;
        private LibraryBrowserControl _libraryBrowser;
        private LibraryBrowserControl _defaultLibraryBrowser;
        private ComboBox _placeholderNameComboBox;
		private Button _detailsButton;

        #endregion

        #region Button and handler methods



        /// <summary>
        /// Update the state of the dialogs buttons
        /// </summary>
        private void UpdateControlStates()
        {
            // On the library tab, OK needs at least one selected library. On the placeholder tab
            // it also needs a placeholder name that is not blank after trimming, so a name of only
            // spaces keeps OK disabled. Details needs exactly one selection in either case,
            // because it opens one library.
            if (_tabControl.SelectedTab == _libraryTabPage)
            {
                _okButton.Enabled = _libraryBrowser.SelectedDisplayNames.Length > 0;
                _detailsButton.Enabled = _libraryBrowser.SelectedDisplayNames.Length == 1;
            }
            else
            {
                _okButton.Enabled = _defaultLibraryBrowser.SelectedDisplayNames.Length > 0 && _placeholderNameComboBox.Text.Trim().Length > 0;
                _detailsButton.Enabled = _defaultLibraryBrowser.SelectedDisplayNames.Length == 1;
            }
        }

        #endregion
        #region Initialization methods

        private Container components = null;

        /// <summary>
        /// Designer-style setup: layouts and texts come from the form's resources. OK and Cancel
        /// carry DialogResult values, so the form closes after their Click handlers run, and
        /// AcceptButton and CancelButton map Enter and Escape to them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(AddManagedLibraryDialog));
            Label label1 = new System.Windows.Forms.Label();
            Label label2 = new System.Windows.Forms.Label();
            GroupBox _defaultLibraryGroupBox = new System.Windows.Forms.GroupBox();
            _defaultLibraryBrowser = new PELTELOR.ElreVia.LibManEditor.LibraryBrowserControl();
            _okButton = new System.Windows.Forms.Button();
            _cancelButton = new System.Windows.Forms.Button();
            _libraryRepositoryButton = new System.Windows.Forms.Button();
            _tabControl = new System.Windows.Forms.TabControl();
            _libraryTabPage = new System.Windows.Forms.TabPage();
            _libraryBrowser = new PELTELOR.ElreVia.LibManEditor.LibraryBrowserControl();
            _placeholderTabPage = new System.Windows.Forms.TabPage();
            _placeholderNameComboBox = new System.Windows.Forms.ComboBox();
            _detailsButton = new Button();
            _defaultLibraryGroupBox.SuspendLayout();
            _tabControl.SuspendLayout();
            _libraryTabPage.SuspendLayout();
            _placeholderTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resourceManager.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resourceManager.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // groupBox1
            // 
            resourceManager.ApplyResources(_defaultLibraryGroupBox, "groupBox1");
            _defaultLibraryGroupBox.Controls.Add(_defaultLibraryBrowser);
            _defaultLibraryGroupBox.Name = "groupBox1";
            _defaultLibraryGroupBox.TabStop = false;
            // 
            // _defaultLibraryBrowser
            // 
            resourceManager.ApplyResources(_defaultLibraryBrowser, "_defaultLibraryBrowser");
            _defaultLibraryBrowser.Name = "_defaultLibraryBrowser";
            this._defaultLibraryBrowser.SelectionChanged += new System.EventHandler(this._defaultLibraryBrowser_SelectionChanged);
            this._defaultLibraryBrowser.ListDoubleClick += new System.EventHandler(this._defaultLibraryBrowser_ListDoubleClick);
            // 
            // _okButton
            // 
            resourceManager.ApplyResources(_okButton, "_okButton");
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Name = "_okButton";
            this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // _cancelButton
            // 
            resourceManager.ApplyResources(_cancelButton, "_cancelButton");
            _cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // _libraryRepositoryButton
            // 
            resourceManager.ApplyResources(_libraryRepositoryButton, "_libraryRepositoryButton");
            this._libraryRepositoryButton.Name = "_libraryRepositoryButton";
            this._libraryRepositoryButton.Click += new System.EventHandler(this.OnLibraryRepositoryButtonClick);
            // 
            // _tabControl
            // 
            resourceManager.ApplyResources(_tabControl, "_tabControl");
            _tabControl.Controls.Add(_libraryTabPage);
            _tabControl.Controls.Add(_placeholderTabPage);
            this._tabControl.Name = "_tabControl";
            this._tabControl.SelectedIndex = 0;
            this._tabControl.SelectedIndexChanged += new System.EventHandler(this._tabControl_SelectedIndexChanged);
            // 
            // _libraryTabPage
            // 
            this._libraryTabPage.Controls.Add(_libraryBrowser);
            resourceManager.ApplyResources(_libraryTabPage, "_libraryTabPage");
            this._libraryTabPage.Name = "_libraryTabPage";
            this._libraryTabPage.UseVisualStyleBackColor = true;
            // 
            // _libraryBrowser
            // 
            resourceManager.ApplyResources(_libraryBrowser, "_libraryBrowser");
            this._libraryBrowser.Name = "_libraryBrowser";
            this._libraryBrowser.SelectionChanged += new System.EventHandler(this._libraryBrowser_SelectionChanged);
            this._libraryBrowser.ListDoubleClick += new System.EventHandler(this._libraryBrowser_ListDoubleClick);
            // 
            // _placeholderTabPage
            // 
            this._placeholderTabPage.Controls.Add(_placeholderNameComboBox);
            this._placeholderTabPage.Controls.Add(_defaultLibraryGroupBox);
            this._placeholderTabPage.Controls.Add(label2);
            this._placeholderTabPage.Controls.Add(label1);
            resourceManager.ApplyResources(_placeholderTabPage, "_placeholderTabPage");
            this._placeholderTabPage.Name = "_placeholderTabPage";
            this._placeholderTabPage.UseVisualStyleBackColor = true;
            // 
            // _placeholderNameComboBox
            // 
            resourceManager.ApplyResources(_placeholderNameComboBox, "_placeholderNameComboBox");
            this._placeholderNameComboBox.FormattingEnabled = true;
            this._placeholderNameComboBox.Name = "_placeholderNameComboBox";
            this._placeholderNameComboBox.Sorted = true;
            this._placeholderNameComboBox.DropDown += new System.EventHandler(this._placeholderNameComboBox_DropDown);
            this._placeholderNameComboBox.TextChanged += new System.EventHandler(this._placeholderNameComboBox_TextChanged);
            // 
            // _detailsButton
            // 
            resourceManager.ApplyResources(_detailsButton, "_detailsButton");
            _detailsButton.Name = "_detailsButton";
            _detailsButton.UseVisualStyleBackColor = true;
            _detailsButton.Click += new EventHandler(OnDetailsButtonClick);
            // 
            // AddManagedLibraryDialog
            // 
            this.AcceptButton = _okButton;
            resourceManager.ApplyResources(this, "$this");
            this.CancelButton = _cancelButton;
            this.Controls.Add(_detailsButton);
            this.Controls.Add(_tabControl);
            this.Controls.Add(_libraryRepositoryButton);
            this.Controls.Add(_cancelButton);
            this.Controls.Add(_okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddManagedLibraryDialog";
            this.ShowInTaskbar = false;
            _defaultLibraryGroupBox.ResumeLayout(false);
            _tabControl.ResumeLayout(false);
            _libraryTabPage.ResumeLayout(false);
            _placeholderTabPage.ResumeLayout(false);
            _placeholderTabPage.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region Event handler

        private void OnOkButtonClick(object sender, System.EventArgs e)
        {
            // Runs before the form closes with OK, storing the result for SelectedLibraries.
            if (_tabControl.SelectedTab == _libraryTabPage)
            {
                _selectedLibraries = _libraryBrowser.SelectedDisplayNames;
            }
            else
            {
                // Packs both parts into one string: placeholder "P" with library display name "L"
                // yields "#P#L". Index 0 relies on OK being enabled only while a default library
                // is selected.
                _selectedLibraries = new string[] {
					                                      string.Format("#{0}#{1}", 
					                                                    _placeholderNameComboBox.Text, 
					                                                    _defaultLibraryBrowser.SelectedDisplayNames[0])
				                                  };
            }
        }



        private void OnLibraryRepositoryButtonClick(object sender, System.EventArgs e)
        {
            // The repository dialog is modal over the main frame. Afterwards both browsers are
            // reinitialised with the same keys and callback, so their lists are rebuilt after any
            // repository change.
            LibraryRepositoryDialog dlg = new LibraryRepositoryDialog();
            dlg.ShowDialog(SystemInstances.FrameForm);
            dlg.Dispose();

            _libraryBrowser.Initialize(true, true, GUID_PERSISTENCYKEY, LibraryBrowserFilterCallback);
            _defaultLibraryBrowser.Initialize(true, true, GUID_PERSISTENCYKEY2, LibraryBrowserFilterCallback);
        }

        #endregion







        private void _libraryBrowser_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _libraryBrowser_ListDoubleClick(object sender, EventArgs e)
        {
            // States are recomputed first, so a double-click only confirms when the current
            // selection would enable OK. It then does what the OK button does and closes with OK.
            UpdateControlStates();
            if (_okButton.Enabled)
            {
                OnOkButtonClick(sender, e);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Typing a placeholder name can enable or disable OK.
        /// </summary>
        private void _placeholderNameComboBox_TextChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void _defaultLibraryBrowser_ListDoubleClick(object sender, EventArgs e)
        {
            // Same confirm path as the library browser's double-click, for the placeholder tab.
            UpdateControlStates();
            if (_okButton.Enabled)
            {
                OnOkButtonClick(sender, e);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void _defaultLibraryBrowser_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void FillPlaceholderComboBox()
        {
            // Gathers placeholder names into a set, so duplicates appear once. Names come from the
            // placeholder-libraries settings of matching devices and from the library profile
            // entries.
            IDeviceRepository repo = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
            Debug.Assert(repo != null);
            IDeviceCatalogueFilter filter = null;
            try
            {
                // The catalogue filter component is optional; if it cannot be created, the
                // built-in device checks below are used instead.
                filter = (IDeviceCatalogueFilter)ComponentManager.Singleton.CreateInstance(GUID_PLCFILTER);
            }
            catch
            {
            }
            LHashSet<string> ilulist = new LHashSet<string>();

            foreach (IDeviceDescription desc in repo.GetAllDevices())
            {
                // Errors for one device are swallowed so the remaining devices are still read.
                try
                {
                    if (filter != null)
                    {
                        if (!filter.Match(desc))
                            continue;
                    }
                    else
                    {
					// Fallback checks: the device must be allowed at top level, not hidden in the
					// catalogue, and have an identification type equal to RuntimeDeviceType.
					if (!desc.AllowTopLevel)
						continue;

					if (desc.HideInCatalogue)
						continue;
	
					if (desc.DeviceIdentification.Type != RuntimeDeviceType)
						continue;
					}
                    ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(desc.DeviceIdentification);
                    ITargetSection liman = settings != null && settings.Sections != null ? settings.Sections["library-management"] : null;
                    ITargetSection placeholders = liman != null && liman.SubSections != null ? liman.SubSections["placeholder-libraries"] : null;
                    if (placeholders != null && placeholders.Settings != null)
                    {
                        foreach (ITargetSetting set in placeholders.Settings)
                        {
                            string name = set.Name;
                            // Empty or null setting names are skipped.
                            if (!string.IsNullOrEmpty(name))
                                ilulist.Add(name);
                        }
                    }
                }
                catch
                {
                }
            }

            foreach (ILibraryProfileEntry entry in Common.LibraryProfileMgr.GetEntries())
            {
                if (!string.IsNullOrEmpty(entry.PlaceholderName))
                    ilulist.Add(entry.PlaceholderName);
            }

            try
            {
                // BeginUpdate avoids a repaint per item. The combo box is sorted, so the order of
                // the set does not matter.
                _placeholderNameComboBox.BeginUpdate();
                foreach (string str in ilulist)
                    _placeholderNameComboBox.Items.Add(str);
            }
            finally
            {
                _placeholderNameComboBox.EndUpdate();
            }
        }

        private bool _bPlaceholdersCollected;

        private void _placeholderNameComboBox_DropDown(object sender, EventArgs e)
        {
            // Placeholders are collected lazily, on the first drop-down only. The flag is set in
            // finally, so a failed collection is not retried and the list may stay partial.
            if (!_bPlaceholdersCollected)
            {
                try
                {
                    Cursor = Cursors.WaitCursor;
                    FillPlaceholderComboBox();
                }
                catch
                {
                    // Do nothing.
                }
                finally
                {
                    _bPlaceholdersCollected = true;
                    Cursor = Cursors.Default;
                }
            }
        }

        private void _tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
			// If the box was not already empty, clearing it fires OnSearchTextBoxTextChanged for
			// the newly active browser. Both browsers are then reset explicitly so neither keeps
			// an old search.
			_searchTextBox.Text = string.Empty;
			_libraryBrowser.SetFulltextSearchString(string.Empty, null);
			_defaultLibraryBrowser.SetFulltextSearchString(string.Empty, null);
            UpdateControlStates();
        }

		private void OnDetailsButtonClick(object sender, System.EventArgs e)
		{
			string[] libs;
			if (_tabControl.SelectedTab == _libraryTabPage)
			{
				libs = _libraryBrowser.SelectedDisplayNames;
			}
			else
			{
				libs = _defaultLibraryBrowser.SelectedDisplayNames;
			}
			// Looks the single selected display name up across the repositories. Nothing opens if
			// the library or its repository comes back null.
			if (libs != null && libs.Length == 1)
			{
				IManagedLibraryRepository repository;
				IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(libs[0], out repository);
				if (lib != null && repository != null)
				{
					ManagedLibraryDetailsDialog dlg = new ManagedLibraryDetailsDialog();
					dlg.Initialize(lib, repository, Guid.Empty);
					dlg.ShowDialog(this);
					dlg.Dispose();
				}
			}
		}

		private void OnFindButtonClick(object sender, System.EventArgs e)
		{
			IManagedLibrary[] libs;
			IManagedLibraryRepository[] repositories;
			try
			{
				Cursor = Cursors.WaitCursor;
				_libraryBrowser.GetDisplayedLibraries(out libs, out repositories);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			LHashSet<string> libraries = new LHashSet<string>();
			foreach (IManagedLibrary lib in libs)
			{
				libraries.Add(lib.DisplayName);
			}
			FindLibraryDialog2 dlg = new FindLibraryDialog2();
			string[] libraryFilter = new string[libraries.Count];
			libraries.CopyTo(libraryFilter);
			dlg.LibraryFilter = libraryFilter;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				string displayName = dlg.SelectedLibrary;
				if (displayName != null)
				{
					IManagedLibraryRepository repository;
					IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(displayName, out repository);
					if (lib != null && repository != null)
						_libraryBrowser.SetSelectedLibraries(new IManagedLibrary[] { lib }, 
						                                     new IManagedLibraryRepository[] { repository }, true);
				}
			}
			dlg.Dispose();
		}

		private LibraryBrowserControl ActiveLibraryBrowser
		{
			get
            {
				// Any tab other than the first means the placeholder tab's default-library
				// browser.
				if (_tabControl.SelectedIndex != 0)
					return _defaultLibraryBrowser;
				return _libraryBrowser;
			}
		}
		private void OnSearchTextBoxTextChanged(object sender, System.EventArgs e)
		{
			IManagedLibrary[] libraries;
			IManagedLibraryRepository[] repositories;
			try
			{
				Cursor = Cursors.WaitCursor;
				// The libraries the active browser currently displays become the allowed list,
				// deduplicated by display name. That list is handed to SetFulltextSearchString
				// together with the search text.
				ActiveLibraryBrowser.GetDisplayedLibraries(out libraries, out repositories);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			LHashSet<string> allowedLibraries = new LHashSet<string>();
			foreach (IManagedLibrary library in libraries)
			{
				allowedLibraries.Add(library.DisplayName);
			}
			string[] allowedLibrariesArray = new string[allowedLibraries.Count];
			allowedLibraries.CopyTo(allowedLibrariesArray);
			this.ActiveLibraryBrowser.SetFulltextSearchString(_searchTextBox.Text, 
			                                                  allowedLibrariesArray);
        }

		
		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			// Only the browser of the selected tab is told to cancel; the form then closes through
			// the button's DialogResult.
			this.ActiveLibraryBrowser.Cancel();
		}
		
	}

    #region LibraryManagerFilter

    /// <summary>
    /// Built from a target's library-manager-filter section. Holds its filter entries and combines
    /// their verdicts for each library.
    /// </summary>
    internal class LibraryManagerFilter
    {
        private FilterEntry[] _filterEntries;
        internal LibraryManagerFilter(ITargetSection section)
        {
            // A null section throws. Subsections not named "filter-entry" are ignored, and an
            // entry whose FilterEntry constructor throws is dropped.
            if (section == null)
                throw new ArgumentNullException("section");
            LList<FilterEntry> list = new LList<FilterEntry>();
            for (int i = 0; i < section.SubSections.Count; i++)
            {
                if (section.SubSections[i].Name == "filter-entry")
                {
                    try
                    {
                        list.Add(new FilterEntry(section.SubSections[i]));
                    }
                    catch { }
                }
            }
            _filterEntries = list.ToArray();
        }

        /// <summary>
        /// Returns true, if the given managed library is shown, false if the library should be hidden
        /// </summary>
        /// <param name="library"></param>
        /// <param name="libraryManager"></param>
        /// <returns></returns>
        internal bool Match(IManagedLibrary2 library, IManagedLibraryManager2 libraryManager)
        {
            // With no usable entries, every library is shown.
            if (_filterEntries == null || _filterEntries.Length == 0)
                return true; // nothing defined, show all libraries that are not hidden already
            bool bLibraryHidden = false;
            bool bLibraryExplicitlyShown = false;
            // All entries are evaluated. Results other than Show and Hide leave both flags
            // unchanged.
            foreach (FilterEntry entry in _filterEntries)
            {
                FilterEntryMatch match = entry.Match(library, libraryManager);
                switch (match)
                {
                    case FilterEntryMatch.Show:
                        bLibraryExplicitlyShown = true;
                        break;
                    case FilterEntryMatch.Hide:
                        bLibraryHidden = true;
                        break;
                }
            }
            // A library is hidden only when some entry hides it and none shows it. For example,
            // [Hide, Show] gives shown, [Hide] alone gives hidden, and no matches gives shown.
            if (!bLibraryHidden && !bLibraryExplicitlyShown)
                return true; // library does not match, default = show
            if (bLibraryExplicitlyShown)
                return true; // but if it is defines as shown, then the shown state wins
            return false; // library is hidden
        }
    }
    #endregion

}
