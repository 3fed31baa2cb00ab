using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using System.Collections;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// TreeTableModel for WrongCobId-Dialog
    /// </summary>
    internal class WrongCobIdSelectModel : AbstractTreeTableModel
    {
        /// <summary>
        /// backreference
        /// </summary>
        private TreeTableView _view;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="view"></param>
        public WrongCobIdSelectModel(TreeTableView view)
        {
            _view = view;
            // Column order must match the COLUMN_* constants 0..5 of WrongCobIdNode.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnDevicename, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // Name of device...
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnNodeId, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // Node-Id used for PDO
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnIndex, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false); // PDO-Index
            // The formula and number columns are both editable and go through the same parsing in
            // SetValue.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnFormula, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true); // COB-ID in dialog mode
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnWrongCobId, System.Windows.Forms.HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true); // COB-Id as number
            // The last column is drawn as a button and edited by the icon editor, so one click
            // applies the suggested COB-ID.
            this.UnderlyingModel.AddColumn(Strings.TreetableColumnSuggestion, System.Windows.Forms.HorizontalAlignment.Center,
                MyButtonTreeTableViewRenderer.NormalString, IconClickTreeTableViewEditor.Icon, true); // Suggested Cob-Id (if available)

        }

        /// <summary>
        /// Adds a PDO-CobId to the Treetable
        /// </summary>
        /// <param name="pdo">PDO with the wrong COB-ID</param>
        /// <returns>Tree node</returns>
        public WrongCobIdNode AddWrongCobIdNodeID(PDO pdo)
        {
            WrongCobIdNode node = null;
            try
            {
                this._view.BeginUpdate(); // disable drawing to avoid flickering
                node = new WrongCobIdNode(pdo, this);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                this._view.EndUpdate();
            }
            return node;
        }
        /// <summary>
        /// Removes all nodes from the model and view
        /// </summary>
        public void RemoveAllNodes()
        {
            this.UnderlyingModel.ClearRootNodes();
        }

        /// <summary>
        /// Returns the TreeTableView-Object
        /// </summary>
        public TreeTableView View
        {
            get
            {
                return _view;
            }
        }
    }

    /// <summary>
    /// One flat row per PDO with an invalid COB-ID. It never has children and its Parent is null.
    /// </summary>
    internal class WrongCobIdNode : ITreeTableNode
    {
        public const int COLUMN_NAME = 0;
        public const int COLUMN_NODEID = 1;
        public const int COLUMN_INDEX = 2;
        public const int COLUMN_FORMULA = 3;
        public const int COLUMN_WRONGCOBID = 4;
        public const int COLUMN_SUGGESTION = 5;

        private WrongCobIdSelectModel _model;
        private PDO _pdo;
        /// <summary>
        /// Children of the current node
        /// </summary>
        private ArrayList _children = new ArrayList();

        /// <summary>
        /// Return PDO-object
        /// </summary>
        public PDO NodeData
        {
            get { return _pdo; }
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="pdo">PDO shown in this node</param>
        /// <param name="model">Model used in for this Treetable</param>
        public WrongCobIdNode(PDO pdo, WrongCobIdSelectModel model)
        {
            _model = model;
            _pdo = pdo;
        }

        /// <summary>
        /// Get value at a given column
        /// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <returns>value asked for</returns>
        public object GetValue(Int32 nColumnIndex)
        {
            IConverterToIEC converterToIEC;

            switch (nColumnIndex)
            {
                case COLUMN_NAME: return _pdo.stDeviceName;
                case COLUMN_NODEID: return _pdo.usNodeId;
                case COLUMN_INDEX:
                    // The PDO index is shown as a hexadecimal IEC literal.
                    converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                    return converterToIEC.GetInteger(_pdo.uiPDOIndex, TypeClass.UInt);
                case COLUMN_FORMULA: return _pdo.stGenericCobID;
                case COLUMN_WRONGCOBID: 
                    converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                    return converterToIEC.GetInteger(_pdo.pdodata.uiCobID, TypeClass.UDInt);
                case COLUMN_SUGGESTION:
                    // A suggestion that fails the PDO COB-ID check is shown as an empty cell.
                    // IsEditable uses the same check, so such a cell cannot be clicked.
                    if (CobIDHelper.CheckPDOCobID(_pdo.uiSuggestedCobID))
                    {
                        converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                        return converterToIEC.GetInteger(_pdo.uiSuggestedCobID, TypeClass.UDInt);
                    }
                    else
                        return String.Empty;
                default: throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Set a given value in a given column
        /// Here always for the variables
        /// </summary>
        /// <param name="nColumnIndex">index of the column</param>
        /// <param name="value">the value to set</param>
        public void SetValue(Int32 nColumnIndex, Object value)
        {
            bool bSetModified = false;

            switch (nColumnIndex)
            {
                case COLUMN_FORMULA:
                case COLUMN_WRONGCOBID:
                    try
                    {
                        String strCobID = (String)value;

                        bool bSetPrefix = false;
                        // CalcCobID parses the typed text and reports whether the text was
                        // relative to the node ID.
                        uint uiValue = CobIDHelper.CalcCobID(strCobID, out bSetPrefix);
                        // For a node-relative entry, the formula keeps the offset and the stored
                        // value adds the node ID. Offset 0x180 on node 5 gives formula "$NODEID
                        // +16#180" and value 0x185.
                        if (bSetPrefix)
                        {
                            _pdo.stGenericCobID = "$NODEID +16#" + uiValue.ToString("X");
                            uiValue = uiValue + _pdo.usNodeId;
                        }
                        else
                        {
                            _pdo.stGenericCobID = "16#" + uiValue.ToString("X");
                        }

                        // Only the lower 30 bits come from the entry; the top two bits of the
                        // current COB-ID are kept. Old 0x80000200 with new 0x185 gives 0x80000185.
                        uiValue = ((uiValue & 0x3FFFFFFF) | (_pdo.pdodata.uiCobID & 0xC0000000));

                        // The value is stored before the check, and only the change notification
                        // depends on that check.
                        _pdo.pdodata.uiCobID = uiValue;
                        bSetModified = CobIDHelper.CheckPDOCobID(uiValue);
                    }
                    catch
                    {
                        // Any exception, such as a value that is not a string or text CalcCobID
                        // rejects, means no change is raised.
                        bSetModified = false;
                    }
                    break;
                case COLUMN_SUGGESTION:
                    // The suggestion replaces the whole COB-ID, top two bits included. The formula
                    // becomes the hexadecimal literal, and the passed value is ignored.
                    _pdo.pdodata.uiCobID = _pdo.uiSuggestedCobID;
                    IConverterToIEC converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
                    _pdo.stGenericCobID=converterToIEC.GetInteger(_pdo.uiSuggestedCobID, TypeClass.UDInt);
                    bSetModified = true;
                    break;
            }

            if (bSetModified)
                _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
        }

        /// <summary>
        /// Are there any children of this node?
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return this.ChildCount > 0 ? true : false;
            }
        }

        /// <summary>
        /// Return the index within the parent of a given child
        /// </summary>
        /// <param name="node">child to look for</param>
        /// <returns>index</returns>
        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        /// <summary>
        /// How many children has this node?
        /// </summary>
        public int ChildCount
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// Swaps 2 child nodes -> NU
        /// </summary>
        /// <param name="nIndex1">index 1</param>
        /// <param name="nIndex2">index 2</param>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            return; // do nothing
        }

        /// <summary>
        /// Get an indexed child
        /// </summary>
        /// <param name="nIndex">index</param>
        /// <returns>node</returns>
        public ITreeTableNode GetChild(int nIndex)
        {
            if (nIndex < _children.Count)
            {
                return (ITreeTableNode)_children[nIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Is this column editable on this node?
        /// </summary>
        /// <param name="nColumnIndex">index</param>
        /// <returns></returns>
        public bool IsEditable(Int32 nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_FORMULA:
                    return true;
                case COLUMN_WRONGCOBID:
                    return true;
                // The suggestion is clickable only when it passes the same check used to display
                // it.
                case COLUMN_SUGGESTION:
                    if (CobIDHelper.CheckPDOCobID(_pdo.uiSuggestedCobID))
                        return true;
                    else
                        return false;
            }
            return false;
        }

        /// <summary>
        /// Pointer to parent node, not used here
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }
    }

}
