// Part of the stand-in for the platform: the managed library manager (part 027) as far as the
// scripting parts save a project as a compiled library through it.
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryManager3
    {
        void SavePrimaryProjectAsCompiledLibrary(string stPath);
    }
}
