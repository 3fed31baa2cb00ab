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
    public interface IManagedLibraryManager7 : IManagedLibraryManager6 { }
    public interface IManagedLibraryManager8 : IManagedLibraryManager7 { }
    public interface IManagedLibraryManager9 : IManagedLibraryManager8 { }
}
