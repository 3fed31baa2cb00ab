/*
 * Installs a whole directory tree from an extracted package below a target folder and removes it
 * again. The target folder is resolved as for a file item: through a "$n" target directory
 * definition or as a literal path, with environment variables expanded. GetTargetPath then appends
 * the archive path, or only its last segment. CreateTarget copies the tree recursively with
 * CopyDirectory, overwriting existing files. DeleteTarget removes the target tree plus any parent
 * folders left empty. Checksums are computed over the extracted and the installed directory.
 */
using System;
using System.Xml.Schema;
using System.Xml;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    class FolderItem : AbstractItem, IFolderItem2, IPathBasedItem, IHasAssociatedOnlineHelpTopic
    {

        /// <summary>
        /// Returns the raw text when bExpand is false. Otherwise it uses the context's directory
        /// for an id of 0 or more, which needs a non-null context, or the literal text, then
        /// expands environment variables.
        /// </summary>
        public string GetTargetDirectory(IPackageInstallationContext context, bool bExpand)
        {
            if (!bExpand)
                return _stTargetDirectory;

            string st;
            if (_nTargetDirectoryId >= 0)
            {
                if (context == null)
                    throw new ArgumentNullException("context");
                st = context.GetTargetDirectory(_nTargetDirectoryId);
            }
            else
            {
                st = _stTargetDirectory;
            }
            Debug.Assert(st != null);
            st = Common.ExpandEnvironmentVariables(_env, st);
            return st;
        }

        [field: NonSerialized]
        public event PathChangedEventHandler PathChanged;

        #region Attributes

        [LocalizedDisplayName("PropertyGridFolderItemDisplayNameAttributePath"), LocalizedDescription("PropertyGridFolderItemDescriptionAttributePath")]
        [TypeConverter(typeof(PathConverter))]
        [Editor(typeof(FolderEditor),typeof(UITypeEditor))]
        [Mandatory(MandatoryCheckType.Path)]
        [Mandatory(MandatoryCheckType.DirectoryExits)]
        public IPath Path
        {
            get { return _path; }
            // The setter casts to the concrete Path, so another IPath implementation throws
            // InvalidCastException; PathChanged receives the old and the new path.
            set { 
                IPath oldPath = _path;
                _path = (Path)value; 
                if (PathChanged!=null) {
                    PathChanged(this, new PathChangedEventArgs(this, oldPath, _path));
                }
            }
        }



        [LocalizedDisplayName("PropertyGridFolderItemDisplayNameAttributeIgnoreArchiveFolder"), LocalizedDescription("PropertyGridFolderItemDescriptionAttributeIgnoreArchiveFolder")]
        public bool IgnoreArchiveFolder
        {
            get { return _bIgnoreArchiveFolder; }
            set { _bIgnoreArchiveFolder = value; }
        }

        [Browsable(false)]
        public override ItemKind Kind
        {
            get { return ItemKind.Folder; }
        }

        public override string GetKindText()
        {
            return Properties.Resources.FileItem;
        }

        public override string GetDataText()
        {
            return _path.ArchivePath;
        }

        [Browsable(false)]
        public int TargetDirectoryId
        {
            get { return _nTargetDirectoryId; }
        }

        // Platform: repräsentiert entweder eine TargetDirectoryDefinition oder ein arbitrary path
        [LocalizedDisplayName("PropertyGridFolderItemDisplayNameAttributeTargetFolder"), LocalizedDescription("PropertyGridFolderItemDescriptionAttributeTargetFolder")]
        [TypeConverter(typeof(TargetFolderConverter))]
        [Mandatory(MandatoryCheckType.String)]
        public string TargetFolder
        {
            get { return _stTargetDirectory; }
            set
            {
                // "$2" sets the id to 2; anything else, including null or a non-numeric suffix,
                // sets -1. No check against the package's definitions happens here.
                _stTargetDirectory = value;
                int nId;
                if (value != null && value.StartsWith("$") && int.TryParse(value.Substring(1), out nId))
                    _nTargetDirectoryId = nId;
                else
                    _nTargetDirectoryId = -1;
            }
        }
        #endregion


        #region IItemContainer Members
        public bool AcceptsChild(object child)
        {
            return false;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// The resolved target folder path is used as the data id.
        /// </summary>
        public override string GetDataId(IPackageInstallationContext context)
        {
            string stPath = GetTargetPath(context);
            return stPath;
        }

        public override string GetSourceChecksum(IPackageInstallationContext context)
        {
            return Common.CalculateDirectoryChecksum(_path.ExtractedLocalPath);
        }

        public override string GetTargetChecksum(IPackageInstallationContext context)
        {
            return Common.CalculateDirectoryChecksum(GetTargetPath(context));
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            string stTargetPath = GetTargetPath(context);

            // When the extracted source folder is missing or either path is empty, nothing is
            // copied and no exception is raised here.
            CopyDirectory(_path.ExtractedLocalPath, stTargetPath);
            bNeedRestart = false;
        }

        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            string stTargetPath = GetTargetPath(context);
            if (Directory.Exists(stTargetPath))
            {
                System.IO.Directory.Delete(stTargetPath, true);
            }

            // After the target tree is removed, this climbs upward and deletes each folder left
            // empty. Removing C:\T\a\Plugins when a holds nothing else deletes a as well, and the
            // climb stops at C:\T once C:\T has other entries.
            string stTargetDirectory = System.IO.Path.GetDirectoryName(stTargetPath);
            while (Directory.Exists(stTargetDirectory) && System.IO.Directory.GetFileSystemEntries(stTargetDirectory).Length == 0)
            {
                System.IO.Directory.Delete(stTargetDirectory);
                stTargetDirectory = System.IO.Path.GetDirectoryName(stTargetDirectory);
            }

            bNeedRestart = false;
        }

        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            CreateTarget(context, out bNeedRestart);
        }

        #endregion

        /// <summary>
        /// Example: target C:\T and archive path a\Plugins give C:\T\a\Plugins, or C:\T\Plugins
        /// with IgnoreArchiveFolder set. CombineWithinDirectory throws if the result leaves C:\T.
        /// </summary>
        private string GetTargetPath(IPackageInstallationContext context)
        {
            string stTargetDirectory = GetTargetDirectory(context, true);
            if (_bIgnoreArchiveFolder)
                return CombineWithinDirectory(stTargetDirectory, System.IO.Path.GetFileName(_path.ArchivePath));
            else
                return CombineWithinDirectory(stTargetDirectory, _path.ArchivePath);
        }

        #region Private Methods
        /// <summary>
        /// Each path is normalized to a full path with trailing separators trimmed. The combined
        /// path must then equal the directory or lie under it, compared case-insensitively, or
        /// InvalidOperationException is thrown.
        /// </summary>
        private static string CombineWithinDirectory(string stDirectory, string stRelativePath)
        {
            string stCombined = System.IO.Path.Combine(stDirectory, stRelativePath);
            string stBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(stDirectory) ? "." : stDirectory)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string stFull = System.IO.Path.GetFullPath(stCombined)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (!string.Equals(stFull, stBase, StringComparison.OrdinalIgnoreCase) &&
                !stFull.StartsWith(stBase + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(String.Format("The archive path '{0}' does not resolve to a location inside '{1}'.", stRelativePath, stDirectory));
            return stCombined;
        }

        internal FolderItem(IEnvironment env, XmlElement element, Package package)
        {
            if (env == null)
                throw new ArgumentNullException("env");
            if (element == null)
                throw new ArgumentNullException("element");
            if (package == null)
                throw new ArgumentNullException("package");

            _env = env;

            // Folder elements allow fewer children than File elements: there is no Overwrite and
            // no Id.
            XmlHelper.CheckAllowedElementsNoAttributes(element,
                "TargetFolder", "Path", "IgnoreArchiveFolder","Annotation");

            //read TargetFolder (can be a wildcard)
            XmlElement tfElement = XmlHelper.GetRequiredSingleElement(element, "TargetFolder");
            XmlHelper.CheckAllowedElementsNoAttributes(tfElement);
            _stTargetDirectory = tfElement.InnerText;

            // A "$n" folder must reference an existing target directory definition, otherwise an
            // XmlSchemaException is raised. A non-numeric suffix makes int.Parse throw
            // FormatException.
            if (_stTargetDirectory.StartsWith("$"))
            {
                _nTargetDirectoryId = int.Parse(_stTargetDirectory.Substring(1));
                if (package.FindTargetDirectoryDefinition(_nTargetDirectoryId) == null)
                    throw new XmlSchemaException(String.Format(Properties.Resources.UnresolvedTargetDirectoryDefinitionReference, _nTargetDirectoryId));
            }
            else
            {
                _nTargetDirectoryId = -1;
            }

            //read Path
            XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
            _path = new Path(pathElement, package, true);

            //read Annotation (optional)
            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");

            //read IgnoreArchiveFolder
            _bIgnoreArchiveFolder = XmlHelper.GetOptionalBoolElement(element, "IgnoreArchiveFolder", false);
        }

        /// <summary>
        /// Starts with an empty path and target folder and with IgnoreArchiveFolder on, so
        /// GetTargetPath uses only the last archive path segment.
        /// </summary>
        internal FolderItem()
        {
            _env = new EnvironmentImpl();
            _path = new Path("", false);
            _stTargetDirectory = string.Empty;
            _bIgnoreArchiveFolder = true;
        }

        /// <summary>
        /// Copies the files first, each replacing any existing file of the same name, then recurses
        /// into each subfolder with the matching destination path. Returns false without copying
        /// when either path is null or empty or the source folder does not exist. The destination
        /// folder is created as needed.
        /// </summary>
        private bool CopyDirectory(string stSource, string stDestination)
        {
            bool bRes = true;
			
			// some verification of the input paths is necessary before we can start copying them
			if(stSource == null || stSource == string.Empty || stDestination == null || stDestination == string.Empty)
				return false;

			// abort if source directory doesn´t exist
			if(!Directory.Exists(stSource))
				return false;

			// create destination directories if they does not exist
			if (!Directory.Exists(stDestination))
				Directory.CreateDirectory(stDestination);
			
			// copy the files
			foreach (string stFileName in Directory.GetFiles(stSource))
			{
				string stDestPath = System.IO.Path.Combine(stDestination, System.IO.Path.GetFileName(stFileName));
				File.Copy(stFileName, stDestPath, true); // overwrite is true
			}
			
			// copy recursively any found sub directories
			foreach (string stSubDir in Directory.GetDirectories(stSource))
			{
				string stDestPath = System.IO.Path.Combine(stDestination, System.IO.Path.GetFileName(stSubDir));
				bRes = CopyDirectory(stSubDir, stDestPath);
			}
			
			return bRes;
        }
       

        #endregion

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_Folder.htm";
        }

        /// <summary>
        /// True when Common.WriteAccess reports the resolved target folder path as not writable.
        /// </summary>
        private bool RequiresElevation(string txtTargetPath)
        {
            return !Common.WriteAccess(txtTargetPath);
        }

        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            string installationPath = GetTargetPath(context);
            return RequiresElevation(installationPath);
        }
        
        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return false;
        }
        #endregion

        private IEnvironment _env;
        private string _stTargetDirectory;
        private int _nTargetDirectoryId;
        private IPath _path;
        private bool _bIgnoreArchiveFolder;
    }
}
