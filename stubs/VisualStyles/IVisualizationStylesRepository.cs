// Part of the stand-in for the platform: the visualization styles repository's interfaces (its
// system instance is part 121's), as far as the repository tool manages styles with it.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IVisualizationStylesRepository
    {
        IRepositorySourceCollection Sources { get; }
        IVisualizationStyle InstallVisualizationStyle(IRepositorySource repository, string stFile);
        void UninstallVisualizationStyle(IRepositorySource repository, string stDisplayName);
        void UninstallVisualizationStyle(IRepositorySource repository, IVisualizationStyle style);
        IVisualizationStyle FindStyle(string stDisplayName, IRepositorySource repository);
        /// <summary>The style of the display name in any repository location.</summary>
        IVisualizationStyle FindStyle(string stDisplayName);
        /// <summary>The identification that a display name writes; null where it is no display name.</summary>
        IVisualizationStyleIdentification ParseDisplayName(string stDisplayName);
        /// <summary>Raised after a style was installed or uninstalled.</summary>
        event System.EventHandler InstallationChanged;
        /// <summary>The style in a style file, not installed.</summary>
        IVisualizationStyle CreateVisualizationStyle(string stFile);
        IEnumerable<IVisualizationStyleIdentification> GetAllStyles();
        IEnumerable<IVisualizationStyleIdentification> GetAllStyles(IRepositorySource repository);
        event System.EventHandler<RepositorySourceStyleEventArgs> StyleInstalled;
        event System.EventHandler<RepositorySourceStyleEventArgs> StyleUninstalled;
    }

    /// <summary>The repository locations, in their search order.</summary>
    public interface IRepositorySourceCollection : IEnumerable<IRepositorySource>
    {
        IRepositorySource AddRepositorySource(string stName, string stRootfolder, bool bInternal);
        void RemoveRepositorySource(IRepositorySource src, bool bDestroy);
        void MoveRepositorySource(IRepositorySource src, int iNewIndex);
        IRepositorySource this[int nIndex] { get; }
        int Count { get; }
    }

    public interface IRepositorySource
    {
        string Name { get; set; }
        string RootFolder { get; set; }
        bool Internal { get; }
        /// <summary>The file of an installed style in this location.</summary>
        string GetFilePath(IVisualizationStyleIdentification ident);
    }

    /// <summary>An installed visualization style.</summary>
    public interface IVisualizationStyle
    {
        IVisualizationStyleIdentification Identification { get; }

        bool TryGetEntry(string stKey, out IVisualizationStyleEntry entry);

        ILocalizationTable Localization { get; }

        ICollection<IVisualizationStyleEntry> StyleEntries { get; }
    }

    /// <summary>What names a visualization style.</summary>
    public interface IVisualizationStyleIdentification
    {
        string DisplayName { get; }
        string Name { get; }
        string Company { get; }
        System.Version Version { get; }
        string LocalizedName { get; }
        string LocalizedCompany { get; }
        string LocalizedDisplayName { get; }
    }
}
