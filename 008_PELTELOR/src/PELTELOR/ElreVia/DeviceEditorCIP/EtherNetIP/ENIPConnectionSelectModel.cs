/*
 * Presents EtherNet/IP connections as a flat, one-level tree table and lets the user edit a
 * connection's RPI in place. The model builds its column set once in its constructor, leaving out
 * the RPI and path columns when asked. AddConnection wraps each connection in a node that becomes
 * a root of the underlying model. Each node maps a view column index back to a fixed logical
 * column, shifting indices when RPI is hidden, and reads its cells straight from the wrapped
 * connection. Editing the RPI cell clamps the parsed value to the connection's allowed range,
 * writes it into the connection and raises a change event through the model.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    /// <summary>
    /// Holds the view so nodes can be added inside a BeginUpdate/EndUpdate pair; the column layout
    /// chosen in the constructor must match the index shifting in
    /// EthernetIPConnectionSelectNode.GetValue.
    /// </summary>
    internal class EthernetIPConnectionSelectModel : AbstractTreeTableModel
    {
        private TreeTableView _view;
        private bool _bShowConnectionNumber = false;
        /// <summary>
        /// Can be switched at any time, because GetValue reads it on each call; the change takes
        /// effect the next time the name cells are read.
        /// </summary>
        public bool ShowConnectionNumber
        {
            get { return _bShowConnectionNumber; }
            set { _bShowConnectionNumber = value; }
        }
        private bool _bShowRPI = true;
        /// <summary>
        /// Fixed at construction, since the columns are added only once; nodes read it to decide
        /// whether view indices need shifting.
        /// </summary>
        public bool ShowRPI { get { return _bShowRPI; } }
        private bool _bShowPath = true;
        public bool ShowPath { get { return _bShowPath; } }
        /// <summary>
        /// Columns are added in the order name, RPI, output size, input size, config 1 size, config
        /// 2 size, path, which matches the node's COLUMN_ constants; with both flags false there
        /// are five columns, numbered 0 to 4.
        /// </summary>
        public EthernetIPConnectionSelectModel(TreeTableView view, bool bShowRPI, bool bShowPath)
        {
            this._bShowRPI = bShowRPI;
            this._bShowPath = bShowPath;
            this._view = view;
            UnderlyingModel.AddColumn(Strings.TreetableColumnConnectionName,
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);
            if (bShowRPI)
                UnderlyingModel.AddColumn(Strings.TreetableColumnRPI,
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, true);

            UnderlyingModel.AddColumn(Strings.TreetableColumnOutputSize,
                                HorizontalAlignment.Left, 
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(Strings.TreetableColumnInputSize, 
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(Strings.TreetableColumnConfig1Size,
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);

            UnderlyingModel.AddColumn(Strings.TreetableColumnConfig2Size,
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);

            if (bShowPath)
                UnderlyingModel.AddColumn(Strings.TreetableColumnPath,
                                HorizontalAlignment.Left,
                                LabelTreeTableViewRenderer.NormalString,
                                TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// Wraps the connection in a node that refers back to this model and adds it as a new root,
        /// so every connection sits at top level. The finally block ends the view update even if
        /// adding fails, in which case the exception propagates and nothing is returned.
        /// </summary>
        public EthernetIPConnectionSelectNode AddConnection(EthernetIPConnection item)
        {
            EthernetIPConnectionSelectNode node = null;
            try {
                _view.BeginUpdate();
                node = new EthernetIPConnectionSelectNode(item, this);
                UnderlyingModel.AddRootNode(node);
            } finally {
                _view.EndUpdate();
            }
            return node;
        }

        public TreeTableView View { get { return _view; } }
    }

    /// <summary>
    /// Leaf node for one connection: it has no children or parent, and its cells are computed on
    /// demand from the wrapped connection rather than stored.
    /// </summary>
    internal class EthernetIPConnectionSelectNode : ITreeTableNode
    {

        #region CONSTANT DECLARATIONS
        /// <summary>
        /// Logical column numbers as laid out when every optional column is shown; GetValue
        /// converts view indices into these.
        /// </summary>
        private const int COLUMN_CONNECTIONNAME = 0;
        private const int COLUMN_RPI = 1;
        private const int COLUMN_INPUTSIZE = 3;
        private const int COLUMN_OUTPUTSIZE = 2;
        private const int COLUMN_CONFIGSIZE1 = 4;
        private const int COLUMN_CONFIGSIZE2 = 5;
        private const int COLUMN_CONPATH = 6;
        #endregion

        #region FIELDS
        private EthernetIPConnectionSelectModel _model;
        private EthernetIPConnection _node;
        private EthernetIPConnectionSelectNode _root;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The connection whose fields are displayed and edited; SetValue writes the new RPI
        /// directly into it.
        /// </summary>
        public EthernetIPConnection ItemData { get { return _node; } set { _node = value; } }
        #endregion

        
        #region INTIALIZATION
        public EthernetIPConnectionSelectNode(EthernetIPConnection item, EthernetIPConnectionSelectModel model)
        {
            _root = this;
            _node = item;
            _model = model;
        }
        #endregion
   
        #region INTERFACE ITreeTableNode

        /// <summary>
        /// When RPI is hidden, every view index from 1 upward moves up by one to skip the missing
        /// column; for example, view index 1 then reads COLUMN_OUTPUTSIZE (2) and index 5 reads
        /// COLUMN_CONPATH (6). Any index that maps past 6 throws ArgumentOutOfRangeException.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            int nColumn = 0;
            if (!_model.ShowRPI && nColumnIndex >= EthernetIPConnectionSelectNode.COLUMN_RPI)
                nColumn = nColumnIndex + 1;
            else
                nColumn = nColumnIndex;

            switch (nColumn)
            {
                case EthernetIPConnectionSelectNode.COLUMN_CONNECTIONNAME:
                    if (_model.ShowConnectionNumber)
                    {
                        // The number is the node's 1-based position among the roots, so the third
                        // connection shows as "3. " followed by its name.
                        int iConnctionID = _model.Sentinel.GetIndex(this)+1;
                        return iConnctionID.ToString() + ". " + _node.stConnectionName;
                    }                       
                    else
                        return _node.stConnectionName;

                case EthernetIPConnectionSelectNode.COLUMN_RPI:
                    return _node.uiRPI.ToString();

                case EthernetIPConnectionSelectNode.COLUMN_INPUTSIZE:
                    // Sizes flagged invalid, and config sizes of zero, show as empty cells rather
                    // than as a number.
                    if (_node.bTOSizeValid)
                    {
                        uint uiSize = _node.uiTOSize;
                        return uiSize.ToString();
                    }
                    else
                        return string.Empty;

                case EthernetIPConnectionSelectNode.COLUMN_OUTPUTSIZE:
                    if (_node.bOTSizeValid)
                        return _node.uiOTSize.ToString();
                    else
                        return string.Empty;

                case EthernetIPConnectionSelectNode.COLUMN_CONFIGSIZE1:
                    if (_node.uiConfigSize1 > 0)
                        return _node.uiConfigSize1.ToString();
                    else
                        return string.Empty;

                case EthernetIPConnectionSelectNode.COLUMN_CONFIGSIZE2:
                    if (_node.uiConfigSize2 > 0)
                        return _node.uiConfigSize2.ToString();
                    else
                        return string.Empty;
                case EthernetIPConnectionSelectNode.COLUMN_CONPATH:
                    if (_node.ConnectionPath != null)
                        return _node.ConnectionPath.ToString();
                    else
                        return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren { get { return false; } }

        public int ChildCount { get { return 0; } }
       
        /// <summary>
        /// Only the RPI column accepts edits, and only while RPI is shown, because then view index
        /// 1 really is COLUMN_RPI; all other calls are ignored.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            if (_model.ShowRPI && nColumnIndex == EthernetIPConnectionSelectNode.COLUMN_RPI)
            {
                // The default range is 1 to 4294967, and its lower bound drops to 0 for
                // change-of-state production. A valid O->T range from the connection replaces both
                // bounds; failing that, a valid T->O range does.
                uint minRPI = 1;
                uint maxRPI = 4294967;
                if (_node.ProductionTriggerType == TransmissionTriggerType.CHANGEOFSTATE)
                    minRPI = 0;
                if (_node.bOTRPIValid)
                {
                    minRPI = _node.uiMinOTRPI;
                    maxRPI = _node.uiMaxOTRPI;
                }
                else if (_node.bTORPIValid)
                {
                    minRPI = _node.uiMinTORPI;
                    maxRPI = _node.uiMaxTORPI;
                }

                // TryParse writes 0 when the text is not a valid uint, so unparsable or negative
                // input ends up as the lower bound after clamping. With the default range,
                // "5000000" becomes 4294967 and "0" becomes 1.
                uint.TryParse(value.ToString(), out _node.uiRPI);
                //Range check
                if (_node.uiRPI > maxRPI)
                    _node.uiRPI = maxRPI;
                if (_node.uiRPI < minRPI)
                    _node.uiRPI = minRPI;

                // Reports the change with the node's root index so the view can refresh this row.
                _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
            }
        }

        public int GetIndex(ITreeTableNode node)
        {
            return 0;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        /// <summary>
        /// The RPI cell can be edited only while the stored RPI is above 0, so a connection whose
        /// RPI is 0 cannot be changed here.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            if (nColumnIndex == COLUMN_RPI && _node.uiRPI > 0)
                return true;
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }
        #endregion        
    }
}
