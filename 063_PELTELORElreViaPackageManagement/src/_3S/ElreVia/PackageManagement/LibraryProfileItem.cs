/*
 * Represents a file-based package item holding a library profile, an XML file whose Resolution
 * entries are imported into the managed library manager on install. GetTargetChecksum compares the
 * packaged profile with the first repository's current profile through LoadProfile, and reports a
 * match only when every packaged entry is already present there. CreateTarget, and OverwriteTarget
 * through it, import the file, with ImportOverwriteListener settling each conflict. Deleting
 * leaves imported entries in place, and no step asks for a restart or elevation.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    internal class LibraryProfileItem : AbstractFileBasedItem, ILibraryProfileItem, IHasAssociatedOnlineHelpTopic
    {
        internal LibraryProfileItem(IEnvironment env, XmlElement element, Package package)
            : base(env, element, package)
        {
        }

        public LibraryProfileItem()
        {
        }

        protected override void CheckAllowedElements(XmlElement element)
        {
            // A library profile element may contain only Path and Annotation children and no
            // attributes; anything else raises an XmlSchemaException.
            XmlHelper.CheckAllowedElementsNoAttributes(element, "Path", "Annotation");
        }

        #region IItem implementation

        [Browsable(false)]
        public override ItemKind Kind
        {
            get { return ItemKind.LibraryProfileItem; }
        }

        public override string GetKindText()
        {
            return PELTELOR.ElreVia.PackageManagement.Properties.Resources.LibraryProfileItem;
        }

        #endregion

        #region ICustomTypeDescriptor Members
        protected override PropertyDescriptorCollection GetCustomProperties(Attribute[] attributes)
        {
            // Passing true makes TypeDescriptor ignore any custom type descriptor this object
            // supplies and return the plain reflected properties, filtered by the given
            // attributes.
            PropertyDescriptorCollection shownProperties = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection newCollection = new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            foreach (PropertyDescriptor desc in shownProperties)
            {
                string stAddInfo = string.Empty;
                // Every property is wrapped, but only Path gets extra description text; the rest
                // get an empty string.
                if (desc.Name == "Path")
                {
                    stAddInfo = PropertyGridStrings.PropertyGridLibraryProfileItemDescriptionAttributePath;
                }

                newCollection.Add(new CustomPropertyDescriptor(desc, stAddInfo));
            }
            return newCollection;
        }
        #endregion

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_LibraryProfile.htm";
        }

        #endregion

        #region IFileBasedItem Members

        public override string GetDataId(IPackageInstallationContext context)
        {
            // The id is the extracted file's name without its extension, so an extracted path
            // ending in Profile.xml gives the id Profile.
            return System.IO.Path.GetFileNameWithoutExtension(this.Path.ExtractedLocalPath);
        }

        public override string GetSourceChecksum(IPackageInstallationContext context)
        {
            // A constant source checksum; GetTargetChecksum returns this same "1" when the target
            // already holds the packaged entries, and null when it does not.
            return "1";
        }

        public override string GetTargetChecksum(IPackageInstallationContext context)
        {
            PELTELOR.ElreVia.LibManObject.IManagedLibraryManager managedLibMgr = Common.GetManagedLibraryMgr(_env);

            // Only the first repository is compared; with no repositories at all the target counts
            // as matching and "1" is returned.
            if (managedLibMgr.RepositoryCount > 0)
            {
                PELTELOR.ElreVia.LibManObject.IManagedLibraryRepository mgdLibRep = managedLibMgr.GetRepository(0);
                try
                {
                    using (System.IO.FileStream targetFileStream = new System.IO.FileStream(this.Path.ExtractedLocalPath, System.IO.FileMode.Open))
                    {
                        // The cast requires the repository to support IManagedLibraryRepository3;
                        // an InvalidCastException, like any file or XML error from either stream,
                        // lands in the catch below, and the method then returns "1".
                        using (System.IO.Stream originalProfileStream = ((PELTELOR.ElreVia.LibManObject.IManagedLibraryRepository3)mgdLibRep).OpenLibraryProfileStream())
                        {
                            List<string> originalProfile = new List<string>();
                            originalProfile.AddRange(LoadProfile(originalProfileStream));

                            string[] targetProfile = LoadProfile(targetFileStream);

                            // Each packaged entry must appear verbatim, as the four-part line
                            // built by LoadProfile, in the repository's profile; one missing entry
                            // is enough to return null, while extra repository entries don't
                            // matter.
                            foreach (string refFileName in targetProfile)
                            {
                                if (!originalProfile.Contains(refFileName))
                                {
                                    return null;
                                }
                            }
                        }
                    }
                   
                }
                catch { /*Do nothing*/ }
            }
            return "1";
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            PELTELOR.ElreVia.LibManObject.IManagedLibraryManager managedLibMgr = Common.GetManagedLibraryMgr(_env);

            // The import is only done through IManagedLibraryManager5; with a manager lacking it
            // nothing is imported and no error is raised.
            if (managedLibMgr is PELTELOR.ElreVia.LibManObject.IManagedLibraryManager5)
            {
                using (System.IO.FileStream profileFile = new System.IO.FileStream(this.Path.ExtractedLocalPath, System.IO.FileMode.Open))
                {
                    ((PELTELOR.ElreVia.LibManObject.IManagedLibraryManager5)managedLibMgr).LibraryProfileMgr.Import(profileFile, ImportOverwriteListener);
                }
            }
            bNeedRestart = false;
        }

        public override void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            CreateTarget(context, out bNeedRestart);
        }

        public override void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            bNeedRestart = false;
        }

        //Always overwrite
        private static bool ImportOverwriteListener(PELTELOR.ElreVia.LibManObject.ILibraryProfileEntry existingEntry, PELTELOR.ElreVia.LibManObject.ILibraryProfileEntry newEntry)
        {
            return true;
        }

        /// <summary>
        /// Turns each Resolution child of the root element into one line of placeholder name, file
        /// name (the element text), compiler version and group name joined by spaces. For example
        /// PlaceholderName="P", text "lib", CompilerVersion="3.5" and GroupName="G" give "P lib 3.5
        /// G". A null or empty stream gives an empty array, and missing attributes become empty
        /// strings in the line.
        /// </summary>
        private static string[] LoadProfile(System.IO.Stream stream)
        {
            List<string> refEntries = new List<string>();
            if (stream != null && stream.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities or DTDs referenced by the profile are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(stream);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    XmlElement ele = (node as XmlElement);
                    if (ele != null && ele.Name == "Resolution")
                    {   
                        string name = ele.GetAttribute("PlaceholderName");
                        string version = ele.GetAttribute("CompilerVersion");
                        string defGroup = ele.GetAttribute("GroupName");
                        string refFileName = ele.InnerText;
                        string line = string.Format("{0} {1} {2} {3}", name, refFileName, version, defGroup);
                        refEntries.Add(line);
                    }
                }
            }
            return refEntries.ToArray();
        }

        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            return false;
        }

        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return false;
        }
        #endregion
    }
}
