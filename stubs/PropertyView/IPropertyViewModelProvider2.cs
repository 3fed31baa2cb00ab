// Part of the stand-in for the platform: the later versions of a view that offers properties to the property
// view (IPropertyViewModelProvider2, 3, 4 and PropertyViewNodeExpansionType; part 046's PropertyView reads them).
using System;

namespace PELTELOR.ElreVia.PropertyView
{
    public enum PropertyViewNodeExpansionType
    {
        ExpandAll,
        CollapseAll,
        ExpandAsBefore
    }

    public interface IPropertyViewModelProvider2 : IPropertyViewModelProvider
    {
        /// <summary>The category the user filtered the view by (handed back when the provider leaves the view).</summary>
        string CategoryFilter { get; set; }

        bool ShowExpert { get; }

        string DefaultCategory { get; }
    }

    public interface IPropertyViewModelProvider3 : IPropertyViewModelProvider2
    {
        PropertyViewNodeExpansionType ExpansionType { get; }

        Guid PersistenceGuid { get; }

        string[] GetExpandedNodes(Guid persistenceGuid);

        void SetExpandedNodes(Guid persistenceGuid, string[] expandedNodes);
    }

    public interface IPropertyViewModelProvider4 : IPropertyViewModelProvider3
    {
        /// <summary>Whether the view's online help is the provider's own.</summary>
        bool UseProviderOnlineHelp { get; }
    }
}
