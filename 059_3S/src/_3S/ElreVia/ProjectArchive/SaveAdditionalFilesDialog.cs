/*
 * Lets the user edit a list of extra files. Initialize must run before the form is shown, because
 * it creates the AdditionalFilesTreeTableModel that backs the view and that AdditionalFiles reads.
 * Add opens a multi-select file dialog, adds the chosen files, and selects the rows for them.
 * Remove deletes the selected rows' files from the model. The Remove button is enabled only while
 * at least one row is selected.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
    using PELTELOR.ElreVia.Controls.Common;
    using PELTELOR.ElreVia.Controls.Controls;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    [AssociatedOnlineHelpTopicAttribute("core.FileCommands.File.chm::/Project_Archive_Save_Send_Archive.htm")]
    public partial class SaveAdditionalFilesDialog : Form
    {
        private AdditionalFilesTreeTableModel _model;

        public SaveAdditionalFilesDialog()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            UpdateControlStates();
        }

        internal void Initialize(IEnumerable<string> additionalFiles)
        {
            _model = new AdditionalFilesTreeTableModel();
            _model.AddFiles(additionalFiles);
            _treeTableView.Model = _model;
        }

        internal IEnumerable<string> AdditionalFiles
        {
            get { return _model.Files; }
        }

        private void _addButton_Click(object sender, EventArgs e)
        {
            // Fixed key under which FileDialogHelper restores and stores this file dialog's state
            // on every Add click.
            Guid guid = new Guid(0xc822b581, 0xd89e, 0x4aac, 0xa1, 0x7a, 0x4f, 0x9f, 0x3e, 0x79, 0xdd, 0x45);

            FileDialogHelper.RestoreState(_openFileDialog, guid);

            if (_openFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // State is stored only after OK, so a cancelled dialog leaves the saved state
            // unchanged.
            FileDialogHelper.StoreState(_openFileDialog, guid);

            try
            {
                _treeTableView.BeginUpdate();

                var newNodes = _model.AddFiles(_openFileDialog.FileNames);

                var selectedNodes = new LList<TreeTableViewNode>();
                // Clearing the selection first leaves only the rows returned by AddFiles selected.
                _treeTableView.DeselectAll();
                foreach (var newNode in newNodes)
                {
                    var node = _treeTableView.GetViewNode(newNode);
                    node.Selected = true;
                    selectedNodes.Add(node);
                }
            }
            finally
            {
                _treeTableView.EndUpdate();
            }

        }

        private void _removeButton_Click(object sender, EventArgs e)
        {
            // The model nodes are gathered first and removed in a single call after the loop over
            // the view's selection has finished.
            var modelNodes = new LList<ITreeTableNode>();

            foreach (TreeTableViewNode viewNode in _treeTableView.SelectedNodes)
            {
                modelNodes.Add(_treeTableView.GetModelNode(viewNode));
            }

            _model.RemoveFiles(modelNodes);
        }

        private void _treeTableView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            _removeButton.Enabled = _treeTableView.SelectedNodes.Count > 0;
        }
    }
}
