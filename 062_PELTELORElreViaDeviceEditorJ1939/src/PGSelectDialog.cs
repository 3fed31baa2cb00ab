/*
 * Backs a tree table for choosing a parameter group. PGSelectModel holds one root PGNode per
 * group, each with one PGNSubNode child per signal, and shows identifier, name and description
 * columns. Nodes are read-only and take their text from the ParameterGroup or Signal they wrap.
 * PGLabelViewRenderer draws group rows in bold outside the description column, and SortByColumn
 * reorders groups through PGComparer, reversing direction on a repeated column.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    class PGSelectModel : AbstractTreeTableModel
    {
        TreeTableView _view;
        public TreeTableView View { get { return _view; } }

        int _iSortedColumn;
        bool _bAscending = true;

        /// <summary>
        /// Columns are added in the order that PGNode and PGNSubNode use as indexes 0, 1 and 2;
        /// reordering them here would mismatch GetValue and the comparer.
        /// </summary>
        public PGSelectModel(TreeTableView view)
        {
            _view = view;
            UnderlyingModel.AddColumn(Strings.PGNSPNColumn, HorizontalAlignment.Left, PGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left, PGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.Description, HorizontalAlignment.Left, PGLabelViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        /// <summary>
        /// EndUpdate sits in finally so the view is not left suspended if building or inserting the
        /// node throws.
        /// </summary>
        public PGNode AddPGNode(ParameterGroup item)
        {
            PGNode node = null;
            try
            {
                _view.BeginUpdate();
                node = new PGNode(item, this);
                this.UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                _view.EndUpdate();
            }

            return node;
        }


        /// <summary>
        /// Repeating the last column flips the direction, and any other column starts ascending.
        /// Because the fields start at column 0 ascending, a first call with 0 sorts descending,
        /// while a first call with 1 sorts ascending and a second call with 1 sorts descending.
        /// </summary>
        public void SortByColumn(int iColumnIndex)
        {
            if (_iSortedColumn == iColumnIndex)
                _bAscending = !_bAscending;
            else
                _bAscending = true;

            UnderlyingModel.Sort(UnderlyingModel.Sentinel, false, new PGComparer(iColumnIndex, _bAscending));
            _iSortedColumn = iColumnIndex;
        }
    }

    class PGNode : ITreeTableNode
    {
        public const int COLUMN_ID = 0;
        public const int COLUMN_NAME = 1;
        public const int COLUMN_DESCRIPTION = 2;
        ParameterGroup _node;

        public ParameterGroup ItemData { get { return _node; } }
        PGSelectModel _model;

        List<PGNSubNode> _children = new List<PGNSubNode>();

        /// <summary>
        /// Children are built once from the signal list; a null list gives a node without children,
        /// and later changes to the list are not reflected.
        /// </summary>
        public PGNode(ParameterGroup item, PGSelectModel model)
        {
            _node = item;
            _model = model;
            if(item.SignalList != null)
            {
                foreach(Signal sig in item.SignalList )
                    _children.Add(new PGNSubNode(this, sig));
            }
        }

        /// <summary>
        /// The identifier column is the PGN number as decimal text.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_ID:
                    return _node.uiPGN.ToString();
                case COLUMN_NAME:
                    return _node.sName;
                case COLUMN_DESCRIPTION:
                    return _node.sDescription;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren { get { return _children.Count > 0; } }

        public int ChildCount { get { return _children.Count; } }


        /// <summary>
        /// Ignores the value and only raises a change notification for this node's position among
        /// the root nodes.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            _model.RaiseChanged(new TreeTableModelEventArgs(this, _model.Sentinel.GetIndex(this), this));
        }

        /// <summary>
        /// Returns -1 for any node that is not one of its children, including one that is not a
        /// PGNSubNode.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node as PGNSubNode);
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {

        }

        /// <summary>
        /// An index at or past the end yields null rather than throwing.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            if (nIndex < _children.Count)
                return _children[nIndex];
            else
                return null;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Null marks a root node.
        /// </summary>
        public ITreeTableNode Parent
        {
            get {return null; }
        }
    }

    class PGNSubNode : ITreeTableNode
    {
        public const int COLUMN_ID = 0;
        public const int COLUMN_NAME = 1;
        public const int COLUMN_DESCRIPTION = 2;

        PGNode _pg;
        Signal _sig;

        public Signal ItemData { get { return _sig; } }

        public PGNSubNode(PGNode pg, Signal signal) 
        {
            _pg = pg;
            _sig = signal;
        }

        public int ChildCount
        {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        public int GetIndex(ITreeTableNode node)
        {
            return 0;
        }

        /// <summary>
        /// Signals show their SPN as identifier and no description.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMN_ID:
                    return _sig.uiSPN.ToString();
                case COLUMN_NAME:
                    return _sig.sName;
                case COLUMN_DESCRIPTION:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return _pg; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }
    }

    class PGLabelViewRenderer : LabelTreeTableViewRenderer
    {

        /// <summary>
        /// The single shared instance that NormalString hands to every column of PGSelectModel.
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new PGLabelViewRenderer(false);

        public PGLabelViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }

        /// <summary>
        /// Group rows are bold in the identifier and name columns; signal rows and group
        /// descriptions keep the base style.
        /// </summary>
        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
                PGNode pgnode = node.View.GetModelNode(node) as PGNode;

                if (pgnode != null)
                {
                    if (nColumnIndex != PGNode.COLUMN_DESCRIPTION)
                    {
                        return FontStyle.Bold;
                    }
                }
            return base.GetFontStyle(node, nColumnIndex);
        }

        public static ITreeTableViewRenderer NormalString { get { return s_normalString; } }
    }

    /// <summary>
    /// Orders nodes by one column and direction. Both arguments are cast to PGNode, so it suits
    /// only the top level, where PGSelectModel puts groups.
    /// </summary>
    class PGComparer : IComparer
    {
        int _iColumn;
        bool _bAscending;

        public PGComparer(int iColumnIndex, bool bAscending)
        {
            _iColumn = iColumnIndex;
            _bAscending = bAscending;
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (x == y)
                return 0;

            PGNode n1 = (PGNode)x;
            PGNode n2 = (PGNode)y;
            switch (_iColumn)
            {
                // Names and descriptions compare as culture-sensitive strings with null before any
                // text; descending multiplies the result by -1.
                case PGNode.COLUMN_NAME:
                    if (_bAscending)
                        return string.Compare(n1.ItemData.sName, n2.ItemData.sName);
                    else
                        return string.Compare(n1.ItemData.sName, n2.ItemData.sName) * (-1);
                // Sorts numerically, not by displayed text: ascending puts 20 before 100, although
                // "100" would precede "20" as a string.
                case PGNode.COLUMN_ID:
                    if (_bAscending)
                        return n1.ItemData.uiPGN.CompareTo(n2.ItemData.uiPGN);
                    else
                        return n1.ItemData.uiPGN.CompareTo(n2.ItemData.uiPGN) * (-1);
                case PGNode.COLUMN_DESCRIPTION:
                    if (_bAscending)
                        return string.Compare(n1.ItemData.sDescription, n2.ItemData.sDescription);
                    else
                        return string.Compare(n1.ItemData.sDescription, n2.ItemData.sDescription) * (-1);
                // An unknown column treats all nodes as equal.
                default:
                    return 0;
            }
        }

        #endregion
    }
}
