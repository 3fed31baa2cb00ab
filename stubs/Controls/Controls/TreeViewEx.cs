// Part of the stand-in for the platform: the tree view of the controls library that selects several nodes
// (Ctrl adds a node to the selection, a plain click selects only the clicked one).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class TreeViewEx : TreeView
    {
        private List<TreeNode> _selectedNodes = new List<TreeNode>();

        /// <summary>The node a Shift range starts from.</summary>
        public TreeNode AnchorNode { get; set; }

        /// <summary>The node with the keyboard focus.</summary>
        public TreeNode CaretNode { get; set; }

        public TreeNode[] SelectedNodes
        {
            get { return _selectedNodes.ToArray(); }
            set
            {
                _selectedNodes = new List<TreeNode>(value ?? new TreeNode[0]);
                if (_selectedNodes.Count > 0)
                    SelectedNode = _selectedNodes[_selectedNodes.Count - 1];
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) == 0)
                _selectedNodes.Clear();
            if (e.Node != null && !_selectedNodes.Contains(e.Node))
                _selectedNodes.Add(e.Node);
            AnchorNode = CaretNode = e.Node;
            base.OnAfterSelect(e);
        }
    }
}
