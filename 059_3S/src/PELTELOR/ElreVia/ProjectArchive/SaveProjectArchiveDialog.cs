/*
 * Modal form where the user checks project items to archive, picks extra files and a comment, then
 * chooses save or send. Initialize must run before the form is shown, because it loads the archive
 * model for the project and binds it to the tree view. After the form closes with OK, the caller
 * reads Items, AdditionalFiles, Comment, ArchiveFileName, SendMail and IncludeProjectFile. Save
 * yields a chosen path with SendMail false, while send yields a null path with SendMail true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using System.IO;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ProjectArchive
{
    public partial class SaveProjectArchiveDialog : Form
    {
        /// <summary>
        /// Identifies the project whose items are loaded, and lets the save button propose a path
        /// next to the project.
        /// </summary>
        private int _nProjectHandle;
        private Guid _persistenceGuid;
        private bool _bIncludeProjectFile;
        /// <summary>
        /// Stays null until save succeeds, so it is null whenever SendMail is true.
        /// </summary>
        private string _stArchiveFileName;
        private bool _bSendMail;
        
        /// <summary>
        /// Holds the item tree and its check states, shared by the view, the click handlers and
        /// Items.
        /// </summary>
        ArchiveModel _archiveModel = new ArchiveModel();
        /// <summary>
        /// Replaced as a whole by the sub-dialog's list on OK, never edited in place here.
        /// </summary>
        IEnumerable<string> _additionalFiles = new List<string>();
        string _stComment = string.Empty;

        public SaveProjectArchiveDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The model is filled first and only then assigned to the view, so the view shows the
        /// loaded items.
        /// </summary>
        internal void Initialize(int nProjectHandle, Guid persistenceGuid)
        {
            _nProjectHandle = nProjectHandle;
            _persistenceGuid = persistenceGuid;
            _archiveModel.InitializeSave(nProjectHandle);
             _contentView.Model = _archiveModel;
        }

        internal bool IncludeProjectFile
        {
            get { return _bIncludeProjectFile; }
        }

        internal IEnumerable<IProjectArchiveItem> Items
        {
            get
            {
                // Reads the model's check states at the time of the call, not at the time the form
                // closed.
                return _archiveModel.GetCheckedItems();
            }
        }

        internal IEnumerable<string> AdditionalFiles
        {
            get
            {
                
                return _additionalFiles;
            }
        }

        internal string Comment
        {
            get
            {
                return _stComment;
            }
        }

        internal string ArchiveFileName
        {
            get
            {
                return _stArchiveFileName;
            }
        }

        internal bool SendMail
        {
            get
            {
                return _bSendMail;
            }
        }

        /// <summary>
        /// Takes the opposite of the focused node's state and applies it to every selected node.
        /// Example: with the focused node checked and another selected node unchecked, both end up
        /// unchecked.
        /// </summary>
        private void ToggleSelection()
        {
            TreeTableViewNode treeTableViewNode = _contentView.FocusedNode;
            ITreeTableNode treeTableNode = _contentView.GetModelNode(treeTableViewNode);
            bool value = !_archiveModel.IsChecked(treeTableNode);

            foreach (TreeTableViewNode item in _contentView.SelectedNodes)
            {
                ITreeTableNode selectedNode = _contentView.GetModelNode(item);
                _archiveModel.SetCheck(selectedNode, value);
            }
        }

        private void _saveButton_Click(object sender, EventArgs e)
        {
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_nProjectHandle);
            if (project != null)
            {
                // Example: a project at work/Demo.proj proposes the name Demo.projectarchive in
                // folder work.
                string projectArchiveFilePath = Path.ChangeExtension(project.Path, ".projectarchive");
                _saveFileDialog.FileName = Path.GetFileName(projectArchiveFilePath);
                _saveFileDialog.InitialDirectory = Path.GetDirectoryName(projectArchiveFilePath);
            }

            if (_saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                _bIncludeProjectFile = true;
                _stArchiveFileName = _saveFileDialog.FileName;
                _bSendMail = false;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // Resetting to None keeps this form open when the file chooser is cancelled, so
                // the user can pick again.
                DialogResult = DialogResult.None;
            }
        }

        private void _sendButton_Click(object sender, EventArgs e)
        {
            _bIncludeProjectFile = true;
            _stArchiveFileName = null;
            _bSendMail = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _additionalFilesButton_Click(object sender, EventArgs e)
        {
            SaveAdditionalFilesDialog dlg = new SaveAdditionalFilesDialog();
            // The sub-dialog starts from the current list, and cancelling it keeps the previous
            // list.
            dlg.Initialize(_additionalFiles);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _additionalFiles = dlg.AdditionalFiles;
            }
            dlg.Dispose();
        }

        private void _commentButton_Click(object sender, EventArgs e)
        {
            SaveCommentDialog dlg = new SaveCommentDialog();
            dlg.Comment = _stComment;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _stComment = dlg.Comment;
            }       
            dlg.Dispose();
        }

        private void _contentView_MouseDown(object sender, MouseEventArgs e)
        {
            TreeTableViewNode fullRowClickedNode = _contentView.GetNodeAt(e.X, e.Y);
            // Right clicks and clicks outside any row are ignored.
            if (fullRowClickedNode != null && e.Button == MouseButtons.Left)
            {
                Rectangle fullRowBounds = fullRowClickedNode.GetBounds(0, CellBoundsPortion.FullRowExceptPlusMinus);
                Rectangle checkingRectangle = new Rectangle(fullRowBounds.X, fullRowBounds.Y, 20, fullRowBounds.Height); // checkbox occupies 20 pixels at start of full row bounds
                // Example: for a row whose bounds start at x=40, clicks from x=40 to x=59 toggle
                // the check, and clicks further right only select.
                if (checkingRectangle.Contains(e.X, e.Y))
                {
                    try
                    {
                        // The finally block makes EndUpdate run even if a SetCheck call throws.
                        _contentView.BeginUpdate();

                        ITreeTableNode treeTableNode = _contentView.GetModelNode(fullRowClickedNode);
                        bool enabled = !_archiveModel.IsChecked(treeTableNode);
                        _archiveModel.SetCheck(treeTableNode, enabled);

                        // A row outside the selection toggles alone. A selected row brings the
                        // whole selection to its new state, and since the clicked row is part of
                        // that selection it is set again to the same value.
                        if (fullRowClickedNode.Selected)
                        {
                            foreach (TreeTableViewNode item in _contentView.SelectedNodes)
                            {
                                ITreeTableNode selectedNode = _contentView.GetModelNode(item);
                                _archiveModel.SetCheck(selectedNode, enabled);
                            }
                        }
                    }
                    finally
                    {
                        _contentView.EndUpdate();
                    }
                }
            }
        }
    }
}
