// Part of the stand-in for the platform: a view that offers properties to the property view (IPropertyViewModelProvider, IPropertyViewComparer, IPropertyViewFilter, PropertyViewModelEventArgs).
using System;

namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewComparer
    {
    }

    public interface IPropertyViewFilter
    {
    }

    public class PropertyViewModelEventArgs : EventArgs
    {
        private IPropertyViewNode[] _nodes;
        private object[] _values;

        /// <summary>The changed nodes and their new values (same order).</summary>
        public PropertyViewModelEventArgs(IPropertyViewNode[] nodes, object[] values)
        {
            _nodes = nodes;
            _values = values;
        }

        /// <summary>The changed nodes and their new values as the property grid's model tells them (part 046).</summary>
        public PropertyViewModelEventArgs(IPropertyViewNode[] nodes, System.Collections.ArrayList values)
            : this(nodes, values.ToArray())
        {
        }

        public object[] Values
        {
            get { return _values; }
        }

        public IPropertyViewNode[] Nodes
        {
            get { return _nodes; }
        }
    }

    public delegate void PropertyViewModelEventHandler(object sender, PropertyViewModelEventArgs e);

    public interface IPropertyViewModelProvider
    {
        IPropertyViewNode GetPropertyRootNode();
        string ProviderName { get; }
        IPropertyViewNode[] PropertyRootNodes { get; }
        IPropertyViewComparer PropertyComparer { get; }
        IPropertyViewFilter PropertyFilter { get; }
        event PropertyViewModelEventHandler ChangedProperties;
        IPropertyView PropertyView { get; }
    }
}
