/*
 * Shows the PDOs of a CAN object dictionary in a read-only tree table, either the transmit or the
 * receive list depending on eType. Callers set OD and eType first, then call UpdateModel.
 * UpdateModel builds a PDOInfo from the dictionary and creates a fresh PDOModel bound to the
 * embedded TreeTableView. It then adds one root node per PDO entry and finally hands the model to
 * the view. Changing OD or eType alone rebuilds nothing; the tree only changes on the next
 * UpdateModel call.
 */
#region usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.EditorPages;
#endregion
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    /// <summary>
    /// Kontrolle in welcher die TxPDO und RxPDO Einträge verwaltet werden.
    /// </summary>
    public class PDOView : UserControl
    {
        public PDOView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which sets KeepColumnWidthsAdjusted to false, so the
            // value set here is the one that takes effect.
            _pdoView.KeepColumnWidthsAdjusted = true;
            _pdoView.AutoSizeMode = AutoSizeMode.GrowOnly;
        }

        /// <summary>
        /// Objektverzeichnis in welchem die PDO's enthalten sind.
        /// </summary>
        public CANObjectDictionary OD
        {
            get { return _OD; }
            set { _OD = value; }
        }

        /// <summary>
        /// Type ob RxPDO's oder TxPDO's dargestellt werden.
        /// </summary>
        public PDOType eType
        {
            get { return _eType; }
            set { _eType = value; }
        }

        /// <summary>
        /// Aktualisiert das Treetable mit den gesetzten PDO's.
        /// </summary>
        public void UpdateModel()
        {
            // With no dictionary the method returns before creating a model, so the view keeps
            // whatever model it was showing before.
            if (_OD == null)
                return;

            PDOInfo pdoinfo = new PDOInfo(_OD);

            //Model intitalisieren           
            _model = new PDOModel(_pdoView);

            // Only TxPDO selects the transmit list; any other PDOType value falls through to the
            // receive list.
            if (_eType == PDOType.TxPDO)
                foreach (KeyValuePair<UInt32, PDOObject> pdoObject in pdoinfo.lTxPDOList)
                    _model.AddPDONode(pdoObject.Value);

            else
                foreach (KeyValuePair<UInt32, PDOObject> pdoObject in pdoinfo.lRxPDOList)
                    _model.AddPDONode(pdoObject.Value);

            // The model is handed to the view only after every node has been added, so the view
            // receives it complete.
            _pdoView.Model = _model;
        }

        #region private

        //TreetableModel fuer ObjectDictionary
        private PDOModel _model;

        // Objektverzeichnis mit welchem das TreeTable gefuellt wird
        private CANObjectDictionary _OD;

        //Typ der PDO's
        private PDOType _eType;

        #endregion

        #region TreeTableView

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        TreeTableView _pdoView;

        /// <inheritdoc/>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDOView));
            _pdoView = new TreeTableView();
            SuspendLayout();
			//
			// _pdoView
			//
			resources.ApplyResources(_pdoView, "_pdoView");
			_pdoView.BackColor = System.Drawing.SystemColors.Window;
			_pdoView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			_pdoView.DoNotShrinkColumnsAutomatically = false;
			_pdoView.ForceFocusOnClick = false;
			_pdoView.GridLines = true;
			_pdoView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			_pdoView.HideSelection = false;
			_pdoView.ImmediateEdit = true;
			_pdoView.Indent = 20;
			_pdoView.KeepColumnWidthsAdjusted = false;
			_pdoView.Model = null;
			_pdoView.MultiSelect = true;
			_pdoView.Name = "_pdoView";
			_pdoView.NoSearchStrings = false;
			_pdoView.OpenEditOnDblClk = true;
			_pdoView.ReadOnly = false;
			_pdoView.Scrollable = true;
			_pdoView.ShowLines = true;
			_pdoView.ShowPlusMinus = true;
			_pdoView.ShowRootLines = true;
			_pdoView.ToggleOnDblClk = false;
			// 
            // PDOView
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(this._pdoView);
            Name = "PDOView";
            ResumeLayout(false);
        }
        #endregion

    }
}
