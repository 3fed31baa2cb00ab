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
    }

    /// <summary>The repository locations, in their search order.</summary>
    public interface IRepositorySourceCollection : IEnumerable<IRepositorySource>
    {
        IRepositorySource AddRepositorySource(string stName, string stRootfolder, bool bInternal);
        void RemoveRepositorySource(IRepositorySource src, bool bDestroy);
        void MoveRepositorySource(IRepositorySource src, int iNewIndex);
    }

    public interface IRepositorySource
    {
        string Name { get; }
    }

    /// <summary>An installed visualization style.</summary>
    public interface IVisualizationStyle
    {
    }
}
