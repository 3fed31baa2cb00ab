// Part of the stand-in for the platform: packs a folder into a zip archive and unpacks one into a folder.
using System;
using System.IO;
using System.IO.Compression;

namespace PELTELOR.ElreVia.Compression
{
    public static class ZipUtil
    {
        /// <summary>Packs the files of the folder (with bRecursive those of its subfolders too, under
        /// their relative paths) into a new archive; false where the folder doesn't exist or the
        /// archive can't be written.</summary>
        public static bool ZipDirectory(string stDirectory, string stArchive, bool bRecursive)
        {
            if (!Directory.Exists(stDirectory))
                return false;
            try
            {
                string stRoot = Path.GetFullPath(stDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (File.Exists(stArchive))
                    File.Delete(stArchive);
                using (ZipArchive archive = ZipFile.Open(stArchive, ZipArchiveMode.Create))
                {
                    foreach (string stFile in Directory.GetFiles(stRoot, "*", bRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        if (Path.GetFullPath(stFile) == Path.GetFullPath(stArchive))
                            continue;
                        archive.CreateEntryFromFile(stFile, stFile.Substring(stRoot.Length).Replace(Path.DirectorySeparatorChar, '/'));
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Unpacks the archive into the folder (made where it doesn't exist); files there are overwritten.</summary>
        public static void Unzip(string stArchive, string stDirectory)
        {
            Directory.CreateDirectory(stDirectory);
            string stRoot = Path.GetFullPath(stDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive archive = ZipFile.OpenRead(stArchive))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string stPath = Path.GetFullPath(Path.Combine(stRoot, entry.FullName));
                    if (!stPath.StartsWith(stRoot))
                        continue;
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(stPath);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(stPath));
                    entry.ExtractToFile(stPath, true);
                }
            }
        }
    }
}
