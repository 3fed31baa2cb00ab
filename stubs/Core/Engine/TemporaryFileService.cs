// Part of the stand-in for the platform: the engine's temporary files, in a folder of this process
// under the system's temporary folder.
using System;
using System.Diagnostics;
using System.IO;

namespace PELTELOR.ElreVia.Core.Engine
{
    public class TemporaryFileService : ITemporaryFileService
    {
        private string _stFolder;

        public string GetTempFile(string stPrefix, string stExtension)
        {
            if (_stFolder == null)
            {
                _stFolder = Path.Combine(Path.GetTempPath(), "ElreVia", Process.GetCurrentProcess().Id.ToString());
                Directory.CreateDirectory(_stFolder);
            }
            return Path.Combine(_stFolder, stPrefix + "_" + Guid.NewGuid().ToString("N") + "." + stExtension.TrimStart('.'));
        }

        public string GetTempFolder(string stName)
        {
            string stFolder = Path.Combine(Path.GetDirectoryName(GetTempFile("folder", "tmp")), stName);
            Directory.CreateDirectory(stFolder);
            return stFolder;
        }
    }
}
