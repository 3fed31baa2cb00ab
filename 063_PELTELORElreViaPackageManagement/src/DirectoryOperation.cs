using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// The file and folder operations of the package designer on the folder of the package it
    /// edits (Manager.Package): copies, moves and deletes, relative paths, and the folder of the
    /// localized files of the string and file tables (LocalizedFiles\&lt;id&gt;\&lt;culture&gt;).
    /// </summary>
    internal static class DirectoryOperation
    {
        internal static string LocalizedFilesPath
        {
            get { return System.IO.Path.Combine(Manager.Package.BaseDirectory, "LocalizedFiles"); }
        }

        internal static bool IsDirectory(string stPath)
        {
            return Directory.Exists(stPath);
        }

        /// <summary>The path relative to the base folder; a path outside it stays as it is.</summary>
        internal static string GetRelativePath(string stBaseDirectory, string stPath)
        {
            if (string.IsNullOrEmpty(stBaseDirectory) || string.IsNullOrEmpty(stPath) || !System.IO.Path.IsPathRooted(stPath))
                return stPath;
            string stBase = System.IO.Path.GetFullPath(stBaseDirectory).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string stFull = System.IO.Path.GetFullPath(stPath);
            return stFull.StartsWith(stBase, StringComparison.OrdinalIgnoreCase) ? stFull.Substring(stBase.Length) : stPath;
        }

        internal static void CreateDirectory(string stPath)
        {
            Directory.CreateDirectory(stPath);
        }

        /// <summary>Creates the folder where it is missing; true where it exists then.</summary>
        internal static bool CheckDirectoryExistsAndCreate(DirectoryInfo directory)
        {
            if (!directory.Exists)
                directory.Create();
            return Directory.Exists(directory.FullName);
        }

        internal static void FileCopy(string stSource, string stTarget)
        {
            FileCopy(stSource, stTarget, false);
        }

        internal static void FileCopy(string stSource, string stTarget, bool bOverwrite)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(stTarget)));
            File.Copy(stSource, stTarget, bOverwrite);
        }

        internal static void DeleteFile(string stPath)
        {
            if (File.Exists(stPath))
                File.Delete(stPath);
        }

        /// <summary>Copies the folder's files and subfolders into the target folder.</summary>
        internal static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(System.IO.Path.Combine(target.FullName, file.Name), true);
            foreach (DirectoryInfo sub in source.GetDirectories())
                CopyAll(sub, new DirectoryInfo(System.IO.Path.Combine(target.FullName, sub.Name)));
        }

        internal static void CopyFolder(string stSource, string stTarget)
        {
            CopyAll(new DirectoryInfo(stSource), new DirectoryInfo(stTarget));
        }

        internal static void MoveDirectory(string stSource, string stTarget)
        {
            Directory.Move(stSource, stTarget);
        }

        /// <summary>Deletes the folder if it holds nothing; true where it is gone then.</summary>
        internal static bool DeleteDirectoryIfEmpty(string stPath)
        {
            if (Directory.Exists(stPath) && !Directory.EnumerateFileSystemEntries(stPath).Any())
                Directory.Delete(stPath);
            return !Directory.Exists(stPath);
        }

        /// <summary>Deletes the empty folders below the folder, deepest first.</summary>
        internal static void DeleteEmptyDirectories(string stPath)
        {
            if (!Directory.Exists(stPath))
                return;
            foreach (string stSub in Directory.GetDirectories(stPath))
            {
                DeleteEmptyDirectories(stSub);
                DeleteDirectoryIfEmpty(stSub);
            }
        }

        /// <summary>The folder of the localized files of a table entry, created where it is missing.</summary>
        internal static string CreateLocalizedFilesDirectory(string stId)
        {
            string stPath = System.IO.Path.Combine(LocalizedFilesPath, stId);
            Directory.CreateDirectory(stPath);
            return stPath;
        }

        /// <summary>Copies a file into the culture's folder below the entry's folder (the neutral
        /// culture's files lie in the entry's folder itself); the copy's path.</summary>
        internal static string CopyLocalizedFile(CultureInfo culture, string stDirectory, string stFile)
        {
            if (string.IsNullOrEmpty(stFile) || !File.Exists(stFile))
                return stFile;
            string stFolder = (culture is NeutralCulture || culture.Name.Length == 0) ? stDirectory : System.IO.Path.Combine(stDirectory, culture.Name);
            string stTarget = System.IO.Path.Combine(stFolder, System.IO.Path.GetFileName(stFile));
            if (!string.Equals(System.IO.Path.GetFullPath(stFile), System.IO.Path.GetFullPath(stTarget), StringComparison.OrdinalIgnoreCase))
                FileCopy(stFile, stTarget, true);
            return stTarget;
        }

        /// <summary>Deletes the culture's folders of the entries.</summary>
        internal static void DeleteCultureFiles(string[] ids, CultureInfo culture, string stLocalizedFilesPath)
        {
            foreach (string stId in ids)
            {
                string stFolder = System.IO.Path.Combine(System.IO.Path.Combine(stLocalizedFilesPath, stId), culture.Name);
                if (culture.Name.Length > 0 && Directory.Exists(stFolder))
                    Directory.Delete(stFolder, true);
            }
        }

        /// <summary>Deletes the folders of the localized files whose entry is no longer in the table.</summary>
        internal static void DeleteUnusedLocalizedFilesDirectories(string[] ids)
        {
            if (!Directory.Exists(LocalizedFilesPath))
                return;
            foreach (string stFolder in Directory.GetDirectories(LocalizedFilesPath))
            {
                if (!ids.Contains(System.IO.Path.GetFileName(stFolder)))
                    Directory.Delete(stFolder, true);
            }
        }
    }

    /// <summary>The neutral language of the designer's string and file tables.</summary>
    internal class NeutralCulture : CultureInfo
    {
        public NeutralCulture()
            : base(string.Empty)
        {
        }

        public override string DisplayName
        {
            get { return Properties.Resources.Language; }
        }
    }
}
