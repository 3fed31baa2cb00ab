// Part of the stand-in for the platform: file helpers that also take paths beyond the old length limit
// (here the framework's own file classes do the work).
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
    public static class LongPathFile
    {
        /// <summary>Creates (or empties) the file for reading and writing; it is deleted when the stream
        /// is closed.</summary>
        public static FileStream OpenTempFile(string stPath, int nBufferSize)
        {
            return new FileStream(stPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, nBufferSize, FileOptions.DeleteOnClose);
        }
    }
}
