// Part of the stand-in for the platform: a further file type offered by the platform's File > Open dialog
// (IAdditionalFileOpenDialogFilter of the platform's file commands); the plug-in opens a file of its type.
namespace PELTELOR.ElreVia.FileCommands
{
    public interface IAdditionalFileOpenDialogFilter
    {
        bool Enabled { get; }

        /// <summary>"description|pattern", as file dialog filters take it.</summary>
        string FileFilter { get; }

        void Open(string fileName);
    }
}
