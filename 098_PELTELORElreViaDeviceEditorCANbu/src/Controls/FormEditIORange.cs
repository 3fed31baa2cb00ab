/*
 * Dialog that edits a CAN slave's I/O ranges on a working list built from slaveparams.liIoRange.
 * Adding a range opens FormAddIORange with that list and the set of deleted indices, and deleting
 * removes the selected ranges and records their indices in that set. After each change, ShowConfig
 * rebuilds the tree model, updates the used-PDO counters and sets the button states. The caller
 * reads IoRangeList and bConfigChanged after the dialog closes; this class writes nothing back to
 * slaveparams.liIoRange.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    public partial class FormEditIORange : System.Windows.Forms.Form
    {

    #region Konstruktor / Destruktor
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="slaveparams">
        /// Referenz auf die Slave-Parameter
        /// </param>
        public FormEditIORange(CANSlaveParams slaveparams)
        {
            //Der Aufruf ist für den Windows Form-Designer erforderlich.
            InitializeComponent();

            _bConfigChanged = false;
            _slaveparams    = slaveparams;
            _liIoRange      = new System.Collections.Generic.List<IORange>();
            _hDeletedObjects = new System.Collections.Generic.HashSet<uint>();

            foreach (IORange ioRange in slaveparams.liIoRange)
            {
                // Each range is rebuilt through the IORange constructor that takes an IORange, and
                // the rebuilt ranges go into a list separate from slaveparams.liIoRange.
                _liIoRange.Add(new IORange(ioRange));
            }
        }
    #endregion
    #region Properties
        /// <summary>
        /// Becomes true once a range is added or deleted, and stays true even if a later change
        /// undoes an earlier one.
        /// </summary>
        public bool bConfigChanged
        {
            get
            {
                return _bConfigChanged;
            }
        }

        public System.Collections.Generic.List<IORange> IoRangeList
        {
            get { return _liIoRange; }
            set { _liIoRange = value; }
        }
    #endregion
    #region Methoden

        private void _btAddArea_Click(object sender, EventArgs e)
        {
            FormAddIORange dlgAddIoRange = new FormAddIORange(_liIoRange, _slaveparams.OD, _hDeletedObjects);
            dlgAddIoRange.IoRangeList = _liIoRange;
            if (dlgAddIoRange.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                IORange newIORange;
                dlgAddIoRange.GetForm(out newIORange);
                _liIoRange.Add(newIORange);
                // The new range now uses this index, so the index must no longer count as deleted.
                _hDeletedObjects.Remove(newIORange.uiIndex);
                ShowConfig();
                _bConfigChanged = true;
            }
            dlgAddIoRange.Dispose();
        }

        private void _btDelete_Click(object sender, EventArgs e)
        {
            if (this._treeOverview.SelectedNodes.Count == 0)
            {
                return;
            }
            // Asks for confirmation with Yes as the default; nothing changes on No.
            PromptResult ret = SystemInstances.Engine.MessageService.Prompt(
                Strings.DeleteData, PromptChoice.YesNo, PromptResult.Yes);
            if (ret == PromptResult.Yes)
            {
                foreach (TreeTableViewNode node in this._treeOverview.SelectedNodes)
                {
                    // Selected nodes whose model node is not an IoRangeSelectNode are skipped.
                    IoRangeSelectNode sdoNode = this._treeOverview.GetModelNode(node) as IoRangeSelectNode;
                    if (sdoNode != null)
                    {
                        if (this._liIoRange.Contains(sdoNode.ItemData))
                        {
                            _liIoRange.Remove(sdoNode.ItemData);
                        }
                        // The index is recorded even when the range was not in the list; this set
                        // is handed to FormAddIORange on the next add.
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
            this.Close();
        }

        private void _treeOverview_DoubleClick(object sender, EventArgs e)
        {
        }

        private void FormEditIORange_Shown(object sender, EventArgs e)
        {
            ShowConfig();
        }

        private void ShowConfig()
        {
            // A fresh model is built on every call, so the tree lists exactly the current contents
            // of _liIoRange.
            this._model = new IoRangeSelectModel(_treeOverview);
            this._treeOverview.Model = _model;

            foreach (IORange nodeRange in _liIoRange)
            {
                _model.AddSDONode(nodeRange);
            }

            for (int iCol = 0; iCol < _treeOverview.Columns.Count; iCol++)
            {
                _treeOverview.AdjustColumnWidth(iCol, true);
            }

            uint    uiUsedTxPDOs    = 0;
            uint    uiUsedRxPDOs    = 0;
            // ermittle die "aktuelle" Belegung
            uiUsedTxPDOs    = SimpleSlaveODCreator.GetNumberBytesTxPdos(_liIoRange);
            uiUsedRxPDOs    = SimpleSlaveODCreator.GetNumberBytesRxPdos(_liIoRange);

            //Anpassung für volle bits
            uint nRemainderRxBytes = (uiUsedRxPDOs + 7) / 8;
            // Rounds up to whole groups of eight; for example, 20 gives (20 + 7) / 8 = 3, and 16
            // gives 2.
            uint nRemainderTxBytes = (uiUsedTxPDOs + 7) / 8;

            // Each PDO in the dictionary that is owned by the EDS adds one to the displayed count,
            // on top of the share taken by the ranges.
            PDOInfo     _pdoInfo = new PDOInfo(_slaveparams.OD);

            foreach(PDOObject pdo in _pdoInfo.lTxPDOList.Values)
            {
                if(pdo.eOwner == ObjectOwner.EDS)
                    nRemainderTxBytes++;
            }
            foreach(PDOObject pdo in _pdoInfo.lRxPDOList.Values)
            {
                if(pdo.eOwner == ObjectOwner.EDS)
                    nRemainderRxBytes++;
            }

            this._tbUsedRxPDOs.Text = nRemainderRxBytes.ToString() + "/" + CANConstants.MAXPDOCOUNT.ToString();
            this._tbUsedTxPDOs.Text = nRemainderTxBytes.ToString() + "/" + CANConstants.MAXPDOCOUNT.ToString();

            // Adding is blocked only when both the Rx and the Tx totals reach eight times
            // MAXPDOCOUNT; if either side has room, the button stays enabled.
            if (uiUsedRxPDOs >= 8 * CANConstants.MAXPDOCOUNT && uiUsedTxPDOs >= 8 * CANConstants.MAXPDOCOUNT)
            {
                _btAddArea.Enabled = false;
            }
            else
            {
                _btAddArea.Enabled = true;
            }
            // After a rebuild, the delete button follows the current selection, the same rule that
            // _treeOverview_SelectionChanged applies.
            if (this._treeOverview.SelectedNodes.Count == 0)
            {
                _btDelete.Enabled = false;
            }
            else
            {
                _btDelete.Enabled = true;
            }
        }

        private void _treeOverview_SelectionChanged(object sender, EventArgs e)
        {
            if (this._treeOverview.SelectedNodes.Count == 0)
            {
                _btDelete.Enabled = false;
            }
            else
            {
                _btDelete.Enabled = true;
            }
        }
        #endregion
    }
}
