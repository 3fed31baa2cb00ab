/*
 * Dialog that edits a CAN slave's SDO range list on a copy: the constructor copies each
 * SDOParameter, and the caller reads the result from SdoRangeList and bConfigChanged. Add and
 * delete change the list and the set of deleted indexes, which is passed to FormAddSDORange, and
 * then ShowConfig rebuilds the tree from the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    public partial class FormEditSDORange : Form
    {
        #region Fields

        /// <summary>
        /// Holds copies made with the SDOParameter copy constructor, so edits do not reach
        /// slaveparams.liSdoRange directly.
        /// </summary>
        private List<SDOParameter> _liSdoRange = new List<SDOParameter>();
        CANSlaveParams _slaveparams;
        SDOParameterSelectModel _model;
        /// <summary>
        /// Indexes of entries removed in this dialog; an index leaves the set again when an entry
        /// with it is added.
        /// </summary>
        private HashSet<uint> _hDeletedObjects;
        /// <summary>
        /// Set only by a completed add or confirmed delete; Cancel does not reset it.
        /// </summary>
        private bool _bConfigChanged = false;

        #endregion

        #region Constructor

        public FormEditSDORange(CANSlaveParams slaveparams)
        {
            InitializeComponent();
            _slaveparams = slaveparams;
            _hDeletedObjects = new HashSet<uint>();
            foreach (SDOParameter sdo in slaveparams.liSdoRange)
            {
                _liSdoRange.Add(new SDOParameter(sdo));
            }
            _bConfigChanged = false;
        }

        #endregion

        #region Properties

        public bool bConfigChanged
        {
            get
            {
                return this._bConfigChanged;
            }
        }

        public List<SDOParameter> SdoRangeList
        {
            get
            {
                return this._liSdoRange;
            }
            set
            {
                // Replacing the list makes later add, delete and ShowConfig calls act on the new
                // list.
                this._liSdoRange = value;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The sub-dialog gets the current list, the object dictionary and the deleted indexes;
        /// only on OK is the new entry appended and the view rebuilt.
        /// </summary>
        private void _btAddArea_Click(object sender, EventArgs e)
        {
            using (FormAddSDORange form = new FormAddSDORange(_liSdoRange, _slaveparams.OD, _hDeletedObjects))
            {
                form.SdoRangeList = _liSdoRange;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    SDOParameter sdoNew;
                    form.GetForm(out sdoNew);
                    _liSdoRange.Add(sdoNew);
                    _hDeletedObjects.Remove(sdoNew.uiIndex);
                    ShowConfig();
                    _bConfigChanged = true;
                }
            }
        }

        private void _btDelete_Click(object sender, EventArgs e)
        {
            if (_treeOverview.SelectedNodes.Count == 0)
            {
                return;
            }
            // always ask user
            PromptResult dlg = SystemInstances.Engine.MessageService.Prompt(Strings.DeleteData, PromptChoice.YesNo, PromptResult.Yes);
            if (dlg == PromptResult.Yes)
            {
                foreach (TreeTableViewNode node in _treeOverview.SelectedNodes)
                {
                    SDOParameterSelectNode sdoNode = _treeOverview.GetModelNode(node) as SDOParameterSelectNode;
                    if (null != sdoNode)
                    {
                        if (_liSdoRange.Contains(sdoNode.ItemData))
                        {
                            _liSdoRange.Remove(sdoNode.ItemData);
                        }
                        // The index is recorded as deleted even when the item was no longer in the
                        // list.
                        _hDeletedObjects.Add(sdoNode.ItemData.uiIndex);
                    }
                }
                ShowConfig();
                _bConfigChanged = true;
            }
        }

        private void _btOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Builds a fresh model on every call instead of updating the old one, then fits all
        /// columns and enables Delete only if the view reports a selection.
        /// </summary>
        private void ShowConfig()
        {
            _model = new SDOParameterSelectModel(_treeOverview);
            _treeOverview.Model = _model;
            foreach (SDOParameter item in _liSdoRange)
            {
                _model.AddSDONode(item);
            }
            for (int i = 0; i < this._treeOverview.Columns.Count; ++i)
            {
                this._treeOverview.AdjustColumnWidth(i, true);
            }
            if (_treeOverview.SelectedNodes.Count == 0)
            {
                _btDelete.Enabled = false;
            }
            else
            {
                _btDelete.Enabled = true;
            }
        }

        /// <summary>
        /// The tree is filled on Shown, not in the constructor.
        /// </summary>
        private void FormEditSDORange_Shown(object sender, EventArgs e)
        {
            ShowConfig();
        }

        #endregion

        private void _treeOverview_SelectionChanged(object sender, EventArgs e)
        {
            if (_treeOverview.SelectedNodes.Count == 0)
            {
                _btDelete.Enabled = false;
            }
            else
            {
                _btDelete.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Sdo parameter list for controls
    /// </summary>
    internal class SDOParameterSelectModel : AbstractTreeTableModel
    {
        #region Attributes

        private TreeTableView _view;

        #endregion

        #region Constructor

        public SDOParameterSelectModel(TreeTableView view)
        {
            _view = view;
            // Four columns in the order the nodes fill them: range name, count, data type and a
            // right-aligned index.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnRangeName, HorizontalAlignment.Left,
                                 LabelTreeTableViewRenderer.NormalString,
                                 TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnCount, HorizontalAlignment.Left,
                     LabelTreeTableViewRenderer.NormalString,
                     TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnDatatype, HorizontalAlignment.Left,
                     LabelTreeTableViewRenderer.NormalString,
                     TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnIndex, HorizontalAlignment.Right,
                     LabelTreeTableViewRenderer.NormalString,
                     TextBoxTreeTableViewEditor.TextBox, false);
        }

        #endregion

        #region Property

        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Adds one root node per SDO parameter; EndUpdate sits in finally so the view is not left
        /// suspended if creating the node throws.
        /// </summary>
        public SDOParameterSelectNode AddSDONode(SDOParameter item)
        {
            SDOParameterSelectNode node = null;
            try
            {
                _view.BeginUpdate();
                node = new SDOParameterSelectNode(item, this);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                _view.EndUpdate();
            }
            return node;
        }
        #endregion
    }
}
