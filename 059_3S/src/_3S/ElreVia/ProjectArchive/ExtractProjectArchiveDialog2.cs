/*
 * Lets the user choose where an archived project is extracted and which archive items to include.
 * The caller reads the results through properties after the dialog closes with OK. Initialize must
 * run before the dialog is shown: it stores the archive path, project name and extra file list,
 * loads the saved location options through OptionsHelper, fills the item tree from ArchiveModel,
 * and takes the first device and library repository as defaults. The advanced dialog can replace
 * those paths and the additional-file map. On Extract, the target is checked and resolved, the
 * options are saved back, the checked items are collected, and additional-file targets are
 * expanded to full paths.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Controls;
    using PELTELOR.ElreVia.Controls.Common;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.FileCommands;
    using PELTELOR.ElreVia.LibManObject;
    using PELTELOR.ElreVia.ProjectArchive.Properties;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    [AssociatedOnlineHelpTopicAttribute("core.FileCommands.File.chm::/Project_Archive_Extract_Archive.htm")]
    public partial class ExtractProjectArchiveDialog2 : Form
    {
        /// <summary>
        /// Width in pixels of the strip at the left edge of a row's first-cell content where a
        /// click toggles the item's check state.
        /// </summary>
        private const int CHECK_BOX_WIDTH = 20;

        private string _archiveFile;
        private string _projectName;
        /// <summary>
        /// Candidate files from Initialize, passed to the advanced dialog; the chosen mapping is
        /// kept separately in AdditionalFilesToExtract.
        /// </summary>
        private IEnumerable<string> _additionalFiles;
        /// <summary>
        /// Holds each item's check state, serves as the tree view's model, and supplies
        /// ItemsToExtract through GetCheckedItems.
        /// </summary>
        private ArchiveModel _archiveModel = new ArchiveModel();

        public ExtractProjectArchiveDialog2()
        {
            InitializeComponent();
        }

        public void Initialize(string archiveFile, string projectName, IEnumerable<IProjectArchiveItem> items, IEnumerable<string> additionalFiles, string comment, bool showAdvancedSettings)
        {
            _archiveFile = archiveFile;
            _projectName = projectName;
            _additionalFiles = additionalFiles;

            _extractIntoArchiveFolderRadioButton.Checked = OptionsHelper.ExtractToArchiveFolder;
            _extractIntoSpecificFolderRadioButton.Checked = !OptionsHelper.ExtractToArchiveFolder;

            _extractIntoSpecificFolderTextBox.Text = OptionsHelper.ExtractProjectLocation;

            // With no archive path there is no folder to extract beside, so that choice is
            // disabled and the specific folder is forced on, overriding the stored option.
            if (_archiveFile == null)
            {
                _extractIntoArchiveFolderRadioButton.Enabled = false;
                _extractIntoSpecificFolderRadioButton.Checked = true;
            }
            _archiveModel.InitializeExtract(items);
            _itemsView.Model = _archiveModel;
            // A blank or whitespace comment shows a placeholder in italics; the font is reset in
            // the other branch so real text is never left italic.
            if (String.IsNullOrWhiteSpace(comment))
            {
                _commentTextBox.Font = new Font(this.Font, FontStyle.Italic);
                _commentTextBox.Text = Resources.NoCommentSpecified;
            }
            else
            {
                _commentTextBox.Font = this.Font;
                _commentTextBox.Text = comment;
            }

            // The repository defaults fall back to null when there is no repository or it has no
            // sources; the advanced dialog gets these values as its starting point.
            if (Common.DeviceRepository != null && Common.DeviceRepository.Sources != null && Common.DeviceRepository.Sources.Count > 0)
            {
                DeviceRepositoryPath = Common.DeviceRepository.Sources[0].LocationUrl;
            }
            else
            {
                DeviceRepositoryPath = null;
            }

            if (Common.ManagedLibraryMgr != null && Common.ManagedLibraryMgr.GetAllRepositories().Length > 0)
            {
                LibraryRepositoryPath = Common.ManagedLibraryMgr.GetAllRepositories()[0].RootFolder;
            }
            else
            {
                LibraryRepositoryPath = null;
            }

            // When the button is hidden, the repository paths keep these defaults and
            // AdditionalFilesToExtract stays empty.
            _advancedButton.Visible = showAdvancedSettings;

            // Values here are folders or the "$PROJECT$" marker until OnExtractButtonClick turns
            // them into full destination file paths.
            AdditionalFilesToExtract = new Dictionary<string, string>();
        }

        /// <summary>
        /// Null when no project name was given; otherwise the destination folder combined with the
        /// project name.
        /// </summary>
        public string ProjectFilePathToExtract { get; private set; }

        public IEnumerable<IProjectArchiveItem> ItemsToExtract { get; private set; }

        public string DeviceRepositoryPath { get; private set; }

        public string LibraryRepositoryPath { get; private set; }

        public IDictionary<string, string> AdditionalFilesToExtract { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Brings the folder text box and browse button into line with the radio choice made in
            // Initialize.
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            _extractIntoSpecificFolderTextBox.Enabled = _extractIntoSpecificFolderRadioButton.Checked;
            _extractIntoSpecificFolderBrowseButton.Enabled = _extractIntoSpecificFolderRadioButton.Checked;
        }

        private void OnExtractIntoArchiveFolderRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnExtractIntoSpecificFolderRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        /// <summary>
        /// A left click inside a row's check strip toggles that item; if the clicked row is part of
        /// the selection, all selected rows get the same new state. For example, clicking the
        /// unchecked box of one of three selected rows checks all three. The try/finally makes sure
        /// view updates resume even if the model throws.
        /// </summary>
        private void OnItemsViewMouseDown(object sender, MouseEventArgs e)
        {
            TreeTableViewNode viewNode = _itemsView.GetNodeAt(e.X, e.Y);
            if (viewNode != null)
            {
                if (e.Button == MouseButtons.Left)
                {
                    Rectangle bounds = viewNode.GetBounds(0, CellBoundsPortion.ContentBounds);
                    Rectangle checkBoxBounds = new Rectangle(bounds.X, bounds.Y, CHECK_BOX_WIDTH, bounds.Height);
                    if (checkBoxBounds.Contains(e.X, e.Y))
                    {
                        try
                        {
                            _itemsView.BeginUpdate();

                            ITreeTableNode modelNode = _itemsView.GetModelNode(viewNode);
                            // The new state is the inverse of the clicked node only, so a
                            // selection with mixed states becomes uniform.
                            bool bIsChecked = !_archiveModel.IsChecked(modelNode);
                            _archiveModel.SetCheck(modelNode, bIsChecked);
                            if (viewNode.Selected)
                            {
                                foreach (TreeTableViewNode selectedViewNode in _itemsView.SelectedNodes)
                                {
                                    ITreeTableNode selectedModelNode = _itemsView.GetModelNode(selectedViewNode);
                                    _archiveModel.SetCheck(selectedModelNode, bIsChecked);
                                }
                            }
                        }
                        finally
                        {
                            _itemsView.EndUpdate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The button carries no DialogResult (Mono closes a modal form as soon as a button sets
        /// it, before this handler runs): the dialog closes with OK only after all checks pass.
        /// </summary>
        private void OnExtractButtonClick(object sender, EventArgs e)
        {
            ProjectFilePathToExtract = null;
            // With no project name, no destination is computed and only the checked items are
            // returned.
            if (_projectName != null)
            {
                if (_extractIntoArchiveFolderRadioButton.Checked)
                {
                    // Example: archive "C:\Arch\demo.arc" and project "Demo" give "C:\Arch\Demo".
                    string parentFolder = Path.GetDirectoryName(_archiveFile);
                    ProjectFilePathToExtract = Path.Combine(parentFolder, _projectName);
                    OptionsHelper.ExtractToArchiveFolder = true;
                }
                else
                {
                    // Blank text or invalid path characters keep the dialog open with focus on the
                    // box.
                    if (String.IsNullOrWhiteSpace(_extractIntoSpecificFolderTextBox.Text) ||
                        _extractIntoSpecificFolderTextBox.Text.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    {
                        SystemInstances.Engine.MessageService.Error(Resources.LocationRequired);
                        _extractIntoSpecificFolderTextBox.Focus();
                        this.DialogResult = DialogResult.None;
                        return;
                    }

                    // A missing folder is created only if the user confirms (Yes is the default).
                    // Answering No or a failed creation keeps the dialog open.
                    if (!Directory.Exists(_extractIntoSpecificFolderTextBox.Text))
                    {
                        string promptMessage = String.Format(Resources.PromptCreateFolder, _extractIntoSpecificFolderTextBox.Text);
                        var result = SystemInstances.Engine.MessageService.Prompt(promptMessage, PromptChoice.YesNo, PromptResult.Yes);
                        if (result == PromptResult.Yes)
                        {
                            try
                            {
                                Directory.CreateDirectory(_extractIntoSpecificFolderTextBox.Text);
                            }
                            catch (Exception ex)
                            {
                                SystemInstances.Engine.MessageService.Error(ex.Message);
                                _extractIntoSpecificFolderTextBox.Focus();
                                this.DialogResult = DialogResult.None;
                                return;
                            }
                        }
                        else
                        {
                            _extractIntoSpecificFolderTextBox.Focus();
                            this.DialogResult = DialogResult.None;
                            return;
                        }
                    }

                    // The options are saved only once the folder is known to exist, so a rejected
                    // location is never stored.
                    ProjectFilePathToExtract = Path.Combine(_extractIntoSpecificFolderTextBox.Text, _projectName);
                    OptionsHelper.ExtractToArchiveFolder = false;
                    OptionsHelper.ExtractProjectLocation = _extractIntoSpecificFolderTextBox.Text;
                }
            }

            // Collected whether or not a project path was resolved.
            ItemsToExtract = _archiveModel.GetCheckedItems();

            // The loop reads the old dictionary while building a new one, so the dictionary being
            // enumerated is never changed. Example: with ProjectFilePathToExtract "D:\Out\Demo"
            // and key "X\a.txt", the value "$PROJECT$" yields "D:\Out\a.txt" and the value
            // "E:\Data" yields "E:\Data\a.txt".
            if (ProjectFilePathToExtract != null)
            {
                var orgAdditionalFilesToExtract = AdditionalFilesToExtract;
                AdditionalFilesToExtract = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> afe in orgAdditionalFilesToExtract)
                {
                    string extFile = Path.GetFileName(afe.Key);
                    if (afe.Value == "$PROJECT$")
                    {
                        AdditionalFilesToExtract[afe.Key] = Path.Combine(Path.GetDirectoryName(ProjectFilePathToExtract), extFile);
                    }
                    else
                    {
                        AdditionalFilesToExtract[afe.Key] = Path.Combine(afe.Value, extFile);
                    }
                }
            }
            // Reached only after every check has passed; each failure path above returns with
            // DialogResult.None.
            this.DialogResult = DialogResult.OK;
        }

        private void OnExtractIntoSpecificFolderBrowseButtonClick(object sender, EventArgs e)
        {
            // Browsing starts at the current text, and only an OK result copies the chosen path
            // back.
            _locationBrowserDialog.SelectedPath = _extractIntoSpecificFolderTextBox.Text;
            if (DialogResult.OK == _locationBrowserDialog.ShowDialog(this))
            {
                _extractIntoSpecificFolderTextBox.Text = _locationBrowserDialog.SelectedPath;
            }
        }

        private void OnAdvancedButtonClick(object sender, EventArgs e)
        {
            // The advanced dialog gets the current values; only OK replaces them, so cancelling
            // keeps earlier choices. The using block disposes the dialog afterwards.
            using (ExtractProjectArchiveAdvancedDialog ext = new ExtractProjectArchiveAdvancedDialog())
            {
                ext.Initialize(DeviceRepositoryPath, LibraryRepositoryPath, _additionalFiles, AdditionalFilesToExtract);
                if (DialogResult.OK == ext.ShowDialog(this))
                {
                    DeviceRepositoryPath = ext.SelectedDeviceRepositoryPath;
                    LibraryRepositoryPath = ext.SelectedLibraryRepositoryPath;
                    AdditionalFilesToExtract = ext.AdditionalFilesToExtract;
                }
            }
        }
    }
}
