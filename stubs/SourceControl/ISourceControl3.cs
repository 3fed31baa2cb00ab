// Part of the stand-in for the platform: the source control service that checks a project out into a new
// project file (PELTELOR.ElreVia.SourceControl).
namespace PELTELOR.ElreVia.SourceControl
{
    public interface ISourceControl3 : ISourceControl
    {
        /// <summary>Checks the project at the location out into the folder and file and opens it; its handle, or a negative number.</summary>
        int CreateNewProjectFromSourceControl(string stHost, int nPort, string stLocation, string stDirectory, string stFileName);

        /// <summary>Lets the user pick a location in the repository; null if cancelled.</summary>
        string SelectLocation(System.Windows.Forms.IWin32Window owner, string stHost, int nPort, string stLocation);
    }
}
