// Part of the stand-in for the platform: a library repository (implemented by part 027).
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryRepository
    {
        string Name { get; set; }
        /// <summary>Setting it moves the repository to that folder.</summary>
        string RootFolder { get; set; }
        bool Editable { get; }
        event ManagedLibraryEventHandler Installed;
        event ManagedLibraryEventHandler Uninstalled;
    }

    public interface IManagedLibraryRepository2 : IManagedLibraryRepository
    {
        string GetFilePath(IManagedLibrary library);
    }

    public interface IManagedLibraryRepository3 : IManagedLibraryRepository2
    {
        /// <summary>The repository's library profile, new (for writing) or existing (for reading).</summary>
        System.IO.Stream CreateLibraryProfileStream();
        System.IO.Stream OpenLibraryProfileStream();
    }

    public interface IManagedLibraryRepository4 : IManagedLibraryRepository3
    {
        /// <summary>Moves a library that can't be read out of the repository.</summary>
        void MoveLibraryIntoQuarantine(IManagedLibrary library);
    }

    public interface IManagedLibraryRepository5 : IManagedLibraryRepository4
    {
        bool OmitUpdateLibraryBrowserCache { get; set; }
    }
}
