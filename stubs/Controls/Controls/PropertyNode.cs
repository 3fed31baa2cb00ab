// Part of the stand-in for the platform: a node of the property grid's model (PELTELOR.ElreVia.Controls.Controls),
// the base of the property view's nodes (part 046): its item, its child nodes, its id and flags, and the model
// that a changed value is told to. Columns: 0 the item's name, 1 its value (through the item's object wrapper where it has one).
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class PropertyNode : IPropertyNode, ITreeTableNode
    {
        protected PropertyModel _model;
        private readonly List<ITreeTableNode> _children = new List<ITreeTableNode>();

        public PropertyNode()
        {
        }

        public PropertyNode(PropertyModel model, PropertyNode parent, IPropertyItem propertyItem, string stId)
        {
            _model = model;
            ParentNode = parent;
            PropertyItem = propertyItem;
            Id = stId;
        }

        public IPropertyItem PropertyItem { get; set; }

        public IPropertyNode ParentNode { get; set; }

        /// <summary>The model that the node's changed values are told to; null until the node is shown in a grid.</summary>
        public PropertyModel Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public string Id { get; set; }

        public int SortFlag { get; set; }

        public int AdditionalFlag { get; set; }

        public int ChildCount
        {
            get { return _children.Count; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public ITreeTableNode Parent
        {
            get { return ParentNode as ITreeTableNode; }
        }

        void IPropertyNode.AppendChild(IPropertyNode node)
        {
            AppendChild(node);
        }

        /// <summary>Appends a node of the grid (a property node or a property view node); it gets this node as its parent.</summary>
        public void AppendChild(object node)
        {
            PropertyNode child = node as PropertyNode;
            if (child != null)
                child.ParentNode = this;
            _children.Add((ITreeTableNode)node);
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return _children[nIndex];
        }

        /// <summary>The child whose item has the name; null if there is none.</summary>
        public ITreeTableNode GetChild(string stName)
        {
            return _children.Find(child => child is IPropertyNode && ((IPropertyNode)child).PropertyItem != null && ((IPropertyNode)child).PropertyItem.Name == stName);
        }

        public int GetIndex(ITreeTableNode node)
        {
            return _children.IndexOf(node);
        }

        public void RemoveAllChilds()
        {
            _children.Clear();
        }

        public object GetValue(int nColumnIndex)
        {
            if (PropertyItem == null)
                return string.Empty;
            if (nColumnIndex == 0)
                return PropertyItem.Name;
            // An item with an object wrapper shows the wrapper's standard object (a colour for a colour list).
            return PropertyItem.ObjectWrapper != null ? PropertyItem.ObjectWrapper.StandardObject : PropertyItem.DataObject;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return nColumnIndex == 1 && PropertyItem != null && PropertyItem.Access == PropertyAccess.ReadWrite;
        }

        /// <summary>Sets the value (column 1) and tells the model of the change.</summary>
        public void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex != 1 || PropertyItem == null)
                return;
            // A text typed for a property that holds a number is taken as a number of its type (a text that is
            // none throws, and the grid shows why).
            object old = PropertyItem.ObjectWrapper == null ? PropertyItem.DataObject : null;
            if (value is string && old != null && old.GetType().IsPrimitive && !(old is bool) && !(old is char))
                value = System.Convert.ChangeType(value, old.GetType(), System.Globalization.CultureInfo.CurrentCulture);
            if (PropertyItem.ObjectWrapper != null)
                PropertyItem.ObjectWrapper.StandardObject = value;
            else
                PropertyItem.DataObject = value;
            if (_model != null)
                _model.ChangeProperties(new IPropertyNode[] { this }, new ArrayList { value });
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            ITreeTableNode node = _children[nIndex1];
            _children[nIndex1] = _children[nIndex2];
            _children[nIndex2] = node;
        }
    }
}
