// Part of the stand-in for the platform: the form in which the CANopen online page (part 032) asks the library
// manager for a library (its repository passed by ref).
namespace PELTELOR.ElreVia.LibManObject
{
    public static class ManagedLibraryManagerCallForms
    {
        public static IManagedLibrary FindLibrary(this IManagedLibraryManager manager, string stDisplayName, ref IManagedLibraryRepository repos)
        {
            return manager.FindLibrary(stDisplayName, out repos);
        }
    }
}
