using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ItemSelectionEditor
{
    /// <summary>
    /// The tree table model of one side of the item-selection control: a node for each item of the
    /// container's tree, the name in the first column and the item's additional values in the
    /// following ones. Its sentinel is the node of the container's sentinel item, so the top items
    /// are inserted and removed through it like any other.
    /// </summary>
    internal class ItemsModel : AbstractTreeTableModel
    {
        private readonly IItemContainer _container;
        private ItemNode _sentinel;

        public ItemsModel(IItemContainer container)
        {
            _container = container;
            UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, null, false);
        }

        /// <summary>
        /// Makes the nodes of the sentinel's tree, with a column for each additional value of the
        /// first top item.
        /// </summary>
        public void SetItems(IItem sentinel)
        {
            _sentinel = new ItemNode(this, null, sentinel);
            int nColumns = sentinel.ChildCount > 0 && sentinel.GetChildAt(0).AdditionalColumnValues != null
                ? sentinel.GetChildAt(0).AdditionalColumnValues.Count : 0;
            for (int i = 0; i < nColumns; i++)
                UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, null, true);
            RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
        }

        public override ITreeTableNode Sentinel
        {
            get { return _sentinel != null ? _sentinel : base.Sentinel; }
        }

        /// <summary>The node of the item (the sentinel's node for the sentinel item), null if none.</summary>
        public ItemNode FindItemNodeByItem(IItem item)
        {
            return _sentinel != null ? _sentinel.Find(item) : null;
        }

        /// <summary>Raised when a value of a node was changed in the view.</summary>
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        internal void RaiseItemPropertyChanged(ItemNode node, int nColumn, object oldValue)
        {
            ItemPropertyChangedEventHandler handler = ItemPropertyChanged;
            if (handler != null)
                handler(this, new ItemPropertyChangedEventArgs(node, nColumn, oldValue));
        }
    }

    /// <summary>
    /// A node of an <see cref="ItemsModel"/>, showing one item; its child nodes show the item's
    /// children.
    /// </summary>
    internal class ItemNode : ITreeTableNode
    {
        private readonly ItemsModel _model;
        private readonly ItemNode _parent;
        private IItem _item;
        private readonly List<ItemNode> _children = new List<ItemNode>();

        public ItemNode(ItemsModel model, ItemNode parent, IItem item)
        {
            _model = model;
            _parent = parent;
            SetItem(item);
        }

        public IItem Item
        {
            get { return _item; }
        }

        private void SetItem(IItem item)
        {
            _item = item;
            _children.Clear();
            foreach (IItem child in item)
                _children.Add(new ItemNode(_model, this, child));
        }

        internal ItemNode Find(IItem item)
        {
            if (_item == item)
                return this;
            foreach (ItemNode child in _children)
            {
                ItemNode found = child.Find(item);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The parent's node, the sentinel's node for a top item.</summary>
        public ITreeTableNode Parent
        {
            get { return _parent; }
        }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node as ItemNode);
        }

        public object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == 0)
                return new IconLabelTreeTableViewCellData(_item.Icon != null ? _item.Icon.ToBitmap() : null, _item.Name);
            IObjectArray values = _item.AdditionalColumnValues;
            return values != null && nColumnIndex - 1 < values.Count ? values[nColumnIndex - 1] : null;
        }

        /// <summary>The additional values of an item with write access.</summary>
        public bool IsEditable(int nColumnIndex)
        {
            return nColumnIndex > 0 && (_item.Flags & ItemFlags.HasWriteAccess) != 0;
        }

        /// <summary>Changes an additional value and tells the model's listeners the old one.</summary>
        public void SetValue(int nColumnIndex, object value)
        {
            if (!IsEditable(nColumnIndex))
                throw new InvalidOperationException("The value can't be changed.");
            object oldValue = _item.AdditionalColumnValues[nColumnIndex - 1];
            _item.AdditionalColumnValues[nColumnIndex - 1] = value;
            _model.RaiseChanged(new TreeTableModelEventArgs(_parent, _parent != null ? _parent.GetIndex(this) : -1, this));
            _model.RaiseItemPropertyChanged(this, nColumnIndex, oldValue);
        }

        /// <summary>Sets the value back without telling of a change of the item.</summary>
        public void ResetValue(int nColumnIndex, object oldValue)
        {
            _item.AdditionalColumnValues[nColumnIndex - 1] = oldValue;
            _model.RaiseChanged(new TreeTableModelEventArgs(_parent, _parent != null ? _parent.GetIndex(this) : -1, this));
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ItemNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
            _model.RaiseStructureChanged(new TreeTableModelEventArgs(_parent, -1, this));
        }

        public void InsertChild(int iIndex, IItem item)
        {
            ItemNode node = new ItemNode(_model, this, item);
            _children.Insert(iIndex, node);
            _model.RaiseInserted(new TreeTableModelEventArgs(this, iIndex, node));
        }

        public void RemoveChildByItem(IItem item)
        {
            int iIndex = _children.FindIndex(node => node.Item == item);
            if (iIndex < 0)
                return;
            ItemNode removed = _children[iIndex];
            _children.RemoveAt(iIndex);
            _model.RaiseRemoved(new TreeTableModelEventArgs(this, iIndex, removed));
        }

        /// <summary>The child node of the old item shows the new item (and its children) instead.</summary>
        public void ReplaceChildByItem(IItem newItem, IItem oldItem)
        {
            int iIndex = _children.FindIndex(node => node.Item == oldItem);
            if (iIndex < 0)
                return;
            _children[iIndex] = new ItemNode(_model, this, newItem);
            _model.RaiseStructureChanged(new TreeTableModelEventArgs(this, iIndex, _children[iIndex]));
        }

        public void ReplaceItem(IItem newItem)
        {
            SetItem(newItem);
            _model.RaiseStructureChanged(new TreeTableModelEventArgs(_parent, -1, this));
        }
    }

    internal delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs args);

    internal class ItemPropertyChangedEventArgs : EventArgs
    {
        public ItemPropertyChangedEventArgs(ITreeTableNode child, int nChangedColumn, object oldValue)
        {
            Child = child;
            ChangedColumn = nChangedColumn;
            OldValue = oldValue;
        }

        public ITreeTableNode Child { get; private set; }
        public int ChangedColumn { get; private set; }
        public object OldValue { get; private set; }
    }
}
