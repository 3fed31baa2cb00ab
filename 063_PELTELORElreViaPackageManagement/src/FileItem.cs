/*
 * Installs one file from an extracted package into a target folder and removes it again. The
 * target folder is either a "$n" reference to a target directory definition resolved through the
 * installation context, or a literal path; environment variables are expanded in both cases.
 * GetTargetPath joins that folder with the archive path, or only the file name when
 * IgnoreArchiveFolder is set, and rejects results outside the folder. CreateTarget copies only
 * when CheckOverwrite allows it, and DeleteTarget removes the file and any emptied parent folders.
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
    class FileItem : AbstractItem, IFileItem5, IPathBasedItem, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// With bExpand false the raw TargetFolder text comes back unchanged, for example "$3".
        /// When expanded, an id of 0 or more is resolved by the context, which must then be
        /// non-null, and a negative id uses the literal text. Environment variables are then
        /// expanded in either result.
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

        /// <summary>
        /// The backing delegate is excluded from serialization, so subscribed handlers are not
        /// carried along with a serialized item.
        /// </summary>
        [field: NonSerialized]
        public event PathChangedEventHandler PathChanged;

        #region Attributes

        [LocalizedDisplayName("PropertyGridFileItemDisplayNameAttributePath"), LocalizedDescription("PropertyGridFileItemDescriptionAttributePath")]
        [TypeConverter(typeof(PathConverter))]
        [Editor(typeof(PathEditor),typeof(UITypeEditor))]
        [Mandatory(MandatoryCheckType.Path)]
        [Mandatory(MandatoryCheckType.FileExists)]
        [Browsable(true)]
        public IPath Path
        {
            get { return _path; }
            // The value is cast to the concrete Path, so another IPath implementation throws
            // InvalidCastException. Handlers receive the previous and the new path after the field
            // is updated.
            set {
                IPath oldPath = _path;
                _path = (Path)value; 
                if (PathChanged!=null) {
                    PathChanged(this, new PathChangedEventArgs(this, oldPath, _path));
                }
            }
        }


        [LocalizedDisplayName("PropertyGridFileItemDisplayNameAttributeIgnoreArchiveFolder"), LocalizedDescription("PropertyGridFileItemDescriptionAttributeIgnoreArchiveFolder")]
        [Browsable(true)]
        public bool IgnoreArchiveFolder
        {
            get { return _bIgnoreArchiveFolder; }
            set { _bIgnoreArchiveFolder = value; }
        }

        [Browsable(false)]
        public override ItemKind Kind
        {
            get { return ItemKind.File; }
        }

        public override string GetKindText()
        {
            return Properties.Resources.FileItem;
        }

        public override string GetDataText()
        {
            return _path.ArchivePath;
        }

        /// <summary>
        /// This is -1 when TargetFolder is a literal path, otherwise the number after "$".
        /// </summary>
        [Browsable(false)]
        public int TargetDirectoryId
        {
            get { return _nTargetDirectoryId; }
        }

        // Platform: repräsentiert entweder eine TargetDirectoryDefinition oder ein arbitrary path
        [LocalizedDisplayName("PropertyGridFileItemDisplayNameAttributeTargetFolder"), LocalizedDescription("PropertyGridFileItemDescriptionAttributeTargetFolder")]
        [TypeConverter(typeof(TargetFolderConverter))]
        [Mandatory(MandatoryCheckType.String)]
        [Browsable(true)]
        public string TargetFolder
        {
            get { return _stTargetDirectory; }
            // Keeps the raw text and re-derives the id: "$3" gives 3, while "$x", "C:\Data" or
            // null give -1 and are treated as literal paths. Unlike the XML constructor, this does
            // not check that a definition with that id exists.
            set
            {
                _stTargetDirectory = value;
                int nId;
                if (value != null && value.StartsWith("$") && int.TryParse(value.Substring(1), out nId))
                    _nTargetDirectoryId = nId;
                else
                    _nTargetDirectoryId = -1;
            }
        }

        [LocalizedDisplayName("PropertyGridFileItemDisplayNameAttributeOverwrite"), LocalizedDescription("PropertyGridFileItemDescriptionAttributeOverwrite")]
        [TypeConverter(typeof(OverwriteConverter))]
        [Browsable(true)]
        public IOverwrite Overwrite
        {
            get { return _overwrite; }
            set { _overwrite = value; }
        }

        [LocalizedDisplayName("PropertyGridFileItemDisplayNameAttributeId"), LocalizedDescription("PropertyGridFileItemDescriptionAttributeId")]
        [TypeConverter(typeof(IntConverter))]
        [Browsable(true)]
        public int? Id
        {
            get { return _nId; }
            set { _nId = value; }
        }
        #endregion

        protected virtual void OnPathChanged(PathChangedEventArgs e)
        {
            if (PathChanged != null)
            {
                PathChanged(this,e);
            }
        }
        #region IItemContainer Members
        public bool AcceptsChild(object child)
        {
            return false;
        }

        #endregion

        #region Overrides
        /// <summary>
        /// The resolved target path doubles as the data id, so two file items that land on the same
        /// path share an id.
        /// </summary>
        public override string GetDataId(IPackageInstallationContext context)
        {
            string stPath = GetTargetPath(context);
            return stPath;
        }

        public override string GetSourceChecksum(IPackageInstallationContext context)
        {
            return Common.CalculateFileChecksum(_path.ExtractedLocalPath);
        }

        /// <summary>
        /// Reads the file at the resolved target location, so it depends on the same context
        /// resolution as GetTargetPath.
        /// </summary>
        public override string GetTargetChecksum(IPackageInstallationContext context)
        {
            return Common.CalculateFileChecksum(GetTargetPath(context));
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            string stTargetPath = GetTargetPath(context);
            string stTargetDirectory = System.IO.Path.GetDirectoryName(stTargetPath);
            // The target folder, including any subfolders taken from the archive path, is created
            // first because File.Copy does not create directories.
            if (!System.IO.Directory.Exists(stTargetDirectory))
            {
                System.IO.Directory.CreateDirectory(stTargetDirectory);
            }
            // CheckOverwrite has already decided, so File.Copy is told to replace an existing
            // file; when the answer is no, the existing file stays as it is. No restart is ever
            // requested.
            if (CheckOverwrite(_path.ExtractedLocalPath, stTargetPath))
                System.IO.File.Copy(_path.ExtractedLocalPath, stTargetPath, true);

            bNeedRestart = false;
        }

        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            string stTargetPath = GetTargetPath(context);
            if (System.IO.File.Exists(stTargetPath))
            {
                System.IO.File.Delete(stTargetPath);
            }
            
            string stTargetDirectory = System.IO.Path.GetDirectoryName(stTargetPath);
            // Climbs upward, deleting each folder left empty. For example, removing A\B\C\f.dll
            // when C and B hold nothing else deletes C, then B, and stops at A once A has other
            // entries. If the file's own folder does not exist, nothing more is deleted.
            while (System.IO.Directory.Exists(stTargetDirectory) &&
                   System.IO.Directory.GetFileSystemEntries(stTargetDirectory).Length == 0)
            {
                System.IO.Directory.Delete(stTargetDirectory);
                stTargetDirectory = System.IO.Path.GetDirectoryName(stTargetDirectory);
            }

            bNeedRestart = false;
        }

        /// <summary>
        /// Overwriting is the same operation as creating, so the Overwrite rules are checked again
        /// inside CreateTarget.
        /// </summary>
        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            CreateTarget(context, out bNeedRestart);
        }

        #endregion

        /// <summary>
        /// Example: target folder C:\Tools and archive path lib\a.dll give C:\Tools\lib\a.dll, or
        /// C:\Tools\a.dll with IgnoreArchiveFolder set.
        /// </summary>
        public string GetTargetPath(IPackageInstallationContext context)
        {
            string stTargetDirectory = GetTargetDirectory(context, true);
            if (_bIgnoreArchiveFolder)
                return CombineWithinDirectory(stTargetDirectory, System.IO.Path.GetFileName(_path.ArchivePath));
            else
                return CombineWithinDirectory(stTargetDirectory, _path.ArchivePath);
        }

        #region Private Methods

        /// <summary>
        /// Both paths are normalized with GetFullPath and stripped of trailing separators. The
        /// result must then equal the base or begin with the base plus a separator, compared
        /// case-insensitively. The separator keeps C:\Tools2\a.dll from passing as inside C:\Tools.
        /// An archive path of ..\a.dll under C:\Tools resolves to C:\a.dll and throws, as does a
        /// rooted archive path elsewhere. An empty directory uses the current directory as the
        /// base. The unnormalized combined path is what is returned.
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


        /// <summary>
        /// Checks run in this order: a missing target file or no Overwrite setting always copies,
        /// Yes copies, and No skips. Only the version options reach the comparison below.
        /// </summary>
        private Boolean CheckOverwrite(string stExtractedLocalPath, string stTargetPath)
        {
            if (!System.IO.File.Exists(stTargetPath)) //falls Zieldatei nicht existiert, direkt die Datei kopieren
                return true;

            if (_overwrite == null) //falls kein overwrite anegeben, direkt die Datei kopieren
                return true;
            if (_overwrite.Option == OverwriteOption.Yes) //falls immer kopiert werden soll, direkt die Datei kopieren
                return true;
            if (_overwrite.Option == OverwriteOption.No) //falls nicht kopiert werden soll, direkt exitieren
                return false;

             
            //im Falle von checkWertOption müssen noch die Versionen geprüft werden
            
            //read source filever
            System.Version StVersionSource = null;
            // An explicit Version in the Overwrite setting replaces the extracted file's own
            // FileVersion as the source version. A FileVersion that Version.TryParse cannot read
            // leaves the version null.
            if (_overwrite.Version == null)
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(stExtractedLocalPath); //read file version
                if (myFileVersionInfo != null)
                    if (myFileVersionInfo.FileVersion != null)
                        System.Version.TryParse(myFileVersionInfo.FileVersion, out StVersionSource);
            }
            else
            {
                StVersionSource = _overwrite.Version; //falls version direkt anegeben nehme ich diese

            }

            //read target filever
            System.Version StVersionTarget = null;
            FileVersionInfo myFileVersionInfoTarget = FileVersionInfo.GetVersionInfo(stTargetPath); //read file version
            if (myFileVersionInfoTarget != null)
                if (myFileVersionInfoTarget.FileVersion != null)
                    System.Version.TryParse(myFileVersionInfoTarget.FileVersion, out StVersionTarget);

            // Without a readable target version the file is copied. With a target version but no
            // source version the existing file is kept.
            if (StVersionTarget == null && StVersionSource == null)
                return true;
            else if (StVersionTarget == null && StVersionSource != null)
                return true;
            else if (StVersionTarget != null && StVersionSource == null)
                return false;

            switch (_overwrite.Option)
            {
                case OverwriteOption.TargetVersionSmaller:
                    if (StVersionTarget < StVersionSource)   
                        return true;
                    else
                        return false;
                case OverwriteOption.TargetVersionEqual:
                    if (StVersionTarget == StVersionSource)
                        return true;
                    else
                        return false;
                case OverwriteOption.TargetVersionGreater:
                    if (StVersionTarget > StVersionSource)
                        return true;
                    else
                        return false;
                case OverwriteOption.TargetVersionSmallerOrEqual:
                    if (StVersionTarget <= StVersionSource)
                        return true;
                    else
                        return false;
                case OverwriteOption.TargetVersionGreaterOrEqual:
                    if (StVersionTarget >= StVersionSource)
                        return true;
                    else
                        return false;
                default:
                    return true;
            }

            
        }

        /// <summary>
        /// Parses a File element. Only the listed child elements are allowed, and TargetFolder may
        /// have no children or attributes of its own.
        /// </summary>
        internal FileItem(IEnvironment env, XmlElement element, Package package)
        {
            if (env == null)
                throw new ArgumentNullException("env");
            if (element == null)
                throw new ArgumentNullException("element");
            if (package == null)
                throw new ArgumentNullException("package");

            _env = env;

            XmlHelper.CheckAllowedElementsNoAttributes(element, 
                "TargetFolder", "Path", "IgnoreArchiveFolder","Overwrite","Annotation","Id");

            //read TargetFolder (can be a wildcard)
            XmlElement tfElement = XmlHelper.GetRequiredSingleElement(element, "TargetFolder");
            XmlHelper.CheckAllowedElementsNoAttributes(tfElement);
            _stTargetDirectory = tfElement.InnerText;

            // A "$n" target folder must name an existing target directory definition in the
            // package, otherwise an XmlSchemaException is raised. A non-numeric suffix makes
            // int.Parse throw FormatException. Any other text is kept as a literal path.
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
            _path = new Path(pathElement, package);

            //read Annotation (optional)
            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");

            //read IgnoreArchiveFolder
            _bIgnoreArchiveFolder = XmlHelper.GetOptionalBoolElement(element, "IgnoreArchiveFolder", false);

            //read Overwrite (optional)
            XmlElement overwriteElement = XmlHelper.GetOptionalSingleElement(element, "Overwrite");
            // Overwrite is optional and otherwise stays null, which CheckOverwrite treats as
            // always copying. Inside it, Option is required and Version is optional.
            if (overwriteElement != null)
            {
                XmlHelper.CheckAllowedElementsNoAttributes(overwriteElement, 
                       "Option", "Version");
                Version version = XmlHelper.GetOptionalVersionElement(overwriteElement, "Version",null);

                XmlElement optionElement = XmlHelper.GetRequiredSingleElement(overwriteElement, "Option");
                // Option text is matched exactly and case-sensitively. Yes and No ignore any
                // Version, while the comparison options keep it, possibly null, as the source
                // version override. Unknown text throws an XmlSchemaException naming the value and
                // the element.
                String stOption = optionElement.InnerText;
                //in XML ist hinterlegt: "Yes" "No" "TargetVersionSmaller" "TargetVersionEqual" "TargetVersionGreater" "TargetVersionSmallerOrEqual" "TargetVersionGreaterOrEqual";

                switch (stOption)
                {
                    case "Yes":
                        _overwrite = new Overwrite(OverwriteOption.Yes);
                        break;
                    case "No":
                        _overwrite = new Overwrite(OverwriteOption.No);
                        break;
                    case "TargetVersionSmaller":
                        _overwrite = new Overwrite(OverwriteOption.TargetVersionSmaller, version);
                        break;
                    case "TargetVersionEqual":
                        _overwrite = new Overwrite(OverwriteOption.TargetVersionEqual, version);
                        break;
                    case "TargetVersionGreater":
                        _overwrite = new Overwrite(OverwriteOption.TargetVersionGreater, version);
                        break;
                    case "TargetVersionSmallerOrEqual":
                        _overwrite = new Overwrite(OverwriteOption.TargetVersionSmallerOrEqual, version);
                        break;
                    case "TargetVersionGreaterOrEqual":
                        _overwrite = new Overwrite(OverwriteOption.TargetVersionGreaterOrEqual, version);
                        break;
                    default:
                        throw new XmlSchemaException(String.Format(Properties.Resources.UnknownValue, stOption, overwriteElement.Name));
                }
            }

            //read Id (optional)
            _nId = XmlHelper.GetOptionalIntElement(element, "Id");
        }

        /// <summary>
        /// Parameterless construction leaves Path and TargetFolder unset. It always creates an
        /// Overwrite with the enum's default option and no version.
        /// </summary>
        internal FileItem()
        {
            _overwrite = new Overwrite(); //zu beginn sollte immer overwrite vorhanden sein
            _env = new EnvironmentImpl();
        }

        #endregion

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_File.htm";
        }

        #endregion

        /// <summary>
        /// Elevation is needed whenever Common.WriteAccess reports the resolved target path as not
        /// writable.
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
        /// <summary>
        /// File items answer false here, whereas frame configuration items answer true.
        /// </summary>
        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return false;
        }

        private IEnvironment _env;
        private string _stTargetDirectory;
        /// <summary>
        /// This is -1 for a literal target folder, otherwise the id of the referenced target
        /// directory definition.
        /// </summary>
        private int _nTargetDirectoryId;
        private Path _path;
        private bool _bIgnoreArchiveFolder;
        /// <summary>
        /// Null means no Overwrite element was given, and CheckOverwrite then always copies.
        /// </summary>
        private IOverwrite _overwrite;
        private int? _nId;
    }
    #region Overwrite
    /// <summary>
    /// Holds the overwrite option and its optional version; FileItem.CheckOverwrite interprets
    /// both.
    /// </summary>
    [Serializable]
    class Overwrite : IOverwrite
    {
        [LocalizedDescription("PropertyGridOverwriteDescriptionAttributeOption"), LocalizedDisplayName("PropertyGridOverwriteDisplayNameAttributeOption")]
        [Browsable(true)]
        public OverwriteOption Option
        {
            get { return _option; }
            set { _option = value; }
        }

        [LocalizedDescription("PropertyGridOverwriteDescriptionAttributeVersion"), LocalizedDisplayName("PropertyGridOverwriteDisplayNameAttributeVersion")]
        [TypeConverter(typeof(VersionConverter))]
        [Browsable(true)]
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public Overwrite()
        {
        }
        public Overwrite(OverwriteOption option)
        {
            _option = option;
        }

        /// <summary>
        /// The version-comparison options use this version as the source version instead of the
        /// extracted file's own FileVersion.
        /// </summary>
        public Overwrite(OverwriteOption option, Version version)
        {
            _option = option;
            _version = version;
        }

        private OverwriteOption _option;
        private Version _version;
    }
    #endregion
}
