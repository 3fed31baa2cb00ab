/*
 * Hosts a package list with install, remove, details, update and store actions, most of them
 * driven by the single selected row of a tree-table view bound to a PackageModel. Actions read the
 * selection through small helpers, call the shared package engine and show a modal dialog. They
 * then rebuild the model with Refill, using the current sort index and show-versions flag, and
 * often reselect the same package and version through RefillAndSelect. UpdateControlStates derives
 * button enablement and tree line display from the selection and is called after refills and
 * selection changes. A load flag keeps the sort and show-versions handlers inert until OnLoad has
 * filled the model once, and engine capabilities are probed by interface casts, so update search
 * and mode-aware install contexts run only on engines that support them.
 */
using System;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    public class PackageManagerControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Set only at the end of OnLoad; until then the sort and show-versions handlers return at
        /// once, so setup in the constructor cannot trigger refills before the first load.
        /// </summary>
        private bool _bLoaded;
        /// <summary>
        /// Path of the file chosen in the install dialog; passed to the installation wizard and
        /// cleared after a successful wizard run.
        /// </summary>
        private string _stCurrentPackageLocation;
        //Necessary to store the information of a package which is to be installed after the context was created
        private IPackage _currentPackage;
        /// <summary>
        /// Single tree model behind the list; Refill rebuilds its nodes, which is why the selection
        /// is captured before a refill and looked up again afterwards.
        /// </summary>
        private readonly PackageModel _model = new PackageModel();

        // Installation mode
        private InstallationMode _mode;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox _displayVersionsCheckbox;
        private System.Windows.Forms.Button _detailsButton;
        private System.Windows.Forms.Button _removeButton;
        private TreeTableView _listView;
        private System.Windows.Forms.ComboBox _sortByComboBox;
        private System.Windows.Forms.Button _installButton;
        private System.Windows.Forms.OpenFileDialog _cdOrDiskDialog;
        private System.Windows.Forms.Button _updateButton;
        private System.Windows.Forms.Button _ratingButton;
        private System.Windows.Forms.LinkLabel _storeLinkLabel;
        private System.Windows.Forms.GroupBox _groupBox;
        private System.Windows.Forms.CheckBox _autoUpdateCheckBox;
        private System.Windows.Forms.Button _updateSearchButton;
        private System.Windows.Forms.GroupBox _updateGroupBox;
        private System.Windows.Forms.GroupBox _storeGroupBox;
        private System.Windows.Forms.Button _closeButton;
        private System.Windows.Forms.Button _refreshButton;

        /// <summary>
        /// Fixed identifier used both to check that the store view plug-in type can be resolved and
        /// to open that view from the store link.
        /// </summary>
        static readonly Guid GUID_STOREVIEW = new Guid("{AAECD93A-58FE-42E2-A645-87334610EA34}");

        #region Constructor

        /// <summary>
        /// Builds the controls, binds the model to the list and restores the stored auto-update
        /// setting; the model itself is not filled until OnLoad.
        /// </summary>
        public PackageManagerControl()
        {
            InitializeComponent();

            _listView.Model = _model;
            // Selecting the first sort entry raises SelectedIndexChanged, which returns early
            // because _bLoaded is still false.
            _sortByComboBox.SelectedIndex = 0;
            // If the stored option is true this raises CheckedChanged, whose handler has no load
            // guard: it writes the same value back and passes it to the engine when the engine
            // supports update search.
            _autoUpdateCheckBox.Checked = OptionHelper.AutoUpdateSearch;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then keeps the mode handed to mode-aware
        /// engines when an install context is created; the parameterless form leaves the mode at
        /// its default value.
        /// </summary>
        public PackageManagerControl(InstallationMode mode):this()
        {
            _mode = mode;
        }
	
        #endregion

        /// <summary>
        /// Rebuilds the model, then scans the top-level nodes for the package id, prefers its child
        /// version node equal to version and otherwise selects the package row itself. For example,
        /// with id G and version 2.0, if G has children 1.0 and 2.0 the 2.0 row is selected; if G
        /// has no children or none equals 2.0, G's row is selected. A null version matches no
        /// version node, so the package row is chosen.
        /// </summary>
        internal void RefillAndSelect(Guid packageId, Version version)
        {
            _model.Refill(_sortByComboBox.SelectedIndex, _displayVersionsCheckbox.Checked);
            // Clears the old selection first, so if the package is gone after the refill nothing
            // stays selected.
            _listView.DeselectAll();
            for (int i = 0; i < _model.Sentinel.ChildCount; i++)
            {
                PackageNode packageNode = _model.Sentinel.GetChild(i) as PackageNode;
                if (packageNode != null && packageNode.PackageId == packageId)
                {
                    if (packageNode.HasChildren)
                    {
                        for (int j = 0; j < packageNode.ChildCount; j++)
                        {
                            PackageVersionNode versionNode = packageNode.GetChild(j) as PackageVersionNode;
                            if (versionNode != null && versionNode.Version == version)
                            {
                                TreeTableViewNode childNode = _listView.GetViewNode(versionNode) as TreeTableViewNode;
                                if (childNode != null)
                                {
                                    childNode.Selected = true;
                                    childNode.Focus(0);
                                    childNode.EnsureVisible(0);
                                    return;
                                }
                            }
                        }
                    }
                    // Reached when no version row matched or no view node exists for it; the
                    // package row is used instead.
                    TreeTableViewNode parentNode = (_listView.GetViewNode(packageNode) as TreeTableViewNode);
                    if (parentNode != null)
                    {
                        parentNode.Selected = true;
                        parentNode.Focus(0);
                        parentNode.EnsureVisible(0);
                        return;
                    }
                }
            }
            // The final state refresh runs only when nothing was selected; both successful
            // branches return before it.
            UpdateControlStates();
        }

        #region Event handler

        /// <summary>
        /// Fills the model once with the current sort and show-versions settings and only then sets
        /// _bLoaded, so the sort and show-versions handlers stay inactive until the list has been
        /// built.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // reset license cache to make sure that available licensing actions are retrieved correctly
            LicenseInfoCache.Instance().ResetCache();
            _model.Refill(_sortByComboBox.SelectedIndex, _displayVersionsCheckbox.Checked);
            UpdateControlStates();
            _bLoaded = true;
        }
        
        /// <summary>
        /// Details and remove need exactly one selected row that maps to a package, while update
        /// needs a selected package row, not a version row, whose update type is anything but
        /// NoUpdate.
        /// </summary>
        private void UpdateControlStates()
        {
            bool bEnable = GetSelectedPackageId() != Guid.Empty;
            _detailsButton.Enabled = bEnable;
            _removeButton.Enabled = bEnable;
            bool bUpdate = HasUpdate();
            _updateButton.Enabled = bUpdate;

            // The rating button is only touched while the store group is shown; while hidden it
            // keeps its last state.
            if (_storeGroupBox.Visible)
            {
                _ratingButton.Enabled = IsStorePackage();
            }

            //Update views
            _listView.ShowLines = _displayVersionsCheckbox.Checked;
            _listView.ShowPlusMinus = _displayVersionsCheckbox.Checked;
            _listView.ShowRootLines = _displayVersionsCheckbox.Checked;
        }

        /// <summary>
        /// Shows the store group only when visible is true and resolving the store view plug-in
        /// type does not throw; any exception from that lookup hides it. The auto-update checkbox
        /// follows visible directly, independent of that lookup.
        /// </summary>
        public void SetStoreControlVisibility(bool visible)
        {
            if (visible)
            {
                try
                {
                    ComponentManager.Singleton.GetPlugInType(GUID_STOREVIEW, false);
                    _storeGroupBox.Visible = true;
                }
                catch (Exception)
                {
                    _storeGroupBox.Visible = false;
                }
            }
            else
            {
                _storeGroupBox.Visible = false;
            }

            _autoUpdateCheckBox.Visible = visible;
        }


        /// <summary>
        /// A package row gives its own id and a version row gives the id of its parent package row.
        /// No selection, several selected rows or any other node type give Guid.Empty, which the
        /// callers treat as nothing selected.
        /// </summary>
        private Guid GetSelectedPackageId()
        {
            if (_listView.SelectedNodes.Count != 1) 
                return Guid.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode) node).PackageId;

            }
            if (node is PackageVersionNode)
            {
                // Relies on a version row's parent being a package row; the cast throws otherwise.
                return ((PackageNode) ((PackageVersionNode) node).Parent).PackageId;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Only package rows report updates; a selected version row yields false, so the update
        /// button is disabled for it.
        /// </summary>
        private bool HasUpdate()
        {
            if (_listView.SelectedNodes.Count != 1) 
                return false;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode)node).UpdateType != UpdateType.NoUpdate;
            }
            return false;
        }

        /// <summary>
        /// This accessor and the ones below share one shape: they read a property of the selected
        /// package row and return an empty string or false for no selection, several selected rows
        /// or a version row.
        /// </summary>
        private string GetUpdateURL()
        {
            if (_listView.SelectedNodes.Count != 1) 
                return string.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode)node).UpdateURL;
            }
            return string.Empty;
        }

        private string GetUpdateInfo()
        {
            if (_listView.SelectedNodes.Count != 1) 
                return string.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode)node).UpdateInfo;
            }
            return string.Empty;
        }

        private string GetUpdateVersion()
        {
            if (_listView.SelectedNodes.Count != 1)
                return string.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode)node).UpdateVersion;
            }
            return string.Empty;
        }

        private string GetPackageName()
        {
            if (_listView.SelectedNodes.Count != 1)
                return string.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if(node is PackageNode)
            {
                return ((PackageNode)node).Name;
            }
            return string.Empty;
        }

        private string GetSKUNumber()
        {
            if (_listView.SelectedNodes.Count != 1)
                return string.Empty;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode) node).SKUNumber;
            }
            return string.Empty;
        }

        private bool IsStorePackage()
        {
            if (_listView.SelectedNodes.Count != 1)
                return false;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                return ((PackageNode)node).IsStorePackage;
            }
            return false;
        }

        /// <summary>
        /// With the flag set, a selected package row stands for its newest version, as used by
        /// details and reselection; without it a package row yields null, which the remove handler
        /// takes to mean all installed versions. A version row yields its own version either way.
        /// </summary>
        private Version GetSelectedVersion(bool bReturnNewestVersionIfPackageIsSelected)
        {
            if (_listView.SelectedNodes.Count != 1) 
                return null;
            TreeTableViewNode viewNode = _listView.SelectedNodes[0];
            ITreeTableNode node = _listView.GetModelNode(viewNode);
            if (node is PackageNode)
            {
                if(bReturnNewestVersionIfPackageIsSelected)
                    return((PackageNode)node).NewestVersion;
                return null;
            }
            if (node is PackageVersionNode)
            {
                return ((PackageVersionNode)node).Version;
            }
            return null;
        }

        private void _listView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// Opens the details dialog for the selected version, or for the newest version when a
        /// package row is selected. A missing selection or a null installed context ends the
        /// handler silently; errors become messages, and the finally block restores the cursor on
        /// every path, including the early returns.
        /// </summary>
        private void _detailsButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                Guid packageId = GetSelectedPackageId();
                Version version = GetSelectedVersion(true);
                if(packageId == Guid.Empty || version == null)
                    return;
                IPackageInstallationContext context = Common.PackageEngine.GetInstalledPackage(packageId, version);
                if(context == null)
                    return;
                using (DetailsDialog dialog = new DetailsDialog())
                {
                    dialog.Initialize(context);
                    dialog.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void _removeButton_Click(object sender, EventArgs e)
        {
            // The rights check runs before the selection is read or any package is looked up.
            if (Common.NeedsToBeAdministratorAPriori() && !Common.IsAdministrator())
            {
                SystemInstances.Engine.MessageService.Error(Resources.AdministrativeRightsRequired);
                return;
            }
            try
            {
                Guid packageId = GetSelectedPackageId();
                if (packageId == Guid.Empty) 
                    return;
                // Passing false keeps a package row distinct from a version row: null here means
                // the whole package is to be removed.
                Version version = GetSelectedVersion(false);
                // only one version is selected
                if(version != null)
                {
                    IPackageInstallationContext package;
                    try
                    {
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        package = Common.PackageEngine.GetInstalledPackage(packageId, version);
                    }
                    finally
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    // No installed context for that version ends the handler without a dialog or
                    // refill.
                    if(package == null)
                        return;
                    UninstallationWizardDialog dialog = new UninstallationWizardDialog();
                    dialog.Initialize(new IPackageInstallationContext[] { package });
                    dialog.ShowDialog(this);
                }
                //Uninstall the whole package
                else
                {
                    // Collects the installed versions of this package from the engine's installed
                    // list, then fetches a context for each; versions whose context comes back
                    // null are skipped, so the wizard may receive fewer contexts than versions, or
                    // none.
                    List<Version> installedVersions = new List<Version>();
                    foreach(IPackageInstallationInfo installedPackageInfo in Common.PackageEngine.GetInstalledPackages())
                    {
                        if(installedPackageInfo.Id == packageId)
                        {
                            installedVersions.Add(installedPackageInfo.Version);
                        }
                    }
                    List<IPackageInstallationContext> installedPackages = new List<IPackageInstallationContext>();
                    try
                    {
                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    foreach(Version installedVersion in installedVersions)
                    {
                        IPackageInstallationContext package = Common.PackageEngine.GetInstalledPackage(packageId, installedVersion);
                        if(package != null)
                        {
                            installedPackages.Add(package);
                        }
                    }
                    }
                    finally
                    {
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                    }
                    UninstallationWizardDialog dialog = new UninstallationWizardDialog();
                    dialog.Initialize(installedPackages.ToArray());
                    dialog.ShowDialog(this);
                }
				
                // Runs after either wizard closes, regardless of its result, so the list reflects
                // removals; the previous selection is not restored.
                _model.Refill(_sortByComboBox.SelectedIndex, _displayVersionsCheckbox.Checked);
                UpdateControlStates();
            }
            catch(Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// States are refreshed first so tree lines match the new checkbox value; the selection is
        /// captured before Refill replaces the nodes and then restored by RefillAndSelect.
        /// </summary>
        private void _displayVersionsCheckbox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!_bLoaded) return;
            UpdateControlStates();
            Guid packageId = GetSelectedPackageId();
            Version version = GetSelectedVersion(true);
            RefillAndSelect(packageId, version);
        }

        /// <summary>
        /// Same sequence as the show-versions handler: capture package and version, refill with the
        /// new sort index, reselect.
        /// </summary>
        private void _sortByComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_bLoaded) return;
            UpdateControlStates();
            Guid packageId = GetSelectedPackageId();
            Version version = GetSelectedVersion(true);
            RefillAndSelect(packageId, version);
        }

        /// <summary>
        /// Loads a package file, refuses one whose id and version are already installed, checks
        /// rights, then runs the installation wizard and reselects the installed version. Failures
        /// while opening or loading the file get the cannot-load message; failures while creating
        /// the context or running the wizard are reported by the inner catch with their own
        /// message.
        /// </summary>
        private void _installButtonClick(object sender, EventArgs e)
        {
            try
            {               
                // Fixed key under which the dialog's state is restored before showing and stored
                // again only after the user confirms.
                Guid dialogGuid = new Guid("{53A0960E-24C7-40dc-9A62-00548DB0C8EA}");
                FileDialogHelper.RestoreState(_cdOrDiskDialog, dialogGuid);
                _cdOrDiskDialog.Filter = "Package (*.package)|*.package|All Files (*.*)|*.*";
                if (_cdOrDiskDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    FileDialogHelper.StoreState(_cdOrDiskDialog, dialogGuid);
                    // Drops a package left from an earlier attempt before the new file is loaded.
                    if(_currentPackage != null)
                    {
                        _currentPackage = null;
                        _stCurrentPackageLocation = null;
                    }
                    _stCurrentPackageLocation = _cdOrDiskDialog.FileName;
                    using(Stream inStream = System.IO.File.OpenRead(_stCurrentPackageLocation))
                    {
                        // Only a .package extension, compared case-insensitively, is read as a
                        // compressed package; any other file picked through the All Files filter
                        // is read as an extracted package, with its containing folder passed
                        // along.
                        if(Path.GetExtension(_stCurrentPackageLocation).ToLowerInvariant() == ".package")
                        {
                            _currentPackage = Common.PackageEngine.LoadCompressedPackage(inStream);
                        }
                        else
                        {
                            _currentPackage = Common.PackageEngine.LoadExtractedPackage(inStream, Path.GetDirectoryName(_stCurrentPackageLocation));
                        }
                    }

                    // A null result ends the handler quietly; otherwise the loaded id and version
                    // decide whether this exact version is already installed.
                    if(_currentPackage == null)
                        return;

                    //Check if this version is already installed
                    if(Common.PackageEngine.GetInstalledPackage(_currentPackage.Id,_currentPackage.Version) != null)
                    {
                        SystemInstances.Engine.MessageService.Information(Resources.PackageAlreadyInstalled);
                        return;
                    }

                    if (Common.NeedsToBeAdministratorAPriori() && !Common.IsAdministrator())
                    {
                        SystemInstances.Engine.MessageService.Error(Resources.AdministrativeRightsRequired);
                        return;
                    }
                    try
                    {
                        IPackageInstallationContext package;
                        // Mode-aware engines receive the mode chosen at construction; other
                        // engines get a context built from the package alone.
                        if (Common.PackageEngine is IPackageEngine5)
                        {
                            package = ((IPackageEngine5)Common.PackageEngine).CreateContext(_currentPackage, _mode, false);
                        }
                        else
                        {
                            package = Common.PackageEngine.CreateContext(_currentPackage);
                        }
                        
                        InstallationWizardDialog dialog = new InstallationWizardDialog();
                        dialog.Initialize(package, _stCurrentPackageLocation);
                        dialog.ShowDialog(this);                       
                        
                        //After the installation, refill the list with the newest information
                        RefillAndSelect(_currentPackage.Id, _currentPackage.Version);

                        // Cleared only after the wizard and reselection completed; if an exception
                        // is caught first, both fields stay set until the next install replaces
                        // them.
                        _currentPackage = null;
                        _stCurrentPackageLocation = null;
                    }
                    catch(Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.Message);
                    }

                }
            }
            catch(Exception ex)
            {
                string stMessage = string.Format(Resources.CannotLoadPackage, ex.Message);
                SystemInstances.Engine.MessageService.Error(stMessage);
            }
            // Runs after success, after the file dialog is cancelled and after any caught failure,
            // but not after the early returns inside the try block.
            UpdateControlStates();
        }

        private void _closeButtonClick(object sender, EventArgs e)
        {
            // Closes the whole hosting window, not only this control. (Disposing the modal dialog
            // instead leaves its owner disabled under Mono.)
            ((System.Windows.Forms.Form)TopLevelControl).Close();
        }

        /// <summary>
        /// Shows a progress dialog for the selected package's update URL and info, owned by the
        /// main frame window, then refills and reselects the same package. Unless the dialog
        /// reports cancellation, an update search follows, which refills the model once more. An
        /// empty update URL makes the handler do nothing.
        /// </summary>
        private void _updateButtonClick(object sender, EventArgs e)
        {
            string stInfo = GetUpdateInfo();
            string stUrl = GetUpdateURL();
            if (!string.IsNullOrEmpty(stUrl))
            {
                ProgressDialog dlg = new ProgressDialog(new Uri(GetUpdateURL()),stInfo);
                dlg.ShowDialog(SystemInstances.FrameForm);
                Guid packageId = GetSelectedPackageId();
                Version version = GetSelectedVersion(true);
                RefillAndSelect(packageId, version);
                if (!dlg.Canceled)
                {
                    SearchForNewPackageUpdates();
                }
            }
        }

        /// <summary>
        /// Opening and closing use the same store view identifier that decided whether this link's
        /// group is shown.
        /// </summary>
        private void _storeLabelClick(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The store view is opened before the hosting window is closed.
            SystemInstances.Engine.Frame.OpenView(GUID_STOREVIEW, null);
            ((System.Windows.Forms.Form)TopLevelControl).Close();
        }

        /// <summary>
        /// Name and SKU number come from the selected package row; both are empty strings when no
        /// single package row is selected.
        /// </summary>
        private void _ratingButton_Click(object sender, EventArgs e)
        {
            RatingDialog dialog = new RatingDialog(GetPackageName(), GetSKUNumber(), false);
            dialog.ShowDialog(this);
            
        }

        /// <summary>
        /// Stores the new setting and, only when the engine supports update search, switches its
        /// automatic search to match.
        /// </summary>
        private void _autoUpdateCheckBoxChanged(object sender, EventArgs e)
        {
            OptionHelper.AutoUpdateSearch = _autoUpdateCheckBox.Checked;
            IPackageEngine3 engine = Common.PackageEngine as IPackageEngine3;
            if (engine != null)
            {
                engine.AutomaticUpdateSearch(_autoUpdateCheckBox.Checked);
            }
        }

        /// <summary>
        /// The message depends on the model's update count after the search has refilled it; if the
        /// engine lacks update search, nothing is searched and the current count decides.
        /// </summary>
        private void _updateSearchButtonClick(object sender, EventArgs e)
        {
            SearchForNewPackageUpdates();
            if(_model.NumberOfAvailableUpdates > 0)
            {
                SystemInstances.Engine.MessageService.Information(Resources.FoundUpdates);
            }
            else
            {
                SystemInstances.Engine.MessageService.Information(Resources.FoundNoUpdates);
            }
        }

        /// <summary>
        /// Starts the engine's asynchronous update search and polls its completion every 100
        /// milliseconds, blocking the calling thread until it finishes. The end call comes after
        /// completion, then the model is refilled and control states updated. Engines without this
        /// interface make the method do nothing.
        /// </summary>
        private void SearchForNewPackageUpdates()
        {
            IPackageEngine3 engine = Common.PackageEngine as IPackageEngine3;
            if (engine != null)
            {
                IAsyncResult asyncResult = engine.BeginSearchForNewPackageUpdates();
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                while (!asyncResult.IsCompleted)
                {
                    System.Threading.Thread.Sleep(100);
                }
                engine.EndSearchForNewPackageUpdates(asyncResult);
                this.Cursor = System.Windows.Forms.Cursors.Default;
                _model.Refill(_sortByComboBox.SelectedIndex, _displayVersionsCheckbox.Checked);
                UpdateControlStates();
            }
        }

        /// <summary>
        /// Clears the license cache before refilling so licensing information is read again, then
        /// restores the selected package and version.
        /// </summary>
        private void _refreshButton_Click(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            LicenseInfoCache.Instance().ResetCache();
            Guid packageId = GetSelectedPackageId();
            Version version = GetSelectedVersion(true);
            RefillAndSelect(packageId, version);
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, applies their localized resources and wires the handlers
        /// used above. The list starts with no model and no tree lines; the constructor binds the
        /// model and UpdateControlStates sets the lines later. The sort box gets two entries, so
        /// Refill receives index 0 or 1, and layout stays suspended while controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label2;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageManagerControl));
            this._displayVersionsCheckbox = new System.Windows.Forms.CheckBox();
            this._detailsButton = new System.Windows.Forms.Button();
            this._removeButton = new System.Windows.Forms.Button();
            this._listView = new TreeTableView();
            this._sortByComboBox = new System.Windows.Forms.ComboBox();
            this._installButton = new System.Windows.Forms.Button();
            this._cdOrDiskDialog = new System.Windows.Forms.OpenFileDialog();
            this._updateButton = new System.Windows.Forms.Button();
            this._ratingButton = new System.Windows.Forms.Button();
            this._storeLinkLabel = new System.Windows.Forms.LinkLabel();
            this._groupBox = new System.Windows.Forms.GroupBox();
            this._refreshButton = new System.Windows.Forms.Button();
            this._autoUpdateCheckBox = new System.Windows.Forms.CheckBox();
            this._updateSearchButton = new System.Windows.Forms.Button();
            this._updateGroupBox = new System.Windows.Forms.GroupBox();
            this._storeGroupBox = new System.Windows.Forms.GroupBox();
            this._closeButton = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            this._groupBox.SuspendLayout();
            this._updateGroupBox.SuspendLayout();
            this._storeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // _displayVersionsCheckbox
            // 
            resources.ApplyResources(this._displayVersionsCheckbox, "_displayVersionsCheckbox");
            this._displayVersionsCheckbox.Name = "_displayVersionsCheckbox";
            this._displayVersionsCheckbox.UseVisualStyleBackColor = true;
            this._displayVersionsCheckbox.CheckedChanged += new System.EventHandler(this._displayVersionsCheckbox_CheckedChanged);
            // 
            // _detailsButton
            // 
            resources.ApplyResources(this._detailsButton, "_detailsButton");
            this._detailsButton.Name = "_detailsButton";
            this._detailsButton.UseVisualStyleBackColor = true;
            this._detailsButton.Click += new System.EventHandler(this._detailsButton_Click);
            // 
            // _removeButton
            // 
            resources.ApplyResources(this._removeButton, "_removeButton");
            this._removeButton.Name = "_removeButton";
            this._removeButton.UseVisualStyleBackColor = true;
            this._removeButton.Click += new System.EventHandler(this._removeButton_Click);
            // 
            // _listView
            // 
            resources.ApplyResources(this._listView, "_listView");
            this._listView.BackColor = System.Drawing.SystemColors.Window;
            this._listView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._listView.DoNotShrinkColumnsAutomatically = true;
            this._listView.ForceFocusOnClick = false;
            this._listView.GridLines = false;
            this._listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._listView.HideSelection = false;
            this._listView.ImmediateEdit = false;
            this._listView.Indent = 20;
            this._listView.KeepColumnWidthsAdjusted = true;
            this._listView.Model = null;
            this._listView.MultiSelect = false;
            this._listView.Name = "_listView";
            this._listView.OpenEditOnDblClk = false;
            this._listView.ReadOnly = false;
            this._listView.Scrollable = true;
            this._listView.ShowLines = false;
            this._listView.ShowPlusMinus = false;
            this._listView.ShowRootLines = false;
            this._listView.SelectionChanged += new System.EventHandler(this._listView_SelectionChanged);
            // 
            // _sortByComboBox
            // 
            resources.ApplyResources(this._sortByComboBox, "_sortByComboBox");
            this._sortByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._sortByComboBox.FormattingEnabled = true;
            this._sortByComboBox.Items.AddRange(new object[] {
            resources.GetString("_sortByComboBox.Items"),
            resources.GetString("_sortByComboBox.Items1")});
            this._sortByComboBox.Name = "_sortByComboBox";
            this._sortByComboBox.SelectedIndexChanged += new System.EventHandler(this._sortByComboBox_SelectedIndexChanged);
            // 
            // _installButton
            // 
            resources.ApplyResources(this._installButton, "_installButton");
            this._installButton.Name = "_installButton";
            this._installButton.UseVisualStyleBackColor = true;
            this._installButton.Click += new System.EventHandler(this._installButtonClick);
            // 
            // _cdOrDiskDialog
            // 
            this._cdOrDiskDialog.DefaultExt = "package";
            // 
            // _updateButton
            // 
            resources.ApplyResources(this._updateButton, "_updateButton");
            this._updateButton.Name = "_updateButton";
            this._updateButton.UseVisualStyleBackColor = true;
            this._updateButton.Click += new System.EventHandler(this._updateButtonClick);
            // 
            // _ratingButton
            // 
            resources.ApplyResources(this._ratingButton, "_ratingButton");
            this._ratingButton.Name = "_ratingButton";
            this._ratingButton.UseVisualStyleBackColor = true;
            this._ratingButton.Click += new System.EventHandler(this._ratingButton_Click);
            // 
            // _storeLinkLabel
            // 
            resources.ApplyResources(this._storeLinkLabel, "_storeLinkLabel");
            this._storeLinkLabel.Name = "_storeLinkLabel";
            this._storeLinkLabel.TabStop = true;
            this._storeLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._storeLabelClick);
            // 
            // _groupBox
            // 
            this._groupBox.Controls.Add(this._refreshButton);
            this._groupBox.Controls.Add(this._autoUpdateCheckBox);
            this._groupBox.Controls.Add(this._listView);
            this._groupBox.Controls.Add(this._sortByComboBox);
            this._groupBox.Controls.Add(label2);
            this._groupBox.Controls.Add(this._displayVersionsCheckbox);
            resources.ApplyResources(this._groupBox, "_groupBox");
            this._groupBox.Name = "_groupBox";
            this._groupBox.TabStop = false;
            // 
            // _refreshButton
            // 
            resources.ApplyResources(this._refreshButton, "_refreshButton");
            this._refreshButton.Name = "_refreshButton";
            this._refreshButton.UseVisualStyleBackColor = true;
            this._refreshButton.Click += new System.EventHandler(this._refreshButton_Click);
            // 
            // _autoUpdateCheckBox
            // 
            resources.ApplyResources(this._autoUpdateCheckBox, "_autoUpdateCheckBox");
            this._autoUpdateCheckBox.Name = "_autoUpdateCheckBox";
            this._autoUpdateCheckBox.UseVisualStyleBackColor = true;
            this._autoUpdateCheckBox.CheckedChanged += new System.EventHandler(this._autoUpdateCheckBoxChanged);
            // 
            // _updateSearchButton
            // 
            resources.ApplyResources(this._updateSearchButton, "_updateSearchButton");
            this._updateSearchButton.Name = "_updateSearchButton";
            this._updateSearchButton.UseVisualStyleBackColor = true;
            this._updateSearchButton.Click += new System.EventHandler(this._updateSearchButtonClick);
            // 
            // _updateGroupBox
            // 
            this._updateGroupBox.Controls.Add(this._updateButton);
            this._updateGroupBox.Controls.Add(this._updateSearchButton);
            resources.ApplyResources(this._updateGroupBox, "_updateGroupBox");
            this._updateGroupBox.Name = "_updateGroupBox";
            this._updateGroupBox.TabStop = false;
            // 
            // _storeGroupBox
            // 
            this._storeGroupBox.Controls.Add(this._storeLinkLabel);
            this._storeGroupBox.Controls.Add(this._ratingButton);
            resources.ApplyResources(this._storeGroupBox, "_storeGroupBox");
            this._storeGroupBox.Name = "_storeGroupBox";
            this._storeGroupBox.TabStop = false;
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.Name = "_closeButton";
            this._closeButton.UseVisualStyleBackColor = true;
            this._closeButton.Click += new System.EventHandler(this._closeButtonClick);
            // 
            // PackageManagerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this._storeGroupBox);
            this.Controls.Add(this._installButton);
            this.Controls.Add(this._removeButton);
            this.Controls.Add(this._detailsButton);
            this.Controls.Add(this._updateGroupBox);
            this.Controls.Add(this._groupBox);
            this.Controls.Add(this._closeButton);
            this.Name = "PackageManagerControl";
            this._groupBox.ResumeLayout(false);
            this._groupBox.PerformLayout();
            this._updateGroupBox.ResumeLayout(false);
            this._storeGroupBox.ResumeLayout(false);
            this._storeGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
