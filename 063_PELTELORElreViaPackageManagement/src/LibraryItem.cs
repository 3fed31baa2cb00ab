/*
 * Package item that installs a library file into repository 0 of the managed library manager. The
 * library is identified by its display name, taken either from an earlier CreateTarget or, lazily,
 * by installing the file into a temporary repository that is then removed again. Source and target
 * checksums hash the packaged file and the installed library file, so a caller can compare them.
 * Overwrite makes the same install call as create, and none of the steps ask for a restart.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.ComponentModel;
using System.Xml;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Specifies a library to be installed or upgraded.
    /// This class is immutable.
    /// </summary>
    [Serializable()]
    internal class LibraryItem : AbstractFileBasedItem, ILibraryItem, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// Cached display name; it stays null until CreateTarget or the DisplayName getter fills
        /// it.
        /// </summary>
        private string _stDisplayName;

        internal LibraryItem(IEnvironment env, XmlElement element, Package package)
            : base(env, element, package)
        {
        }

        public LibraryItem()
            : base()
        {
        }

        protected override void CheckAllowedElements(XmlElement element)
        {
            // Only Path and Annotation children are allowed, with no attributes.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[] { "Path", "Annotation" });
        }

        [Browsable(false)]
        public override ItemKind Kind
        {
            get
            {
                return ItemKind.Library;
            }
        }

        public override string GetKindText()
        {
            return Properties.Resources.LibraryItem;
        }

        /// <summary>
        /// Wraps every default property in a CustomPropertyDescriptor; only Path gets a description
        /// text, and every other property gets an empty string.
        /// </summary>
        protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
        {
            // The trailing true makes TypeDescriptor return the default descriptors without going
            // back through this class's ICustomTypeDescriptor, which would recurse into this
            // method.
            PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection coll = new PropertyDescriptorCollection(new PropertyDescriptor[] { });

            foreach (PropertyDescriptor pd in baseProps)
            {
                string stDesc = String.Empty;

                if (pd.Name == "Path")
                    stDesc = PropertyGridStrings.PropertyGridLibraryItemDescriptionAttributePath;

                coll.Add(new CustomPropertyDescriptor(pd, stDesc));
            }
            return coll;
        }

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_Library.htm";
        }
 
        public override String GetDataId(IPackageInstallationContext context)
        {
            // On the first call without a cached name, reading DisplayName installs the library
            // into a temporary repository.
            return DisplayName;
        }

        public override String GetSourceChecksum(IPackageInstallationContext context)
        {
            return Common.CalculateFileChecksum(Path.ExtractedLocalPath);
        }

        public override String GetTargetChecksum(IPackageInstallationContext context)
        {
            IManagedLibraryRepository repository = Common.GetManagedLibraryMgr(_env).GetRepository(0);
            IManagedLibrary library = Common.GetManagedLibraryMgr(_env).GetLibrary(repository, DisplayName);

            // Null means no library with this display name is in repository 0, so there is no
            // target to compare against.
            if (library == null)
                return null;

            string stFilePath = Common.GetManagedLibraryMgr(_env).GetFilePath(library);
            return Common.CalculateFileChecksum(stFilePath);
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            IManagedLibraryRepository repository = Common.GetManagedLibraryMgr(_env).GetRepository(0);
            IManagedLibrary library = Common.GetManagedLibraryMgr(_env).InstallLibrary(repository, Path.ExtractedLocalPath, true);

            // The installed library's display name replaces the cache, so later DataId, checksum
            // and delete lookups use the name that was actually installed.
            if (library != null)
                _stDisplayName = library.DisplayName;

            bNeedRestart = false;
        }

        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            CreateTarget(context, out bNeedRestart);
        }

        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            IManagedLibraryRepository repository = Common.GetManagedLibraryMgr(_env).GetRepository(0);
            IManagedLibrary library = Common.GetManagedLibraryMgr(_env).GetLibrary(repository, DisplayName);

            // Deleting a library that is not installed does nothing.
            if (library != null)
                Common.GetManagedLibraryMgr(_env).UninstallLibrary(repository, library);

            bNeedRestart = false;
        }

        internal string DisplayName
        {
            get
            {
                if (_stDisplayName == null)
                {
                    // A fresh GUID-named folder under the temp path keeps the scratch repository
                    // from clashing with an existing folder.
                    string stDirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
                    IManagedLibraryRepository tempRepository = null;

                    try
                    {
                        Directory.CreateDirectory(stDirPath);

                        // Inserting at RepositoryCount appends the temporary repository after all
                        // existing ones. For example, with 2 repositories it goes to position 2,
                        // so index 0, which the other methods use, is unchanged.
                        int iPosition = Common.GetManagedLibraryMgr(_env).RepositoryCount;
                        tempRepository = Common.GetManagedLibraryMgr(_env).InsertRepository(iPosition, stDirPath, "Temporary Package Repository");
                        
                        IManagedLibrary library = Common.GetManagedLibraryMgr(_env).InstallLibrary(tempRepository, Path.ExtractedLocalPath, true);
                        _stDisplayName = library.DisplayName;
                    }
                    finally
                    {
                        // Runs even when the install throws, so the temporary repository is
                        // unregistered in every case. If the install throws, _stDisplayName stays
                        // null and the next read tries again.
                        if (tempRepository != null)
                            Common.GetManagedLibraryMgr(_env).RemoveRepository(tempRepository, true);
                    }
                }

                Debug.Assert(_stDisplayName != null);
                return _stDisplayName;
            }
        }

        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            return false;
        }

        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return false;
        }
    }
}
