/*
 * Shows the visualization elements found in libraries as a tree of library, element and
 * sub-element nodes, and installs the selected elements into the repository and profile chosen on
 * the owning RepositoryDialog. The control listens to the dialog's repository, profile and close
 * events, and OnLoad reads the libraries through a CachingLibraryReader into an
 * AvailableElementsModel whose root nodes are AvailableElementNode objects. When an element node
 * is built, it works out the repositories and profiles it is already installed in, and the two
 * renderers paint such nodes dark green. Installing wraps the repository's BeginUpdate/EndUpdate
 * and reports progress through the dialog's long-operation callback, while the model rebuilds its
 * roots on repository updates until it is detached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Control that shows the available visualization elements
    /// </summary>
    public class AvailableElementsControl : UserControl
    {
        //-- c'tor / d'tor -------------------------------------------------------------------------

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="dlg">Dialog on which this control is displayed</param>
        /// <exception cref="ArgumentNullException">If dlg is null</exception>
        public AvailableElementsControl(RepositoryDialog dlg)
        {
            // Every handler and helper reads _reposDialog, so a null dialog is rejected here
            // instead of failing later inside an event.
            if( dlg == null )
                throw new ArgumentNullException("dlg");

            _reposDialog = dlg;
            // These subscriptions happen before the child controls exist; both handlers go through
            // UpdateControlStates, which does nothing until OnLoad has set _bOnLoadCalled, so
            // early events cannot reach the unbuilt buttons or tree.
            _reposDialog.SelectedRepositoryChanged += new EventHandler(OnSelectedRepositoryChanged);
            _reposDialog.ProfileChanged += new EventHandler(OnProfileSelectionChanged);
            // When the dialog closes, the current model unsubscribes from repository updates, so
            // it no longer rebuilds nodes for a view that is gone.
            dlg.Closed += new EventHandler(OnDialogClosed);
            InitializeComponent();
        }

        /// <summary>
        /// Clean-up.
        /// </summary>
        /// <param name="disposing">False if the system is clear-up the whole system</param>
        protected override void Dispose( bool disposing )
        {
            // The container is disposed only on an explicit Dispose and only if it was created;
            // base disposal runs in both cases.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout: texts, sizes and positions come from the resource file through
        /// ApplyResources. The tree allows multi-selection, which is why install works on arrays of
        /// elements, and each of the four event hookups here drives one of the handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvailableElementsControl));
            this._installElementButton = new System.Windows.Forms.Button();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._instalLibraryButton = new System.Windows.Forms.Button();
            this._detailsButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // _installElementButton
            //
            this._installElementButton.AccessibleDescription = null;
            this._installElementButton.AccessibleName = null;
            resources.ApplyResources(this._installElementButton, "_installElementButton");
            this._installElementButton.BackgroundImage = null;
            this._installElementButton.Font = null;
            this._installElementButton.Name = "_installElementButton";
            this._installElementButton.Click += new System.EventHandler(this._installElementButton_Click);
            //
            // _treeTableView
            //
            this._treeTableView.AccessibleDescription = null;
            this._treeTableView.AccessibleName = null;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BackgroundImage = null;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.Font = null;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = true;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.SelectionChanged += new System.EventHandler(this._treeTableView_SelectionChanged);
            //
            // _instalLibraryButton
            //
            this._instalLibraryButton.AccessibleDescription = null;
            this._instalLibraryButton.AccessibleName = null;
            resources.ApplyResources(this._instalLibraryButton, "_instalLibraryButton");
            this._instalLibraryButton.BackgroundImage = null;
            this._instalLibraryButton.Font = null;
            this._instalLibraryButton.Name = "_instalLibraryButton";
            this._instalLibraryButton.Click += new System.EventHandler(this._instalLibraryButton_Click);
            //
            // _detailsButton
            //
            this._detailsButton.AccessibleDescription = null;
            this._detailsButton.AccessibleName = null;
            resources.ApplyResources(this._detailsButton, "_detailsButton");
            this._detailsButton.BackgroundImage = null;
            this._detailsButton.Font = null;
            this._detailsButton.Name = "_detailsButton";
            this._detailsButton.Click += new System.EventHandler(this._detailsButton_Click);
            //
            // AvailableElementsControl
            //
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this._detailsButton);
            this.Controls.Add(this._instalLibraryButton);
            this.Controls.Add(this._treeTableView);
            this.Controls.Add(this._installElementButton);
            this.Font = null;
            this.Name = "AvailableElementsControl";
            this.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The first load always reads the libraries in full and keeps the dialog's wait cursor
            // up until reading and button updates finish or throw.
            base.OnLoad (e);

            // Load the reader with the elements
            try
            {
                // Make a wait cursor
                _reposDialog.Cursor = Cursors.WaitCursor;
                // Integrate the already installed elements in the library
                UpdateContent(true);
                // The flag must be set before UpdateControlStates, because that method returns at
                // once while it is still false.
                _bOnLoadCalled = true;
                UpdateControlStates();
            }
            finally
            {
                // Always clear the wait cursor
                _reposDialog.Cursor = Cursors.Default;
            }

            _bOnLoadCalled = true;
        }

        /// <summary>
        /// Reloads the data without reading in the libraries again
        /// </summary>
        public void ReloadContent()
        {
            // Before OnLoad there is no reader or model, so the call is ignored. Afterwards the
            // libraries are read again only when the last read was cancelled or ResetLoad cleared
            // _bLoaded; otherwise the cached reader's data is wrapped in a fresh model, which
            // recomputes each node's installed state.
            if (_bOnLoadCalled == false)
                return;

            // Load the reader with the elements
            try
            {
                // Make a wait cursor
                _reposDialog.Cursor = Cursors.WaitCursor;
                // Integrate the already installed elements in the library
                UpdateContent(!_bLoaded);
                UpdateControlStates();
            }
            finally
            {
                // Always clear the wait cursor
                _reposDialog.Cursor = Cursors.Default;
            }

        }

        /// <summary>
        /// Updates the control states.
        /// </summary>
        private void UpdateControlStates()
        {
            // Until OnLoad has run, the buttons keep their designer state.
            if( _bOnLoadCalled == false )
                return;

            // A target repository is needed, and the AllRepositoryLocations singleton does not
            // count as one.
            IRepositorySource repos = _reposDialog.SelectedRepository;
            // Enable install button if a profile is selected
            // and a target repository
            bool bRepos = repos != null && repos != AllRepositoryLocations.Singleton;
            bool bProfile = _reposDialog.SelectedActiveProfileText.Length > 0;
            // Only element nodes count toward the selection. For example, two elements and one
            // library selected gives SelectedElements length 2: install is enabled when a
            // repository and profile are chosen, and details is disabled because 2 is not 1.
            _installElementButton.Enabled = bRepos && bProfile && SelectedElements.Length > 0;
            _detailsButton.Enabled = SelectedElements.Length == 1;
        }

        private void _detailsButton_Click(object sender, EventArgs e)
        {
            DisplayDetails();
        }

        /// <summary>
        /// After this call, the next ReloadContent re-reads the libraries instead of reusing the
        /// cached reader.
        /// </summary>
        public void ResetLoad()
        {
            _bLoaded = false;
        }

        /// <summary>
        /// With bReadIn the libraries are read into a new CachingLibraryReader; otherwise the
        /// existing reader's CurrentData is reused, so the false path needs a reader from an
        /// earlier successful read.
        /// </summary>
        void UpdateContent( bool bReadIn )
        {
            if (bReadIn)
            {
                try
                {
                    // If the user cancels the read, _bLoaded stays false and the method returns
                    // before the model is replaced, so the previous tree stays shown and the next
                    // ReloadContent tries reading again.
                    _libraryReader = new CachingLibraryReader(true, _reposDialog.OnlyLookAtRecentLibs, _reposDialog);
                }
                catch (ElreVia.Core.CancelledByUserException)
                {
                    _bLoaded = false;
                    return;
                }
            }
            _bLoaded = true;
            // The old model is detached before it is replaced so it stops refilling itself on
            // repository updates.
            if (_treeTableView.Model != null)
                ((AvailableElementsModel)_treeTableView.Model).Detach();
            _treeTableView.Model = new AvailableElementsModel(_libraryReader.CurrentData);
            // Both selection caches refer to nodes of the old model, so they are cleared and
            // rebuilt on the next access.
            _selectedElements = null;
            _selectedLibraryNodes = null;
            // The column width is only set if the new model has produced columns.
            if (_treeTableView.Columns.Count > 0)
                _treeTableView.Columns[0].Width = 50;
        }

        /// <summary>
        /// Gets the identifications selected by the user.
        /// </summary>
        /// <value>An array with all identification selected by the user. If
        /// no element is selected the length of the array is 0.</value>
        IVisualElementIdentification[] SelectedElements
        {
            get
            {
                // The array is built lazily and kept until a selection change or a content update
                // sets it back to null. Library and sub-element nodes are skipped, so selecting
                // only a library yields an empty array, not null.
                if (_selectedElements == null)
                {
                    List<IVisualElementIdentification> list = new List<IVisualElementIdentification>();
                    for (int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
                    {
                        TreeTableViewNode node = _treeTableView.SelectedNodes[i];
                        // The cast holds because AvailableElementsModel only ever adds
                        // AvailableElementNode roots, and those only create AvailableElementNode
                        // children.
                        AvailableElementNode availNode = (AvailableElementNode)_treeTableView.GetModelNode(node);
                        if (availNode.ElementNode)
                            list.Add(availNode.Element);
                    }
                    _selectedElements = list.ToArray();
                }
                return _selectedElements;
            }
        }
        string[] SelectedLibraries
        {
            get
            {
                // This follows the same lazy cache pattern as SelectedElements but collects the
                // display names of selected library nodes only.
                if (_selectedLibraryNodes == null)
                {
                    List<string> list = new List<string>();
                    for (int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
                    {
                        TreeTableViewNode node = _treeTableView.SelectedNodes[i];
                        AvailableElementNode availNode = (AvailableElementNode)_treeTableView.GetModelNode(node);
                        if (availNode.LibraryNode)
                            list.Add(availNode.Library.DisplayName);
                    }
                    _selectedLibraryNodes = list.ToArray();
                }
                return _selectedLibraryNodes;
            }
        }


        void DisplayDetails()
        {
            MessageBox.Show(this, "TODO");
        }

        /// <summary>
        /// Runs the library repository command, created through the component manager by its GUID,
        /// as a batch. The libraries are then read in again, whatever the outcome, so newly
        /// installed libraries appear.
        /// </summary>
        void _instalLibraryButton_Click(object sender, EventArgs e)
        {
            try
            {
                ElreVia.Core.Commands.IStandardCommand cmd = (ElreVia.Core.Commands.IStandardCommand)ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance( Guids.LibraryRepositoryCommand );
                cmd.ExecuteBatch( cmd.CreateBatchArguments() );
            }
            catch( Exception ex )
            {
                // The error is reported and not rethrown, so the re-read below still runs after a
                // failed command.
                ElreVia.Core.SystemInstances.Engine.MessageService.Error( ex.Message );
            }
            // After closing reload data
            UpdateContent( true );
            UpdateControlStates();
        }

        void _installElementButton_Click(object sender, EventArgs e)
        {
            // Installation stops at once when the dongle check reports it missing.
            if (RepositoryDialog.CheckVisuElementToolkitDongleMissing())
                return;

            // Here comes the installation of all the selected elements in the
            // selected profile
            IVisualElementRepository repos = Common.VisualElementRepository;

            IRepositorySource targetRepository = _reposDialog.SelectedRepository;
            System.Diagnostics.Debug.Assert(targetRepository != null && targetRepository != AllRepositoryLocations.Singleton);

            // These asserts repeat the conditions UpdateControlStates uses to enable the button
            // and only act in debug builds. The user may then decline to overwrite the profile,
            // which ends the install before any progress is started.
            System.Diagnostics.Debug.Assert( _reposDialog.SelectedActiveProfile != null );
            // Note to the user that this install might overwrite an existing profile
            if( _reposDialog.PromptOverwriteProfile( _reposDialog.SelectedActiveProfile, targetRepository.Name ) == false )
                return;

            // Display progress to the user
            _longOperation = _reposDialog.StartLengthyOperation();
            // The operation cannot be aborted, so once started the loop goes through every
            // selected element.
            _longOperation.Abortable = false;
            try
            {
                // All until finally belongs to try
                try
                {
                    _reposDialog.Cursor = Cursors.WaitCursor;
                    // The progress task is sized to the number of selected elements, and each
                    // TaskProgress call in the loop below advances it by one.
                    _longOperation.NextTask( Strings.InstallingElements_Title, SelectedElements.Length, Strings.Elements_Unit );
                    // Switch-off the repaints on the list view (we are paintint a lot in the next steps)
                    _treeTableView.BeginUpdate();
                    // Repository updates are batched here; the matching EndUpdate runs in the
                    // outer finally even when installing fails.
                    repos.BeginUpdate();
                    // The main library is decided once and passed to every element's install.
                    string stMainLib = DetermineMainLibrary();
                    // Dictionary to store the libraries' placeholders to install
                    // (necessary for element libraries readers).
                    // If Dictionary is null, then no element libraries readers libraries are to be installed.
                    Dictionary<string, string> dictElementLibsPlaceholders = null;
                    // The placeholder dictionary is built only for the profile path, keyed by the
                    // placeholder name of each installation library. Repeated libraries overwrite
                    // the same key, so three elements from one library give one entry.
                    if ( _reposDialog.UseExtension == false)
                    {
                        dictElementLibsPlaceholders = new Dictionary<string,string>();
                        foreach (IVisualElementIdentification id in this.SelectedElements)
                            dictElementLibsPlaceholders[ElreVia.VisualElemRepository.LibrariesInformationUtil.VisuLibraryPlaceholderName(id.InstallationLibrary)] = id.InstallationLibrary;
                    }

                    // Now install them
                    foreach (IVisualElementIdentification element in SelectedElements)
                    {
                        // SafeInstallElement reports each element's failure itself, so one failing
                        // element does not stop the rest.
                        SafeInstallElement(targetRepository, element, stMainLib, dictElementLibsPlaceholders);
                        _longOperation.TaskProgress(element.Name);
                    }
                }
                catch (Exception x)
                {
                    // Only failures outside the per-element install land here, for example in
                    // DetermineMainLibrary; they end the loop early and are reported as a message.
                    ElreVia.Core.SystemInstances.Engine.MessageService.Error( x.Message );
                }
            }
            finally
            {
                try
                {
                    try
                    {
                        // Now refresh the installed elements - it might have changed a lot
                        // Add percentage to the end of the progress
                        _longOperation.NextTask(Strings.FinishingOperation_Title, 100, null);
                        // EndUpdate receives a percentage callback that drives the 100-step
                        // finishing task started just above; its failures are passed to the shared
                        // update exception handler rather than propagated.
                        repos.EndUpdate(new PercentageLongRunningCallback(OnEndUpdateCallback));
                    }
                    catch (Exception ex)
                    {
                        ElreVia.VisualElemRepository.Utilities.HandleUpdateException(ex);
                    }
                }
                finally
                {
                    // Always end update
                    _treeTableView.EndUpdate();

                    // The percentage counter is reset so the callback for the next install
                    // computes its increments from zero.
                    _longOperation.Finish();
                    _iCurrentlyFinished = 0;
                    _reposDialog.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Callback that is called while the repository finishes its update.
        /// </summary>
        /// <param name="iFinishedPercent"></param>
        /// <remarks>Must be called from main thread as long as the ProgressMgr is not 
        /// multithread capable</remarks>
        private void OnEndUpdateCallback(int iFinishedPercent)
        {
            // Converts the cumulative percentage from EndUpdate into an increment. For example, a
            // previous value of 30 and a callback with 45 advance the task by 15 and store 45.
            if (_longOperation != null)
            {
                int iCurrent = iFinishedPercent - _iCurrentlyFinished;
                _longOperation.TaskProgress("", iCurrent);
                _iCurrentlyFinished = iFinishedPercent;
            }
        }

        private void OnSelectedRepositoryChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnProfileSelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// A new selection makes both caches stale; they are cleared before UpdateControlStates
        /// reads SelectedElements again.
        /// </summary>
        private void _treeTableView_SelectionChanged(object sender, EventArgs e)
        {
            _selectedElements = null;
            _selectedLibraryNodes = null;
            UpdateControlStates();
        }


        // DetermineMainLibrary():
        // Give back the main library of profile selected, or, if none,
        // the library of the first selected element that defines visu library placeholders.
        // If no main library, return null.
        string DetermineMainLibrary()
        {
            //First, check if main library in profile
            if (_reposDialog.SelectedProfile != null)
            {
                // The first library in the selected profile marked as MainElementLibrary wins, and
                // its display name is returned without looking at the selection.
                foreach (ElreVia.VisualElemRepository.Profiles.SingleLibraryInformation libInfo in _reposDialog.SelectedProfile.ProfileInfo.Libraries._Libraries)
                {
                    if (libInfo.UsageType == ElreVia.VisualElemRepository.Profiles.VisuLibraryUsage.MainElementLibrary)
                    {
                        return libInfo.DisplayName;
                    }
                }
            }
            // If no profile or no main lib in profile: search the selected elements
            foreach (IVisualElementIdentification id in SelectedElements)
            {
                // This fallback takes the first selected element whose installation library can be
                // found and yields visu placeholder definitions. With no profile and no such
                // element the result is null.
                ElreVia.LibManObject.IManagedLibrary lib = ElreVia.VisualElemRepository.Utilities.FindLibraryByDisplayName(id.InstallationLibrary);
                if (lib != null && ElreVia.VisualElemRepository.LibrariesInformationUtil.CreateVisuLibraryPlaceholderDefinitionsIf(lib) != null)
                {
                    return lib.DisplayName;
                }
            }
            return null;
        }



        //-- helper methods ------------------------------------------------------------------------

        void SafeInstallElement( IRepositorySource repo, IVisualElementIdentification element, string stMainLib, Dictionary<string, string> dictElementLibsPlaceholders)
        {
            try
            {
                // In extension mode the element goes into the selected visualization extension
                // under SelectedProfileText, and the placeholder dictionary is not used; otherwise
                // it goes into SelectedActiveProfileText with that dictionary.
                if (_reposDialog.UseExtension)
                {
                    // Visualization extensions integration
                    Profiles.IVisualizationExtension ext = _reposDialog.SelectedExtension as PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationExtension;
                    Common.VisualElementRepository.InstallElementInExtension(repo, _reposDialog.SelectedProfileText, ext.Company, ext.Name, ext.Version, element.InstallationLibrary, stMainLib, element.TypeName);
                }
                else
                {
                    Common.VisualElementRepository.InstallElement(repo, _reposDialog.SelectedActiveProfileText, element.InstallationLibrary, stMainLib, element.TypeName, dictElementLibsPlaceholders);
                }
            }
            catch( Exception ex )
            {
                // Every failure is turned into a message here, so the caller's loop continues with
                // the next element.
                HandleInstallException( ex, element );
            }
        }

        void HandleInstallException( Exception ex, IVisualElementIdentification element )
        {
            // Store the extracted name into name
            string name = string.Empty;
            // Catch possible exceptions - it might throw if represented by invalid data
            try
            {
                // Reading the name can itself throw on bad element data, so it is guarded and an
                // empty name is the fallback.
                name = element.Name;
            }
            catch
            {
            }
            // With a name, the message becomes the name, a line break and the error, for example
            // "Lamp:" then the error text; with no name, only the error text is shown.
            string stMsg = name.Length == 0 ? ex.Message : string.Format( "{0}:\r\n{1}", name, ex.Message );
            ElreVia.Core.SystemInstances.Engine.MessageService.Error( stMsg );
        }

        void OnDialogClosed(object sender, EventArgs e)
        {
            // This is the same detach as in UpdateContent, here triggered by the dialog closing.
            if (_treeTableView.Model != null)
                ((AvailableElementsModel)_treeTableView.Model).Detach();
        }


        //-- members -------------------------------------------------------------------------------
        private RepositoryDialog _reposDialog;
        /// <summary>
        /// The reader outlives single model rebuilds, so ReloadContent can rebuild the tree from
        /// CurrentData without reading the libraries again.
        /// </summary>
        private CachingLibraryReader _libraryReader;
        /// <summary>
        /// Null means stale; the property recomputes it from the tree selection.
        /// </summary>
        private IVisualElementIdentification[] _selectedElements;
        private string[] _selectedLibraryNodes;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
        private System.Windows.Forms.Button _installElementButton;
        private System.Windows.Forms.Button _instalLibraryButton;
        private System.Windows.Forms.Button _detailsButton;
        private System.ComponentModel.Container components;
        /// <summary>
        /// True after a successful read; false after a cancelled read or ResetLoad, which makes
        /// ReloadContent read again.
        /// </summary>
        private bool _bLoaded;
        /// Callback initiated by the long running operations of the repository
        private ElreVia.Core.IProgressCallback _longOperation;
        /// <summary>
        /// This is the last cumulative percentage reported by the EndUpdate callback during the
        /// current install.
        /// </summary>
        private int _iCurrentlyFinished;
        /// Indicates if OnLoad has been called
        private bool _bOnLoadCalled;
    }

    /// <summary>
    /// A tree node of one of three kinds: a library node built from LibraryElementsData with
    /// element children, an element node with one child per sub-element type, or a sub-element node
    /// that refers to its parent's element by index and has no children. Exactly one kind flag is
    /// true for each node.
    /// </summary>
    class AvailableElementNode : ITreeTableNode
    {
        /// <summary>
        /// These indices must match the order of the AddColumn calls in AvailableElementsModel.
        /// </summary>
        const int COLUMN_NAME = 0;
        const int COLUMN_LIBRARY = 1;
        const int COLUMN_VENDOR = 2;
        const int COLUMN_VERSION = 3;
        const int COLUMN_REPOS = 4;
        const int COLUMN_PROFILES = 5;

        bool _bLibNode;
        bool _bElementNode;
        bool _bSubElementNode;
        IVisualElementIdentification _element;
        string _stRepositories;
        string _stProfiles;
        ElreVia.LibManObject.IManagedLibrary _lib;
        /// <summary>
        /// -1 marks a node that is not a sub-element node.
        /// </summary>
        int _iSubIndex = -1;
        AvailableElementNode _parent;
        AvailableElementNode[] _children;

        public AvailableElementNode( AvailableElementNode parent, IVisualElementIdentification element, int iSubIndex )
        {
            if( element == null )
                throw new ArgumentNullException( "element" );
            // iSubIndex must be -1 or a valid index into SubElementTypes; an element with three
            // sub-element types accepts 0 to 2.
            if( iSubIndex != -1 && (iSubIndex < 0 || iSubIndex >= element.SubElementTypes.Length ) )
                throw new ArgumentOutOfRangeException( "iSubIndex" );
            _bSubElementNode = iSubIndex != -1;
            _bElementNode = !_bSubElementNode;
            _element = element;
            _iSubIndex = iSubIndex;
            _parent = parent;
            // Installed state is computed for element and sub-element nodes alike from the shared
            // element, so a sub-element shows the same repositories and profiles as its parent.
            FillRepositoryAndProfile();

            // Only element nodes create children here, and each child is built with its index;
            // sub-element nodes get an empty child array.
            if (ElementNode)
                // Then fill children
                FillChildNodes(null, element);
        }

        public AvailableElementNode( AvailableElementNode parent, IVisualElementIdentification element )
            : this (parent, element, -1)
        {
        }

        public AvailableElementNode( LibraryElementsData data )
        {
            if( data == null )
                throw new ArgumentNullException( "data" );
            // _element stays null for library nodes, so their repository and profile strings stay
            // null and Installed is false.
            _lib = data.Library;
            _bLibNode = true;
            // Then fill children
            FillChildNodes( data, null );
        }

        /// <summary>
        /// Gives the identification of the element.
        /// </summary>
        /// <remarks>Only supported for element nodes.</remarks>
        public IVisualElementIdentification Element
        {
            get
            {
                // Both element and sub-element nodes have an element; only library nodes throw.
                if( LibraryNode)
                    throw new InvalidOperationException( "Element only supported by element nodes" );

                return _element;
            }
        }

        /// <summary>
        /// Gets the library of the node
        /// </summary>
        public ElreVia.LibManObject.IManagedLibrary Library
        {
            get
            {
                if( !LibraryNode )
                    throw new InvalidOperationException( "Library only supported by library nodes" );
                return _lib;
            }
        }

        public int SubElementIndex
        {
            get
            {
                if( !SubElementNode )
                    throw new InvalidOperationException( "SubElementIndex not supported by this element" );
                return _iSubIndex;
            }
        }
        /// <summary>
        /// True if this is a library node (only valid if data was set in constructor)
        /// </summary>
        public bool LibraryNode
        {
            get
            {
                return _bLibNode;
            }
        }

        public bool ElementNode
        {
            get { return _bElementNode; }
        }
        public bool SubElementNode
        {
            get { return _bSubElementNode; }
        }

        public bool Installed
        {
            // A node counts as installed when at least one repository was found for it.
            get { return !string.IsNullOrEmpty(_stRepositories); }
        }

        #region ITreeTableNode Members

        public bool HasChildren
        {
            get { return _children != null && _children.Length > 0; }
        }

        public int ChildCount
        {
            get { return _children == null ? 0 : _children.Length; }
        }

        public object GetValue( int nColumnIndex )
        {
            switch( nColumnIndex )
            {
                // The element node uses its icon only when it has exactly one small icon, and a
                // sub-element uses the icon at its own index if there is one; otherwise the
                // default image stays. Library nodes show the library image with an empty name. If
                // reading fails, the exception message is shown as the name.
                case COLUMN_NAME:
                    // Get the name and make an image list to make possible icon and text
                    try
                    {
                        string stName = string.Empty;
                        Image image = Common.Images.VisualElemSmall;
                        if (ElementNode)
                        {
                            stName = _element.Name;
                            if (_element.SmallIcons.Length == 1 && _element.SmallIcons[0] != null)
                                image = _element.SmallIcons[0].ToBitmap();
                        }
                        else if (SubElementNode)
                        {
                            stName = _element.SubElementTypes[SubElementIndex];
                            if (_element.SmallIcons.Length > SubElementIndex && _element.SmallIcons[SubElementIndex] != null)
                                image = _element.SmallIcons[SubElementIndex].ToBitmap();
                        }
                        else if (LibraryNode)
                        {
                            // Use Library image for library children
                            image = Common.Images.LibrarySmall;
                        }
                        return new IconLabelTreeTableViewCellData( image, stName );
                    }
                    catch( Exception ex )
                    {
                        // If an exception occurred while obtaining the name (reading)
                        // Set this as the name
                        return new IconLabelTreeTableViewCellData( null, ex.Message );
                    }

                case COLUMN_LIBRARY:
                    try
                    {
                        // Library nodes read their own library; other nodes look up the library by
                        // the element's installation library name. Any failure while reading shows
                        // "???" instead of breaking the row.
                        return LibraryNode ? _lib.Title : _element.InstallationLibrary;
                    }
                    catch
                    {
                        return "???";
                    }
                case COLUMN_VENDOR:
                    try
                    {
                        if (LibraryNode)
                            return _lib.Company;

                        ElreVia.LibManObject.IManagedLibrary lib = ElreVia.VisualElemRepository.Utilities.FindLibraryByDisplayName(_element.InstallationLibrary);
                        return lib.Company;
                    }
                    catch
                    {
                        return "???";
                    }
                case COLUMN_VERSION:
                    try
                    {
                        if (LibraryNode)
                            return _lib.Version;

                        ElreVia.LibManObject.IManagedLibrary lib = ElreVia.VisualElemRepository.Utilities.FindLibraryByDisplayName(_element.InstallationLibrary);
                        return lib.Version;
                    }
                    catch
                    {
                        return "???";
                    }
                case COLUMN_REPOS:
                    // The repository and profile columns show empty text for library nodes, whose
                    // strings were never filled.
                    return _stRepositories == null ? string.Empty : _stRepositories;

                case COLUMN_PROFILES:
                    return _stProfiles  == null ? string.Empty : _stProfiles;

                default:
                    // Any column beyond the six defined ones is rejected.
                    throw new ArgumentOutOfRangeException( "nColumnIndex" );
            }
        }

        public void SetValue( int nColumnIndex, object value )
        {
            // The node is read-only, in line with IsEditable always returning false and the
            // columns being added as non-editable.
            throw new InvalidOperationException( "Cannot modify the cells of this node." );
        }

        public int GetIndex( ITreeTableNode node )
        {
            System.Diagnostics.Debug.Assert( _children != null );

            AvailableElementNode subElem = node as AvailableElementNode;
            // Objects of another node type give -1; for AvailableElementNode children the position
            // is found by reference equality.
            return subElem == null ? -1 : Array.IndexOf<ITreeTableNode>( _children, node );
        }

        public void SwapChildren( int nIndex1, int nIndex2 )
        {
            // Indices are not checked here; out-of-range values throw from the array access.
            System.Diagnostics.Debug.Assert( _children != null );

            AvailableElementNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
        }

        public ITreeTableNode GetChild( int nIndex )
        {
            System.Diagnostics.Debug.Assert( _children != null );

            return _children[nIndex];
        }

        public bool IsEditable( int nColumnIndex )
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        #endregion

        /// <summary>
        /// Builds the tree recursively: a library node creates one element node per found element,
        /// and each element node's constructor creates its sub-element nodes. Every node ends with
        /// a non-null child array, so HasChildren and ChildCount never see null.
        /// </summary>
        void FillChildNodes(LibraryElementsData data, IVisualElementIdentification id)
        {
            if (LibraryNode)
            {
                System.Diagnostics.Debug.Assert(data != null && id == null );
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                foreach (IVisualElementIdentification i in data.FoundElements)
                {
                    AvailableElementNode node = new AvailableElementNode(this, i);
                    list.Add(node);
                }
                _children = new AvailableElementNode[list.Count];
                list.CopyTo(_children);
            }
            else
            {
                if (ElementNode)
                {
                    System.Diagnostics.Debug.Assert(data == null && id != null);
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    for (int i = 0; i < id.SubElementTypes.Length; i++)
                    {
                        AvailableElementNode node = new AvailableElementNode(this, id, i);
                        list.Add(node);
                    }
                    _children = new AvailableElementNode[list.Count];
                    list.CopyTo(_children);
                }
                else
                    _children = new AvailableElementNode[0];
            }
        }

        /// <summary>
        /// Tries to find out the repositories in which this identification is installed.
        /// </summary>
        void FillRepositoryAndProfile()
        {
            System.Diagnostics.Debug.Assert( _element != null );

            // Gets all installed elements
            IVisualElementIdentification4[] ids = Common.VisualElementRepository.GetAllInstalledElements(true);
            // Then find out in which repositories the elements are installed
            Dictionary<string, object> dict = new Dictionary<string, object>();
            StringBuilder sbProfiles = new StringBuilder();
            foreach( IVisualElementIdentification4 id in ids )
            {
                // A match needs a case-insensitive equal library name and an exactly equal element
                // name. Repository names are collected into a dictionary used as a set, while
                // every match adds its profile name. For example, matches in repository B with
                // profile P1, repository A with P2 and B with P3 give "A, B" and "P1, P2, P3".
                if( id.InstallationLibrary.Equals( _element.InstallationLibrary, StringComparison.OrdinalIgnoreCase )
                    && id.Name == _element.Name )
                {
                    if( sbProfiles.Length > 0 )
                        sbProfiles.Append( ", " );
                    // Add all profiles in which element is installed
                    if( dict.ContainsKey( id.Source.Name ) == false )
                        dict.Add( id.Source.Name, null );
                    sbProfiles.Append( id.InstallationProfile.Profile.Name );
                }
            }
            _stProfiles = sbProfiles.ToString();
            // Then create a string out of it
            string[] names = new string[dict.Count];
            dict.Keys.CopyTo( names, 0 );
            // Sorting makes the repository text independent of the order of installed elements.
            Array.Sort<string>( names );
            _stRepositories = string.Join( ", ", names );
        }
    }

    /// <summary>
    /// Table model with six columns in the COLUMN_ order of AvailableElementNode, one root node per
    /// library, rebuilt whenever the repository reports an update.
    /// </summary>
    class AvailableElementsModel : AbstractTreeTableModel
    {
        public AvailableElementsModel( LibraryElementsData[] data )
        {
            _data = data;

            UnderlyingModel.AddColumn(Strings.Column_Name, HorizontalAlignment.Left, AvailableElementsIconLabelTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Column_Library, HorizontalAlignment.Left, AvailableElementsTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Column_Vendor, HorizontalAlignment.Left, AvailableElementsTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Column_Version, HorizontalAlignment.Left, AvailableElementsTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Column_Repositories, HorizontalAlignment.Left, AvailableElementsTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Column_Profiles, HorizontalAlignment.Left, AvailableElementsTextTreeTableViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);

            // The subscription keeps the model alive and refilling until Detach runs, which
            // UpdateContent and the dialog's close handler do.
            Common.VisualElementRepository.RepositorySourceUpdated += new RepositorySourceUpdatedEventHandler(OnRepositorySourceUpdated);
            Refill();
        }

        public void Detach()
        {
            // Removing a new delegate for the same method on the same instance removes the one
            // added in the constructor.
            Common.VisualElementRepository.RepositorySourceUpdated -= new RepositorySourceUpdatedEventHandler( OnRepositorySourceUpdated );
        }

        void Refill()
        {
            // Every refill discards all nodes and rebuilds them from the same library data, so
            // each node's installed repositories and profiles are computed again.
            UnderlyingModel.ClearRootNodes();
            foreach( LibraryElementsData data in _data )
                UnderlyingModel.AddRootNode( new AvailableElementNode(data) );
        }

        void OnRepositorySourceUpdated( object sender, RepositorySourceUpdatedEventArgs e )
        {
            Refill();
        }

        LibraryElementsData[] _data;

    }

    class AvailableElementsTextTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// This shared instance is used for every text column of every model.
        /// </summary>
        public static readonly AvailableElementsTextTreeTableViewRenderer Singleton = new AvailableElementsTextTreeTableViewRenderer();

        public AvailableElementsTextTreeTableViewRenderer()
            : base(false)
        {
        }

        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            AvailableElementNode availNode = node.View.GetModelNode(node) as AvailableElementNode;
            // Installed nodes are drawn in dark green and all others in the base color; library
            // nodes are never installed, so they keep the base color.
            if (availNode != null && availNode.Installed)
                return new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);
            return base.GetForeColorBrush (node, nColumnIndex);
        }
    }

    class AvailableElementsIconLabelTreeTableViewRenderer : IconLabelTreeTableViewRenderer
    {
        /// <summary>
        /// This shared instance is used for the name column of every model.
        /// </summary>
        public static readonly AvailableElementsIconLabelTreeTableViewRenderer Singleton = new AvailableElementsIconLabelTreeTableViewRenderer();

        public AvailableElementsIconLabelTreeTableViewRenderer()
            : base(false)
        {
        }

        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            AvailableElementNode availNode = node.View.GetModelNode(node) as AvailableElementNode;
            // Uses the same installed-state coloring as the text renderer, so name and text cells
            // of a row match.
            if (availNode != null && availNode.Installed)
                return new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);
            return base.GetForeColorBrush(node, nColumnIndex);
        }
    }
}
