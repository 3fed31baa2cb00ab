// Part of the stand-in for the platform: helpers for files and folders.
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
    public static class FileSystemHelper
    {
        /// <summary>Creates the folder and its parents where they don't exist.</summary>
        public static void CreateDirectoryIfNotExisting(string stPath)
        {
            if (!Directory.Exists(stPath))
                Directory.CreateDirectory(stPath);
        }
    }
}
