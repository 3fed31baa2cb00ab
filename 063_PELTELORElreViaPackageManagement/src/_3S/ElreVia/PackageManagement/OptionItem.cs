/*
 * Represents a package item that writes one value into option storage when a package is installed.
 * The constructor reads the Key and Value elements and turns the Value markup into an object by
 * deserializing it as an OptionValue through an XML archive reader. CreateTarget splits the key at
 * backslashes into a root, a chain of subkeys and a value name, writes the value there and, for
 * the AllUsers root, also into each other user's option file, which GetUserOptionsRootKey loads
 * and SetUserOptionsRootKey saves back. RequiresElevation walks the same user files and asks for
 * elevation when one is not writable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Drawing.Design;
using System.Xml.XPath;
using System.IO;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    internal class OptionItem : AbstractItem, IOptionItem, IOptionItem2, IHasAssociatedOnlineHelpTopic
    {
         internal OptionItem(IEnvironment env, XmlElement element, Package package)
        {
            if (env == null)
            {
                throw new ArgumentNullException("env");
            }
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            
            // Besides Key and Value only an Annotation child is allowed; Key and Value must each
            // appear exactly once, while a missing Annotation leaves the annotation null.
            XmlHelper.CheckAllowedElements(element, "Key", "Value", "Annotation");
            XmlElement key = XmlHelper.GetRequiredSingleElement(element, "Key");
            _stOptionKey = key.InnerText;

            _stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");

            XmlElement value = XmlHelper.GetRequiredSingleElement(element, "Value");
            // The inner markup of Value is wrapped in a Single element typed as OptionValue.
            // Because LoadXml drops insignificant whitespace, the first child of that wrapper is
            // the first node of the original Value content.
            string objXml = OptionValue.BuildObjectXml(value.InnerXml);
            MemoryStream xmlFile = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(xmlFile, System.Text.Encoding.Unicode);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(objXml);
            XmlNode target = doc.FirstChild.FirstChild;
            // Naming the node Value ties it to the OptionValue field serialized under that name,
            // so the reader fills that field with the deserialized content.
            XmlAttribute name = target.OwnerDocument.CreateAttribute("Name");
            name.Value = "Value";
            target.Attributes.Append(name);
            // The document is written as UTF-16 into the memory stream, which is then rewound so
            // the archive reader starts at its beginning.
            doc.Save(writer);
            xmlFile.Position = 0;
            IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_XMLARCHIVEREADER);
            reader.Initialize(xmlFile);
            // The loaded object is cast to OptionValue and only its inner value is kept; the
            // wrapper object is dropped.
            object obj = reader.Load();
            _optionValue = ((OptionValue)obj).Value;
        }

        internal OptionItem()
        {
        }


        #region IItem implementation

        [Browsable(false)]
        public override ItemKind Kind
        {
            get { return ItemKind.OptionItem; }
        }

        public override string GetKindText()
        {
            return PELTELOR.ElreVia.PackageManagement.Properties.Resources.OptionItem;
        }

        public override string GetDataText()
        {
            return _stOptionKey;
        }

        #endregion

        #region IOptionItem Members

        private string _stOptionKey;
        [LocalizedDisplayNameAttribute("PropertyGridOptionItemDisplayNameAttributeKey")]
        [Mandatory(MandatoryCheckType.String)]
        [LocalizedDescriptionAttribute("PropertyGridOptionItemDescriptionAttributeKey")]
        public string Key
        {
            get
            {
                return _stOptionKey;
            }
            set
            {
                _stOptionKey = value;
            }
        }


        private object _optionValue;
        [LocalizedDescriptionAttribute("PropertyGridOptionItemDescriptionAttributeValue")]
        [Mandatory(MandatoryCheckType.Null)]
        [TypeConverter(typeof(OptionValueConverter))]
        [LocalizedDisplayNameAttribute("PropertyGridOptionItemDisplayNameAttributeValue")]
        public object Value
        {
            get
            {
                return _optionValue;
            }
            set
            {
                _optionValue = value;
            }
        }

        #endregion

        #region IPackageEntity Members

        public bool AcceptsChild(object child)
        {            
            return false;
        }

        #endregion

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_Option.htm";
        }

        #endregion

        #region IFileBasedItem Members

        public override string GetDataId(IPackageInstallationContext context)
        {
            return _stOptionKey;
        }

        public override string GetSourceChecksum(IPackageInstallationContext context)
        {
            // The source and target checksums are constants that differ, so a comparison of the
            // two never finds them equal.
            return "1"; 
        }

        public override string GetTargetChecksum(IPackageInstallationContext context)
        {
            return "0";
        }

        public override void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart)
        {
            // For example the key AllUsers\Editor\Colors\Background splits into the root AllUsers,
            // the subkeys Editor and Colors, and the value name Background.
            string[] splittedKey = _stOptionKey.Split(new string[] { @"\" }, StringSplitOptions.None);
            string stRootKey = splittedKey[0];
            OptionRoot root;
            if (stRootKey == "AllUsers")
            {
                root = OptionRoot.AllUsers;
            }
            else
            {
                // Any other root text must name an OptionRoot member exactly, including letter
                // case; an unknown name makes Enum.Parse throw an ArgumentException.
                root = (OptionRoot)Enum.Parse(typeof(OptionRoot), stRootKey);
            }
            IOptionKey optionRootKey = GetOptionRootKey(root);
            IOptionKey temp = optionRootKey;
            // A key without a backslash names only a root, so nothing is written; for longer keys
            // each middle segment is opened if present or created otherwise, and the last segment
            // is used as the value name.
            if (splittedKey.Length > 1)
            {
                for (int nSubKey = 1; nSubKey < splittedKey.Length - 1; nSubKey++)
                {
                    if (temp.HasSubKey(splittedKey[nSubKey]))
                    {
                        temp = temp.OpenSubKey(splittedKey[nSubKey]);
                    }
                    else
                    {
                        temp = temp.CreateSubKey(splittedKey[nSubKey]);
                    }
                }
                temp[splittedKey[splittedKey.Length - 1]] = _optionValue;
            }
            // For AllUsers the same path is also written into the option files of the other users,
            // but only when the engine implements IEngine7, which supplies those file paths.
            if (stRootKey == "AllUsers" && PELTELOR.ElreVia.Core.SystemInstances.Engine is IEngine7)
            {
                List<string> users = new List<string>();
                users.AddRange(Common.EnumerateUsers());
                // The current user's name is taken out so only the other users' files are loaded
                // and rewritten below; Remove drops only the first exact match.
                users.Remove(Environment.UserName);
                foreach (string user in users)
                {
                    optionRootKey = GetUserOptionsRootKey(user);
                    // A null root means the user has no existing option file, or the storage or
                    // engine lacks the needed interface; such users are skipped.
                    if (optionRootKey != null)
                    {
                        temp = optionRootKey;
                        if (splittedKey.Length > 1)
                        {
                            for (int nSubKey = 1; nSubKey < splittedKey.Length - 1; nSubKey++)
                            {
                                if (temp.HasSubKey(splittedKey[nSubKey]))
                                {
                                    temp = temp.OpenSubKey(splittedKey[nSubKey]);
                                }
                                else
                                {
                                    temp = temp.CreateSubKey(splittedKey[nSubKey]);
                                }
                            }
                            temp[splittedKey[splittedKey.Length - 1]] = _optionValue;
                            // The changed tree is saved back into the same file it was loaded
                            // from; for a key without a backslash no file is rewritten.
                            SetUserOptionsRootKey(user, optionRootKey);
                        }
                    }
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
            // Deleting the item leaves the written option values unchanged.
            bNeedRestart = false;
        }

        private IOptionKey GetOptionRootKey(OptionRoot root)
        {
            return SystemInstances.OptionStorage.GetRootKey(root);
        }

        /// <summary>
        /// Loads one user's whole option tree from that user's option file and returns its root, or
        /// null when the interfaces are missing, the path is null or empty, or the file does not
        /// exist. The file is closed in the finally block even when loading throws.
        /// </summary>
        private IOptionKey GetUserOptionsRootKey(string stUser)
        {
            if (SystemInstances.OptionStorage is IOptionStorage2 && SystemInstances.Engine is IEngine7)
            {
                string fileFullName = ((IEngine7)SystemInstances.Engine).GetUserOptionFilePath(stUser);
                if (fileFullName != null && fileFullName != string.Empty && File.Exists(fileFullName))
                {
                    FileStream fileForImport = null;
                    try
                    {
                        fileForImport = new FileStream(fileFullName, FileMode.Open);
                        IOptionKey root = ((IOptionStorage2)SystemInstances.OptionStorage).Load(fileForImport);
                        return root;
                    }
                    finally
                    {
                        if (fileForImport != null)
                        {
                            fileForImport.Close();
                        }
                    }
                }
            }
            return null;
        }

        private void SetUserOptionsRootKey(string stUser, IOptionKey optionKey)
        {
            if (SystemInstances.OptionStorage is IOptionStorage2 && SystemInstances.Engine is IEngine7)
            {
                string fileFullName = ((IEngine7)SystemInstances.Engine).GetUserOptionFilePath(stUser);
                if (fileFullName != null && fileFullName != string.Empty && File.Exists(fileFullName))
                {
                    FileStream fileForImport = null;
                    try
                    {
                        // Only an existing file reaches this point, and FileMode.Create truncates
                        // it, so the saved tree replaces its whole previous content; the stream is
                        // flushed and closed even when Save throws.
                        fileForImport = new FileStream(fileFullName, FileMode.Create);
                        ((IOptionStorage2)SystemInstances.OptionStorage).Save(optionKey, fileForImport);
                    }
                    finally
                    {
                        if (fileForImport != null)
                        {
                            fileForImport.Flush();
                            fileForImport.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the user loop of CreateTarget: for an AllUsers key it returns true as soon as
        /// Common.WriteAccess returns false for one other user's non-null option file path. Keys
        /// under any other root never ask for elevation.
        /// </summary>
        public override bool RequiresElevation(IPackageInstallationContext context)
        {
            string[] splittedKey = _stOptionKey.Split(new string[] { @"\" }, StringSplitOptions.None);
            string stRootKey = splittedKey[0];
            if (stRootKey == "AllUsers" && PELTELOR.ElreVia.Core.SystemInstances.Engine is IEngine7)
            {
                List<string> users = new List<string>();
                users.AddRange(Common.EnumerateUsers());
                users.Remove(Environment.UserName);
                foreach (string user in users)
                {
                    string fileFullName = ((IEngine7)PELTELOR.ElreVia.Core.SystemInstances.Engine).GetUserOptionFilePath(user);
                    if (fileFullName != null && !Common.WriteAccess(fileFullName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            // Unlike the library profile item, option items report that they need option
            // protection.
            return true;
        }

        /// <summary>
        /// Identifies the component that ComponentManager creates as the IArchiveReader used by the
        /// constructor.
        /// </summary>
        private static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");

        #endregion
    }
}
