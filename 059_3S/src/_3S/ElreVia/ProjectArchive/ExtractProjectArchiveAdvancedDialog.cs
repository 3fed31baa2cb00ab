/*
 * Lets the user pick, before a project archive is extracted, a device repository, a library
 * repository and a target for each additional file in the archive. The caller calls Initialize
 * with the starting paths, the file list and an initial file-to-folder map, shows the form, and
 * then reads SelectedDeviceRepositoryPath, SelectedLibraryRepositoryPath and
 * AdditionalFilesToExtract. OnLoad fills the two combo boxes from the shared repositories in
 * Common. The tree table view shows an AdditionalFilesModel whose rows are AdditionalFileNode
 * leaves, and the three radio buttons and the folder box edit the target of every selected row at
 * once. UpdateControlStates copies the model's state back into those controls, and a flag stops
 * its own changes from being written back. OK checks that every explicit folder exists before it
 * closes the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using System.IO;

namespace PELTELOR.ElreVia.ProjectArchive
{
    [AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Extract_Archive.htm")]
    public partial class ExtractProjectArchiveAdvancedDialog : Form
    {
        public ExtractProjectArchiveAdvancedDialog()
        {
            InitializeComponent();
        }

        //======================================================================

        public void Initialize(
            string deviceRepositoryPath,
            string libraryRepositoryPath,
            IEnumerable<string> additionalFiles, 
            IDictionary<string, string> additionalFilesToExtract)
        {
            // These are the starting paths. OnLoad uses them to preselect combo entries, and
            // OnOkButtonClick overwrites them only when a combo has a selection. Initialize must
            // run before the form is shown, before OK is clicked and before
            // AdditionalFilesToExtract is read, because all of these use the model created here.
            SelectedDeviceRepositoryPath = deviceRepositoryPath;
            SelectedLibraryRepositoryPath = libraryRepositoryPath;
            // The model copies additionalFilesToExtract, so the caller's dictionary is never
            // changed by the dialog; the edited map is read back through AdditionalFilesToExtract.
            _additionalFilesModel = new AdditionalFilesModel(additionalFiles, additionalFilesToExtract);
            _treeTableView.Model = _additionalFilesModel;
        }

        //----------------------------------------------------------------------

        public string SelectedDeviceRepositoryPath { get; private set; }
        public string SelectedLibraryRepositoryPath { get; private set; }

        /// <summary>
        /// Keys are additional file names. A value is either a folder path or the
        /// ExtractToProjectFolder marker, and a file with no key is not extracted.
        /// </summary>
        public IDictionary<string, string> AdditionalFilesToExtract
        {
            get { return _additionalFilesModel.AdditionalFilesToExtract; }
        }
        
        //======================================================================

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Each BeginUpdate is paired with an EndUpdate in finally, so both lists are repainted
            // even if reading a repository throws.
            try
            {
                _devicesComboBox.BeginUpdate();
                _devicesComboBox.Items.Clear();
                _librariesComboBox.BeginUpdate();
                _librariesComboBox.Items.Clear();

                if ((Common.DeviceRepository != null) &&
                    (Common.DeviceRepository.Sources != null))
                {
                    foreach (IRepositorySource source in Common.DeviceRepository.Sources)
                    {
                        _devicesComboBox.Items.Add(source);
                        // Matching uses exact, case-sensitive string equality; if several sources
                        // have the same path, the last one stays selected.
                        if (source.LocationUrl == SelectedDeviceRepositoryPath)
                        {
                            _devicesComboBox.SelectedItem = source;
                        }
                    }
                }

                // When the stored path matches no source, the first entry is chosen, so OK returns
                // that source's path. An empty list leaves the index at -1, and the path from
                // Initialize is kept.
                if ((_devicesComboBox.SelectedIndex < 0) &&
                    (_devicesComboBox.Items.Count > 0))
                {
                    _devicesComboBox.SelectedIndex = 0;
                }

                if (Common.ManagedLibraryMgr != null)
                {
                    foreach (IManagedLibraryRepository managedLibraryRepository in
                        Common.ManagedLibraryMgr.GetAllRepositories())
                    {
                        _librariesComboBox.Items.Add(managedLibraryRepository);
                        if (managedLibraryRepository.RootFolder == SelectedLibraryRepositoryPath)
                        {
                            _librariesComboBox.SelectedItem = managedLibraryRepository;
                        }
                    }
                }

                if ((_librariesComboBox.SelectedIndex < 0) &&
                    (_librariesComboBox.Items.Count > 0))
                {
                    _librariesComboBox.SelectedIndex = 0;
                }
            }
            finally
            {
                _devicesComboBox.EndUpdate();
                _librariesComboBox.EndUpdate();
            }
            
            // Runs after the lists are filled; with no tree selection at load time, the radio
            // buttons and folder controls start disabled.
            UpdateControlStates();
        }

        //----------------------------------------------------------------------

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            // The path properties change only here, so Cancel leaves the values passed to
            // Initialize.
            IRepositorySource selectedDevicesRepositorySource = _devicesComboBox.SelectedItem as IRepositorySource;
            if (selectedDevicesRepositorySource != null)
            {
                SelectedDeviceRepositoryPath = selectedDevicesRepositorySource.LocationUrl;
            }

            IManagedLibraryRepository selectedLibraryRepository = _librariesComboBox.SelectedItem as IManagedLibraryRepository;
            if (selectedLibraryRepository != null)
            {
                SelectedLibraryRepositoryPath = selectedLibraryRepository.RootFolder;
            }

            // Each explicit folder must exist. The marker is skipped because it names no real
            // path. An empty folder text, which is stored when the box is cleared, also fails
            // Directory.Exists and blocks closing. Only the first failing entry is reported.
            foreach (KeyValuePair<string, string> kvp in _additionalFilesModel.AdditionalFilesToExtract)
            {
                string stFolder = kvp.Value;
                if (stFolder != AdditionalFilesModel.ExtractToProjectFolder)
                {
                    if (!Directory.Exists(stFolder))
                    {
                        SystemInstances.Engine.MessageService.Error(string.Format(Properties.Resources.InvalidFolder, stFolder, kvp.Key));
                        // The dialog stays open so the user can correct the folder (the OK
                        // button carries no DialogResult: Mono closes a modal form as soon as a
                        // button sets it, before this handler runs).
                        DialogResult = DialogResult.None;
                        return;
                    }
                }
            }
            DialogResult = DialogResult.OK;
        }
        
        //======================================================================

        void UpdateControlStates()
        {
            // Setting Checked and Text below raises the CheckedChanged and TextChanged handlers.
            // The flag makes those handlers return at once, so refreshing the controls never
            // writes into the model, and a nested call does nothing.
            if (_duringUpdateControlStates)
            {
                return;
            }

            try
            {
                _duringUpdateControlStates = true;

                bool bItemsHaveBeenSelected = _treeTableView.SelectedNodes.Count > 0;

                // All three are cleared first, so when nothing is selected or the modes are mixed,
                // no radio button stays checked.
                _extractIntoProjectFolderRadioButton.Checked = false;
                _extractIntoFolderRadioButton.Checked = false;
                _doNotExtractRadioButton.Checked = false;
                if (bItemsHaveBeenSelected)
                {
                    // Holds the mode shared by all selected files: -2 nothing seen yet, 0 project
                    // folder, 1 explicit folder, 2 not extracted, -1 mixed. Example: two files
                    // both on the marker give 0; one on the marker and one with no entry give -1,
                    // and all three buttons stay unchecked.
                    int nCheckedRadioButton = -2;
                    // Null means no explicit folder was seen, and the text box is left as it is.
                    // Differing folders collapse to an empty string, so files going to "A" and "B"
                    // clear the box, while "A" and "A" show "A". Files on the marker or not
                    // extracted do not count here, so a mixed selection still shows the common
                    // explicit folder.
                    string stCommonExtractToFolder = null;
                    foreach (TreeTableViewNode treeTableViewNode in _treeTableView.SelectedNodes)
                    {
                        AdditionalFileNode additionalFileNode = _treeTableView.GetModelNode(treeTableViewNode) as AdditionalFileNode;
                        System.Diagnostics.Debug.Assert(additionalFileNode != null);
                        string stExtractToFolder = _additionalFilesModel.GetExtractToFolder(additionalFileNode.AdditionalFile);
                        if (stExtractToFolder == null)
                        {
                            if (nCheckedRadioButton == -2)
                            {
                                nCheckedRadioButton = 2;
                            }
                            else if (nCheckedRadioButton != 2)
                            {
                                nCheckedRadioButton = -1;
                            }
                        }
                        else if (stExtractToFolder == AdditionalFilesModel.ExtractToProjectFolder)
                        {
                            if (nCheckedRadioButton == -2)
                            {
                                nCheckedRadioButton = 0;
                            }
                            else if (nCheckedRadioButton != 0)
                            {
                                nCheckedRadioButton = -1;
                            }
                        }
                        else
                        {
                            if (nCheckedRadioButton == -2)
                            {
                                nCheckedRadioButton = 1;
                            }
                            else if (nCheckedRadioButton != 1)
                            {
                                nCheckedRadioButton = -1;
                            }

                            if (stCommonExtractToFolder == null)
                            {
                                stCommonExtractToFolder = stExtractToFolder;
                            }
                            else if (stCommonExtractToFolder != stExtractToFolder)
                            {
                                stCommonExtractToFolder = string.Empty;
                            }
                        }
                    }
                    switch (nCheckedRadioButton)
                    {
                        case 0:
                            _extractIntoProjectFolderRadioButton.Checked = true;
                            break;

                        case 1:
                            _extractIntoFolderRadioButton.Checked = true;
                            break;

                        case 2:
                            _doNotExtractRadioButton.Checked = true;
                            break;
                    }
                    if (stCommonExtractToFolder != null)
                    {
                        _extractIntoFolderTextBox.Text = stCommonExtractToFolder;
                    }
                }
                // The folder box and the browse button are enabled only while the explicit-folder
                // button is checked, which happens only when every selected file goes to an
                // explicit folder.
                _extractIntoProjectFolderRadioButton.Enabled = bItemsHaveBeenSelected;
                _extractIntoFolderRadioButton.Enabled = bItemsHaveBeenSelected;
                _extractIntoFolderTextBox.Enabled = _extractIntoFolderRadioButton.Checked && bItemsHaveBeenSelected;
                _extractIntoFolderBrowseButton.Enabled = _extractIntoFolderRadioButton.Checked && bItemsHaveBeenSelected;
                _doNotExtractRadioButton.Enabled = bItemsHaveBeenSelected;

                // Splits the width, less a vertical scroll bar, evenly over the two columns the
                // model defines. For a 400-pixel view and a 17-pixel scroll bar, each column is
                // (400 - 17) / 2 = 191 pixels.
                int nColumnWidth = (_treeTableView.Width - SystemInformation.VerticalScrollBarWidth) / 2;
                foreach (ColumnHeader columnHeader in _treeTableView.Columns)
                {
                    columnHeader.Width = nColumnWidth;
                }
            }
            finally
            {
                _duringUpdateControlStates = false;
            }
        }

        //----------------------------------------------------------------------

        private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
            // A new selection recomputes the radio buttons and the folder text from the newly
            // selected files.
            UpdateControlStates();
        }

        //----------------------------------------------------------------------

        private void OnExtractIntoProjectFolderRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // The handler does not test Checked. Any change of this button's state raised outside
            // UpdateControlStates assigns the marker to every selected file, and
            // UpdateControlStates then rebuilds the controls from the model.
            if (_duringUpdateControlStates)
            {
                return;
            }

            _additionalFilesModel.SetExtractToFolder(
                GetSelectedNodes(),
                AdditionalFilesModel.ExtractToProjectFolder);
            UpdateControlStates();
        }

        //----------------------------------------------------------------------

        private void OnExtractIntoFolderRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (_duringUpdateControlStates)
            {
                return;
            }

            // Uses whatever the folder box holds at that moment, which may be a folder left from
            // an earlier selection or an empty string; OnOkButtonClick rejects a folder that does
            // not exist.
            _additionalFilesModel.SetExtractToFolder(
                GetSelectedNodes(),
                _extractIntoFolderTextBox.Text);
            UpdateControlStates();
        }
        
        //----------------------------------------------------------------------

        private void OnDoNotExtractRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (_duringUpdateControlStates)
            {
                return;
            }

            // Passing null removes the selected files from the map, which is how "do not extract"
            // is stored.
            _additionalFilesModel.SetExtractToFolder(
                GetSelectedNodes(),
                null);
            UpdateControlStates();
        }
        
        //----------------------------------------------------------------------

        private void OnExtractIntoFolderTextBoxTextChanged(object sender, EventArgs e)
        {
            if (_duringUpdateControlStates)
            {
                return;
            }

            // Every text change is written at once to all selected files, so typing stores each
            // partial path; only OK checks that the final path exists.
            _additionalFilesModel.SetExtractToFolder(
                GetSelectedNodes(),
                _extractIntoFolderTextBox.Text);
            UpdateControlStates();
        }
        
        //----------------------------------------------------------------------

        IEnumerable<AdditionalFileNode> GetSelectedNodes()
        {
            // The cast throws InvalidCastException for a model node that is not an
            // AdditionalFileNode; the model adds only such nodes as roots.
            List<AdditionalFileNode> list = new List<AdditionalFileNode>();
            foreach (TreeTableViewNode treeTableViewNode in _treeTableView.SelectedNodes)
            {
                list.Add((AdditionalFileNode) _treeTableView.GetModelNode(treeTableViewNode));
            }
            return list;
        }
        
        //----------------------------------------------------------------------

        private void OnExtractIntoFolderBrowseButtonClick(object sender, EventArgs e)
        {
            // Starts the folder browser at the current text. On OK, the new text raises
            // OnExtractIntoFolderTextBoxTextChanged, which assigns the folder to the selected
            // files.
            _folderBrowserDialog.SelectedPath = _extractIntoFolderTextBox.Text;
            if (_folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                _extractIntoFolderTextBox.Text = _folderBrowserDialog.SelectedPath;
            }
        }
        
        //======================================================================

        AdditionalFilesModel _additionalFilesModel;
        /// <summary>
        /// True only while UpdateControlStates runs; every control handler reads it and ignores the
        /// events that this method causes.
        /// </summary>
        bool _duringUpdateControlStates;
    }

    //==========================================================================

    class AdditionalFilesModel : DefaultTreeTableModel
    {
        /// <summary>
        /// Stored as a dictionary value to mean the project folder instead of a real path; it is
        /// compared by plain string equality throughout.
        /// </summary>
        public const string ExtractToProjectFolder = "$PROJECT$";

        internal AdditionalFilesModel(
            IEnumerable<string> additionalFiles, 
            IDictionary<string, string> additionalFilesToExtract)
        {
            System.Diagnostics.Debug.Assert(additionalFiles != null);
            System.Diagnostics.Debug.Assert(additionalFilesToExtract != null);

            _additionalFilesToExtract = new Dictionary<string, string>(additionalFilesToExtract);
            
            // Two read-only columns: the file name and its target. AdditionalFileNode.GetValue
            // fills them as indexes 0 and 1.
            AddColumn(Properties.Resources.AdditionalFile, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            AddColumn(Properties.Resources.ExtractFolder, HorizontalAlignment.Left, LabelTreeTableViewRenderer.PathString, TextBoxTreeTableViewEditor.TextBox, false);

            foreach (string stAdditionalFile in additionalFiles)
            {
                AddRootNode(new AdditionalFileNode(this, stAdditionalFile));
            }

            // Sorts the root rows by file name, ordinal and case-insensitive, through
            // AdditionalFileNodeComparer.
            Sort(Sentinel, true, AdditionalFileNodeComparer.Singleton);
        }

        //======================================================================
        
        internal IDictionary<string, string> AdditionalFilesToExtract
        {
            get { return _additionalFilesToExtract; }
        }

        internal string GetExtractToFolder(string stAdditionalFile)
        {
            string stExtractToFolder;
            // TryGetValue sets the out value to null for a missing key, so a null result means the
            // file is not extracted.
            _additionalFilesToExtract.TryGetValue(stAdditionalFile, out stExtractToFolder);
            return stExtractToFolder;
        }

        internal void SetExtractToFolder(IEnumerable<AdditionalFileNode> nodes, string stFolder)
        {
            System.Diagnostics.Debug.Assert(nodes != null);
            
            foreach (AdditionalFileNode node in nodes)
            {
                // Remove does nothing for a key that is absent, so setting "do not extract" again
                // on such a file has no effect.
                if (stFolder == null)
                {
                    _additionalFilesToExtract.Remove(node.AdditionalFile);
                }
                else
                {
                    _additionalFilesToExtract[node.AdditionalFile] = stFolder;
                }
                // One change event per node, located by its index under Sentinel, makes the view
                // redraw that row's target column.
                RaiseChanged(new TreeTableModelEventArgs(Sentinel, Sentinel.GetIndex(node), node));
            }
        }

        //======================================================================

        IDictionary<string, string> _additionalFilesToExtract;
    }
    
    //==========================================================================

    class AdditionalFileNode : ITreeTableNode, IComparable
    {
        /// <summary>
        /// A leaf row. It keeps the model so that column 1 is read live from the map instead of
        /// being cached.
        /// </summary>
        internal AdditionalFileNode(AdditionalFilesModel model, string stAdditionalFile)
        {
            System.Diagnostics.Debug.Assert(model != null);
            System.Diagnostics.Debug.Assert(stAdditionalFile != null);
            _model = model;
            _stAdditionalFile = stAdditionalFile;
        }

        //======================================================================
        
        internal string AdditionalFile 
        { 
            get { return _stAdditionalFile; } 
        }

        //======================================================================

        AdditionalFilesModel _model;
        string _stAdditionalFile;

        //======================================================================
        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Ordinal and case-insensitive; obj must be an AdditionalFileNode, or the cast throws
            // InvalidCastException.
            return string.Compare(
                _stAdditionalFile,
                ((AdditionalFileNode) obj)._stAdditionalFile,
                StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region ITreeTableNode Members

        /// <summary>
        /// Rows never have children: ChildCount is 0, GetIndex returns -1, and GetChild and
        /// SwapChildren throw for any index.
        /// </summary>
        public int ChildCount
        {
            get { return 0; }
        }
        
        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 0:
                    return _stAdditionalFile;

                case 1:
                    // Turns the map entry into display text: no entry gives the DoNotExtract text,
                    // the marker gives the project-folder text, and any other value is shown as
                    // the path itself.
                    string stExtractToFolder = _model.GetExtractToFolder(_stAdditionalFile);
                    if (stExtractToFolder == null)
                    {
                        return Properties.Resources.DoNotExtract;
                    }
                    if (stExtractToFolder == AdditionalFilesModel.ExtractToProjectFolder)
                    {
                        return Properties.Resources.ExtractToTheProjectFolder;
                    }
                    return stExtractToFolder;

                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Both columns are read-only, which matches SetValue, since SetValue always throws.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This node is read-only.");
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new ArgumentOutOfRangeException("nIndex1");
        }

        #endregion
    }

    //==========================================================================

    class AdditionalFileNodeComparer : IComparer
    {
        /// <summary>
        /// Holds no state, so one shared instance serves every Sort call.
        /// </summary>
        internal static readonly IComparer Singleton = new AdditionalFileNodeComparer();
        
        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Casts x and delegates to CompareTo; arguments that are not nodes throw
            // InvalidCastException.
            return ((AdditionalFileNode) x).CompareTo(y);
        }

        #endregion
    }
}
