// Part of the stand-in for the platform: packs files into a zip archive.
using System.IO;
using System.IO.Compression;

namespace PELTELOR.ElreVia.Compression
{
    public static class ZipHelper
    {
        /// <summary>
        /// Packs each file under the entry name at the same index; a level of 6 or more packs
        /// smallest, lower levels fastest.
        /// </summary>
        /// <summary>Packs each file under the entry name at the same index, smallest.</summary>
        public static void Pack(string stArchive, string[] files, string[] entryNames)
        {
            Pack(stArchive, files, entryNames, 9);
        }

        public static void Pack(string stArchive, string[] files, string[] entryNames, int nLevel)
        {
            if (File.Exists(stArchive))
                File.Delete(stArchive);
            CompressionLevel level = nLevel >= 6 ? CompressionLevel.Optimal : CompressionLevel.Fastest;
            using (ZipArchive zip = ZipFile.Open(stArchive, ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Length; i++)
                    zip.CreateEntryFromFile(files[i], entryNames[i], level);
            }
        }
    }
}
