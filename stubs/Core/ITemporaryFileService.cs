// Part of the stand-in for the platform: the engine's temporary files (IEngine8.TemporaryFileService).
namespace PELTELOR.ElreVia.Core
{
    public interface ITemporaryFileService
    {
        /// <summary>The path of a new temporary file (not yet created) with the prefix in its name
        /// and the extension.</summary>
        string GetTempFile(string stPrefix, string stExtension);

        /// <summary>The path of a new, empty temporary folder with the name.</summary>
        string GetTempFolder(string stName);
    }
}
