// Part of the stand-in for the platform: the base of the stored items of a data source (part 005's items derive from it).
using System;
using System.Collections;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>An item of a data source: a name, a qualified name, the guid of the object it
    /// stands for, an icon, attributes, its parent and its children (stored with it).</summary>
    [TypeGuid("{6F0B7B2E-5C71-4A3C-9D7C-2F1E0D5B8A11}")]
    [StorageVersion("3.3.0.0")]
    public abstract class DataSourceItemBase : GenericObject2, IDataSourceItem
    {
        [DefaultSerialization("Name")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _stName;

        [DefaultSerialization("OriginalName")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _stOriginalName;

        [DefaultSerialization("QualifiedName")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _stQualifiedName;

        [DefaultSerialization("ObjectGuid")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Guid _guid;

        [DefaultSerialization("Icon")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _stIcon;

        [DefaultSerialization("Items")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected ArrayList _items;

        [DefaultSerialization("Attributes")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected Hashtable _attributes;

        [DefaultSerialization("Structured")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected bool _bStructured;

        protected Icon _icon;

        IDataSourceItem _parent;

        protected DataSourceItemBase()
        {
        }

        protected DataSourceItemBase(string stName, string stQualifiedName, Guid objectGuid)
        {
            _stName = stName;
            _stOriginalName = stName;
            _stQualifiedName = stQualifiedName;
            _guid = objectGuid;
        }

        public virtual string Name
        {
            get { return _stName; }
            set { _stName = value; }
        }

        public virtual string OriginalName
        {
            get { return _stOriginalName ?? _stName; }
        }

        public virtual string QualifiedName
        {
            get { return _stQualifiedName; }
        }

        public virtual Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public virtual Icon Icon
        {
            get { return _icon; }
        }

        public IDataSourceItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>The names from the root down to this item, separated by dots.</summary>
        public virtual string Path
        {
            get
            {
                if (_parent == null)
                    return _stName;
                string stParent = _parent.Path;
                return string.IsNullOrEmpty(stParent) ? _stName : stParent + "." + _stName;
            }
        }

        public abstract IDataSourceItem Duplicate();

        public abstract string HtmlDocumentation { get; }

        public abstract string Type { get; }

        public bool Structured
        {
            get { return _bStructured; }
            set { _bStructured = value; }
        }

        #region Children
        public int ChildCount
        {
            get { return _items == null ? 0 : _items.Count; }
        }

        /// <summary>The children in order; each one's parent is this item (also after loading).</summary>
        public IDataSourceItem[] GetItems()
        {
            if (_items == null)
                return new IDataSourceItem[0];
            IDataSourceItem[] items = new IDataSourceItem[_items.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = (IDataSourceItem)_items[i];
                items[i].Parent = this;
            }
            return items;
        }

        /// <summary>The child at the index, null where there is none (the selection asks for its optional type root so).</summary>
        public IDataSourceItem GetChild(int nIndex)
        {
            if (_items == null || nIndex < 0 || nIndex >= _items.Count)
                return null;
            IDataSourceItem item = (IDataSourceItem)_items[nIndex];
            item.Parent = this;
            return item;
        }

        public void AddItem(IDataSourceItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (_items == null)
                _items = new ArrayList();
            item.Parent = this;
            _items.Add(item);
        }

        public void RemoveItem(IDataSourceItem item)
        {
            if (_items == null || !_items.Contains(item))
                return;
            _items.Remove(item);
            item.Parent = null;
        }

        /// <summary>Sorts the children by their names (ignoring case).</summary>
        public void SortItems()
        {
            if (_items != null)
                _items.Sort(new ItemNameComparer());
        }

        private class ItemNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return string.Compare(((IDataSourceItem)x).Name, ((IDataSourceItem)y).Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        public void RemoveAllItems()
        {
            if (_items == null)
                return;
            foreach (IDataSourceItem item in _items)
                item.Parent = null;
            _items.Clear();
        }
        #endregion

        #region Attributes
        public ICollection Attributes
        {
            get { return _attributes == null ? (ICollection)new string[0] : new ArrayList(_attributes.Keys); }
        }

        public bool HasAttribute(string stName)
        {
            return _attributes != null && stName != null && _attributes.ContainsKey(stName);
        }

        public string GetAttributeValue(string stName)
        {
            return HasAttribute(stName) ? (string)_attributes[stName] : null;
        }

        public void AddAttribute(string stName, string stValue)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (_attributes == null)
                _attributes = new Hashtable();
            _attributes[stName] = stValue;
        }

        /// <summary>Adds an attribute without a value.</summary>
        public void AddAttribute(string stName)
        {
            AddAttribute(stName, string.Empty);
        }

        public void RemoveAttribute(string stName)
        {
            if (HasAttribute(stName))
                _attributes.Remove(stName);
        }
        #endregion

        /// <summary>Copies this item's values and attributes into the given item (the duplicate has no children: the
        /// selection duplicates an item and then adds the selected children to it).</summary>
        protected virtual void DuplicateBase(DataSourceItemBase duplicate)
        {
            duplicate._stName = _stName;
            duplicate._stOriginalName = _stOriginalName;
            duplicate._stQualifiedName = _stQualifiedName;
            duplicate._guid = _guid;
            duplicate._stIcon = _stIcon;
            duplicate._bStructured = _bStructured;
            duplicate._icon = _icon;
            duplicate._attributes = _attributes == null ? null : new Hashtable(_attributes);
        }
    }
}
