// Part of the stand-in for the platform: the property grid (PropertyControl), which shows the property
// trees of a property model provider: name and value of each property, children below.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class PropertyControl : UserControl
    {
        private readonly TreeView _treeView = new TreeView();
        private IPropertyModelProvider _provider;

        public PropertyControl()
        {
            _treeView.Dock = DockStyle.Fill;
            Controls.Add(_treeView);
        }

        public IPropertyModelProvider PropertyModelProvider
        {
            get { return _provider; }
            set
            {
                _provider = value;
                _treeView.Nodes.Clear();
                if (_provider != null && _provider.PropertyRootNodes != null)
                {
                    foreach (IPropertyNode node in _provider.PropertyRootNodes)
                        _treeView.Nodes.Add(CreateTreeNode(node));
                }
            }
        }

        public int[] ColumnWidths { get; set; }
        public bool SortAscending { get; set; }
        public string SortByCategory { get; set; }
        public bool SortByType { get; set; }

        private static TreeNode CreateTreeNode(IPropertyNode node)
        {
            IPropertyItem item = node.PropertyItem;
            TreeNode treeNode = new TreeNode(item == null ? string.Empty : item.Name + (item.DataObject != null ? " = " + item.DataObject : string.Empty));
            ITreeTableNode tableNode = node as ITreeTableNode;
            if (tableNode != null)
            {
                for (int i = 0; i < tableNode.ChildCount; i++)
                {
                    IPropertyNode child = tableNode.GetChild(i) as IPropertyNode;
                    if (child != null)
                        treeNode.Nodes.Add(CreateTreeNode(child));
                }
            }
            return treeNode;
        }
    }
}
