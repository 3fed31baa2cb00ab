/*
 * Hosts a package editor: a tree on the left and, on the right, a single control that is either
 * the property grid or one of two table editors. Tree selection decides which of these is shown.
 * Before the panel changes, and before Save, Validate, Install and Uninstall, pending table edits
 * are committed. Toolbar actions mostly raise events that subscribers carry out. The view itself
 * keeps only the current target path and saving mode, which decide what Save does. OnLoad creates
 * the presenter, registers it with Manager and raises CreateFactories; the presenter must exist
 * before edit commands are queried.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.PackageManagement
{
    [TypeGuid("{5EFEDD97-1CF5-4BD1-9196-1FFA20DEBCD2}")]
    public class PackageDesignerView : UserControl, IView, IPackageDesignerView, IHasAssociatedOnlineHelpTopic
    {
        #region Fields
        /// <summary>
        /// Editor shown in the right panel for StringTable nodes. It is assigned through
        /// IPackageDesignerView.StringTableControl, never created here, and must be set before a
        /// node is selected because SwapControls calls into it.
        /// </summary>
        private TableControl _tableControlString;
        /// <summary>
        /// Editor shown for FileTable nodes. Like the string table editor it is assigned from
        /// outside, and SwapControls and SaveTableChanges use it directly.
        /// </summary>
        private TableControl _tableControlFile;
        private List<IElementFactory> _factories = new List<IElementFactory>();      
        /// <summary>
        /// Target of a plain Save. It is a .package or .manifest path after Open or Save, or a
        /// folder after Save As Unzipped. Empty means the next Save in Package mode shows a file
        /// dialog first.
        /// </summary>
        private string _stSaveFilename = string.Empty;
        /// <summary>
        /// Created in OnLoad, so CanExecuteStandardCommand can only be used after the control has
        /// loaded.
        /// </summary>
        private PackageDesignerViewPresenter _presenter;
        /// <summary>
        /// Together with _stSaveFilename this picks the branch taken in OnSaveClick. It starts as
        /// Package, the enum's first member.
        /// </summary>
        private PackageSavingMode _savingMode;

        private IContainer components;
        private SplitContainer splitContainer1;
        private TreeView _treeView;
        private TabbedPropertyGrid _propertyGrid;
        private ToolStripButton _tsbNew;
        private ToolStripButton _tsbOpen;
        private ToolStripButton _tsbSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton _tsbValidate;
        private ToolStrip _menuStrip;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton _tsbInstall;
        private ToolStripButton _tsbUninstall;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton _tsbAddProjectArchiveItems;
        private ToolStripDropDownButton _tsbSaveAsDD;
        private ToolStripMenuItem _tsbSaveAs;
        private ToolStripMenuItem _tsbSaveAsUnipped;

        #endregion
        #region Events

        /// <summary>
        /// The view only raises these events and gets no result back. Subscribers do the actual
        /// package work, and each raise is skipped when nobody has subscribed.
        /// </summary>
        public event EventHandler CheckPackage;
        public event FileOperationEventHandler SavePackage;
        public event FileOperationEventHandler SavePackageUnzipped;
        public event EventHandler NewPackage;
        public event EventHandler CreateFactories;
        public event EventHandler DeleteNode;
        public event EventHandler DisplayContextMenu;
        public event EventHandler TreeViewNodeCopy;
        public event EventHandler TreeViewNodePaste;
        public event EventHandler TreeViewNodeCut;
        public event EventHandler TreeViewNodeDelete;
        public event StringTableShownEventHandler StringTableShown;
        public event FileOperationEventHandler OpenPackage;
        public event EventHandler InstallPackage;
        public event EventHandler UninstallPackage;
        public event FileOperationEventHandler ArchiveToPackage;
        #endregion Events

        #region Constructor

        public PackageDesignerView()
        {
            InitializeComponent();
            // These texts are set after InitializeComponent, so they replace any text that
            // ApplyResources gave the three text-only buttons.
            this._tsbInstall.Text = Properties.Resources.InstallButtonText;
            this._tsbUninstall.Text = Properties.Resources.UninstallButtonText;
            this._tsbAddProjectArchiveItems.Text = Properties.Resources.AddProjectArchiveItemsButtonText;

            _menuStrip.Renderer = new Controls.Common.ProfessionalToolStripRenderer();
        }

        /// <summary>
        /// Refreshes the grid so changes made in the items collection editor show at once. It is
        /// subscribed in OnLoad and removed in Dispose.
        /// </summary>
        private void OnItemsCollectionEditorItemsChanged(object sender, EventArgs e)
        {
            _propertyGrid.Refresh();
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// Called once from OnLoad, after the presenter has been created and registered.
        /// </summary>
        private void InitializeFactories()
        {
            if (CreateFactories != null)
            {
                this.CreateFactories(this, EventArgs.Empty);
            }
        }
        #endregion Methods

        #region Properties

        #region IView Properties

        public Control Control
        {
            get {
                return this;
            }
        }

        /// <summary>
        /// Null means the view supplies no extra panes.
        /// </summary>
        public Control[] Panes
        {
            get { return null; }
        }

        public string Caption
        {
            get { return Properties.Resources.PackageDesignerCaption; }
        }

        public string Description
        {
            get { return Properties.Resources.PackageDesignerDescription; }
        }

        public Icon SmallIcon
        {
            get { return Properties.Resources.PackageDesigner; }
        }

        public Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        /// <summary>
        /// Maps the four edit-command Guids to the presenter's flags. Any other Guid reports false,
        /// so only cut, copy, paste and delete are ever enabled through this view.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITCUT) return _presenter.CanCut;
            if (commandGuid == Common.GUID_EDITCOPY) return _presenter.CanCopy;
            if (commandGuid == Common.GUID_EDITPASTE) return _presenter.CanPaste;
            if (commandGuid == Common.GUID_EDITDELETE) return _presenter.CanDelete;
            
            return false;
        }

        /// <summary>
        /// Each known Guid raises the matching tree-node event through a private helper; unknown
        /// Guids do nothing.
        /// </summary>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITCUT) Cut();
            else if (commandGuid == Common.GUID_EDITCOPY) Copy();
            else if (commandGuid == Common.GUID_EDITPASTE) Paste();
            else if (commandGuid == Common.GUID_EDITDELETE) Delete();
        }

        /// <summary>
        /// Raises TreeViewNodeDelete with empty args; the next three helpers do the same for paste,
        /// copy and cut.
        /// </summary>
        private void Delete()
        {
            if (TreeViewNodeDelete != null)
            {
                this.TreeViewNodeDelete(this, EventArgs.Empty);
            }
        }

        private void Paste()
        {
            if (TreeViewNodePaste != null)
            {
                this.TreeViewNodePaste(this, EventArgs.Empty);
            }
        }

        private void Copy()
        {
            if (TreeViewNodeCopy != null)
            {
                this.TreeViewNodeCopy(this, EventArgs.Empty);
            }
        }

        private void Cut()
        {
            if (TreeViewNodeCut != null)
            {
                this.TreeViewNodeCut(this, EventArgs.Empty);
            }
        }

        public DockingPosition DefaultDockingPosition
        {
            get
            {
                return DockingPosition.Float;
            }
        }

        public DockingPosition PossibleDockingPositions
        {
            get
            {
                // Flag combination allowing floating and every docked or tabbed placement.
                return DockingPosition.Float
                    | DockingPosition.Left
                    | DockingPosition.Right
                    | DockingPosition.Bottom
                    | DockingPosition.Top
                    | DockingPosition.Tabbed;
            }
        }
        #endregion IView Properties

        #region IPackageDesignerView Properties

        /// <summary>
        /// Set from outside so the view can show a table editor supplied by its caller.
        /// </summary>
        TableControl IPackageDesignerView.StringTableControl
        {
            get { return _tableControlString; }
            set { _tableControlString = value; }
        }

        TableControl IPackageDesignerView.FileTableControl
        {
            get { return _tableControlFile; }
            set { _tableControlFile = value; }
        }
        #endregion IPackageDesignerView Properties        
        #region Methods

        /// <summary>
        /// UpdateStates runs first. The panel is swapped when the node kind and the shown control
        /// disagree. Example: moving from a StringTable node to a FileTable node makes the first
        /// test true through its second half (not a StringTable, TableControl shown), so
        /// SwapControls runs once and shows the file table.
        /// </summary>
        private void OnTreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateStates();

            if (_treeView.SelectedNode.Tag is StringTable && !(ActivePanel2Control is TableControl) ||
                !(_treeView.SelectedNode.Tag is StringTable) && ActivePanel2Control is TableControl)
            {
                SwapControls();

            }
            else if (_treeView.SelectedNode.Tag is FileTable && !(ActivePanel2Control is TableControl) ||
                !(_treeView.SelectedNode.Tag is FileTable) && ActivePanel2Control is TableControl)
            {
                SwapControls();
            }
            
            // The grid gets the tag even when a table editor hides it, so it is current when the
            // grid is shown again.
            _propertyGrid.SelectedObject = _treeView.SelectedNode.Tag;
        }

        private void UpdateStates()
        {
            bool bIsSelected = _treeView.SelectedNode != null;
            _tsbValidate.Enabled = bIsSelected;
            // GetType() == typeof(Component) matches only that exact type, so derived types leave
            // the button disabled.
            _tsbAddProjectArchiveItems.Enabled = _treeView.SelectedNode.Tag.GetType() == typeof(Component);
        }

        private void OnNewPackageClick(object sender, EventArgs e)
        {
            InitNewPackage();
            _tsbValidate.Enabled = true; 
        }

        private void InitNewPackage()
        {
            // The control's own cursor is set here, while the other handlers use Cursor.Current.
            this.Cursor = Cursors.WaitCursor;
            // The file name is cleared and the saving mode goes back to Package, so the next Save
            // prompts for a file.
            this._stSaveFilename = string.Empty;
            this._savingMode = PackageSavingMode.Package;

            if (NewPackage != null)
            {
                NewPackage(this, EventArgs.Empty);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Has event-handler shape so it can be attached directly to an event elsewhere.
        /// </summary>
        public void SwapEditableControl(object sender, EventArgs e)
        {
            SwapControls();
        }

        /// <summary>
        /// SwapControls always clears Panel2 before adding, so the first control is the only one
        /// shown.
        /// </summary>
        private Control ActivePanel2Control
        {
            get {
                return splitContainer1.Panel2.Controls[0];
            }
        }

        /// <summary>
        /// Before switching, the editor being left must save its pending changes. If SaveChanges
        /// returns false, the panel stays as it was and the user keeps the unsaved table.
        /// </summary>
        private void SwapControls()
        {
            if (_treeView.SelectedNode.Tag is StringTable)
            {
                if (_tableControlFile.SaveChanges())
                {
                    splitContainer1.Panel2.Controls.Clear();
                    _tableControlString.DetachFromColumnWithEvents();
                    splitContainer1.Panel2.Controls.Add(_tableControlString);
                    _tableControlString.AttachToColumnWidthEvents();
                }
            }
            else if (_treeView.SelectedNode.Tag is FileTable)
            {
                if (_tableControlString.SaveChanges())
                {
                    splitContainer1.Panel2.Controls.Clear();
                    // Column-width events are detached before the control is added and attached
                    // again afterwards, the same as in the string table branch.
                    _tableControlFile.DetachFromColumnWithEvents();
                    splitContainer1.Panel2.Controls.Add(_tableControlFile);
                    _tableControlFile.AttachToColumnWidthEvents();
                }
            }
            else
            {
                // Any other node shows the property grid, but only if both table editors saved
                // successfully.
                if (SaveTableChanges())
                {
                    splitContainer1.Panel2.Controls.Clear();
                    splitContainer1.Panel2.Controls.Add(_propertyGrid);
                }
            }
        }

        /// <summary>
        /// Saves the file table first and then the string table, stopping at the first failure, so
        /// a failed file-table save leaves the string table unsaved. Returns true only if both
        /// succeed; most callers ignore the result.
        /// </summary>
        private bool SaveTableChanges()
        {
            if (!_tableControlFile.SaveChanges())
            {
                return false;
            }

            if (!_tableControlString.SaveChanges())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each protected virtual On… method raises one event if it has subscribers, so a subclass
        /// can override it to run code around the raise.
        /// </summary>
        protected virtual void OnStringTableShown(EventArgs e)
        {
            if (StringTableShown != null)
            {
                StringTableShown(this, e);
            }
        }

        protected virtual void OnCheckPackage(EventArgs e)
        {
            if (CheckPackage != null)
            {
                CheckPackage(this, e);
            }
        }

        protected virtual void OnSavePackage(FileEventArgs e)
        {
            if (SavePackage != null)
            {
                SavePackage(this, e);
            }
        }

        protected virtual void OnSavePackageUnzipped(FileEventArgs e)
        {
            if (SavePackageUnzipped != null)
            {
                SavePackageUnzipped(this, e);
            }
        }

        protected virtual void OnOpenPackage(FileEventArgs e)
        {
            if (OpenPackage != null)
            {
                OpenPackage(this, e);
            }
        }

        protected virtual void OnNewPackage(EventArgs e)
        {
            if (NewPackage != null)
            {
                NewPackage(this, e);
            }
        }

        protected virtual void OnCreateFactories(EventArgs e)
        {
            if (CreateFactories != null)
            {
                CreateFactories(this, e);
            }
        }

        protected virtual void OnDeleteNode(EventArgs e)
        {
            if (DeleteNode != null)
            {
                DeleteNode(this, e);
            }
        }

        protected virtual void OnDisplayContextMenu(EventArgs e)
        {
            if (DisplayContextMenu != null)
            {
                DisplayContextMenu(this, e);
            }
        }

        protected virtual void OnTreeViewCopy(EventArgs e)
        {
            if (TreeViewNodeCopy != null)
            {
                TreeViewNodeCopy(this, e);
            }
        }

        protected virtual void OnTreeViewPaste(EventArgs e)
        {
            if (TreeViewNodePaste != null)
            {
                TreeViewNodePaste(this, e);
            }
        }

        protected virtual void OnTreeViewCut(EventArgs e)
        {
            if (TreeViewNodeCut != null)
            {
                TreeViewNodeCut(this, e);
            }
        }

        protected virtual void OnTreeViewDelete(EventArgs e)
        {
            if (TreeViewNodeDelete != null)
            {
                TreeViewNodeDelete(this, e);
            }
        }

        protected virtual void OnInstallPackage(EventArgs e)
        {
            if (InstallPackage != null)
            {
                InstallPackage(this, e);
            }
        }

        protected virtual void OnUninstallPackage(EventArgs e)
        {
            if (UninstallPackage != null)
            {
                UninstallPackage(this, e);
            }
        }

        protected virtual void OnArchiveToPackage(FileEventArgs e)
        {
            if (ArchiveToPackage != null)
            {
                ArchiveToPackage(this, e);
            }

        }

        /// <summary>
        /// A right click first moves the selection to the node under the pointer, so context-menu
        /// handlers read the clicked node through TreeViewSelectedNode. If the click is on empty
        /// space, GetNodeAt returns null and the selection is cleared.
        /// </summary>
        private void OnTreeViewMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _treeView.SelectedNode = 
                    _treeView.GetNodeAt(e.X, e.Y);
                if (DisplayContextMenu != null)
                {
                    DisplayContextMenu(this, EventArgs.Empty);
                }
            }
        }
        
        private void OnDeleteClick(object sender, EventArgs e)
        {
            if (DeleteNode != null)
            {
                DeleteNode(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing without an open package. Table edits are committed first, and then one of
        /// three cases runs: no name in Package mode shows a dialog; a name in Package mode saves
        /// there; a name in Unzipped mode raises SavePackageUnzipped. Example: after opening
        /// a.manifest, the mode is Unzipped, so Save sends the manifest path to
        /// SavePackageUnzipped. An empty name in Unzipped mode does nothing.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            if (Manager.Package != null)
            {
                this.SaveTableChanges();
                if (string.IsNullOrEmpty(this._stSaveFilename) && this._savingMode == PackageSavingMode.Package)
                {
                    SaveFileDialog dialog = new SaveFileDialog();
                    // This Guid keys the remembered dialog state. The open dialog uses a different
                    // Guid, so the two dialogs remember their folders separately.
                    Guid key = new Guid("{5FFB062E-1BE0-41F5-83A7-003F1963DB40}");
                    FileDialogHelper.RestoreState(dialog, key);
                    dialog.Filter = "Package | *.package";
                    dialog.Title = Properties.Resources.SaveFileDialogTitle;
                    if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
                    {
                        FileDialogHelper.StoreState(dialog, key);
                        this.Save(dialog.FileName);
                        // The name is stored only after the save handler returns, so a handler
                        // that throws leaves the name empty and the next Save asks again.
                        this._stSaveFilename = dialog.FileName;
                    }
                    dialog.Dispose();
                }
                else if (!string.IsNullOrEmpty(this._stSaveFilename) && this._savingMode == PackageSavingMode.Package)
                {
                    this.Save(this._stSaveFilename);
                }
                else if (!string.IsNullOrEmpty(this._stSaveFilename) && this._savingMode == PackageSavingMode.Unzipped)
                {
                    this.SaveUnzipped(this._stSaveFilename);
                }
            }
        }

        /// <summary>
        /// Shows a wait cursor while SavePackage runs; it is reset only if the handler returns.
        /// </summary>
        private void Save(string stFilename)
        {
            Cursor.Current = Cursors.WaitCursor;

            if (SavePackage != null)
            {
                SavePackage(this, new FileEventArgs(stFilename));
            }
            Cursor.Current = Cursors.Default;   
        }

        private void OnValidateClick(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Table edits are committed first so the check covers what the user last typed.
            SaveTableChanges();
            if (CheckPackage != null)
            {
                CheckPackage(this, EventArgs.Empty);
            }
            Cursor.Current = Cursors.Default;
        }

        #endregion Methods

        #region Properties

        #region PackageDesigner

        public List<IElementFactory> Factories
        {
            get { return _factories; }
            set { _factories = value; }
        }
        #endregion

        TreeNode IPackageDesignerView.TreeViewSelectedNode
        {
            get { return _treeView.SelectedNode; }
        }

        TreeView IPackageDesignerView.Tree
        {
            get { return _treeView; }
        }

        PropertyGrid IPackageDesignerView.PropertyGrid
        {
            get { return _propertyGrid; }
        }

        #endregion Properties

        /// <summary>
        /// Order matters here. The grid gets the frame handle, the presenter is created and
        /// published on Manager, and only then are factories requested.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {

            this._propertyGrid.SetHandle(SystemInstances.FrameForm.Handle);
           
            this._presenter = new PackageDesignerViewPresenter(this);
            Manager.PackageDesignerViewPresenter = this._presenter;
            InitializeFactories();
            // ItemsChanged is a type-level event, so it keeps this view reachable until Dispose
            // removes the handler.
            ItemsCollectionEditor.ItemsChanged += new EventHandler(OnItemsCollectionEditorItemsChanged);
            _propertyGrid.ExpandAllGridItems();
        }

        private void ShowError(string stMessage)
        {
            SystemInstances.Engine.MessageService.Error(stMessage);
        }

        /// <summary>
        /// Offers both .package and .manifest files. The extension, compared in lower case, sets
        /// the mode: "A.MANIFEST" gives Unzipped and any other name gives Package.
        /// </summary>
        private void OnPackageOpenClick(object sender, EventArgs e)
        {
            OpenFileDialog openPackageDialog = new OpenFileDialog();

            Guid section = new Guid("{050115F7-D1DE-4E79-9D6A-441D3550A165}");
            FileDialogHelper.RestoreState(openPackageDialog, section);

            openPackageDialog.Filter = "Package | *.package|Manifest | *.manifest";
            openPackageDialog.Title = Properties.Resources.OpenFileDialogTitle;
            if (openPackageDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
            {
                // The name and mode are set before the open handler runs and are put back to
                // their previous values if it throws.
                string stPreviousFilename = this._stSaveFilename;
                PackageSavingMode previousSavingMode = this._savingMode;
                this._stSaveFilename = openPackageDialog.FileName;

                if (this._stSaveFilename.ToLowerInvariant().EndsWith(".manifest"))
                {
                    this._savingMode = PackageSavingMode.Unzipped;
                }
                else
                {
                    this._savingMode = PackageSavingMode.Package;
                }

                // The dialog state is stored before the open handler runs, so even a failed open
                // remembers the chosen folder.
                FileDialogHelper.StoreState(openPackageDialog, section);

                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (OpenPackage != null)
                    {
                        OpenPackage(this, new FileEventArgs(openPackageDialog.FileName));
                    }
                    // Runs after the open handler so the right panel matches the selected node. An
                    // exception here is caught the same way and restores the previous name and
                    // mode.
                    this.SwapControls();
                    Cursor.Current = Cursors.Default;
                }
                catch (Exception exp)
                {
                    this._stSaveFilename = stPreviousFilename;
                    this._savingMode = previousSavingMode;
                    ShowError(exp.Message);
                }
            }
            openPackageDialog.Dispose();
        }

        /// <summary>
        /// Pending table edits are committed before the install handler runs.
        /// </summary>
        private void OnInstallClick(object sender, EventArgs e)
        {
            SaveTableChanges();
            if (InstallPackage != null)
            {
                InstallPackage(this, EventArgs.Empty);
            }

        }

        private void OnUninstallClick(object sender, EventArgs e)
        {

            // Pending table edits are committed before the uninstall handler runs.
            SaveTableChanges();

            if (UninstallPackage != null)
            {
                UninstallPackage(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Unlike the package dialogs, this dialog keeps no remembered state. An exception from the
        /// ArchiveToPackage handler becomes an error message instead of propagating.
        /// </summary>
        private void OnProjectToPackageClick(object sender, EventArgs e)
        {
            using (OpenFileDialog openPackageDialog = new OpenFileDialog())
            {
                openPackageDialog.Filter = "Projectarchive | *.projectarchive";
                openPackageDialog.Title = Properties.Resources.OpenFileDialogProjectArchiveTitle;
                if (openPackageDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
                {
                    try
                    {
                        if (ArchiveToPackage != null)
                        {
                            ArchiveToPackage(this, new FileEventArgs(openPackageDialog.FileName));
                        }

                    }
                    catch (Exception exp)
                    {
                        ShowError(exp.Message);
                    }
                }
            }
        }

        private void OnTreeViewKeyUp(object sender, KeyEventArgs e)
        {
        }

        #endregion Methods
        #region Properties

        /// <summary>
        /// Lets callers switch the Install button according to package state.
        /// </summary>
        public bool InstallButtonEnabled
        {
            get { return this._tsbInstall.Enabled; }
            set { this._tsbInstall.Enabled = value; }
        }

        public bool UninstallButtonEnabled
        {
            get { return this._tsbUninstall.Enabled; }
            set { this._tsbUninstall.Enabled = value; }
        }
        
        #endregion Properties

        #region IPackageDesignerView Members


        /// <summary>
        /// Returns whatever the message service's Prompt returns for the given text, choice and
        /// default.
        /// </summary>
        public PromptResult ShowMessage(string stText, string stCaption, PromptChoice choice, PromptResult defaultResult)
        {
            return SystemInstances.Engine.MessageService.Prompt(stText, choice, defaultResult);
        }
        #endregion

        private void OnTreeViewDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // The tree is drawn by its owner. While the tree is unfocused, the selected node is
            // drawn the default way with the blue-on-white colours set in OnTreeViewBeforeSelect.
            if ((e.State & TreeNodeStates.Selected) != 0 && !_treeView.Focused)
            {
                e.DrawDefault = true;
                return;
            }

            e.DrawDefault = true;
        }

        /// <summary>
        /// Runs before AfterSelect. It resets the old node to black on white and paints the new
        /// node white on blue, so the selection stays visible while the tree is unfocused.
        /// </summary>
        private void OnTreeViewBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {

            if (_treeView.SelectedNode != null) {
                _treeView.SelectedNode.BackColor = Color.White;
                _treeView.SelectedNode.ForeColor = Color.Black;
            }

            e.Node.BackColor = Color.Blue;
            e.Node.ForeColor = Color.White;

        }

        #region IHasAssociatedOnlineHelpTopic Members

        /// <summary>
        /// No keyword is given; help is found through GetOnlineHelpUrl.
        /// </summary>
        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        /// <summary>
        /// The selected node's tag supplies its own help URL when it has one; otherwise the
        /// designer's overview topic is returned. The is-test already fails on a null tag.
        /// </summary>
        public string GetOnlineHelpUrl()
        {
            if (_treeView.SelectedNode!=null && _treeView.SelectedNode.Tag!=null && _treeView.SelectedNode.Tag is IHasAssociatedOnlineHelpTopic) 
            {
                return ((IHasAssociatedOnlineHelpTopic)_treeView.SelectedNode.Tag).GetOnlineHelpUrl();
            }
            return "ELREVIA_Package_Designer.chm::/PD_Overview.htm";
        }
        #endregion

        /// <summary>
        /// Clears the name and resets the mode so OnSaveClick takes its dialog branch. If the
        /// dialog is cancelled, the old name stays cleared and the next Save asks again.
        /// </summary>
        private void OnSaveAsClick(object sender, EventArgs e)
        {
            this._stSaveFilename = string.Empty;
            this._savingMode = PackageSavingMode.Package;
            this.OnSaveClick(sender, e);

        }

        /// <summary>
        /// Only with an open package. When the user confirms a folder, it becomes the target and
        /// the mode becomes Unzipped, so later plain Saves write to the same folder.
        /// </summary>
        private void OnSaveAsUnzippedClick(object sender, EventArgs e)
        {
            if (Manager.Package != null)
            {
                using (FolderBrowserDialog save = new FolderBrowserDialog())
                {
                    save.RootFolder = Environment.SpecialFolder.Desktop;
                    if (save.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
                    {
                        this._stSaveFilename = save.SelectedPath;
                        this._savingMode = PackageSavingMode.Unzipped;
                        this.SaveUnzipped(save.SelectedPath);
                    }
                }
            }
        }

        /// <summary>
        /// Raises SavePackageUnzipped with a folder or manifest path, depending on how the name was
        /// set.
        /// </summary>
        private void SaveUnzipped(string stPath)
        {
            if (SavePackageUnzipped != null)
            {
                SavePackageUnzipped(this, new FileEventArgs(stPath));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                ItemsCollectionEditor.ItemsChanged -= new EventHandler(OnItemsCollectionEditorItemsChanged);
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Panel1 holds the tree and Panel2 starts with the property grid, which is the state
        /// SwapControls expects. OwnerDrawAll makes DrawNode run for every node, and ApplyResources
        /// loads each item's text, images and layout from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PackageDesignerView));
            this.splitContainer1 = new SplitContainer();
            this._treeView = new TreeView();
            this._propertyGrid = new TabbedPropertyGrid();
            this._tsbNew = new ToolStripButton();
            this._tsbOpen = new ToolStripButton();
            this._tsbSave = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this._tsbValidate = new ToolStripButton();
            this._menuStrip = new ToolStrip();
            this._tsbSaveAsDD = new ToolStripDropDownButton();
            this._tsbSaveAs = new ToolStripMenuItem();
            this._tsbSaveAsUnipped = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this._tsbInstall = new ToolStripButton();
            this._tsbUninstall = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this._tsbAddProjectArchiveItems = new ToolStripButton();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this._menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this._treeView);
            this.splitContainer1.Panel2.Controls.Add(this._propertyGrid);
            // 
            // _treeView
            // 
            resources.ApplyResources(this._treeView, "_treeView");
            this._treeView.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            this._treeView.Name = "_treeView";
            this._treeView.DrawNode += new DrawTreeNodeEventHandler(this.OnTreeViewDrawNode);
            this._treeView.BeforeSelect += new TreeViewCancelEventHandler(this.OnTreeViewBeforeSelect);
            this._treeView.AfterSelect += new TreeViewEventHandler(this.OnTreeViewAfterSelect);
            this._treeView.KeyUp += new KeyEventHandler(this.OnTreeViewKeyUp);
            this._treeView.MouseDown += new MouseEventHandler(this.OnTreeViewMouseDown);
            // 
            // _propertyGrid
            // 
            resources.ApplyResources(this._propertyGrid, "_propertyGrid");
            this._propertyGrid.Name = "_propertyGrid";
            this._propertyGrid.PropertySort = PropertySort.Alphabetical;
            this._propertyGrid.ToolbarVisible = false;
            // 
            // _tsbNew
            // 
            this._tsbNew.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this._tsbNew, "_tsbNew");
            this._tsbNew.Name = "_tsbNew";
            this._tsbNew.Click += new EventHandler(this.OnNewPackageClick);
            // 
            // _tsbOpen
            // 
            this._tsbOpen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this._tsbOpen, "_tsbOpen");
            this._tsbOpen.Name = "_tsbOpen";
            this._tsbOpen.Click += new EventHandler(this.OnPackageOpenClick);
            // 
            // _tsbSave
            // 
            this._tsbSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this._tsbSave, "_tsbSave");
            this._tsbSave.Name = "_tsbSave";
            this._tsbSave.Click += new EventHandler(this.OnSaveClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // _tsbValidate
            // 
            this._tsbValidate.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this._tsbValidate, "_tsbValidate");
            this._tsbValidate.Name = "_tsbValidate";
            this._tsbValidate.Click += new EventHandler(this.OnValidateClick);
            // 
            // _menuStrip
            // 
            this._menuStrip.Items.AddRange(new ToolStripItem[] {
                this._tsbNew,
                this._tsbOpen,
                this._tsbSave,
                this._tsbSaveAsDD,
                this.toolStripSeparator1,
                this._tsbValidate,
                this.toolStripSeparator2,
                this._tsbInstall,
                this._tsbUninstall,
                this.toolStripSeparator3,
                this._tsbAddProjectArchiveItems});
            resources.ApplyResources(this._menuStrip, "_menuStrip");
            this._menuStrip.Name = "_menuStrip";
            // 
            // _tsbSaveAsDD
            // 
            this._tsbSaveAsDD.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this._tsbSaveAsDD.DropDownItems.AddRange(new ToolStripItem[] {
                this._tsbSaveAs,
                this._tsbSaveAsUnipped});
            resources.ApplyResources(this._tsbSaveAsDD, "_tsbSaveAsDD");
            this._tsbSaveAsDD.Name = "_tsbSaveAsDD";
            // 
            // _tsbSaveAs
            // 
            resources.ApplyResources(this._tsbSaveAs, "_tsbSaveAs");
            this._tsbSaveAs.Name = "_tsbSaveAs";
            this._tsbSaveAs.Click += new EventHandler(this.OnSaveAsClick);
            // 
            // _tsbSaveAsUnipped
            // 
            this._tsbSaveAsUnipped.Name = "_tsbSaveAsUnipped";
            resources.ApplyResources(this._tsbSaveAsUnipped, "_tsbSaveAsUnipped");
            this._tsbSaveAsUnipped.Click += new EventHandler(this.OnSaveAsUnzippedClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // _tsbInstall
            // 
            this._tsbInstall.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._tsbInstall, "_tsbInstall");
            this._tsbInstall.Name = "_tsbInstall";
            this._tsbInstall.Click += new EventHandler(this.OnInstallClick);
            // 
            // _tsbUninstall
            // 
            this._tsbUninstall.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._tsbUninstall, "_tsbUninstall");
            this._tsbUninstall.Name = "_tsbUninstall";
            this._tsbUninstall.Click += new EventHandler(this.OnUninstallClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // _tsbAddProjectArchiveItems
            // 
            this._tsbAddProjectArchiveItems.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._tsbAddProjectArchiveItems, "_tsbAddProjectArchiveItems");
            this._tsbAddProjectArchiveItems.Name = "_tsbAddProjectArchiveItems";
            this._tsbAddProjectArchiveItems.Click += new EventHandler(this.OnProjectToPackageClick);
            // 
            // PackageDesignerView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this._menuStrip);
            this.Name = "PackageDesignerView";
            this.Load += new EventHandler(this.OnLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this._menuStrip.ResumeLayout(false);
            this._menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Package targets a single .package file; Unzipped targets a folder or manifest path.
        /// </summary>
        private enum PackageSavingMode
        {
            Package,
            Unzipped,
        }

        public delegate void StringTableShownEventHandler(object sender, EventArgs e);
    }
}
