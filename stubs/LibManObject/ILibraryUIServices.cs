// Part of the stand-in for the platform: the library dialogs offered as a service (part 083's
// LibraryUIServices).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryUIServices
    {
        /// <summary>The display name of the library the user picks, or null.</summary>
        string SelectLibrary(IWin32Window owner, string stFilter, string stTitle);

        /// <summary>Converts a library of another format with the converter and installs it into the repository; null where cancelled.</summary>
        IManagedLibrary ConvertAndInstallLibrary(IWin32Window owner, IManagedLibraryRepository repos, string stPath, System.Guid converterFactoryGuid);
    }
}
