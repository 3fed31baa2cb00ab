/*
 * Presents SDOITEM entries as a read-only tree table with five columns: index/subindex, name,
 * flags, type and default. Callers add a root with AddSDORootNode and then attach children with
 * AddSDOChild. Each child node appends itself to its parent's list in its constructor, and the
 * model then raises an insert event so the view shows it. SDOSourceComparer orders nodes by their
 * item's uiIndex. No cell can be edited: IsEditable returns false and SetValue throws.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System;
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ethercat
{
    class SDOSourceComparer : IComparer
    {
        #region IComparer Members

        /// <summary>
        /// Only uiIndex is compared, so entries that share an index but differ in subindex count as
        /// equal. For example, indices 0x1000 and 0x1018 return -1. A null on either side also
        /// counts as equal, while an argument of another type throws at the cast.
        /// </summary>
        public int Compare(object x, object y)
        {
            SDOSelectNode xNode = (SDOSelectNode)x;
            SDOSelectNode yNode = (SDOSelectNode)y;
            if (xNode == null || yNode == null) return 0;
            if (xNode.ItemData.uiIndex == yNode.ItemData.uiIndex) return 0;
            if (xNode.ItemData.uiIndex < yNode.ItemData.uiIndex) return -1;
            return 1;
        }//Compare()

        #endregion
    }//internal class SDOSourceComparer: IComparer

    internal class EthercatSDOSelectModel : AbstractTreeTableModel
    {
        #region Constructor
        public EthercatSDOSelectModel(TreeTableView view)
        {
            _view = view;

            // The column order must match the COLUMN_ constants in SDOSelectNode, because GetValue
            // switches on the column position.
            UnderlyingModel.AddColumn(Strings.TreetableColumnIndexSubIndex, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnFlags, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnType, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnDefault, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }
        #endregion

        #region Public functions
        public SDOSelectNode AddSDORootNode(SDOITEM item)
        {
            SDOSelectNode root = null;

            try
            {
                // The node is added between BeginUpdate and EndUpdate, and the finally block makes
                // sure EndUpdate runs even if creating or adding the node throws.
                _view.BeginUpdate();

                root = new SDOSelectNode(item, this, null);
                UnderlyingModel.AddRootNode(root);
            }
            finally
            {
                _view.EndUpdate();
            }

            return root;

        }//AddSDORootNode()


        public void AddSDOChild(SDOITEM item, SDOSelectNode parent)
        {
            try
            {
                _view.BeginUpdate();

                // The constructor has already appended the node to the parent's children, so
                // GetIndex returns its new last position for the insert event. parent must not be
                // null here.
                SDOSelectNode newNode = new SDOSelectNode(item, this, parent);
                RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(newNode), newNode));
            }
            finally
            {
                _view.EndUpdate();
            }

        }//AddSDOChild()
        #endregion

        #region Properties
        public TreeTableView View { get { return _view; } }
        #endregion

        #region Private members
        TreeTableView _view = null;
        #endregion
    }//internal class EthercatSDOSelectModel : AbstractTreeTableModel

    internal class SDOSelectNode : ITreeTableNode
    {
        #region Constants
        const int COLUMN_INDEX = 0;
        const int COLUMN_NAME = 1;
        const int COLUMN_FLAGS = 2;
        const int COLUMN_TYPE = 3;
        const int COLUMN_DEFAULT = 4;
        #endregion

        #region Constructor
        public SDOSelectNode(SDOITEM item, EthercatSDOSelectModel model, SDOSelectNode parent)
        {
            // A null parent makes the node a root. Otherwise the node adds itself to the parent's
            // list here, before its own fields are set.
            if (parent == null) _root = this;
            else parent._children.Add(this);

            _node = item;
            _model = model;
            _parent = parent;
        }
        #endregion

        #region Properties
        public SDOITEM ItemData { get { return _node; } }
        #endregion

        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {
            // A hex converter is fetched on every cell read; only the index column uses it.
            PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC converter = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, PELTELOR.ElreVia.Core.LanguageModel.DisplayMode.Hex);

            switch (nColumnIndex)
            {
                case COLUMN_INDEX: //index/subindex
                    if (_node.uiIndex == 0) return _node.sName;     //Parameter- oder File-Tag
                    // Example: a root with uiIndex 0x1018 and subindex 0 shows its hex index
                    // followed by ":16#00". Its children show only ":" and their own hex subindex.
                    if (_node.usSubIndex == 0 && _parent == null) return converter.GetInteger(_node.uiIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.t_uint32) + ":16#00";  //Subindex 0, aber erster Index
                    return ":" + converter.GetInteger(_node.usSubIndex, PELTELOR.ElreVia.Core.LanguageModel.TypeClass.t_uint8);     //Subindex fortlaufend
                case COLUMN_NAME:
                    return _node.sName;
                case COLUMN_FLAGS:
                    return _node.sFlags;
                case COLUMN_TYPE:
                    // The array check ignores case and blanks the type cell only for subindex 0.
                    if (_node.usSubIndex == 0 && _node.sDataType.ToLowerInvariant().Contains("array")) return string.Empty;   //Array[],nn Daten rein Formalsache
                    return _node.sDataType;
                case COLUMN_DEFAULT:
                    return _node.sDefault;
                default:
                    // Valid columns run from 0 to 4.
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }//GetValue()

        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            throw new InvalidOperationException("This cell is read-only.");
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // Any index at or past the count returns null; a negative index throws from ArrayList.
            if (nIndex < _children.Count) return (ITreeTableNode)_children[nIndex];
            return null;
        }//GetChild()

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Filled only by child constructors, so the order of children is the order in which they
        /// were added.
        /// </summary>
        ArrayList _children = new ArrayList();

        SDOITEM _node;
        EthercatSDOSelectModel _model;
        SDOSelectNode _root = null;
        SDOSelectNode _parent = null;

        #endregion
    }//internal class SDOSelectNode : ITreeTableNode

}
