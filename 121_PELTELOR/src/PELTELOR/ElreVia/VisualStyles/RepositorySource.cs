#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

#endregion


namespace PELTELOR.ElreVia.VisualStyles
{
    /// <summary>
    /// A named folder of styles laid out as
    /// &lt;root&gt;/&lt;company&gt;/&lt;name&gt;/&lt;version&gt;/styledef.xml, with format info
    /// kept in the root. Name, root folder and the internal flag are persisted.
    /// </summary>
    [StorageVersion("3.4.4.0")]
    [TypeGuid("{A35ACFFF-2116-466f-9B53-BBF165148271}")]
    public class RepositorySource : GenericObject2, IRepositorySource
    {
        internal const string StyleFileName = "styledef.xml";

        // versioning info for the folder structure; kept indep. from assembly versioning
        internal const int MajorRepositoryVersion = 1;
        /// <summary>
        /// The format info in the root must match both numbers exactly, or install and uninstall
        /// throw.
        /// </summary>
        internal const int MinorRepositoryVersion = 0;

        #region Constructors
        public RepositorySource(string stName)
        {
            CheckNameAndThrow(stName);
            _stName = stName;
        }
        /// <summary>
        /// Leaves Name and RootFolder null until they are set.
        /// </summary>
        public RepositorySource()
        {
        }
        #endregion

        [StorageVersion("3.4.4.0"), DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("Name")] 
        private string _stName;
        
        [StorageVersion("3.4.4.0"), DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("Location")] 
        private string _stRootFolder;

        [StorageVersion("3.4.4.0"), DefaultDuplication(DuplicationMethod.Deep), DefaultSerialization("Internal")] 
        private bool _bInternal;

        #region IRepositorySource Members
        public string Name
        {
            get
            {
                return _stName;
            }
            set
            {
                CheckNameAndThrow(value);
                // The name is checked before the internal flag, so an invalid name is reported
                // even on an internal source.
                if (Internal)
                    throw new VisualStylesRepositoryNoEditInternalException();
                _stName = value;
            }
        }

        public string RootFolder
        {
            get
            {
                return _stRootFolder;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("RootFolder");
                // Internal sources reject changes of name and root. The Internal flag itself can
                // always be set.
                if (Internal)
                    throw new VisualStylesRepositoryNoEditInternalException();
                _stRootFolder = value;
            }
        }

        public bool Internal
        {
            get
            {
                return _bInternal;
            }
            set
            {
                _bInternal = value;
            }
        }

        public string GetFilePath(IVisualizationStyleIdentification ident)
        {
            if (ident == null)
                throw new ArgumentNullException("ident");

            // Null also when a file exists but cannot be parsed.
            if (FindStyleByIdent(ident) == null)
                return null;
            return StylePathFromIdent(ident); // <root>/<company>/<name>/<version>/StyleFileName
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region Install & Uninstall
        /// <summary>
        /// Replaces the whole version folder. On any failure the folder is removed, which also
        /// loses an earlier installation of the same version.
        /// </summary>
        internal void Install(IVisualizationStyle style, Stream stream, string stLocation)
        {
            IVisualizationStyleIdentification ident = style.Identification;
            bool bRepositoryValid = false;
            try
            {
                AssureRepository();
                bRepositoryValid = true;

                // get folder path from ident and test if there is one allready
                // if so delete it
                string stPath = FolderPathFromIdent(ident);
                // Removes every file of a previous installation of this exact version, including
                // images no longer referenced.
                if (Directory.Exists(stPath))
                    Directory.Delete(stPath, true);

                // on slow disks, the delete is flagged, so that the
                // CreateDir fails with 'dir deleted pending' exception.
                // Sleep-ing for 50ms seems to work
                System.Threading.Thread.Sleep(50);

                // create the folder
                if (!Directory.Exists(stPath))
                    Directory.CreateDirectory(stPath);

                // copy the file (with new Image file path):
                stream.Seek(0, SeekOrigin.Begin);
                // Images are copied before styledef.xml is written, so the style file appears only
                // after all images are in place.
                Stream reposStream = StylesParser.ReplaceImagePaths(stream);

                // copy all images
                CopyImages(style, stPath);

                // write out the styledef.xml
                reposStream.Seek(0, SeekOrigin.Begin);
                using (FileStream file = new FileStream(Path.Combine(stPath, StyleFileName), FileMode.Create, FileAccess.Write))
                    Utilities.CopyStream(reposStream, file);
            }
            catch (Exception ex)
            {
                string stFailedPath = FolderPathFromIdent(ident);
                if (bRepositoryValid && Directory.Exists(stFailedPath))
                    Directory.Delete(stFailedPath, true);
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InstallationFailed, DisplayNameHelper.BuildDisplayName(ident), ex.Message), ex);
            }
        }

