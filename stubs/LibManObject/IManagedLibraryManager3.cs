// Part of the stand-in for the platform: the managed library manager (part 027) as far as the
// scripting parts save a project as a compiled library through it.
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryManager3 : IManagedLibraryManager2
    {
        void SavePrimaryProjectAsCompiledLibrary(string stPath);
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryManager4 : IManagedLibraryManager3 { }
    public interface IManagedLibraryManager5 : IManagedLibraryManager4
    {
        ILibraryProfileManager LibraryProfileMgr { get; }
    }
    public interface IManagedLibraryManager6 : IManagedLibraryManager5 { }
    public interface IManagedLibraryManager7 : IManagedLibraryManager6
    {
        /// <summary>Moves the libraries that the blacklist names out of the repositories; their display names.</summary>
        string[] MoveBlacklistLibrariesIntoQuarantine(PELTELOR.ElreVia.Core.IProgressCallback callback);
    }
    public interface IManagedLibraryManager8 : IManagedLibraryManager7
    {
        /// <summary>Bundles the installations into the repository until EndCompoundOperation.</summary>
        void BeginCompoundOperation(IManagedLibraryRepository repos);
        void EndCompoundOperation(IManagedLibraryRepository repos);
    }
    public interface IManagedLibraryManager9 : IManagedLibraryManager8
    {
        /// <summary>As GetLibraryBrowser(callback); with bNewestVersionsOnly only the newest version of each library.</summary>
        PELTELOR.ElreVia.Controls.ILibraryBrowser GetLibraryBrowser(PELTELOR.ElreVia.Core.IProgressCallback callback, bool bNewestVersionsOnly);
    }
}
