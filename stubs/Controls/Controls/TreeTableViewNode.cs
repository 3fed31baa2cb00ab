// Part of the stand-in for the platform: a row of a tree table view, shown for one node of its model
// (PELTELOR.ElreVia.Controls.Controls).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public partial class TreeTableViewNode
    {
        private readonly TreeTableViewNodeCollection _nodes = new TreeTableViewNodeCollection();

        internal TreeTableViewNode(TreeTableView view, TreeTableViewNode parent, ITreeTableNode modelNode)
        {
            View = view;
            Parent = parent;
            ModelNode = modelNode;
            Expanded = true;
        }

        public TreeTableView View { get; private set; }
        public TreeTableViewNode Parent { get; private set; }
        internal ITreeTableNode ModelNode { get; private set; }

        /// <summary>The child rows.</summary>
        public TreeTableViewNodeCollection Nodes
        {
            get { return _nodes; }
        }

        /// <summary>The values of the model node, one per column of the model.</summary>
        public object[] CellValues
        {
            get
            {
                int nColumns = View.Model == null ? 0 : View.Model.ColumnCount;
                object[] values = new object[nColumns];
                for (int i = 0; i < nColumns; i++)
                    values[i] = ModelNode.GetValue(i);
                return values;
            }
        }

        public int Level
        {
            get { return Parent == null ? 0 : Parent.Level + 1; }
        }

        public bool Expanded { get; internal set; }

        public void Expand()
        {
            Expanded = true;
            View.Rebuild();
        }

        public void Collapse()
        {
            Expanded = false;
            View.Rebuild();
        }

        public bool Selected
        {
            get { return View.SelectedNodes.Contains(this); }
            set
            {
                ListViewItem item = View.FindItem(this);
                if (item != null)
                    item.Selected = value;
            }
        }
    }
}