        // copy the images from Images collection from style to folderPath
        void CopyImages(IVisualizationStyle style, string stDestDir)
        {
            foreach (IVisualizationStyleEntry entry in style.StyleEntries)
                if (entry.Type == VisualizationStyleEntryType.Image)
                {
                    IVisualizationStyleImage image = (IVisualizationStyleImage)entry.Value;
                    // The destination name is built from the entry key and the source path. It
                    // must stay inside the version folder, so a name with '..' segments is
                    // rejected.
                    string stFileName = Utilities.NormalizeImageFileName(entry.Key, image.ImageFilePath);
                    stFileName = Path.Combine(stDestDir, stFileName);
                    if (!IsPathInFolder(stDestDir, stFileName))
                        throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InvalidLocation, stFileName));
                    File.Copy(image.ImageFilePath, stFileName, true);
                    // Clears the read-only flag, because Directory.Delete with recursion fails on
                    // read-only files at the next reinstall or uninstall.
                    File.SetAttributes(stFileName, File.GetAttributes(stFileName) & ~FileAttributes.ReadOnly);
                }
        }

        internal void Uninstall(IVisualizationStyleIdentification ident)
        {
            try
            {
                // A missing or mismatching format info throws, so nothing is deleted from a folder
                // of another format.
                AssertValidFormatInfo(null);
                string stPath = FolderPathFromIdent(ident);
                // Throws if the version folder does not exist. The caller receives that as
                // VisualStylesRepositoryException.
                Directory.Delete(stPath, true);

                // delete also all empty up to the version folders:
                RecursivelyDeleteEmptyDirectories(Path.GetDirectoryName(stPath));
            }
            catch (Exception ex)
            {
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.UninstallFailed, DisplayNameHelper.BuildDisplayName(ident), ex.Message), ex);
            }
        }

        internal IVisualizationStyle FindStyleByIdent(IVisualizationStyleIdentification ident)
        {
            IVisualizationStyle style;
            if (File.Exists(StylePathFromIdent(ident)))
                try
                {
                    // A file that cannot be parsed counts as not installed.
                    style = StylesParser.ParseFile(StylePathFromIdent(ident));
                }
                catch
                {
                    style = null;
                }
            else
                return null;
            return style;
        }

        /// <summary>
        /// An ugly delete - no Uninstall, just frees up the space on disc
        /// </summary>
        internal void Destroy()
        {
            // Removes the root with the format info and all styles, and raises no events.
            Directory.Delete(_stRootFolder, true);
        }
        #endregion

        internal static string FolderPathFromIdent(string stRootFolder, IVisualizationStyleIdentification ident)
        {
            string stPath = Path.Combine(stRootFolder, ident.Company);
            stPath = Path.Combine(stPath, ident.Name);
            // Always four parts, e.g. company Co, name Style, version 1.2 with build 0 and
            // revision 0 gives <root>\Co\Style\1.2.0.0.
            stPath = Path.Combine(stPath, ident.Version.ToString(4));
            // Rejects parts that lead out of the root, such as '..' or a rooted company name,
            // which Path.Combine would otherwise accept.
            if (!IsPathInFolder(stRootFolder, stPath))
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InvalidLocation, stPath));
            return stPath;
        }

        private static bool IsPathInFolder(string stFolder, string stPath)
        {
            // An empty folder means the current directory. The trailing separator keeps
            // "C:\Styles2\x" from matching base "C:\Styles". The folder itself does not match, and
            // the comparison ignores case.
            string stBase = string.IsNullOrEmpty(stFolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(stFolder);
            stBase = stBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(stPath).StartsWith(stBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the root and writes the current format info on first use. An existing root with
        /// other format info throws.
        /// </summary>
        private void AssureRepository()
        {
            if (!Directory.Exists(_stRootFolder))
                Directory.CreateDirectory(_stRootFolder);
            FormatInfo format = FormatInfo.FromFolder(_stRootFolder);
            if (format==null)
            {
                // Create format info
                format = new FormatInfo(MajorRepositoryVersion, MinorRepositoryVersion);
                format.ToFolder(_stRootFolder);
            }
            else
            {
                // Verify version
                AssertValidFormatInfo(format);            
            }
        }

        private void AssertValidFormatInfo(FormatInfo optFormatInfo)
        {
            // Null means the format info is read from the root folder.
            if (optFormatInfo == null)
                optFormatInfo = FormatInfo.FromFolder(_stRootFolder);

            if (optFormatInfo == null)
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InvalidLocation, _stRootFolder));

            if (optFormatInfo.MajorVersion != MajorRepositoryVersion || optFormatInfo.MinorVersion != MinorRepositoryVersion)
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InvalidRepositoryVersion, _stRootFolder));
        }


        /// <summary>
        /// Deletes recursively all empty directories until a non empty folder is reached
        /// </summary>
        private void RecursivelyDeleteEmptyDirectories(string stPath)
        {
            // Both paths are normalized the same way so the string comparison detects the root.
            // The loop stops at the root or at the first folder that is not empty. The folders
            // themselves are named by their own (not lower-cased) path: file names are case-sensitive here.
            string stRootPath = Utilities.NormalizePath(_stRootFolder, true);

            // delete while the path is not the root path and above is empty
            while (Utilities.NormalizePath(stPath, true)!=stRootPath && Directory.GetFileSystemEntries(stPath).Length == 0)
            {
                Directory.Delete(stPath);
                stPath = Path.GetDirectoryName(stPath);
            }
        }

        #region Path help methods
        private string FolderPathFromIdent(IVisualizationStyleIdentification ident)
        {
            return FolderPathFromIdent(_stRootFolder, ident);
        }

        private string StylePathFromIdent(IVisualizationStyleIdentification ident)
        {
            return Path.Combine(FolderPathFromIdent(ident), StyleFileName);
        }
        #endregion

        /// <summary>
        /// Asserts that the Name passed in stName conforms to the IEC rules about valid identifiers (as used also for var names in ST)
        /// - may consist of alphanumeric characters  (A-Z,a-z,0-9) and the underline character '_'
        /// - must start with a letter,
        /// - begins and ends with an alphanumeric character (no double underscores ("__") are possible within the identifier):
        /// Special characters like space or dash are explicitly not supported. 
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If the name is null</exception>
        /// <exception cref="VisualStylesRepositoryException">If the name does not conform to the IEC spec.</exception>
        private void CheckNameAndThrow(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("RepositoryName");

            // Example: "Styles_1" passes, while "1Styles", "my styles" and "a__b" fail.
            if (!Utilities.IsValidIdentifier(stName))
                throw new VisualStylesRepositoryException(string.Format(Resources.Strings.InvalidName_IECIdentRequired, stName));
        }

        /// <summary>
        /// Returns all visualization styles of this repository.
        /// Avoids throwing excpetions for style files that cannot be parsed, so this
        /// way we can change our style file format in later versions 
        /// and this version still can list visualization styles installed by them. 
        /// All exceptions are catched and no identification returned for this cases.
        /// </summary>
        internal IEnumerable<IVisualizationStyleIdentification> GetAllStyles()
        {
            // A missing root gives an empty list. Every *.xml below the root is tried.
            List<IVisualizationStyleIdentification> idents = new List<IVisualizationStyleIdentification>();
            if (Directory.Exists(_stRootFolder))
                foreach (string stFile in Directory.GetFiles(_stRootFolder, "*.xml", SearchOption.AllDirectories))
                    try
                    {
                        // Files that fail to parse are skipped, including files of a newer or
                        // unknown format.
                        idents.Add(StylesParser.ParseFileIdentOnly(stFile));
                    }
                    catch (Exception) { } // just to make sure styles of later (unsupported) versions don't break this version
            return idents;
        }
    }
}
