// Part of the stand-in for the platform: a library repository (implemented by part 027).
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryRepository
    {
        string Name { get; }
        string RootFolder { get; }
        bool Editable { get; }
    }

    public interface IManagedLibraryRepository5 : IManagedLibraryRepository
    {
        bool OmitUpdateLibraryBrowserCache { get; set; }
    }
}
