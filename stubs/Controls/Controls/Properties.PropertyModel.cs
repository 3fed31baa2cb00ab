// Part of the stand-in for the platform: the property model of the platform's property grid
// (PropertyControl): providers hand out trees of property nodes, each with an item (name, value,
// type, editor), and the model tells of changed values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum PropertyAccess
    {
        ReadOnly,
        ReadWrite
    }

    public enum PropertyType
    {
        Text,
        Declaration,
        Enum
    }

    /// <summary>Converts between a property's stored value and the list of values the user picks from.</summary>
    public interface IPropertyObjectWrapper
    {
        object ConvertToStandardObject(ArrayList arrayObject);
        ArrayList ConvertToArrayObject(object standardObject);
        ArrayList ArrayListObject { get; set; }
        object StandardObject { get; set; }
    }

    /// <summary>A wrapper that also tells whether a value may be set (part 046 hands the property view's on).</summary>
    public interface IPropertyObjectWrapper2 : IPropertyObjectWrapper
    {
        bool IsAllowedValueObject(object value);
    }

    public interface ITreeTableViewEditorFactory
    {
        ITreeTableViewEditor CreateTreeTableViewEditor(Guid guid);
    }

    public interface IPropertyItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        PropertyAccess Access { get; set; }
        PropertyType Type { get; set; }
        object DataObject { get; set; }
        ITreeTableViewEditorFactory EditorFactory { get; set; }
        IPropertyObjectWrapper ObjectWrapper { get; set; }
        /// <summary>The GUID that the editor factory creates the item's editor by.</summary>
        Guid EditorGuid { get; set; }
    }

    public interface IPropertyNode
    {
        IPropertyItem PropertyItem { get; set; }
        /// <summary>The node above, null for a root node.</summary>
        IPropertyNode ParentNode { get; }
        int ChildCount { get; }
        void AppendChild(IPropertyNode node);
    }

    public interface IPropertyComparer : IComparer
    {
    }

    public interface IPropertyFilter
    {
        bool Accept(IPropertyNode node);
    }

    public class PropertyModelEventArgs : EventArgs
    {
        public PropertyModelEventArgs(IPropertyNode[] propertyNodes, ArrayList values)
        {
            PropertyNodes = propertyNodes;
            Values = values;
        }

        public IPropertyNode[] PropertyNodes { get; private set; }
        public ArrayList Values { get; private set; }
    }

    public delegate void PropertyModelEventHandler(object sender, PropertyModelEventArgs e);

    public interface IPropertyModel
    {
        IPropertyModelProvider PropertyModelProvider { get; set; }
        event PropertyModelEventHandler ChangedProperties;
        /// <summary>Sets the values of the nodes and tells the handlers of ChangedProperties.</summary>
        void ChangeProperties(IPropertyNode[] propertyNodes, ArrayList values);
    }

    public interface IPropertyModelProvider
    {
        string ProviderName { get; }
        IPropertyNode[] PropertyRootNodes { get; }
        IPropertyComparer PropertyComparer { get; }
        IPropertyFilter PropertyFilter { get; }
        IPropertyModel PropertyModel { get; }
        event PropertyModelEventHandler ChangedProperties;
    }

    public enum PropertyNodeExpansionType
    {
        ExpandAll,
        CollapseAll,
        ExpandAsBefore
    }

    /// <summary>A provider that chooses how its nodes are expanded and keeps which were (by its persistence GUID).</summary>
    public interface IPropertyModelProvider2 : IPropertyModelProvider
    {
        PropertyNodeExpansionType ExpansionType { get; }
        Guid PersistenceGuid { get; }
        string[] GetExpandedNodes(Guid persistenceGuid);
        void SetExpandedNodes(Guid persistenceGuid, string[] expandedNodes);
    }

    public interface IPropertyModelProvider3 : IPropertyModelProvider2
    {
        string DefaultCategory { get; }
    }

    /// <summary>The model of a property grid: a tree table model (columns: property, value; the grid shows the
    /// provider's root nodes as its root nodes) that tells of changed values.</summary>
    public class PropertyModel : AbstractTreeTableModel, IPropertyModel
    {
        public PropertyModel()
        {
            UnderlyingModel.AddColumn("Property", HorizontalAlignment.Left, null, null, false);
            UnderlyingModel.AddColumn("Value", HorizontalAlignment.Left, null, null, true);
        }

        public PropertyModel(IPropertyModelProvider provider)
            : this()
        {
            PropertyModelProvider = provider;
        }

        public IPropertyModelProvider PropertyModelProvider { get; set; }

        public event PropertyModelEventHandler ChangedProperties;

        public void ChangeProperties(IPropertyNode[] propertyNodes, ArrayList values)
        {
            if (ChangedProperties != null)
                ChangedProperties(this, new PropertyModelEventArgs(propertyNodes, values));
        }
    }

    /// <summary>Creates the plain property items and nodes of the model.</summary>
    public static class PropertyHelper
    {
        public static IPropertyItem CreatePropertyItem()
        {
            return new PropertyItem();
        }

        public static IPropertyNode CreatePropertyNode()
        {
            return new PropertyTreeNode();
        }

        private class PropertyItem : IPropertyItem
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Category { get; set; }
            public PropertyAccess Access { get; set; }
            public PropertyType Type { get; set; }
            public object DataObject { get; set; }
            public ITreeTableViewEditorFactory EditorFactory { get; set; }
            public IPropertyObjectWrapper ObjectWrapper { get; set; }
            public Guid EditorGuid { get; set; }
        }

        /// <summary>A node of the property tree; columns: name, value.</summary>
        private class PropertyTreeNode : IPropertyNode, ITreeTableNode
        {
            private readonly List<IPropertyNode> _children = new List<IPropertyNode>();
            private PropertyTreeNode _parent;

            public IPropertyItem PropertyItem { get; set; }
            public IPropertyNode ParentNode { get { return _parent; } }
            public int ChildCount { get { return _children.Count; } }
            public bool HasChildren { get { return _children.Count > 0; } }
            public ITreeTableNode Parent { get { return _parent; } }

            public void AppendChild(IPropertyNode node)
            {
                PropertyTreeNode child = node as PropertyTreeNode;
                if (child != null)
                    child._parent = this;
                _children.Add(node);
            }

            public ITreeTableNode GetChild(int nIndex) { return (ITreeTableNode)_children[nIndex]; }
            public int GetIndex(ITreeTableNode node) { return _children.IndexOf(node as IPropertyNode); }

            public object GetValue(int nColumnIndex)
            {
                if (PropertyItem == null)
                    return string.Empty;
                return nColumnIndex == 0 ? PropertyItem.Name : PropertyItem.DataObject;
            }

            public bool IsEditable(int nColumnIndex)
            {
                return nColumnIndex == 1 && PropertyItem != null && PropertyItem.Access == PropertyAccess.ReadWrite;
            }

            public void SetValue(int nColumnIndex, object value)
            {
                if (nColumnIndex == 1 && PropertyItem != null)
                    PropertyItem.DataObject = value;
            }

            public void SwapChildren(int nIndex1, int nIndex2)
            {
                IPropertyNode node = _children[nIndex1];
                _children[nIndex1] = _children[nIndex2];
                _children[nIndex2] = node;
            }
        }
    }
}
