// Part of the stand-in for the platform: the contents tree of the help viewer (part 076): the entries
// of a table of contents as tree nodes; choosing one raises TocSelected.
using System.Collections;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.HtmlHelp.UIComponents
{
    public delegate void TocSelectedEventHandler(object sender, TocEventArgs e);

    public class TocTree : UserControl
    {
        private readonly TreeView _tree = new TreeView();

        public event TocSelectedEventHandler TocSelected;

        public TocTree()
        {
            _tree.Dock = DockStyle.Fill;
            _tree.HideSelection = false;
            _tree.AfterSelect += (s, e) =>
            {
                if (e.Node != null && TocSelected != null)
                    TocSelected(this, new TocEventArgs((TOCItem)e.Node.Tag));
            };
            Controls.Add(_tree);
        }

        /// <summary>The tree's nodes, one per entry (Tag: the TOCItem).</summary>
        public TreeNodeCollection Nodes
        {
            get { return _tree.Nodes; }
        }

        public void ClearContents()
        {
            _tree.Nodes.Clear();
        }

        public void BuildTOC(TableOfContents toc)
        {
            _tree.BeginUpdate();
            try
            {
                Add(_tree.Nodes, toc.TOC);
            }
            finally
            {
                _tree.EndUpdate();
            }
        }

        private static void Add(TreeNodeCollection nodes, ArrayList items)
        {
            foreach (TOCItem item in items)
            {
                TreeNode node = nodes.Add(item.Name);
                node.Tag = item;
                Add(node.Nodes, item.Children);
            }
        }

        /// <summary>Selects the entry's node (TocSelected follows).</summary>
        public void SelectTOCItem(TOCItem item)
        {
            TreeNode node = Find(_tree.Nodes, item);
            if (node != null)
                _tree.SelectedNode = node;
        }

        private static TreeNode Find(TreeNodeCollection nodes, TOCItem item)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == item)
                    return node;
                TreeNode child = Find(node.Nodes, item);
                if (child != null)
                    return child;
            }
            return null;
        }
    }
}
