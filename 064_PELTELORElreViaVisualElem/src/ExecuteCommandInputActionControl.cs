/*
 * Edits an ExecuteCommandList through a tree table view in which each list entry appears as a node
 * of ExecuteCommandModel. Adding, removing, moving and parameter edits all change the list and
 * then reload the whole model from it, followed by a column width refresh. The combo box offers
 * the command names from ExecuteCommandMapping and shows the chosen command's description.
 * InitializeIntellisense stores a project handle and object guid that reading ExecuteCommandList
 * later passes on when adding a dialogs library. The position offset methods pack a row-and-field
 * value and a column offset into one long for the host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
    public partial class ExecuteCommandInputActionControl : System.Windows.Forms.UserControl, IInputActionControl
    {
        /// <summary>
        /// Suffix that marks a dialog name as a file open/save dialog during the constructor's
        /// dialog scan.
        /// </summary>
        private const string FILE_OPEN_SAVE_DIALOG = "FileOpenSave";

        private ExecuteCommandModel _model = new ExecuteCommandModel();

        public ExecuteCommandInputActionControl()
        {
            this.InitializeComponent();
            // The model must be attached to the view before Load, so the loaded nodes appear in
            // the view.
            this._treeTableView.Model = _model;

            _model.CommandValueChanged += OnCommandValueChanged;
            _model.Load(this._executeCommandList);

            // Set here directly because UpdateColumnWidths does nothing until the window handle
            // exists.
            this._treeTableView.Columns[0].Width = 120;
            this.UpdateColumnWidths(true);
		
            ExecuteCommandMappingItem[] items = ExecuteCommandMapping.AllItems;
            foreach (ExecuteCommandMappingItem item in items)
            {
                this.comboBoxCommands.Items.Add(item.CommandName);
            }
            // Selecting index 0 raises SelectedIndexChanged, so the description label is filled
            // from the start.
            if (comboBoxCommands.Items.Count > 0)
                comboBoxCommands.SelectedIndex = 0;
            
            // If any dialog name ends with the suffix, _bFileDialogExist is set, and the
            // ExecuteCommandList getter then skips adding the dialogs library.
            string[] strings = Utilities.GetAllDialogs(DialogSearchType.AllWithoutNumpadsKeypads, true);
            foreach (string s in strings)
            {
                if (s.EndsWith(FILE_OPEN_SAVE_DIALOG))
                {
                    this._bFileDialogExist = true;
                }
            }
         
        }

        private void OnCommandValueChanged(object sender, EventArgs e)
        {
            // Only events raised by this control's own model are handled.
            if (sender.Equals(_model))
            {
                TreeTableModelEventArgs treeModelEventArgs = e as TreeTableModelEventArgs;
                // ChildIndex is used as a direct index into _executeCommandList, so model order
                // and list order must match.
                int index = treeModelEventArgs.ChildIndex;
                ExecuteCommandNode node = treeModelEventArgs.Child as ExecuteCommandNode;
            
                // update comand item data and reload the model
                ExecuteCommandItem item = this._executeCommandList[index];
                item.Parameter1 = node.Param1;
                item.Parameter2 = node.Param2;

                // The edited parameters are copied into the list item first, so the reload shows
                // the stored values.
                this._model.Load(this._executeCommandList);
                this.UpdateColumnWidths(false);
            }
        }
        #region UI Button Handlers
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            ExecuteCommandItem item = new ExecuteCommandItem();
            // The combo shows display names, so the name is mapped back through FindByName and the
            // item stores the mapping's Identifier.
            item.Command = ExecuteCommandMapping.FindByName(this.comboBoxCommands.Items[this.comboBoxCommands.SelectedIndex].ToString()).Identifier;
            this._executeCommandList.Add(item);
            _model.Load(this._executeCommandList);
            this.UpdateColumnWidths(false);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            Delete();
            this._model.Load(this._executeCommandList);
            this.UpdateColumnWidths(false);
        }


        private void buttonUp_Click(object sender, EventArgs e)
        {
            int index = GetSelectionIndex();
            // GetSelectionIndex returns -1 unless exactly one node is selected, and index 0 cannot
            // move up. For example, index 2 is removed and reinserted at 1.
            if (index > 0)
            {
                ExecuteCommandItem item = _executeCommandList[index];
                _executeCommandList.RemoveItem(index);
                _executeCommandList.Insert(index - 1, item);
                _model.Load(this._executeCommandList);
                this.UpdateColumnWidths(false);
            }

        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            int index = GetSelectionIndex();
            // Blocks the last entry. With 4 entries, index 3 stays put, while index 1 moves to 2.
            if (index >= 0 && index < _executeCommandList.Count - 1)
            {
                ExecuteCommandItem item = _executeCommandList[index];
                _executeCommandList.RemoveItem(index);
                _executeCommandList.Insert(index + 1, item);
                _model.Load(this._executeCommandList);
                this.UpdateColumnWidths(false);
            }
        }



        #endregion
        #region Helpers
        private ExecuteCommandNode[] GetSelectedNodes()
        {
            // Entries whose model node is not an ExecuteCommandNode stay null in the result array.
            ExecuteCommandNode[] items = new ExecuteCommandNode[this._treeTableView.SelectedNodes.Count];
            for (int i = 0; i < this._treeTableView.SelectedNodes.Count; i++)
            {
                TreeTableViewNode node = this._treeTableView.SelectedNodes[i];
                ExecuteCommandNode item = this._treeTableView.GetModelNode(node) as ExecuteCommandNode;
                items[i] = item;
            }
            return items;
        }

        private int GetSelectionIndex()
        {
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                TreeTableViewNode node = this._treeTableView.SelectedNodes[0];
                ExecuteCommandNode item = this._treeTableView.GetModelNode(node) as ExecuteCommandNode;
                // The position comes from the model's Sentinel, not from the view row.
                return this._model.Sentinel.GetIndex(item);
            }
            return -1;
        }
        private void Delete()
        {
            try
            {
                this._treeTableView.BeginUpdate();
                this._model.BeginUpdate();
                ExecuteCommandNode[] items = this.GetSelectedNodes();
                foreach (ExecuteCommandNode item in items)
                {
                    // The index is read before the node leaves the model, and the list and model
                    // lose the same entry, so later lookups in this loop still match list
                    // positions.
                    int index = this._model.Sentinel.GetIndex(item);
                    this._executeCommandList.RemoveItem(index);
                    _model.Remove(item);
                }

                // if a node was removed and nothing is selected, lets select the last
                items = GetSelectedNodes();
                // After the removal, if nothing is left selected and rows remain, the last row is
                // selected and focused.
                if (items.Length == 0 && _treeTableView.Nodes.Count > 0)
                {
                    int last = this._treeTableView.Nodes.Count - 1;
                    this._treeTableView.Nodes[last].Selected = true;
                    this._treeTableView.Nodes[last].Focus(0);
                }
            }
            finally
            {
                // end update must be called *before* the treeTableView end update
                // otherwise the model attempts to update the view before the treetableview has finished updating
                this._model.EndUpdate();
                this._treeTableView.EndUpdate();
            }
        }
        #endregion
        #region Properties / Init
        /// <summary>
        /// Gets or sets the source that is to be edited.
        /// </summary>
        public ExecuteCommandList ExecuteCommandList
        {
            get
            {
                // Has a side effect: for each SaveRecipeAs or LoadRecipeFrom entry, if no file
                // dialog was found at construction, the dialogs library is added using the values
                // from InitializeIntellisense. This runs again on every read.
                for (int i = 0; i < _executeCommandList.Count; i++)
                {
                    ExecuteCommandItem exCommandItem = _executeCommandList[i];
                    if (exCommandItem.Command.Equals("SaveRecipeAs")
                        || exCommandItem.Command.Equals("LoadRecipeFrom"))
                    {
                        if (!_bFileDialogExist)
                            InputUtilities.AddVisuDialogsLibrary(this._nProjectHandle, this._gdObject);
                    }
                }
                return this._executeCommandList;
            }
            set
            {
                this._executeCommandList = value;
                // A null value is replaced by an empty list, so the handlers can always index into
                // the list.
                if (this._executeCommandList == null)
                    this._executeCommandList = new ExecuteCommandList();
                this._model.Load(this._executeCommandList);
                this.UpdateColumnWidths(false);
            }
        }
       
        
        private void UpdateColumnWidths(bool bInitial)
        {
            if (this.IsHandleCreated && _model != null)
            {
                if (bInitial)
                    this._treeTableView.Columns[0].Width = 120;

                // Columns 1 and 2 share what is left after the scrollbar, two 3D borders and
                // column 0. For example, width 400, scrollbar 17, border 2 and column 0 at 120
                // give (400 - 17 - 4 - 120) / 2 = 129 each.
                this._treeTableView.Columns[1].Width = this._treeTableView.Columns[2].Width = (this._treeTableView.Width - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width - this._treeTableView.Columns[0].Width) / 2;
            }
        }
        private void comboBoxCommands_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty selection, or a name with no mapping, clears the description.
            if (this.comboBoxCommands.SelectedIndex != -1)
            {
                string item = (string)this.comboBoxCommands.Items[this.comboBoxCommands.SelectedIndex];
                ExecuteCommandMappingItem mappingItem = ExecuteCommandMapping.FindByName(item);
                if (mappingItem != null)
                {
                    this._lblDescription.Text = mappingItem.CommandDescription;
                }
                else
                {
                    this._lblDescription.Text = string.Empty;
                }
            }
            else
            {
                this._lblDescription.Text = string.Empty;
            }
        }
        #endregion       

        #region IInputActionControl Members
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            // Both rectangle arguments are ignored. The location, size and panel offset are fixed
            // values.
            this.Location = new Point(20, 30);
            this.Size = new Size(315, 360);
            this._pnConfiguration.Location = new Point(10, 10);
            this.BorderStyle = BorderStyle.FixedSingle;
        }
        
        public void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control)
        {
            Int32 lHeaderOffset = 0, lTableOffset = 0;
            ControlPositionHelper.SplitPosition(lPositionOffset, out lHeaderOffset, out lTableOffset);

            // The upper 16 bits of the header part hold a row value that encodes the node row and
            // a field within it. For example, a value of 7 gives node row 2 (7 / 3) and internal
            // position 1 (7 % 3).
            int i1Row = ((int)(lHeaderOffset & 0xFFFF0000)) >> 16;
            int i1PositionOffset = i1Row / 3;
            int i1InternalPosition = i1Row % 3;
            TreeTableViewNode node = this._treeTableView.GetNodeAtRow(i1PositionOffset);
            TreeTableViewNode[] selectedNodes = new TreeTableViewNode[this._treeTableView.SelectedNodes.Count];
            this._treeTableView.SelectedNodes.CopyTo(selectedNodes, 0);
            // Keeps the low 48 bits of the full offset, which is where GetPositionOffset places
            // the column offset.
            long iShiftedColumnOffset = lPositionOffset & 0xFFFFFFFFFFFF;
            // Iterates over a copy of the selection because clearing Selected changes the view's
            // SelectedNodes collection.
            foreach (TreeTableViewNode treeTableViewNode in selectedNodes)
            {
                treeTableViewNode.Selected = false;
            }
            this._treeTableView.SetEditPositionOffset(node, i1InternalPosition, iShiftedColumnOffset, false);
        }

        /// <param name="control">Unused.</param>
        public long GetPositionOffset(System.Windows.Forms.Control control)
        {
            // Returns 0 unless exactly one node is selected.
            if (this._treeTableView.SelectedNodes.Count == 1)
            {
                int i = this._treeTableView.SelectedNodes.Count;
                int stringEditPosition = 0;
                TreeTableViewNode node = this._treeTableView.GetFocusedNode(out stringEditPosition);
                // Packs node index and field as index * 3 + field. For example, node 2, field 1
                // gives 7, which is shifted above the 48-bit column offset.
                long internalRowPosition = (node.Index * 3) + stringEditPosition;
                long columnOffset = this._treeTableView.GetEditPositionOffset(node, stringEditPosition);
                long lPosition = (internalRowPosition << 48) | columnOffset;

                return lPosition;
            }
            return 0;
        }

        public void InitializeIntellisense(int nProjectHandle, Guid gdObject)
        {
            // Stored for the ExecuteCommandList getter, which passes them to
            // AddVisuDialogsLibrary.
            _nProjectHandle = nProjectHandle;
            _gdObject = gdObject;
        }

        #endregion
    }
}
