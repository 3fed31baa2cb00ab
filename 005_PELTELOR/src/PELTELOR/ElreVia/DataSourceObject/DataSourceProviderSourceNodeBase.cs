/*
 * Base tree node for the source picker: each node holds a name, an icon and a parent link, and
 * stores its children in the untyped list inherited from CollectionBase. Add and Remove keep the
 * parent link in step with list membership. Children returns a copied array, so callers can't
 * change the list through it. Subclasses decide Selectable and fill their children through Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Common base class for IDataSource provider source nodes
    ///  </summary>
    internal abstract class DataSourceProviderSourceNodeBase :
        CollectionBase,
        IDataSourceProviderSourceNode
    {
        /// <summary>
        /// Tells the provider whether this node may be chosen as its source;
        /// StandardPLCDataSourceProviderBase.ProviderSource rejects nodes that return false.
        /// </summary>
        public abstract bool Selectable
        {
            get;
        }

        private Icon _icon;
        private string _stName;
        private IDataSourceProviderSourceNode _parent;

        // IDataSourceProvider members
        public IDataSourceProviderSourceNode[] Children
        {
            get
            {
                // A snapshot: later Add or Remove calls don't change an array already returned.
                IDataSourceProviderSourceNode[] children = new IDataSourceProviderSourceNode[List.Count];
                List.CopyTo(children, 0);
                return children;
            }
        }

        public virtual string Name
        {
            get { return _stName; }
            set { _stName = value; }
        }

        public virtual IDataSourceProviderSourceNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public virtual Icon Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public void Add(IDataSourceProviderSourceNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // The cast is needed to set Parent, so only nodes derived from this class are
            // accepted. Add does no duplicate check, so adding the same node twice lists it twice.
            if ((node is DataSourceProviderSourceNodeBase) == false)
                throw new ArgumentException("node");

            ((DataSourceProviderSourceNodeBase)node).Parent = this;

            List.Add(node);
        }

        public bool Contains(IDataSourceProviderSourceNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Uses the list's equality-based Contains, so the match depends on the nodes' Equals.
            return List.Contains(node);
        }

        public void Remove(IDataSourceProviderSourceNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // The parent link is cleared before the node leaves the list.
            if ((node is DataSourceProviderSourceNodeBase) == false)
                throw new ArgumentException("node");

            ((DataSourceProviderSourceNodeBase)node).Parent = null;

            List.Remove(node);
        }
    }


}
