/*
 * Packs visualization profile folders, extension folders or whole repository folders into zip
 * bytes for a project archive, and unpacks them again. ArchiveCategoryUtils holds the shared
 * helpers: looking up sources, profiles and extensions, building folder paths, zipping a folder
 * tree in memory, and extracting a stream through a temporary file. Three IProjectArchiveCategory
 * classes each encode what they archive into an item id string through an ArchiveId class, and
 * parse that string again on save, display and extract. On extract, an item that already exists is
 * offered for overwrite and removed first; the zip is then unpacked, and the result is checked and
 * loaded or registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;

using PELTELOR.ElreVia.Compression.Zip;
using PELTELOR.ElreVia.Compression.Checksums;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;


namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Stateless helpers used by all three archive categories; the only shared state is the static
    /// copy buffer used by CopyStream.
    /// </summary>
    static class ArchiveCategoryUtils
    {
        /// <summary>
        /// Scans the global source list and returns the first source whose name equals the argument
        /// with ordinal, case-sensitive string equality. Returns null when nothing matches; callers
        /// treat that as the cue to fall back or skip.
        /// </summary>
        public static IRepositorySource GetSourceByName(string stReposName)
        {
            if (stReposName == null)
                throw new ArgumentNullException("stReposName");
            foreach (IRepositorySource source in Common.VisualElementRepository.Sources)
            {
                if (source.Name == stReposName)
                    return source;
            }
            return null;
        }

        /// <summary>
        /// Returns the first source flagged Internal, or null; the profile and extension categories
        /// use it as the target when the repository named in an archive item is not present.
        /// </summary>
        public static IRepositorySource GetSystemRepository()
        {
            foreach (IRepositorySource source in Common.VisualElementRepository.Sources)
            {
                if (source.Internal)
                    return source;
            }
            return null;
        }

        /// <summary>
        /// Compares profile.Profile.Name ignoring case, so "Std" and "STD" match the same profile,
        /// and returns the first match or null.
        /// </summary>
        public static IRepositoryProfile FindProfileByName(IRepositorySource2 src, string stProfileName)
        {
            if (src == null)
                throw new ArgumentNullException("src");
            if (stProfileName == null)
                throw new ArgumentNullException("stProfileName");
            foreach (IRepositoryProfile profile in src.AvailableProfiles)
            {
                if (profile.Profile.Name.Equals(stProfileName, StringComparison.OrdinalIgnoreCase))
                    return profile;
            }
            return null;
        }

        /// <summary>
        /// Matches on DisplayName rather than Name, and only for entries whose Profile implements
        /// IVisualizationExtension; other entries are skipped. The source must also implement
        /// IRepositorySource3, otherwise an exception is thrown instead of null being returned.
        /// </summary>
        public static IRepositoryProfile FindExtensionByName(IRepositorySource2 src, string stExtensionName)
        {
            if (src == null)
                throw new ArgumentNullException("src");
            if (stExtensionName == null)
                throw new ArgumentNullException("stProfileName");
            if (!(src is IRepositorySource3))
                throw new ArgumentNullException("src");
            foreach (IRepositoryProfile profile in ((IRepositorySource3)src).AvailableExtensions)
            {
                if (profile.Profile is IVisualizationExtension && ((IVisualizationExtension)profile.Profile).DisplayName.Equals(stExtensionName, StringComparison.OrdinalIgnoreCase))
                    return profile;
            }
            return null;
        }

        /// <summary>
        /// Zips every file below the root, recursively, into an in-memory archive and returns its
        /// bytes. Entry names are relative to the root, and each entry carries its size, CRC and
        /// last write time before it is written. Expects the root without a trailing separator: for
        /// root C:\r and file C:\r\a\b.xml, removing length+1 characters gives the entry name
        /// a\b.xml. An empty folder yields an archive with no entries.
        /// </summary>
        public static byte[] CreateZippedFolderStructure(string stRootPath)
        {
            if (stRootPath == null)
                throw new ArgumentNullException("stRootPath");
            string[] stRepositoryFiles = Directory.GetFiles(stRootPath, "*.*", SearchOption.AllDirectories);
            ZipOutputStream zipOut = null;
            ChunkedMemoryStream tempfile = null;
            try
            {
                Crc32 crc = new Crc32();
                tempfile = new ChunkedMemoryStream();
                zipOut = new ZipOutputStream(tempfile);
                // Level 0 stores entries without compression.
                zipOut.SetLevel(0);
                foreach (string file in stRepositoryFiles)
                {
                    FileStream inputStream = null;
                    try
                    {
                        string stZippedFileName = file.Remove(0, stRootPath.Length + 1);
                        inputStream = File.OpenRead(file);
                        // Each file is read whole into memory, so that its CRC is known before
                        // PutNextEntry.
                        byte[] bytes = new byte[inputStream.Length];
                        inputStream.Read(bytes, 0, bytes.Length);
                        ZipEntry newEntry = new ZipEntry(stZippedFileName);
                        newEntry.DateTime = File.GetLastWriteTime(file);
                        newEntry.Size = inputStream.Length;
                        // Reset per file, so the CRC covers only the current file and not the ones
                        // before it.
                        crc.Reset();
                        crc.Update(bytes);
                        newEntry.Crc = crc.Value;
                        zipOut.PutNextEntry(newEntry);
                        zipOut.Write(bytes, 0, bytes.Length);
                    }
                    finally
                    {
                        if (inputStream != null)
                            inputStream.Close();
                    }
                }
            }
            finally
            {
                // Closing the zip stream finishes the archive, so ToArray below returns the
                // complete zip.
                if (zipOut != null)
                    zipOut.Close();
            }
            if (tempfile == null)
                throw new InvalidOperationException("No memory stream for creating visurepository archive");
            return tempfile.ToArray();
        }

        /// <summary>
        /// The archive stream is first copied to a temporary file, so that ZipFile can read it from
        /// a seekable file. Entries are extracted in archive order. Returns false as soon as one
        /// entry's overwrite prompt answers Cancel; entries written before that point stay on disk.
        /// Returns true when every entry was written or skipped.
        /// </summary>
        public static bool ExtractZippedFolderStructure(string stRootpath, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            string stTempFile = CreateTemporaryFileCopy(stream);
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(stTempFile, FileMode.Open, FileAccess.Read);
                ZipFile zip = new ZipFile(fileStream);
                foreach (ZipEntry zipEntry in zip)
                {
                    if (!ExtractZippedFile(stRootpath, zip, zipEntry, notifyHandler))
                        return false; // cancel
                }
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
                // Runs after the file handle is closed, because an open handle would block the
                // deletion. It runs on success, on cancel and on exceptions alike.
                SafeDeleteTempFile(stTempFile);
            }
            return true;
        }

        /// <summary>
        /// Example: repository path R and profile P give R\profiles\P.
        /// </summary>
        public static string ProfileFolder(string stReposPath, string stProfileName)
        {
            if (stReposPath == null)
                throw new ArgumentNullException("stReposPath");
            if (stProfileName == null)
                throw new ArgumentNullException("stProfileName");
            string stProfilesPath = Path.Combine(stReposPath, "profiles");
            return Path.Combine(stProfilesPath, stProfileName);
        }

        /// <summary>
        /// The name is split on ',', '(' and ')', so it must yield at least three parts. Example:
        /// "X, Y (Z)" splits into "X", " Y ", "Z" and "", and after trimming the result is
        /// R\extensions\Z\X\Y. A name without those separators throws IndexOutOfRangeException.
        /// </summary>
        public static string ExtensionFolder(string stReposPath, string stProfileName)
        {
            if (stReposPath == null)
                throw new ArgumentNullException("stReposPath");
            if (stProfileName == null)
                throw new ArgumentNullException("stProfileName");
            string stExtensionsPath = Path.Combine(stReposPath, "extensions");
            string[] parts = stProfileName.Split(new char[] { ',', '(', ')' });
            string result = Path.Combine(stExtensionsPath, parts[2].Trim());
            result = Path.Combine(result, parts[0].Trim());
            result = Path.Combine(result, parts[1].Trim());
            return result;
        }

        /// <summary>
        /// A single 64 KB buffer reused by every CopyStream call, instead of allocating one per
        /// copy.
        /// </summary>
        private static readonly byte[] s_buffer = new byte[1024 * 64];
        /// <summary>
        /// Creates a temporary file, copies the stream from its current position to its end into
        /// it, and returns the path. The caller then owns the file and must delete it. On any
        /// failure the file is closed and deleted before the exception is rethrown.
        /// </summary>
        private static string CreateTemporaryFileCopy(Stream stream)
        {
            string stTempFile = Path.GetTempFileName();
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(stTempFile, FileMode.Create, FileAccess.Write);
                CopyStream(stream, fileStream);
            }
            catch
            {
                if (fileStream != null)
                    fileStream.Close();
                SafeDeleteTempFile(stTempFile);
                throw;
            }
            finally
            {
                // On the failure path the stream was already closed in the catch block; closing a
                // FileStream again has no effect.
                if (fileStream != null)
                    fileStream.Close();
            }
            return stTempFile;
        }
        
        /// <summary>
        /// Copies until Read returns 0. Neither stream is rewound, so the copy starts at the
        /// source's current position.
        /// </summary>
        private static void CopyStream(Stream source, Stream dest)
        {
            int nBytesCount;
            while ((nBytesCount = source.Read(s_buffer, 0, s_buffer.Length)) > 0)
            {
                dest.Write(s_buffer, 0, nBytesCount);
            }
        }

        /// <summary>
        /// Tries up to 10 times, 250 ms apart, which is at most about 2.5 seconds of waiting. An
        /// IOException, such as a file that is still locked, is swallowed and retried; other
        /// exceptions propagate. If the file still exists after the last try, the method returns
        /// silently and leaves it behind.
        /// </summary>
        private static void SafeDeleteTempFile(string stFile)
        {
            const int NUMBER_OF_TRIES = 10;
            const int TIME_TO_WAIT = 250;
            for (int i = 0; i < NUMBER_OF_TRIES; i++)
            {
                try
                {
                    if (File.Exists(stFile))
                        File.Delete(stFile);
                }
                catch (IOException)
                {
                }
                if (!File.Exists(stFile))
                    return;
                Thread.Sleep(TIME_TO_WAIT);
            }
        }

        /// <summary>
        /// Joins the entry name to the root and refuses, with InvalidDataException, any entry whose
        /// full path would land outside the root. The prompt is raised only for existing files:
        /// Cancel returns false to stop the whole extraction, Skip returns true without writing,
        /// and any other answer falls through and overwrites the file.
        /// </summary>
        private static bool ExtractZippedFile(string stRootpath, ZipFile zip, ZipEntry zipEntry, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            string stDestFile = Path.Combine(stRootpath, zipEntry.Name);
            if (!IsInsideFolder(stRootpath, stDestFile))
                throw new InvalidDataException("Archive entry outside of destination folder: " + zipEntry.Name);
            if (File.Exists(stDestFile))
            {
                switch (notifyHandler.PromptOverwrite(stDestFile, null))
                {
                    case PromptOverwriteResult.Cancel:
                        return false;
                    case PromptOverwriteResult.Skip:
                        return true;
                }
            }
            DoExtract(stDestFile, zip, zipEntry);
            return true;
        }

        private static bool IsInsideFolder(string stRootpath, string stPath)
        {
            // An empty root counts as the current directory. A separator is appended so that a
            // sibling folder is not taken as inside: root C:\root must not match C:\rootX\f, and
            // C:\root\ rules that out. The comparison ignores case.
            string stRoot = Path.GetFullPath(stRootpath.Length == 0 ? "." : stRootpath);
            if (!stRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                stRoot += Path.DirectorySeparatorChar;
            return Path.GetFullPath(stPath).StartsWith(stRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates any missing parent folders first, since entry names can contain subfolders.
        /// FileMode.Create truncates an existing file before the entry is copied into it.
        /// </summary>
        private static void DoExtract(string stDestFile, ZipFile zip, ZipEntry zipEntry)
        {
            FileStream fileStream = null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(stDestFile));
                fileStream = new FileStream(stDestFile, FileMode.Create, FileAccess.Write);
                Stream zippedStream = zip.GetInputStream(zipEntry);
                CopyStream(zippedStream, fileStream);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }
    }

    /// <summary>
    /// Archives the folder of the active visualization profile as one item. The item id carries the
    /// repository name and the profile name.
    /// </summary>
    [Core.Components.TypeGuid("{56038349-74C1-4c08-A43A-78A2533B3E5E}")]
    public class ProjectArchiveCategory : IProjectArchiveCategory
    {
        #region IProjectArchiveCategory Members

        public string Description
        {
            get { return Strings.ArchiveReposProfile_Description; }
        }

        public string Name
        {
            get { return Strings.ArchiveReposProfile_Name; }
        }

        /// <summary>
        /// Resolves the repository by name and falls back to the internal repository. If a profile
        /// with the same name already exists, the user is prompted, and on overwrite that profile
        /// is deleted. The archive is then unpacked into the profile folder and the whole
        /// repository is checked for consistency. If the check fails, the messages are shown and
        /// the profile is not loaded, but true is still returned. Otherwise the profile is loaded
        /// and the created profiles are committed.
        /// </summary>
        public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            RepositorySource rep = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName) as RepositorySource;
            if (rep == null)
                rep = ArchiveCategoryUtils.GetSystemRepository() as RepositorySource;
            if (rep == null)
                throw new Exception("No Repository source existing");
            IRepositoryProfile existingProfile = ArchiveCategoryUtils.FindProfileByName(rep, id.ProfileName);
            if (existingProfile != null)
            {
                string stMessage = string.Format(Strings.ArchiveRepos_OverwritingExistingRepositoryProfile, id.ProfileName, id.RepositoryName);
                PromptOverwriteResult result = notifyHandler.PromptOverwrite(id.ProfileName, stMessage);
                switch (result)
                {
                    case PromptOverwriteResult.Cancel: return false;
                    case PromptOverwriteResult.Skip: return true;
                }
                // Reached only for answers other than Cancel and Skip.
                Common.VisualElementRepository.DeleteProfile(rep, existingProfile.Profile.Name);
            }
            // False here means a per-file overwrite prompt was cancelled during extraction.
            if (!ArchiveCategoryUtils.ExtractZippedFolderStructure(ArchiveCategoryUtils.ProfileFolder(rep.RootFolder, id.ProfileName), stream, notifyHandler))
                return false;
            string[] messages;
            if (!Common.VisualElementRepository.CheckConsistency(rep.RootFolder, rep.Name, out messages))
                Utilities.ShowConsistencyMessageBox(messages);
            else
            {
                VisualizationProfile profile = rep.GetVisualizationProfileAfterExtracting(id.ProfileName);
                profile.AssureProfileLoaded(true);
                rep.CommitOrDeleteCreatedProfiles();
            }
            return true;
        }

        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
        }

        public string GetArchiveItemDisplayName(string stArchiveItemId)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            return id.ProfileName;
        }

        /// <summary>
        /// Only the primary project gets an item, and at most one: the active profile, identified
        /// by the name of its containing source and its own name.
        /// </summary>
        public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
        {
            if (Core.SystemInstances.Engine.Projects.PrimaryProject == null || nProjectHandle != Core.SystemInstances.Engine.Projects.PrimaryProject.Handle)
                return new string[0]; // non active project -> no archive -> no objects

            VisualizationProfile profile = VisualProfileManager.Singleton.ActiveProfileNoAutomaticAssign;
            if (profile != null)
            {
                ArchiveId id = new ArchiveId(profile.ContainingSource.Name, profile.Name);
                return new string[] { id.ArchiveItemId };
            }
            return new string[0];
        }

        /// <summary>
        /// Zips the profile folder named by the id and writes the bytes to the stream at its
        /// current position.
        /// </summary>
        public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            IRepositorySource src = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName);
            Debug.Assert(src != null);
            string stProfileFolder = ArchiveCategoryUtils.ProfileFolder(src.RootFolder, id.ProfileName);
            byte[] archive = ArchiveCategoryUtils.CreateZippedFolderStructure(stProfileFolder);
            stream.Write(archive, 0, archive.Length);
        }

        public bool SelectByDefault
        {
            get { return false; }
        }

        #endregion

    }


    /// <summary>
    /// Encodes a repository name and a profile name as one item id. Each part is escaped for '|'
    /// and the parts are joined with '|'; for Main and Std the joined string is Main|Std.
    /// EscapePathChars is then applied to the whole string. Parsing unescapes the id and splits it
    /// on '|'.
    /// </summary>
    class ArchiveId
    {
        public ArchiveId(string stId)
        {
            if (stId == null)
                throw new ArgumentNullException("stId");

            _stId = stId;

            if (!Parse())
                throw new ArgumentException("stId");
        }

        /// <summary>
        /// Builds the id from its parts; the other constructor goes the other way and recovers the
        /// parts from an id string.
        /// </summary>
        public ArchiveId(string stReposName, string stProfileName)
        {
            if (stReposName == null)
                throw new ArgumentNullException("stReposName");
            if (stProfileName == null)
                throw new ArgumentNullException("stProfileName");

            _stReposName = stReposName;
            _stProfileName = stProfileName;
            Fill();
        }

        public string ArchiveItemId
        {
            get { return _stId; }
        }

        public string RepositoryName
        {
            get { return _stReposName; }
        }

        public string ProfileName
        {
            get { return _stProfileName; }
        }

        private void Fill()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            char[] escapeChars = new char[] { '|' };
            sb.Append(EscapeHelper.Escape(_stReposName, escapeChars));
            sb.Append('|');
            sb.Append(EscapeHelper.Escape(_stProfileName, escapeChars));
            _stId = EscapeHelper.EscapePathChars(sb.ToString());
        }

        /// <summary>
        /// Needs at least two parts and uses the first two; any further parts are ignored. Fewer
        /// than two makes the constructor throw ArgumentException.
        /// </summary>
        private bool Parse()
        {
            string stId = EscapeHelper.Unescape(_stId);
            string[] parts = stId.Split('|');
            if (parts.Length < 2)
                return false;
            _stReposName = parts[0];
            _stProfileName = parts[1];
            return true;
        }

        private string _stId;
        private string _stReposName;
        private string _stProfileName;
    }

    /// <summary>
    /// Archives each active extension as its own item. An item id carries the name of the
    /// extension's repository and its DisplayName; ExtensionFolder turns that DisplayName into the
    /// extension's folder path.
    /// </summary>
    [Core.Components.TypeGuid("{A232FB49-D4E0-4e3a-B21B-08A5526A6688}")]
    public class ExtensionsProjectArchiveCategory : IProjectArchiveCategory
    {
        public string Description
        {
            get { return Strings.ExtensionsArchiveReposProfile_Description; }
        }

        public string Name
        {
            get { return Strings.ExtensionsArchiveReposProfile_Name; }
        }

        /// <summary>
        /// Follows the same flow as the profile category, with four differences. The existing item
        /// is matched by DisplayName and deleted with DeleteExtension. Extraction goes into the
        /// extension folder. The consistency check covers only that folder. The extension is then
        /// looked up from the parts of its name: "X, Y (Z)" is passed as ("X", true, "Z", "Y").
        /// </summary>
        public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            RepositorySource rep = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName) as RepositorySource;
            if (rep == null)
                rep = ArchiveCategoryUtils.GetSystemRepository() as RepositorySource;
            if (rep == null)
                throw new Exception("No Repository source existing");
            IRepositoryProfile existingExtension = ArchiveCategoryUtils.FindExtensionByName(rep, id.ProfileName);
            if (existingExtension != null)
            {
                string stMessage = string.Format(Strings.Package_OverwritingExistingRepositoryExtension, id.ProfileName, id.RepositoryName);
                PromptOverwriteResult result = notifyHandler.PromptOverwrite(id.ProfileName, stMessage);
                switch (result)
                {
                    case PromptOverwriteResult.Cancel: return false;
                    case PromptOverwriteResult.Skip: return true;
                }
                Common.VisualElementRepository.DeleteExtension(rep, ((IVisualizationExtension)existingExtension.Profile).DisplayName);
            }
            if (!ArchiveCategoryUtils.ExtractZippedFolderStructure(ArchiveCategoryUtils.ExtensionFolder(rep.RootFolder, id.ProfileName), stream, notifyHandler))
                return false;
            List<string> messages = new List<string>();
            String stExtensionProfileFolder = ArchiveCategoryUtils.ExtensionFolder(rep.RootFolder, id.ProfileName);
            // Any message added by the checker counts as a failure: the messages are shown and the
            // extension is not loaded.
            FileSystemRepositoryProfileConsistencyChecker check = new FileSystemRepositoryProfileConsistencyChecker(rep.Name, id.ProfileName, false, true);
            check.CheckConsistency(stExtensionProfileFolder, messages, false);
            if (messages.Count > 0)
                Utilities.ShowConsistencyMessageBox(messages);
            else
            {
                string[] parts = id.ProfileName.Split(new char[] { ',', '(', ')' });
                VisualizationProfile profile = rep.GetVisualizationProfile(parts[0].Trim(), true, parts[2].Trim(), parts[1].Trim());
                profile.AssureProfileLoaded(true);
                rep.CommitOrDeleteCreatedProfiles();
            }
            return true;
        }

        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
        }

        public string GetArchiveItemDisplayName(string stArchiveItemId)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            return id.ProfileName;
        }

        /// <summary>
        /// Returns one id per active extension. Each entry is cast to VisualizationExtension, so an
        /// entry of another type throws InvalidCastException.
        /// </summary>
        public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
        {
            if (Core.SystemInstances.Engine.Projects.PrimaryProject == null || nProjectHandle != Core.SystemInstances.Engine.Projects.PrimaryProject.Handle)
                return new string[0]; // non active project -> no archive -> no objects

            IVisualizationProfile[] extensions = VisualProfileManager.Singleton.ActiveExtensions;
            if (extensions != null && extensions.Length > 0)
            {
                List<String> result = new List<String>();
                foreach (IVisualizationProfile prof in extensions)
                {
                    VisualizationExtension extension = (VisualizationExtension)prof;
                    ArchiveId id = new ArchiveId(extension.ContainingSource.Name, extension.DisplayName);
                    result.Add(id.ArchiveItemId);
                }
                return result.ToArray();
            }
            return new string[0];
        }

        /// <summary>
        /// Zips the extension folder named by the id and writes the bytes to the stream at its
        /// current position.
        /// </summary>
        public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            IRepositorySource src = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName);
            Debug.Assert(src != null);
            string stExtensionFolder = ArchiveCategoryUtils.ExtensionFolder(src.RootFolder, id.ProfileName);
            byte[] archive = ArchiveCategoryUtils.CreateZippedFolderStructure(stExtensionFolder);
            stream.Write(archive, 0, archive.Length);
        }

        public bool SelectByDefault
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Offers no items for new archives, since GetArchiveItemIds is always empty. It still saves
    /// and restores whole repository folders for ids that carry a repository's name, path, internal
    /// flag and list position. After every item is extracted, FinishArchiveItems restores the
    /// sources' order.
    /// </summary>
    [Core.Components.TypeGuid("{676094E5-7793-40e2-B152-23D7405508BB}")]
    public class ObsoleteProjectArchiveCategory : IProjectArchiveCategory
    {
        public string Name
        {
            get { return Strings.ArchiveRepos_Name; }
        }

        public string Description
        {
            get { return Strings.ArchiveRepos_Description; }
        }

        public IEnumerable<string> GetArchiveItemIds(int nProjectHandle)
        {
            return new string[0];
        }

        public string GetArchiveItemDisplayName(string stArchiveItemId)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            return id.RepositoryName;
        }

        public void SaveArchiveItem(int nProjectHandle, string stArchiveItemId, Stream stream)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            // The path comes straight from the id, so no repository lookup is needed to save.
            byte[] archive = ArchiveCategoryUtils.CreateZippedFolderStructure(id.RepositoryPath);
            stream.Write(archive, 0, archive.Length);
        }

        /// <summary>
        /// If a source with the archived name exists, the user is prompted; on overwrite the source
        /// is removed, and its existing root folder, not the archived path, becomes the extraction
        /// target. Without such a source the archived path is used. After a full extraction the
        /// repository is added again with the archived name and internal flag.
        /// </summary>
        public bool ExtractArchiveItem(string stProjectFilePath, string stArchiveItemId, Stream stream, IExtractProjectArchiveNotifyHandler notifyHandler)
        {
            ArchiveId id = new ArchiveId(stArchiveItemId);
            IRepositorySource source = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName);
            if (source != null)
            {
                PromptOverwriteResult result = notifyHandler.PromptOverwrite(id.RepositoryName, string.Format(Strings.ArchiveRepos_OverwritingExistingRepository, id.RepositoryName));
                switch (result)
                {
                    case PromptOverwriteResult.Cancel: return false;
                    case PromptOverwriteResult.Skip: return true;
                }
                Common.VisualElementRepository.Sources.RemoveRepositorySource(source, true);
            }
            string stPath = id.RepositoryPath;
            if (source != null)
                stPath = source.RootFolder;
            if (!ArchiveCategoryUtils.ExtractZippedFolderStructure(stPath, stream, notifyHandler))
                return false;
            InsertExtractedRepository(id, stPath);
            return true;
        }

        public void FinishArchiveItems(string stProjectFilePath, string[] stArchiveItemIds)
        {
            // Runs after all items are extracted, so every source to be moved is registered again
            // by then.
            DoOrderRepositories(stArchiveItemIds);
        }

        private void InsertExtractedRepository(ArchiveId id, string stPath)
        {
            Common.VisualElementRepository.Sources.AddRepositorySource(id.RepositoryName, stPath, id.Internal);
        }

        /// <summary>
        /// Parses all ids, sorts them by stored position in ascending order, and moves each source
        /// that still exists to its position. Example: items with positions 2, 0 and 1 are moved in
        /// the order 0, 1, 2, so lower slots are filled before higher ones. Ids whose source is
        /// missing are skipped.
        /// </summary>
        private void DoOrderRepositories(string[] stArchiveItemIds)
        {
            ArchiveId[] ids = new ArchiveId[stArchiveItemIds.Length];
            for (int i = 0; i < stArchiveItemIds.Length; i++)
                ids[i] = new ArchiveId(stArchiveItemIds[i]);
            Array.Sort(ids, ArchiveIdSortAscending);
            foreach (ArchiveId id in ids)
            {
                IRepositorySource source = ArchiveCategoryUtils.GetSourceByName(id.RepositoryName);
                if (source != null)
                    Common.VisualElementRepository.Sources.MoveRepositorySource(source, id.OrdnerNumber);
            }
        }

        /// <summary>
        /// A negative result puts id1 first. Example: positions 1 and 3 give -2.
        /// </summary>
        private int ArchiveIdSortAscending(ArchiveId id1, ArchiveId id2)
        {
            Debug.Assert(id1 != null && id2 != null);
            return id1.OrdnerNumber - id2.OrdnerNumber;
        }

        public bool SelectByDefault
        {
            get { return false; }
        }

        /// <summary>
        /// Encodes four fields as name|path|flag|position, each escaped for '|', then applies
        /// EscapePathChars to the whole. For example, Repo, C:\x, true and 3 become
        /// Repo|C:\x|True|3 before that last step. bool.ToString writes True or False, which
        /// bool.Parse reads back.
        /// </summary>
        internal class ArchiveId
        {
            public ArchiveId(string stId)
            {
                if (stId == null)
                    throw new ArgumentNullException("stId");

                _stId = stId;

                if (!Parse())
                    throw new ArgumentException("stId");
            }

            public ArchiveId(string stReposName, string stReposPath, bool bInternal, int iOrder)
            {
                if (stReposName == null)
                    throw new ArgumentNullException("stReposName");
                if (stReposName == null)
                    throw new ArgumentNullException("stReposPath");

                _stReposPath = stReposPath;
                _stReposName = stReposName;
                _bInternal = bInternal;
                _iOrder = iOrder;
                Fill();
            }

            public string ArchiveItemId
            {
                get { return _stId; }
            }

            public string RepositoryName
            {
                get { return _stReposName; }
            }

            public string RepositoryPath
            {
                get { return _stReposPath; }
            }

            public bool Internal
            {
                get { return _bInternal; }
            }

            public int OrdnerNumber
            {
                get { return _iOrder; }
            }

            private void Fill()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                char[] escapeChars = new char[] { '|' };
                sb.Append(EscapeHelper.Escape(_stReposName, escapeChars));
                sb.Append('|');
                sb.Append(EscapeHelper.Escape(_stReposPath, escapeChars));
                sb.Append('|');
                sb.Append(EscapeHelper.Escape(_bInternal.ToString(), escapeChars));
                sb.Append('|');
                sb.Append(EscapeHelper.Escape(_iOrder.ToString(), escapeChars));
                _stId = EscapeHelper.EscapePathChars(sb.ToString());
            }

            /// <summary>
            /// Fewer than four parts returns false, which the constructor turns into
            /// ArgumentException. A flag or position that cannot be parsed throws FormatException
            /// from bool.Parse or int.Parse instead.
            /// </summary>
            private bool Parse()
            {
                string stId = EscapeHelper.Unescape(_stId);
                string[] parts = stId.Split('|');
                if (parts.Length < 4)
                    return false;
                _stReposName = parts[0];
                _stReposPath = parts[1];
                _bInternal = bool.Parse(parts[2]);
                _iOrder = int.Parse(parts[3]);
                return true;
            }

            private string _stId;
            private string _stReposName;
            private string _stReposPath;
            private int _iOrder;
            private bool _bInternal;
        }
    }
}
