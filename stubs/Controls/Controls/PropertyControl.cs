// Part of the stand-in for the platform: the property grid (PropertyControl), which shows the property
// trees of a property model provider in a tree table view over the provider's model (one row a node, the
// model's columns: name and value of each property, children below), with their selection and column widths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class PropertyControl : UserControl
    {
        private readonly TreeTableView _treeTableView = new TreeTableView();
        private IPropertyModelProvider _provider;
        private int[] _columnWidths;
        private bool _bApplyingWidths;

        public PropertyControl()
        {
            _treeTableView.Dock = DockStyle.Fill;
            _treeTableView.MultiSelect = true;
            _treeTableView.ColumnWidthChanged += OnColumnWidthChanged;
            _treeTableView.SizeChanged += (s, e) => ApplyColumnWidths();
            _treeTableView.ImmediateEdit = true;
            _treeTableView.ShowPlusMinus = true;
            Controls.Add(_treeTableView);
        }

        public event EventHandler ColumnWidthsChanged;

        public IPropertyModelProvider PropertyModelProvider
        {
            get { return _provider; }
            set
            {
                _provider = value;
                UpdateModel();
            }
        }

        /// <summary>The widths of the columns (the array the grid applies on UpdateModel).</summary>
        public int[] ColumnWidths
        {
            get { return _columnWidths; }
            set
            {
                _columnWidths = value;
                ApplyColumnWidths();
            }
        }

        public bool SortAscending { get; set; }
        public string SortByCategory { get; set; }
        public bool SortByType { get; set; }
        public bool ShowExpert { get; set; }

        /// <summary>Shows the provider's root nodes again (read anew from the provider) in its model; the nodes
        /// without a model get the provider's, so that their changed values reach it.</summary>
        public void UpdateModel()
        {
            PropertyModel model = _provider == null ? null : _provider.PropertyModel as PropertyModel;
            if (model == null)
            {
                _treeTableView.Model = null;
                return;
            }
            IPropertyNode[] rootNodes = _provider.PropertyRootNodes ?? new IPropertyNode[0];
            _treeTableView.BeginUpdate();
            try
            {
                model.UnderlyingModel.ClearRootNodes();
                foreach (IPropertyNode node in rootNodes)
                {
                    AttachToModel(node as ITreeTableNode, model);
                    if (node is ITreeTableNode)
                        model.UnderlyingModel.AddRootNode((ITreeTableNode)node);
                }
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
            if (_treeTableView.Model != model)
                _treeTableView.Model = model;
            IPropertyModelProvider2 provider2 = _provider as IPropertyModelProvider2;
            if (provider2 != null && provider2.ExpansionType == PropertyNodeExpansionType.CollapseAll)
                _treeTableView.CollapseAll();
            else
                _treeTableView.ExpandAll();
            ApplyColumnWidths();
        }

        private static void AttachToModel(ITreeTableNode node, PropertyModel model)
        {
            if (node == null)
                return;
            PropertyNode propertyNode = node as PropertyNode;
            if (propertyNode != null && propertyNode.Model == null)
                propertyNode.Model = model;
            for (int i = 0; i < node.ChildCount; i++)
                AttachToModel(node.GetChild(i), model);
        }

        public IPropertyNode[] GetSelectedNodes()
        {
            return _treeTableView.SelectedNodes.Select(n => _treeTableView.GetModelNode(n) as IPropertyNode).Where(n => n != null).ToArray();
        }

        public void ChangeSelection(IPropertyNode[] nodes)
        {
            _treeTableView.DeselectAll();
            foreach (IPropertyNode node in nodes)
            {
                TreeTableViewNode viewNode = _treeTableView.GetViewNode(node as ITreeTableNode);
                if (viewNode != null)
                {
                    viewNode.EnsureVisible();
                    viewNode.Selected = true;
                }
            }
        }

        public void SelectAll()
        {
            foreach (TreeTableViewNode node in AllNodes(_treeTableView.Nodes).ToArray())
                node.Selected = true;
        }

        private static IEnumerable<TreeTableViewNode> AllNodes(IEnumerable<TreeTableViewNode> nodes)
        {
            foreach (TreeTableViewNode node in nodes)
            {
                yield return node;
                foreach (TreeTableViewNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>The number of nodes of the grid (all levels).</summary>
        public int GetNodeCount()
        {
            return _treeTableView.GetNodeCount(true);
        }

        public void SetEditPositionOffset(IPropertyNode node, int nColumnIndex, long lPositionOffset, bool bCancelEdit)
        {
            TreeTableViewNode viewNode = _treeTableView.GetViewNode(node as ITreeTableNode);
            if (viewNode != null)
                _treeTableView.SetEditPositionOffset(viewNode, nColumnIndex, lPositionOffset, !bCancelEdit);
        }

        public long GetEditPositionOffset(IPropertyNode node, int nColumnIndex)
        {
            TreeTableViewNode viewNode = _treeTableView.GetViewNode(node as ITreeTableNode);
            return viewNode == null ? 0 : _treeTableView.GetEditPositionOffset(viewNode, nColumnIndex);
        }

        private void ApplyColumnWidths()
        {
            if (_columnWidths == null)
                return;
            _bApplyingWidths = true;
            try
            {
                int nLeft = _treeTableView.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
                for (int i = 0; i < _columnWidths.Length && i < _treeTableView.Columns.Count; i++)
                {
                    // The last column takes the width that the others leave.
                    bool bLast = i == Math.Min(_columnWidths.Length, _treeTableView.Columns.Count) - 1;
                    _treeTableView.Columns[i].Width = bLast ? Math.Max(_columnWidths[i], nLeft) : _columnWidths[i];
                    nLeft -= _columnWidths[i];
                }
            }
            finally
            {
                _bApplyingWidths = false;
            }
        }

        private void OnColumnWidthChanged(object sender, EventArgs e)
        {
            if (_bApplyingWidths)
                return;
            _columnWidths = _treeTableView.Columns.Cast<ColumnHeader>().Select(c => c.Width).ToArray();
            if (ColumnWidthsChanged != null)
                ColumnWidthsChanged(this, EventArgs.Empty);
        }
    }
}
