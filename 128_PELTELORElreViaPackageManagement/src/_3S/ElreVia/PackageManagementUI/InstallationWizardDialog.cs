/*
 * Drives a package installation wizard whose page sequence is rebuilt from the installation
 * context and a four-value state each time the user changes an input. That sequence also decides
 * which of the Back, Next, Cancel and Finish buttons are shown. Initialize must run before the
 * form loads, because OnLoad reads the context's package without a null check. Entering the
 * progress page switches the state to during-install and arms a one-shot timer. Its tick runs the
 * install, feeds engine progress into labels and bars, honours a pending cancel, uninstalls on
 * failure and then leaves only the completed or cancelled page. Model, checkbox and radio-button
 * handlers all lead back to UpdatePageSequence.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using IComponent = PELTELOR.ElreVia.PackageManagement.IComponent;

namespace PELTELOR.ElreVia.PackageManagementUI
{
    /// <summary>
    /// Pages in WizardPages are never removed; the sequence the user walks is a computed subset,
    /// and the private SelectPage and GetSelectedPage map between pages and indexes in the full
    /// list.
    /// </summary>
    public class InstallationWizardDialog : WizardDialog
    {
        #region Fields
        /// <summary>
        /// Holds the package and the user's selections, and is assigned only by Initialize.
        /// OnWizardPageEnter skips all page setup while it is still null.
        /// </summary>
        private IPackageInstallationContext _context;
        /// <summary>
        /// May be null, in which case the tick handler takes the plain Install path even when the
        /// engine supports UAC.
        /// </summary>
        private string _packageFile;
        /// <summary>
        /// Starts at BeforeInstall, the enum's default value. CalculateVisibleWizardPages switches
        /// on it to choose between the configurable page chain and the single-page sequences used
        /// during and after installation.
        /// </summary>
        private State _state;
        /// <summary>
        /// Set only by a confirmed cancel on the progress page and never reset; each progress
        /// callback turns it into e.Cancel at its next call.
        /// </summary>
        private bool _bPendingCancel;
        /// <summary>
        /// Combined with |=, so once any install reports a restart it stays true; the completed
        /// page shows the restart label from it.
        /// </summary>
        private bool _bNeedRestart;
        /// <summary>
        /// Neighbours of the selected page within the visible sequence, recomputed by
        /// UpdatePageSequence; a null value hides the Back or Next button.
        /// </summary>
        private WizardPage _previousPage;
        private WizardPage _nextPage;

        private System.ComponentModel.IContainer components;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _licenseAgreementPage;
        private System.Windows.Forms.CheckBox _acceptLicenseAgreementCheckBox;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _setupTypePage;
        private System.Windows.Forms.RadioButton _completeSetupRadioButton;
        private System.Windows.Forms.RadioButton _customizedSetupRadioButton;
        private System.Windows.Forms.RadioButton _typicalSetupRadioButton;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _componentSelectionPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _targetProfileSelectionPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _directoriesPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _progressPage;
        private System.Windows.Forms.ProgressBar _itemProgressBar;
        private System.Windows.Forms.Label _currentItemLabel;
        private System.Windows.Forms.Label _currentComponentLabel;
        private System.Windows.Forms.ProgressBar _componentProgressBar;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _setupCancelledPage;
        private PELTELOR.ElreVia.Controls.Controls.WizardPage _setupCompletedPage;
        private System.Windows.Forms.Label _restartLabel;
        private System.Windows.Forms.RichTextBox _readMeRichTextBox;
        private System.Windows.Forms.WebBrowser _licenseAgreementWebBrowser;
        /// <summary>
        /// Enabled on entry to the progress page, so the install starts from the message loop after
        /// page entry has returned rather than inside it.
        /// </summary>
        private System.Windows.Forms.Timer _startInstallationTimer;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _componentTreeView;
        private System.Windows.Forms.Label _componentDescriptionLabel;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _targetProfileList;
        private System.Windows.Forms.Label _directoryDescriptionLabel;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _directoryList;
        private System.Windows.Forms.Label _customizedSetupDescriptionLabel;
        #endregion

        #region Construction
        public InstallationWizardDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Must be called before the form is shown; packageFile may be null.
        /// </summary>
        internal void Initialize(IPackageInstallationContext context, string packageFile)
        {
            _context = context;
            _packageFile = packageFile;
        }
        #endregion

        #region Overridden Methods
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Builds a title of the form "Name [Version]" from the localized package name and its
            // version.
            wizardControl.Title = string.Format("{0} [{1}]", _context.Package.Name.LocalizedString, _context.Package.Version);

            if (_context.Package.Icon != null)
                wizardControl.Picture = Bitmap.FromHicon(_context.Package.Icon.Handle);

            // The initial call selects the first visible page: the license page when the package
            // has a license, otherwise the setup type page.
            UpdatePageSequence(true);

            // Each assignment that changes a button's Checked value raises its CheckedChanged
            // handler, which updates the context's component selection and recomputes the page
            // sequence.
            _typicalSetupRadioButton.Checked = true;
            _completeSetupRadioButton.Checked = false;
            _customizedSetupRadioButton.Checked = false;

            // Runs the page-entry setup for the page UpdatePageSequence just selected, so the
            // first page is prepared the same way as pages reached later.
            OnWizardPageEnter(wizardControl.WizardPages[wizardControl.SelectedIndex], wizardControl);

			Activate();
        }
        /// <summary>
        /// Each page's list model is built lazily on its first visit only, so selections made there
        /// survive moving Back and Next again.
        /// </summary>
        protected override void OnWizardPageEnter(WizardPage wp, WizardControl wc)
        {
            base.OnWizardPageEnter(wp, wc);

            if (_context == null)
                return;

            if (wp == _licenseAgreementPage)
                _licenseAgreementWebBrowser.Navigate(_context.Package.LicenseAgreement.LocalizedPath.ExtractedLocalPath);

            if (wp == _setupTypePage)
            {
                // Without a selectable component CalculateVisibleWizardPages never adds the
                // component page, so the customized option and its description are hidden as well.
                bool bExistsAnySelectableComponent = this.ExistsAnySelectableComponent();
                _customizedSetupRadioButton.Visible = bExistsAnySelectableComponent;
                _customizedSetupDescriptionLabel.Visible = bExistsAnySelectableComponent;
            }

            if (wp == _componentSelectionPage)
            {
                if (_componentTreeView.Model == null)
                {
                    // Subscribing to SelectionChanged makes every check or uncheck recompute the
                    // sequence; clearing all components, for example, cuts the pages after this
                    // one.
                    ComponentSelectionModel model = new ComponentSelectionModel(_context);
                    model.SelectionChanged += OnComponentSelectionChanged;
                    _componentTreeView.Model = model;
                }
            }

            if (wp == _targetProfileSelectionPage)
            {
                if (_targetProfileList.Model == null)
                {
                    TargetProfileListModel model = new TargetProfileListModel(_context);
                    // All possible profiles are preselected before SelectionChanged is hooked, so
                    // these initial selections do not trigger sequence updates.
                    foreach (string possibleTargetProfile in _context.CalculatePossibleTargetProfiles())
                       model.SelectTargetProfile(possibleTargetProfile, true);
                    
                    model.SelectionChanged += OnTargetProfileSelectionChanged;
                    _targetProfileList.Model = model;
                }
            }

            if (wp == _directoriesPage)
            {
                if (_directoryList.Model == null)
                {
                    DirectoryListModel model = new DirectoryListModel(_context);
                    model.DirectoryChanged += OnDirectoryChanged;
                    _directoryList.Model = model;
                }

                // Selects and focuses the first directory row so the description label can show
                // that directory's text right away.
                if (_directoryList.Nodes.Count > 0)
                {
                    _directoryList.Nodes[0].Selected = true;
                    _directoryList.Nodes[0].Focus(0);
                }
            }

            if (wp == _progressPage)
            {
                // The state must change before recomputing: DuringInstall yields the single
                // progress page, which removes Back and Next while keeping Cancel visible.
                this._state = State.DuringInstall;
                UpdatePageSequence(false);

                _currentComponentLabel.Text = string.Empty;
                _currentItemLabel.Text = string.Empty;

                // The timer's 500 ms interval delays the start; the install itself runs in
                // _startInstallationTimer_Tick.
                _startInstallationTimer.Enabled = true;
            }

            if (wp == _setupCompletedPage)
            {
                _restartLabel.Visible = _bNeedRestart;

                if (_context.Package is IPackage2)
                {
                    IPackage2 package = _context.Package as IPackage2;

                    if (package.ReadMe != null)
                    {
                        // The extension comparison is an exact string match, so only ".rtf" and
                        // ".txt" load a file and any other extension loads nothing.
                        if (Path.GetExtension(package.ReadMe.LocalizedPath.ExtractedLocalPath) == ".rtf")
                        {
                            _readMeRichTextBox.LoadFile(package.ReadMe.LocalizedPath.ExtractedLocalPath, RichTextBoxStreamType.RichText);
                            _readMeRichTextBox.Visible = true;
                        }
                        else if (Path.GetExtension(package.ReadMe.LocalizedPath.ExtractedLocalPath) == ".txt")
                        {
                            _readMeRichTextBox.LoadFile(package.ReadMe.LocalizedPath.ExtractedLocalPath, RichTextBoxStreamType.PlainText);
                            _readMeRichTextBox.Visible = true;
                        }

                        // Correct rich text box dimensions to the layout determined by the designer.
                        if (!_restartLabel.Visible)
                        {
                            // Moves the box up to the hidden label's top and grows it by the same
                            // amount. Example: box at Y=120 with height 100 and label at Y=80
                            // gives height 140 at Y=80, so the bottom stays at 220.
                            _readMeRichTextBox.Height = _readMeRichTextBox.Height + _readMeRichTextBox.Location.Y - _restartLabel.Location.Y;
                            _readMeRichTextBox.Location = _restartLabel.Location;
                        }
                    }
                    else
                        _readMeRichTextBox.Visible = false;
                }
                else
                    _readMeRichTextBox.Visible = false;
            }
        }
        /// <summary>
        /// Recomputes the sequence, moves to the previous page of that sequence and cancels the
        /// default navigation.
        /// </summary>
        protected override void OnBackClick(object sender, CancelEventArgs e)
        {
            UpdatePageSequence(false);
            this.SelectPage(_previousPage);
            e.Cancel = true;
        }
        /// <summary>
        /// On the progress page a confirmed Yes only sets the pending flag and returns, so the
        /// dialog stays open until a progress callback cancels the install. On other pages the base
        /// cancel handling runs.
        /// </summary>
        protected override void OnCancelClick(object sender, EventArgs e)
        {
            if (GetSelectedPage() == _progressPage)
            {
                PromptResult result = SystemInstances.Engine.MessageService.Prompt(Properties.Resources.PromptCancelSetup, PromptChoice.YesNo, PromptResult.No);

                if (result == PromptResult.Yes)
                {
                    _bPendingCancel = true;
                    return;
                }
            }

            base.OnCancelClick(sender, e);
        }
        #endregion

        #region Private constants
        /// <summary>
        /// Moves from BeforeInstall to DuringInstall, then to AfterInstallSuccess or
        /// AfterInstallFail.
        /// </summary>
        private enum State { BeforeInstall, DuringInstall, AfterInstallSuccess, AfterInstallFail };
        #endregion

        #region Private methods
        /// <summary>
        /// With bInitialCall true the first visible page is selected; otherwise the current page
        /// must already be in the new sequence, as the assert checks. Example: a license is
        /// accepted, typical setup is chosen, and no profile or directory is needed. The sequence
        /// is then [license, setup type, progress]; on the setup type page Back leads to the
        /// license page and Next to the progress page.
        /// </summary>
        private void UpdatePageSequence(bool bInitialCall)
        {
            // Step 1: Determine the visibility of all the pages.
            WizardPage[] aVisiblePages = this.CalculateVisibleWizardPages();
            System.Diagnostics.Debug.Assert(aVisiblePages != null && aVisiblePages.Length > 0);

            // Step 2: Determine the selected page.
            WizardPage selectedPage;

            if (bInitialCall)
            {
                this.SelectPage(aVisiblePages[0]);
                selectedPage = aVisiblePages[0];
            }
            else
                selectedPage = this.GetSelectedPage();

            System.Diagnostics.Debug.Assert(selectedPage != null);
            
            // Step 3: Determine all the selected page and previous and next pages.
            int nIndex = Array.IndexOf(aVisiblePages, selectedPage);
            System.Diagnostics.Debug.Assert(nIndex >= 0);

            this._previousPage = null;
            if (nIndex > 0)
                _previousPage = aVisiblePages[nIndex - 1];

            this._nextPage = null;
            if (nIndex < aVisiblePages.Length - 1)
                _nextPage = aVisiblePages[nIndex + 1];

            // Step 4: Set page action visibility.
            this.wizardControl.EnableBackButton = (_previousPage != null) ? WizardControl.Status.Visible : WizardControl.Status.Hidden;
            // Cancel is shown before and during installation; Finish is shown only afterwards, for
            // either result.
            this.wizardControl.EnableCancelButton = (_state == State.BeforeInstall || _state == State.DuringInstall) ? WizardControl.Status.Visible : WizardControl.Status.Hidden;
            this.wizardControl.EnableCloseButton = WizardControl.Status.Hidden;
            this.wizardControl.EnableFinishButton = (_state == State.AfterInstallFail || _state == State.AfterInstallSuccess) ? WizardControl.Status.Visible : WizardControl.Status.Hidden;
            this.wizardControl.EnableHelpButton = WizardControl.Status.Hidden;
            this.wizardControl.EnableNextButton = (_nextPage != null) ? WizardControl.Status.Visible : WizardControl.Status.Hidden;
            this.wizardControl.EnableUpdateButton = WizardControl.Status.Hidden;
        }
        private void SelectPage(WizardPage wizardPage)
        {
            // The index is taken in the full designer page list of eight pages, not in the visible
            // sequence.
            wizardControl.SelectedIndex = wizardControl.WizardPages.IndexOf(wizardPage);
        }
        private WizardPage GetSelectedPage()
        {
            // Returns the page at the current index of the full page list, which may lie outside
            // the visible sequence.
            return wizardControl.WizardPages[wizardControl.SelectedIndex];
        }
        /// <summary>
        /// Returns at the first selectable component; an empty component list gives false.
        /// </summary>
        private bool ExistsAnySelectableComponent()
        {
            // If no component is selectable we have to install all mandatory components and the setup type 
            // doesn't make any sense.
            foreach (IComponent component in this._context.Package.Components)
            {
                if (component.Selectable)
                    return true;
            }

            return false;
        }        
        /// <summary>
        /// Pages are added in wizard order, and any page whose input is still incomplete ends the
        /// list there, which hides Next. Example: a package with an unaccepted license returns only
        /// [license].
        /// </summary>
        private WizardPage[] CalculateVisibleWizardPages()
        {            
            switch (this._state)
            {
                case State.BeforeInstall:
                    {
                        // Wizard steps before the installation.
                        List<WizardPage> wizardPages = new List<WizardPage>();

                        // License agreement page.
                        if (this._context.Package.LicenseAgreement != null)
                        {
                            wizardPages.Add(this._licenseAgreementPage);
                            if (!this._acceptLicenseAgreementCheckBox.Checked)
                                return wizardPages.ToArray();
                        }

                        // Setup type page.
                        wizardPages.Add(this._setupTypePage);

                        // Component selection page
                        if (this._customizedSetupRadioButton.Checked && ExistsAnySelectableComponent())
                            wizardPages.Add(this._componentSelectionPage);

                        // With no component selected the sequence ends after the setup type or
                        // component page, so the progress page cannot be reached.
                        if (this._context.GetSelectedComponents().Length == 0)
                            return wizardPages.ToArray();

                        // Target profile selection page.
                        if (this._context.RequiresTargetProfile())
                        {
                            IPackageInstallationContext3 context3 = this._context as IPackageInstallationContext3;

                            // When the context hides the profile list, every possible profile is
                            // selected directly on the context and the profile page is skipped;
                            // this repeats on every recomputation.
                            if (context3 != null && context3.HideProfileSelectionList == true)
                                foreach (string possibleTargetProfile in _context.CalculatePossibleTargetProfiles())
                                    this._context.SelectTargetProfile(possibleTargetProfile, true);
                            else
                            {
                                wizardPages.Add(this._targetProfileSelectionPage);

                                string[] aTargetProfile = this._context.GetSelectedTargetProfiles();
                                // A null or empty profile selection stops the sequence at the
                                // profile page.
                                if (aTargetProfile == null || aTargetProfile.Length == 0)
                                    return wizardPages.ToArray();
                            }
                        }

                        // target directories page.
                        int[] aDirectoryId = this._context.GetRequiredTargetDirectoryIdsToConfigure();
                        if (aDirectoryId != null && aDirectoryId.Length > 0)
                        {
                            wizardPages.Add(this._directoriesPage);

                            foreach (int directoryId in aDirectoryId)
                            {
                                string directory = this._context.GetTargetDirectory(directoryId);
                                // A single unset (null) required directory keeps the user on the
                                // directories page.
                                if (directory == null)
                                    return wizardPages.ToArray();
                            }
                        }

                        // The progress page comes last, and entering it starts the installation.
                        wizardPages.Add(this._progressPage);

                        return wizardPages.ToArray();
                    }

                // Single-page sequences leave no previous or next page, so Back and Next are
                // hidden for the rest of the dialog.
                case State.DuringInstall:
                    return new WizardPage[] { this._progressPage };

                case State.AfterInstallSuccess:
                    return new WizardPage[] { this._setupCompletedPage };

                case State.AfterInstallFail:
                    return new WizardPage[] { this._setupCancelledPage };
            }

            // Reached only for a value outside the four defined states.
            System.Diagnostics.Debug.Fail("Unknown state.");
            return null;
        }
        #endregion

        #region Event Handler
        #region Events from license agreement page
        private void _acceptLicenseAgreementCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Accepting or revoking the license adds or cuts every page after the license page.
            UpdatePageSequence(false);
        }
        #endregion

        #region Events from setup type page
        private void _completeSetupRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both checking and unchecking this button, and each time
            // applies the complete selection to the context.
            this._context.SelectComplete();

            UpdatePageSequence(false);
        }
        private void _typicalSetupRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this._context.SelectTypical();

            UpdatePageSequence(false);
        }
        /// <summary>
        /// The recomputation adds or drops the component selection page, which is shown only while
        /// this button is checked.
        /// </summary>
        private void _customizedSetupRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this._context.SelectTypical();

            UpdatePageSequence(false);
        }
        #endregion

        #region Events from progress page
        private void _startInstallationTimer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes the install run exactly once.
            _startInstallationTimer.Enabled = false;

            try
            {
                // The handlers and the GAC permission are active only while the install runs and
                // are undone in finally, even when Install throws.
                _context.ComponentProgress += OnComponentProgress;
                _context.ItemProgress += OnItemProgress;
                _context.LogItemException += OnLogItemException;
                ComponentManager.Singleton.PermitUnresolvedAssembliesIfPresentInGAC = true;

                // The UAC-aware install needs an engine implementing IPackageEngine5 that reports
                // UAC support and a non-null package file; otherwise the context-only Install is
                // used. Either way the Boolean result picks the success or failure state.
                if (Common.PackageEngine is IPackageEngine5 && (Common.PackageEngine as IPackageEngine5).SupportsUAC() && _packageFile != null)
                    _state = (Common.PackageEngine as IPackageEngine5).UACAwareInstall(_context, _packageFile) ? State.AfterInstallSuccess : State.AfterInstallFail;
                else
                    _state = Common.PackageEngine.Install(_context) ? State.AfterInstallSuccess : State.AfterInstallFail;

                this._bNeedRestart |= this._context.NeedRestart;
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user and treated as a failed install, which
                // leads to the uninstall below.
                SystemInstances.Engine.MessageService.Error(ex.Message);
                _state = State.AfterInstallFail;
            }
            finally
            {
                ComponentManager.Singleton.PermitUnresolvedAssembliesIfPresentInGAC = false;
                _context.ComponentProgress -= OnComponentProgress;
                _context.ItemProgress -= OnItemProgress;
                _context.LogItemException -= OnLogItemException;
            }

            // If the installation was successful, execute the post install actions.
            if (this._state == State.AfterInstallSuccess
                && Common.PackageEngine is IPackageEngine5
                && this._context is IPackageInstallationContext4
                && ((IPackageInstallationContext4)this._context).Mode == InstallationMode.Full)
            {
                try
                {
                    ((IPackageInstallationContext4)this._context).PostInstallActionProgress += this.OnPostInstallActionProgress;
                    ((IPackageEngine5)Common.PackageEngine).ExecutePostInstallActions(this._context);
                }
                finally
                {
                    ((IPackageInstallationContext4)this._context).PostInstallActionProgress -= this.OnPostInstallActionProgress;
                }
            }

            // If the setup failed we need to uninstall any previously installed components.
            if (_state == State.AfterInstallFail)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;

                    if (Common.PackageEngine is IPackageEngine5 && (Common.PackageEngine as IPackageEngine5).SupportsUAC())
                        (Common.PackageEngine as IPackageEngine5).UACAwareUninstall(_context);
                    else
                        Common.PackageEngine.Uninstall(_context);
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                }
            }

            // The state is now AfterInstallSuccess or AfterInstallFail, whose single page replaces
            // the progress page. That page must be selected explicitly because the current page is
            // no longer in the sequence.
            UpdatePageSequence(true);
        }

        /// <summary>
        /// Maximum is set before Value because ProgressBar rejects a Value outside
        /// Minimum..Maximum; for example, 3 of 8 components shows 3/8. DoEvents repaints the labels
        /// and lets a Cancel click run during the synchronous install, which is how _bPendingCancel
        /// can become true.
        /// </summary>
        private void OnComponentProgress(object sender, ComponentProgressEventArgs e)
        {
            _currentComponentLabel.Text = e.CurrentComponent;
            _componentProgressBar.Minimum = 0;
            _componentProgressBar.Maximum = e.TotalComponents;
            _componentProgressBar.Value = e.FinishedComponents;
            Application.DoEvents();

            if (_bPendingCancel)
                e.Cancel = true;
        }
        /// <summary>
        /// Same pattern for items within the current component; it also refreshes the component
        /// label, since item events carry the component name.
        /// </summary>
        private void OnItemProgress(object sender, ItemProgressEventArgs e)
        {
            _currentComponentLabel.Text = e.CurrentComponent;
            _currentItemLabel.Text = e.CurrentItem;

            _itemProgressBar.Minimum = 0;
            _itemProgressBar.Maximum = e.TotalItems;
            _itemProgressBar.Value = e.FinishedItems;
            Application.DoEvents();

            if (_bPendingCancel)
                e.Cancel = true;
        }
        /// <summary>
        /// Post-install progress reuses both bars: components on the upper bar with the finalizing
        /// text, and actions on the lower bar with the current action name.
        /// </summary>
        private void OnPostInstallActionProgress(object sender, PostInstallActionProgressEventArgs e)
        {
            this._currentComponentLabel.Text = Properties.Resources.Finalizing;
            this._componentProgressBar.Minimum = 0;
            this._componentProgressBar.Maximum = e.TotalComponents;
            this._componentProgressBar.Value = e.FinishedComponents;

            this._currentItemLabel.Text = e.CurrentAction;
            this._itemProgressBar.Minimum = 0;
            this._itemProgressBar.Maximum = e.TotalActions;
            this._itemProgressBar.Value = e.FinishedActions;

            Application.DoEvents();

            if (this._bPendingCancel)
                e.Cancel = true;
        }
        /// <summary>
        /// Each item error asks the user whether to continue; No, which is also the default,
        /// cancels the install.
        /// </summary>
        private void OnLogItemException(object sender, LogItemExceptionEventArgs e)
        {
            string message = String.Format(Properties.Resources.ErrorInstallingItem, e.Item.GetKindText(), e.Item.GetDataText(), e.Exception.Message);
            PromptResult result = SystemInstances.Engine.MessageService.Prompt(message, PromptChoice.YesNo, PromptResult.No);

            if (result == PromptResult.No)
                e.Cancel = true;
        }
        #endregion

        #region Events from component selection page
        /// <summary>
        /// Recomputes the sequence so Next appears or disappears as soon as the selection becomes
        /// valid or invalid.
        /// </summary>
        private void OnComponentSelectionChanged(object sender, EventArgs e)
        {
            UpdatePageSequence(false);
        }
        #endregion

        #region Events from target profile selection page
        private void OnTargetProfileSelectionChanged(object sender, EventArgs e)
        {
            UpdatePageSequence(false);
        }
        #endregion

        #region Events from target directory page
        /// <summary>
        /// Setting a directory can complete the directories page and add the progress page as the
        /// next step.
        /// </summary>
        private void OnDirectoryChanged(object sender, EventArgs e)
        {
            UpdatePageSequence(false);
        }
        #endregion

        #region Treeview selection handling
        /// <summary>
        /// A description is shown only when exactly one node is selected; a non-component node or a
        /// missing description gives an empty label.
        /// </summary>
        private void _componentTreeView_SelectionChanged(object sender, EventArgs e)
        {
            if (_componentTreeView.SelectedNodes.Count == 1)
            {
                TreeTableViewNode selectedNode = _componentTreeView.SelectedNodes[0];
                ComponentNode componentNode = _componentTreeView.GetModelNode(selectedNode) as ComponentNode;
                IComponent component = componentNode != null ? componentNode.Component : null;
                ILocalizedString description = component != null ? component.Description : null;
                string descriptionText = description != null ? description.LocalizedString : string.Empty;
                _componentDescriptionLabel.Text = descriptionText;
            }
            else
            {
                _componentDescriptionLabel.Text = string.Empty;
            }
        }
        /// <summary>
        /// A click inside the first 20 pixels of column 0's content toggles the component's
        /// selection. Example: content at X=40 accepts clicks at X=40 through 59. The model's
        /// SelectionChanged then recomputes the sequence.
        /// </summary>
        private void _componentTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            TreeTableViewNode node = this._componentTreeView.GetNodeAt(e.X, e.Y);
            ComponentNode componentNode = _componentTreeView.GetModelNode(node) as ComponentNode;

            // Click on the check box
            if (componentNode != null)
            {
                Rectangle cellRect = node.GetBounds(0, CellBoundsPortion.Content);
                Rectangle checkBoxRect = new Rectangle(cellRect.X, cellRect.Y, 20, cellRect.Height);

                if (checkBoxRect.Contains(e.X, e.Y))
                {
                    bool selected = !ComponentSelectionModel.IsComponentSelected(componentNode.Component);
                    ComponentSelectionModel.SelectComponent(componentNode.Component, selected);
                }
            }
        }
        /// <summary>
        /// Same checkbox hit test for target profiles, toggling through the profile model.
        /// </summary>
        private void _targetProfileList_MouseDown(object sender, MouseEventArgs e)
        {
            TreeTableViewNode node = this._targetProfileList.GetNodeAt(e.X, e.Y);
            TargetProfileNode targetProfileNode = _targetProfileList.GetModelNode(node) as TargetProfileNode;

            // Click on the check box
            if (targetProfileNode != null)
            {
                Rectangle cellRect = node.GetBounds(0, CellBoundsPortion.Content);
                Rectangle checkBoxRect = new Rectangle(cellRect.X, cellRect.Y, 20, cellRect.Height);

                if (checkBoxRect.Contains(e.X, e.Y))
                {
                    bool selected = !TargetProfileListModel.IsTargetProfileSelected(targetProfileNode.Profile);
                    TargetProfileListModel.SelectTargetProfile(targetProfileNode.Profile, selected);
                }
            }
        }
        private void _directoryList_SelectionChanged(object sender, EventArgs e)
        {
            // With nothing selected the id becomes -1 before the definition lookup, and a missing
            // definition or localized string leaves the label empty.
            TreeTableViewNode selectedNode = this._directoryList.SelectedNodes.Count > 0 ? this._directoryList.SelectedNodes[0] : null;
            DirectoryNode directory = _directoryList.GetModelNode(selectedNode) as DirectoryNode;
            int nDirectoryId = directory != null ? directory.TargetDirectoryId : -1;
            ITargetDirectoryDefinition definition = _context.Package.FindTargetDirectoryDefinition(nDirectoryId);
            string description = definition != null ? definition.Description.LocalizedString : null;
            description = description != null ? description : string.Empty;
            _directoryDescriptionLabel.Text = description;
        }
        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// Both properties stay null until their page has been entered once and has created its
        /// model.
        /// </summary>
        private ComponentSelectionModel ComponentSelectionModel { get { return _componentTreeView.Model as ComponentSelectionModel; } }
        private TargetProfileListModel TargetProfileListModel { get { return _targetProfileList.Model as TargetProfileListModel; } }
        #endregion
        #region Dispose
        /// <summary>
        /// The components container also owns the start timer, which was created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Adds all eight pages to WizardPages in a fixed order; the visible sequence is always a
        /// subset of this list, and SelectPage maps to indexes in it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallationWizardDialog));
            this._componentDescriptionLabel = new System.Windows.Forms.Label();
            this._customizedSetupDescriptionLabel = new System.Windows.Forms.Label();
            this._licenseAgreementPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._licenseAgreementWebBrowser = new System.Windows.Forms.WebBrowser();
            this._acceptLicenseAgreementCheckBox = new System.Windows.Forms.CheckBox();
            this._setupTypePage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._customizedSetupRadioButton = new System.Windows.Forms.RadioButton();
            this._typicalSetupRadioButton = new System.Windows.Forms.RadioButton();
            this._completeSetupRadioButton = new System.Windows.Forms.RadioButton();
            this._componentSelectionPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._componentTreeView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._targetProfileSelectionPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._targetProfileList = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._directoriesPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._directoryDescriptionLabel = new System.Windows.Forms.Label();
            this._directoryList = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._progressPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._itemProgressBar = new System.Windows.Forms.ProgressBar();
            this._currentItemLabel = new System.Windows.Forms.Label();
            this._currentComponentLabel = new System.Windows.Forms.Label();
            this._componentProgressBar = new System.Windows.Forms.ProgressBar();
            this._setupCancelledPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._setupCompletedPage = new PELTELOR.ElreVia.Controls.Controls.WizardPage();
            this._readMeRichTextBox = new System.Windows.Forms.RichTextBox();
            this._restartLabel = new System.Windows.Forms.Label();
            this._startInstallationTimer = new System.Windows.Forms.Timer(this.components);
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label7 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label8 = new System.Windows.Forms.Label();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            this._licenseAgreementPage.SuspendLayout();
            this._setupTypePage.SuspendLayout();
            this._componentSelectionPage.SuspendLayout();
            this._targetProfileSelectionPage.SuspendLayout();
            this._directoriesPage.SuspendLayout();
            this._progressPage.SuspendLayout();
            this._setupCancelledPage.SuspendLayout();
            this._setupCompletedPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.Picture = Properties.Resources.Bmp_Maintain;
            this.wizardControl.SelectedIndex = 0;
            resources.ApplyResources(this.wizardControl, "wizardControl");
            this.wizardControl.WizardPages.AddRange(new PELTELOR.ElreVia.Controls.Controls.WizardPage[] {
                this._licenseAgreementPage,
                this._setupTypePage,
                this._componentSelectionPage,
                this._targetProfileSelectionPage,
                this._directoriesPage,
                this._progressPage,
                this._setupCancelledPage,
                this._setupCompletedPage});
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(this._componentDescriptionLabel);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // _componentDescriptionLabel
            // 
            resources.ApplyResources(this._componentDescriptionLabel, "_componentDescriptionLabel");
            this._componentDescriptionLabel.Name = "_componentDescriptionLabel";
            // 
            // _customizedSetupDescriptionLabel
            // 
            resources.ApplyResources(this._customizedSetupDescriptionLabel, "_customizedSetupDescriptionLabel");
            this._customizedSetupDescriptionLabel.Name = "_customizedSetupDescriptionLabel";
            // 
            // _licenseAgreementPage
            // 
            resources.ApplyResources(this._licenseAgreementPage, "_licenseAgreementPage");
            this._licenseAgreementPage.Controls.Add(this._licenseAgreementWebBrowser);
            this._licenseAgreementPage.Controls.Add(this._acceptLicenseAgreementCheckBox);
            this._licenseAgreementPage.FullPage = false;
            this._licenseAgreementPage.Name = "_licenseAgreementPage";
            // 
            // _licenseAgreementWebBrowser
            // 
            this._licenseAgreementWebBrowser.AllowWebBrowserDrop = false;
            this._licenseAgreementWebBrowser.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this._licenseAgreementWebBrowser, "_licenseAgreementWebBrowser");
            this._licenseAgreementWebBrowser.Name = "_licenseAgreementWebBrowser";
            this._licenseAgreementWebBrowser.ScriptErrorsSuppressed = true;
            this._licenseAgreementWebBrowser.Url = new System.Uri("", System.UriKind.Relative);
            this._licenseAgreementWebBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // _acceptLicenseAgreementCheckBox
            // 
            resources.ApplyResources(this._acceptLicenseAgreementCheckBox, "_acceptLicenseAgreementCheckBox");
            this._acceptLicenseAgreementCheckBox.Name = "_acceptLicenseAgreementCheckBox";
            this._acceptLicenseAgreementCheckBox.UseVisualStyleBackColor = true;
            this._acceptLicenseAgreementCheckBox.CheckedChanged += new System.EventHandler(this._acceptLicenseAgreementCheckBox_CheckedChanged);
            // 
            // _setupTypePage
            // 
            resources.ApplyResources(this._setupTypePage, "_setupTypePage");
            this._setupTypePage.Controls.Add(this._customizedSetupDescriptionLabel);
            this._setupTypePage.Controls.Add(this._customizedSetupRadioButton);
            this._setupTypePage.Controls.Add(label2);
            this._setupTypePage.Controls.Add(this._typicalSetupRadioButton);
            this._setupTypePage.Controls.Add(label1);
            this._setupTypePage.Controls.Add(this._completeSetupRadioButton);
            this._setupTypePage.FullPage = false;
            this._setupTypePage.Name = "_setupTypePage";
            this._setupTypePage.Selected = false;
            // 
            // _customizedSetupRadioButton
            // 
            resources.ApplyResources(this._customizedSetupRadioButton, "_customizedSetupRadioButton");
            this._customizedSetupRadioButton.Name = "_customizedSetupRadioButton";
            this._customizedSetupRadioButton.UseVisualStyleBackColor = true;
            this._customizedSetupRadioButton.CheckedChanged += new System.EventHandler(this._customizedSetupRadioButton_CheckedChanged);
            // 
            // _typicalSetupRadioButton
            // 
            resources.ApplyResources(this._typicalSetupRadioButton, "_typicalSetupRadioButton");
            this._typicalSetupRadioButton.Name = "_typicalSetupRadioButton";
            this._typicalSetupRadioButton.UseVisualStyleBackColor = true;
            this._typicalSetupRadioButton.CheckedChanged += new System.EventHandler(this._typicalSetupRadioButton_CheckedChanged);
            // 
            // _completeSetupRadioButton
            // 
            resources.ApplyResources(this._completeSetupRadioButton, "_completeSetupRadioButton");
            this._completeSetupRadioButton.Checked = true;
            this._completeSetupRadioButton.Name = "_completeSetupRadioButton";
            this._completeSetupRadioButton.TabStop = true;
            this._completeSetupRadioButton.UseVisualStyleBackColor = true;
            this._completeSetupRadioButton.CheckedChanged += new System.EventHandler(this._completeSetupRadioButton_CheckedChanged);
            // 
            // _componentSelectionPage
            // 
            resources.ApplyResources(this._componentSelectionPage, "_componentSelectionPage");
            this._componentSelectionPage.Controls.Add(groupBox1);
            this._componentSelectionPage.Controls.Add(this._componentTreeView);
            this._componentSelectionPage.FullPage = false;
            this._componentSelectionPage.Name = "_componentSelectionPage";
            this._componentSelectionPage.Selected = false;
            // 
            // _componentTreeView
            // 
            this._componentTreeView.BackColor = System.Drawing.SystemColors.Window;
            this._componentTreeView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._componentTreeView.DoNotShrinkColumnsAutomatically = false;
            this._componentTreeView.ForceFocusOnClick = false;
            this._componentTreeView.GridLines = false;
            this._componentTreeView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._componentTreeView.HideSelection = false;
            this._componentTreeView.ImmediateEdit = false;
            this._componentTreeView.Indent = 20;
            this._componentTreeView.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this._componentTreeView, "_componentTreeView");
            this._componentTreeView.Model = null;
            this._componentTreeView.MultiSelect = false;
            this._componentTreeView.Name = "_componentTreeView";
            this._componentTreeView.NoSearchStrings = false;
            this._componentTreeView.OpenEditOnDblClk = false;
            this._componentTreeView.ReadOnly = false;
            this._componentTreeView.Scrollable = true;
            this._componentTreeView.ShowLines = true;
            this._componentTreeView.ShowPlusMinus = true;
            this._componentTreeView.ShowRootLines = true;
            this._componentTreeView.ToggleOnDblClk = false;
            this._componentTreeView.SelectionChanged += new System.EventHandler(this._componentTreeView_SelectionChanged);
            this._componentTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._componentTreeView_MouseDown);
            // 
            // _targetProfileSelectionPage
            // 
            resources.ApplyResources(this._targetProfileSelectionPage, "_targetProfileSelectionPage");
            this._targetProfileSelectionPage.Controls.Add(this._targetProfileList);
            this._targetProfileSelectionPage.FullPage = false;
            this._targetProfileSelectionPage.Name = "_targetProfileSelectionPage";
            this._targetProfileSelectionPage.Selected = false;
            // 
            // _targetProfileList
            // 
            this._targetProfileList.BackColor = System.Drawing.SystemColors.Window;
            this._targetProfileList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._targetProfileList.DoNotShrinkColumnsAutomatically = false;
            this._targetProfileList.ForceFocusOnClick = false;
            this._targetProfileList.GridLines = false;
            this._targetProfileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._targetProfileList.HideSelection = false;
            this._targetProfileList.ImmediateEdit = false;
            this._targetProfileList.Indent = 20;
            this._targetProfileList.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this._targetProfileList, "_targetProfileList");
            this._targetProfileList.Model = null;
            this._targetProfileList.MultiSelect = false;
            this._targetProfileList.Name = "_targetProfileList";
            this._targetProfileList.NoSearchStrings = false;
            this._targetProfileList.OpenEditOnDblClk = false;
            this._targetProfileList.ReadOnly = false;
            this._targetProfileList.Scrollable = true;
            this._targetProfileList.ShowLines = false;
            this._targetProfileList.ShowPlusMinus = false;
            this._targetProfileList.ShowRootLines = false;
            this._targetProfileList.ToggleOnDblClk = false;
            this._targetProfileList.MouseDown += new System.Windows.Forms.MouseEventHandler(this._targetProfileList_MouseDown);
            // 
            // _directoriesPage
            // 
            resources.ApplyResources(this._directoriesPage, "_directoriesPage");
            this._directoriesPage.Controls.Add(this._directoryDescriptionLabel);
            this._directoriesPage.Controls.Add(this._directoryList);
            this._directoriesPage.FullPage = false;
            this._directoriesPage.Name = "_directoriesPage";
            this._directoriesPage.Selected = false;
            // 
            // _directoryDescriptionLabel
            // 
            this._directoryDescriptionLabel.BackColor = System.Drawing.SystemColors.Info;
            this._directoryDescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._directoryDescriptionLabel, "_directoryDescriptionLabel");
            this._directoryDescriptionLabel.Name = "_directoryDescriptionLabel";
            // 
            // _directoryList
            // 
            this._directoryList.BackColor = System.Drawing.SystemColors.Window;
            this._directoryList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._directoryList.DoNotShrinkColumnsAutomatically = false;
            this._directoryList.ForceFocusOnClick = false;
            this._directoryList.GridLines = true;
            this._directoryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._directoryList.HideSelection = false;
            this._directoryList.ImmediateEdit = false;
            this._directoryList.Indent = 20;
            this._directoryList.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this._directoryList, "_directoryList");
            this._directoryList.Model = null;
            this._directoryList.MultiSelect = false;
            this._directoryList.Name = "_directoryList";
            this._directoryList.NoSearchStrings = false;
            this._directoryList.OpenEditOnDblClk = true;
            this._directoryList.ReadOnly = false;
            this._directoryList.Scrollable = true;
            this._directoryList.ShowLines = false;
            this._directoryList.ShowPlusMinus = false;
            this._directoryList.ShowRootLines = false;
            this._directoryList.ToggleOnDblClk = false;
            this._directoryList.SelectionChanged += new System.EventHandler(this._directoryList_SelectionChanged);
            // 
            // _progressPage
            // 
            resources.ApplyResources(this._progressPage, "_progressPage");
            this._progressPage.Controls.Add(this._itemProgressBar);
            this._progressPage.Controls.Add(this._currentItemLabel);
            this._progressPage.Controls.Add(this._currentComponentLabel);
            this._progressPage.Controls.Add(this._componentProgressBar);
            this._progressPage.FullPage = false;
            this._progressPage.Name = "_progressPage";
            this._progressPage.Selected = false;
            // 
            // _itemProgressBar
            // 
            resources.ApplyResources(this._itemProgressBar, "_itemProgressBar");
            this._itemProgressBar.Name = "_itemProgressBar";
            // 
            // _currentItemLabel
            // 
            resources.ApplyResources(this._currentItemLabel, "_currentItemLabel");
            this._currentItemLabel.Name = "_currentItemLabel";
            // 
            // _currentComponentLabel
            // 
            resources.ApplyResources(this._currentComponentLabel, "_currentComponentLabel");
            this._currentComponentLabel.Name = "_currentComponentLabel";
            // 
            // _componentProgressBar
            // 
            resources.ApplyResources(this._componentProgressBar, "_componentProgressBar");
            this._componentProgressBar.Name = "_componentProgressBar";
            // 
            // _setupCancelledPage
            // 
            resources.ApplyResources(this._setupCancelledPage, "_setupCancelledPage");
            this._setupCancelledPage.Controls.Add(label7);
            this._setupCancelledPage.FullPage = false;
            this._setupCancelledPage.Name = "_setupCancelledPage";
            this._setupCancelledPage.Selected = false;
            // 
            // _setupCompletedPage
            // 
            resources.ApplyResources(this._setupCompletedPage, "_setupCompletedPage");
            this._setupCompletedPage.Controls.Add(this._readMeRichTextBox);
            this._setupCompletedPage.Controls.Add(this._restartLabel);
            this._setupCompletedPage.Controls.Add(label8);
            this._setupCompletedPage.FullPage = false;
            this._setupCompletedPage.Name = "_setupCompletedPage";
            this._setupCompletedPage.Selected = false;
            // 
            // _readMeRichTextBox
            // 
            this._readMeRichTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._readMeRichTextBox, "_readMeRichTextBox");
            this._readMeRichTextBox.Name = "_readMeRichTextBox";
            this._readMeRichTextBox.ReadOnly = true;
            // 
            // _restartLabel
            // 
            resources.ApplyResources(this._restartLabel, "_restartLabel");
            this._restartLabel.Name = "_restartLabel";
            // 
            // _startInstallationTimer
            // 
            this._startInstallationTimer.Interval = 500;
            this._startInstallationTimer.Tick += new System.EventHandler(this._startInstallationTimer_Tick);
            // 
            // InstallationWizardDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallationWizardDialog";
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            this._licenseAgreementPage.ResumeLayout(false);
            this._licenseAgreementPage.PerformLayout();
            this._setupTypePage.ResumeLayout(false);
            this._setupTypePage.PerformLayout();
            this._componentSelectionPage.ResumeLayout(false);
            this._targetProfileSelectionPage.ResumeLayout(false);
            this._directoriesPage.ResumeLayout(false);
            this._progressPage.ResumeLayout(false);
            this._setupCancelledPage.ResumeLayout(false);
            this._setupCompletedPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
