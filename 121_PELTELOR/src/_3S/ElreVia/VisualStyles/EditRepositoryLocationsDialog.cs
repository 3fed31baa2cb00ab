/*
 * Modal dialog that lists the registered repository sources in a two-column tree table backed by a
 * RepositoryModel, and lets the user add, modify, remove and reorder them. OnLoad creates the
 * model, sizes the columns and sets the first button states, and every handler ends by recomputing
 * those states from the focused repository. Add and Modify open EditRepositoryLocationDialog, run
 * the entered folder and name through the repository's consistency check, and only then change the
 * model. Remove and Modify ask a Yes/No/Cancel question and pass the answer to the model as a
 * flag. Exceptions from these steps are shown through the engine's message service instead of
 * leaving the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
    public class EditRepositoryLocationsDialog : Form
    {
        public EditRepositoryLocationsDialog()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // initialize view model
            _repositoriesView.Model = new RepositoryModel();

            // align column widths
            int nWidth = _repositoriesView.Width - SystemInformation.VerticalScrollBarWidth;
            // The width left after a vertical scrollbar is split 2:1 between the location and name
            // columns. For example, width 317 with a 17-pixel scrollbar leaves 300, giving 200 and
            // 100; with integer division, 301 also gives 200 and 100.
            _repositoriesView.Columns[0].Width = 2 * nWidth / 3;
            _repositoriesView.Columns[1].Width = nWidth / 3;

            // update control states
            UpdateControlStates(true);
        }

        /// <summary>
        /// Modify and Remove stay disabled when nothing is focused or the repository is marked
        /// Internal. The move buttons follow the model's CanMoveUp and CanMoveDown, which receive
        /// null when no repository is focused. Button handlers pass true so focus returns to the
        /// list; the selection-change handler passes false.
        /// </summary>
        private void UpdateControlStates(bool bFocusRepositoriesView)
        {
            IRepositorySource repository = SelectedRepository;
            _addButton.Enabled = true;
            _modifyButton.Enabled = (repository != null) && (!repository.Internal);
            _removeButton.Enabled = (repository != null) && (!repository.Internal);
            _moveUpButton.Enabled = Model.CanMoveUp(repository);
            _moveDownButton.Enabled = Model.CanMoveDown(repository);

            if (bFocusRepositoriesView)
                _repositoriesView.Focus();
        }

        private RepositoryModel Model { get { return (RepositoryModel)_repositoriesView.Model; } }

        private IRepositorySource SelectedRepository
        {
            get
            {
                // This reads the focused view node rather than the selection, and returns null
                // when that node does not map to a RepositoryNode.
                TreeTableViewNode viewNode = _repositoriesView.FocusedNode;
                RepositoryNode node = _repositoriesView.GetModelNode(viewNode) as RepositoryNode;
                if (node == null)
                    return null;
                return node.Repository;
            }
            set
            {
                // The setter selects and focuses column 0 of the repository's view node, and does
                // nothing when no view node is found.
                RepositoryNode node = Model.GetRepositoryNode(value);
                TreeTableViewNode viewNode = _repositoriesView.GetViewNode(node);
                if (viewNode != null)
                {
                    viewNode.Selected = true;
                    viewNode.Focus(0);
                }
            }
        }

        private bool AssertConsistency(string stRootFolder, string stReposName)
        {
            IEnumerable<string> colMessages;
            // On failure, the collected messages are shown in one message box captioned with the
            // folder. Callers abandon the change when this returns false.
            bool bValid = Repository.Singleton.CheckConsistency(stRootFolder, stReposName, out colMessages);
            if (!bValid)
            {
                string stCaption = string.Format(Strings.InvalidRepositoryTarget, stRootFolder);
                Utilities.ShowConsistencyMessageBox(stCaption, colMessages);
            }
            return bValid;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditRepositoryLocationsDialog));
            this._repositoriesLabel = new System.Windows.Forms.Label();
            this._addButton = new System.Windows.Forms.Button();
            this._modifyButton = new System.Windows.Forms.Button();
            this._removeButton = new System.Windows.Forms.Button();
            this._repositoriesView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._divider = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._moveUpButton = new System.Windows.Forms.Button();
            this._moveDownButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _repositoriesLabel
            // 
            resources.ApplyResources(this._repositoriesLabel, "_repositoriesLabel");
            this._repositoriesLabel.Name = "_repositoriesLabel";
            // 
            // _addButton
            // 
            resources.ApplyResources(this._addButton, "_addButton");
            this._addButton.Name = "_addButton";
            this._addButton.Click += new System.EventHandler(this.OnAddButtonClick);
            // 
            // _modifyButton
            // 
            resources.ApplyResources(this._modifyButton, "_modifyButton");
            this._modifyButton.Name = "_modifyButton";
            this._modifyButton.Click += new System.EventHandler(this.OnModifyButtonClick);
            // 
            // _removeButton
            // 
            resources.ApplyResources(this._removeButton, "_removeButton");
            this._removeButton.Name = "_removeButton";
            this._removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
            // 
            // _repositoriesView
            // 
            resources.ApplyResources(this._repositoriesView, "_repositoriesView");
            this._repositoriesView.BackColor = System.Drawing.SystemColors.Window;
            this._repositoriesView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._repositoriesView.DoNotShrinkColumnsAutomatically = false;
            this._repositoriesView.GridLines = false;
            this._repositoriesView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._repositoriesView.HideSelection = false;
            this._repositoriesView.ImmediateEdit = false;
            this._repositoriesView.Indent = 20;
            this._repositoriesView.KeepColumnWidthsAdjusted = false;
            this._repositoriesView.Model = null;
            this._repositoriesView.MultiSelect = false;
            this._repositoriesView.Name = "_repositoriesView";
            this._repositoriesView.OpenEditOnDblClk = false;
            this._repositoriesView.ReadOnly = false;
            this._repositoriesView.Scrollable = true;
            this._repositoriesView.ShowLines = false;
            this._repositoriesView.ShowPlusMinus = false;
            this._repositoriesView.ShowRootLines = false;
            this._repositoriesView.SelectionChanged += new System.EventHandler(this.OnRepositoriesViewSelectionChanged);
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Name = "_closeButton";
            // 
            // _moveUpButton
            // 
            resources.ApplyResources(this._moveUpButton, "_moveUpButton");
            this._moveUpButton.Name = "_moveUpButton";
            this._moveUpButton.Click += new System.EventHandler(this.OnMoveUpButtonClick);
            // 
            // _moveDownButton
            // 
            resources.ApplyResources(this._moveDownButton, "_moveDownButton");
            this._moveDownButton.Name = "_moveDownButton";
            this._moveDownButton.Click += new System.EventHandler(this.OnMoveDownButtonClick);
            // 
            // EditRepositoryLocationsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._moveDownButton);
            this.Controls.Add(this._moveUpButton);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._repositoriesView);
            this.Controls.Add(this._removeButton);
            this.Controls.Add(this._modifyButton);
            this.Controls.Add(this._addButton);
            this.Controls.Add(this._repositoriesLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditRepositoryLocationsDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label _repositoriesLabel;
        private Button _addButton;
        private Button _modifyButton;
        private Button _removeButton;
        private TreeTableView _repositoriesView;
        private Label _divider;
        private Button _closeButton;
        private Button _moveUpButton;
        private Button _moveDownButton;
        private System.ComponentModel.IContainer components;

        private void OnRepositoriesViewSelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates(false);
        }

        private void OnAddButtonClick(object sender, EventArgs e)
        {
            try
            {
                // This fixed GUID identifies the add dialog to DialogHelper, so the dialog reopens
                // with its remembered state and position. The state is stored again only after OK
                // and a passing consistency check.
                const string stKey = "{BB10ABA0-D718-4a77-9AB3-E42063A40A73}";

                using (EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog())
                {
                    dlg.Initialize(null);
                    Guid dlgId = new Guid(stKey);
                    DialogHelper.RestoreStateWithPosition(dlg, dlgId);
                    DialogResult dr = dlg.ShowDialog(this);
                    if (dr == DialogResult.OK && AssertConsistency(dlg.ReposLocation, dlg.ReposName))
                    {
                        DialogHelper.StoreState(dlg, dlgId);

                        // The new entry is added relative to the currently focused repository,
                        // which may be null, and is then selected and focused in the view.
                        RepositoryNode node = Model.Add(dlg.ReposLocation, dlg.ReposName, SelectedRepository);
                        TreeTableViewNode viewNode = _repositoriesView.GetViewNode(node);
                        if (viewNode != null)
                        {
                            viewNode.Selected = true;
                            viewNode.Focus(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            UpdateControlStates(true);
        }

        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            try
            {
                string stPrompt = Strings.RemoveRepositoryPrompt;
                PromptChoice choice = PromptChoice.YesNoCancel;
                PromptResult result = PromptResult.No;
                // The default answer is No. Yes and No both remove the focused repository and
                // differ only in the flag given to Model.Remove; Cancel leaves the list unchanged.
                switch (SystemInstances.Engine.MessageService.Prompt(stPrompt, choice, result))
                {
                    case PromptResult.Yes: Model.Remove(SelectedRepository, true); break;
                    case PromptResult.No: Model.Remove(SelectedRepository, false); break;
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            UpdateControlStates(true);
        }

        private void OnModifyButtonClick(object sender, EventArgs e)
        {
            try
            {
                using (EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog())
                {
                    dlg.Initialize(SelectedRepository);

                    DialogResult dr = dlg.ShowDialog(this);
                    if (dr == DialogResult.OK)
                    {
                        bool bMove = false;

                        // Old and new paths are compared after normalization. The consistency
                        // check and the prompt run only when the location changed, so a rename
                        // alone goes straight to Model.Modify with bMove false.
                        string stOldLocation = Utilities.NormalizePath(SelectedRepository.RootFolder, true);
                        string stNewLocation = Utilities.NormalizePath(dlg.ReposLocation, true);
                        if (stOldLocation != stNewLocation)
                        {
                            if (!AssertConsistency(stNewLocation, dlg.ReposName))
                                return;
                            string stPrompt = Strings.ModifyRepositoryPrompt;
                            // The default answer here is Yes, which sets bMove. Cancel or any
                            // other answer abandons the modification without calling Model.Modify.
                            switch (SystemInstances.Engine.MessageService.Prompt(stPrompt, PromptChoice.YesNoCancel, PromptResult.Yes))
                            {
                                case PromptResult.Yes: bMove = true; break;
                                case PromptResult.No: bMove = false; break;
                                default: return;
                            }
                        }

                        Model.Modify(SelectedRepository, dlg.ReposLocation, dlg.ReposName, bMove);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            UpdateControlStates(true);
        }

        private void OnMoveUpButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The wait cursor covers the reorder, and the finally block restores the default
                // cursor even when the model throws.
                Cursor = Cursors.WaitCursor;
                IRepositorySource repository = SelectedRepository;
                Model.MoveUp(repository);
                // Re-assigning the same repository selects and focuses it at its new position, so
                // repeated clicks keep moving the same item.
                SelectedRepository = repository;
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            UpdateControlStates(true);
        }

        private void OnMoveDownButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Same sequence as moving up: wait cursor, reorder, then re-select the moved
                // repository so focus follows it.
                Cursor = Cursors.WaitCursor;
                IRepositorySource repository = SelectedRepository;
                Model.MoveDown(repository);
                SelectedRepository = repository;
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            UpdateControlStates(true);
        }
    }
}
