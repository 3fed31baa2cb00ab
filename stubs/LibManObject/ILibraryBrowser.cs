// Part of the stand-in for the platform: the library browser (the libraries of the repositories with
// their top-level nodes, as part 027 caches them).
namespace PELTELOR.ElreVia.Controls
{
    public interface ILibraryBrowser
    {
        PELTELOR.ElreVia.LibManObject.ILibraryBrowserLibrary[] Libraries { get; }
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryBrowserLibrary
    {
        string Name { get; }
        ILibraryBrowserNode[] Nodes { get; }
    }

    /// <summary>An object of a library as the library browser shows it.</summary>
    public interface ILibraryBrowserNode
    {
        string Name { get; }
        System.Guid ObjectGuid { get; }
        ILibraryBrowserNode Parent { get; }
        ILibraryBrowserNode[] Nodes { get; }
        string Comment { get; }
        bool IsHidden { get; }
        bool ProvidesLanguageModel { get; }
    }

    public interface ILibraryBrowserNode2 : ILibraryBrowserNode
    {
        bool IsExcludedFromBuild { get; }
    }
}
