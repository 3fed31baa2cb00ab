/*
 * Holds one file or folder reference as two strings: the path as stored in the package archive and
 * the local path it resolves to. The package-based constructors combine the archive path with the
 * package's base directory and, when the package asks for it, check that the target exists. The
 * local-path constructor stores the same string in both fields. ToString shows rooted paths
 * relative to the current package's base directory.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable()]
    internal class Path : IPath
    {
        private string _stArchivePath;
        private string _stExtractedLocalPath;

        internal Path(XmlElement element, Package package)
        {
            if (element == null)
                throw new ArgumentNullException("element"); 
            
            // The path element may carry no attributes and no child elements; only its text is
            // used.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[]{});

            Initialize(element.InnerText, package, false);
        }

        internal Path(string stArchivePath, Package package)
        {
            Initialize(stArchivePath, package, false);
        }

        internal Path(string stExtractedLocalPath, bool bCheckExistance)
        {
            if (stExtractedLocalPath == null)
                throw new ArgumentNullException("stExtractedLocalPath");

            // An empty string passes the null check but leaves both fields null and skips the
            // existence check.
            if (!String.IsNullOrEmpty(stExtractedLocalPath))
            {
                _stArchivePath = stExtractedLocalPath;
                _stExtractedLocalPath = stExtractedLocalPath;

                // A directory reference is checked with Directory.Exists and anything else with
                // File.Exists; both failures throw FileNotFoundException, and only when
                // bCheckExistance is set.
                if (DirectoryOperation.IsDirectory(_stExtractedLocalPath))
                {
                    if (bCheckExistance && !Directory.Exists(_stExtractedLocalPath))
                        throw new FileNotFoundException(String.Format(Properties.Resources.FileReferenceNotFound, _stArchivePath));
                }
                else
                {
                    if (bCheckExistance && !File.Exists(_stExtractedLocalPath))
                        throw new FileNotFoundException(String.Format(Properties.Resources.FileReferenceNotFound, _stArchivePath));
                }
            }
        }

        internal Path(XmlElement element, Package package, Boolean bIsFolder)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            XmlHelper.CheckAllowedElementsNoAttributes(element, new String[] { });

            Initialize(element.InnerText, package, bIsFolder);
        }

        private void Initialize(string stArchivePath, Package package, Boolean bIsFolder)
        {
            if (stArchivePath == null)
                throw new ArgumentNullException("stArchivePath");

            if (package == null)
                throw new ArgumentNullException("package");

            _stArchivePath = stArchivePath;
            // Combine returns the second part unchanged when it is rooted, so an absolute archive
            // path ignores the base directory. For example, base C:\pkg with Lib\a.lib gives
            // C:\pkg\Lib\a.lib.
            _stExtractedLocalPath = System.IO.Path.Combine(package.BaseDirectory, _stArchivePath);

            // A missing target throws only when the package has CheckFileReferences set; otherwise
            // a path that does not exist is accepted.
            if (package.CheckFileReferences)
            {
                if (bIsFolder)
                {
                    if (!Directory.Exists(_stExtractedLocalPath))
                        throw new DirectoryNotFoundException(String.Format(Properties.Resources.DirectoryReferenceNotFound, _stArchivePath));
                }
                else
                {
                    if (!File.Exists(_stExtractedLocalPath))
                        throw new FileNotFoundException(String.Format(Properties.Resources.FileReferenceNotFound, _stArchivePath));
                }
            }
        }

        public string ArchivePath
        {
            get
            {
                return _stArchivePath;
            }
            // Only the archive string changes; ExtractedLocalPath keeps the value computed at
            // construction.
            set
            {
                _stArchivePath = value;
            }
        }

        public string ExtractedLocalPath
        {
            get
            {
                return _stExtractedLocalPath;
            }
        }

        public override string ToString()
        {
            // Rooted archive paths are shown relative to Manager.Package.BaseDirectory; relative
            // paths and null are returned as stored.
            if (_stArchivePath != null && System.IO.Path.IsPathRooted(_stArchivePath))
                return DirectoryOperation.GetRelativePath(Manager.Package.BaseDirectory, _stArchivePath);

            return _stArchivePath;
        }
    }
}
