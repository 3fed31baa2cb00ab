// Part of the stand-in for the platform: the engine's file reference manager. It keeps the references of
// the open projects in memory. The project manager tells it when a project is opened, saved and closed:
// a project's references are saved beside its file, in the folder "<project file>.files" (references.xml,
// and the copy of each embedded file under its id), and read from there when the project is opened. An
// embedded file is opened in a copy written to the temporary folder; what is changed there goes back into
// the project when it is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PELTELOR.ElreVia.Core.External
{
    public class FileReferenceManager : IFileReferenceManager
    {
        internal static readonly FileReferenceManager Singleton = new FileReferenceManager();

        private const string FOLDER_EXTENSION = ".files";
        private const string INDEX_FILE = "references.xml";

        /// <summary>The references of the open projects (and of a project being opened) by id.</summary>
        private readonly Dictionary<string, FileReference> _references = new Dictionary<string, FileReference>();

        public IFileReference CreateExternalFile(string stFileId, int nProjectHandle, Guid objectGuid, bool bDeviceUnique, Guid idUniqueGuid, string stPath)
        {
            FileReference reference;
            if (stPath != null)
            {
                reference = new FileReference(stFileId ?? Guid.NewGuid().ToString(), Path.GetFullPath(stPath));
                _references[reference.Id] = reference;
            }
            else if (stFileId == null || !_references.TryGetValue(stFileId, out reference))
                throw new FileNotFoundException("The project holds no file reference '" + stFileId + "'.");
            reference.ProjectHandle = nProjectHandle;
            reference.Users.Add(objectGuid);
            return reference;
        }

        private static string GetFolder(string stProjectPath)
        {
            return stProjectPath + FOLDER_EXTENSION;
        }

        /// <summary>Reads the references saved beside the project file that is about to be opened.</summary>
        internal void Load(string stProjectPath)
        {
            string stFolder = GetFolder(stProjectPath);
            string stIndex = Path.Combine(stFolder, INDEX_FILE);
            if (!File.Exists(stIndex))
                return;
            foreach (XElement element in XDocument.Load(stIndex).Root.Elements("reference"))
            {
                FileReference reference = new FileReference((string)element.Attribute("id"), (string)element.Attribute("path"));
                reference.ProjectPath = stProjectPath;
                reference.Frozen = (bool)element.Attribute("frozen");
                reference.AutoUpdateMode = (AutoUpdateMode)Enum.Parse(typeof(AutoUpdateMode), (string)element.Attribute("auto-update"));
                if (element.Attribute("copy-time") != null)
                    reference.SetCopy(File.ReadAllBytes(Path.Combine(stFolder, reference.Id)), new DateTime((long)element.Attribute("copy-time"), DateTimeKind.Utc));
                foreach (XElement user in element.Elements("user"))
                    reference.Users.Add(new Guid(user.Value));
                _references[reference.Id] = reference;
            }
        }

        /// <summary>The references read for the project file belong to the project of the handle.</summary>
        internal void Opened(string stProjectPath, int nProjectHandle)
        {
            foreach (FileReference reference in _references.Values.Where(r => r.ProjectPath == stProjectPath))
            {
                reference.ProjectHandle = nProjectHandle;
                reference.ProjectPath = null;
            }
        }

        /// <summary>
        /// Writes the project's references that an object of it still uses beside the project file (the
        /// folder is removed where there is none).
        /// </summary>
        internal void Save(int nProjectHandle, string stProjectPath)
        {
            string stFolder = GetFolder(stProjectPath);
            List<FileReference> references = _references.Values.Where(r => r.ProjectHandle == nProjectHandle
                && r.Users.Any(g => SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, g))).ToList();
            if (Directory.Exists(stFolder))
                Directory.Delete(stFolder, true);
            if (references.Count == 0)
                return;
            Directory.CreateDirectory(stFolder);
            XElement root = new XElement("file-references");
            foreach (FileReference reference in references)
            {
                XElement element = new XElement("reference", new XAttribute("id", reference.Id), new XAttribute("path", reference.GetAbsolutePath(false)),
                    new XAttribute("frozen", reference.Frozen), new XAttribute("auto-update", reference.AutoUpdateMode),
                    reference.Users.Select(g => new XElement("user", g)));
                byte[] copy = reference.TakeBackCopy();
                if (copy != null)
                {
                    File.WriteAllBytes(Path.Combine(stFolder, reference.Id), copy);
                    element.Add(new XAttribute("copy-time", reference.CopyTime.Ticks));
                }
                root.Add(element);
            }
            new XDocument(root).Save(Path.Combine(stFolder, INDEX_FILE));
        }

        internal void Closed(int nProjectHandle)
        {
            foreach (FileReference reference in _references.Values.Where(r => r.ProjectHandle == nProjectHandle).ToList())
            {
                _references.Remove(reference.Id);
                reference.DeleteEditCopy();
            }
        }

        private class FileReference : IFileReference
        {
            private readonly string _stPath;
            private byte[] _copy;

            internal FileReference(string stId, string stPath)
            {
                Id = stId;
                _stPath = stPath;
            }

            public string Id { get; private set; }

            /// <summary>The stand-in watches no files, so it never raises it.</summary>
            public event EventHandler<FileReferenceEventArgs> DataChanged;

            public int ProjectHandle { get; internal set; }

            public void Update()
            {
                if (Embedded && !Frozen && File.Exists(_stPath))
                    SetCopy(File.ReadAllBytes(_stPath), File.GetLastWriteTimeUtc(_stPath));
            }

            /// <summary>The project file from which the reference was read, until the project has its handle.</summary>
            internal string ProjectPath { get; set; }

            internal HashSet<Guid> Users { get; } = new HashSet<Guid>();

            /// <summary>The time of the file from which the copy was taken.</summary>
            internal DateTime CopyTime { get; private set; }

            public string RelativePath
            {
                get
                {
                    IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(ProjectHandle);
                    string stProjectFolder = project == null ? null : Path.GetDirectoryName(project.Path) + Path.DirectorySeparatorChar;
                    return stProjectFolder != null && _stPath.StartsWith(stProjectFolder, StringComparison.Ordinal)
                        ? _stPath.Substring(stProjectFolder.Length) : _stPath;
                }
            }

            public bool Embedded
            {
                get { return _copy != null; }
                set
                {
                    if (!value)
                        _copy = null;
                    else if (_copy == null)
                        SetCopy(File.ReadAllBytes(_stPath), File.GetLastWriteTimeUtc(_stPath));
                }
            }

            public bool Frozen { get; set; }

            public AutoUpdateMode AutoUpdateMode { get; set; }

            public byte[] GetPhysicalData()
            {
                return _copy ?? (File.Exists(_stPath) ? File.ReadAllBytes(_stPath) : new byte[0]);
            }

            public long GetChecksum()
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    return BitConverter.ToInt64(md5.ComputeHash(GetPhysicalData()), 0);
            }

            internal void SetCopy(byte[] copy, DateTime time)
            {
                _copy = copy;
                CopyTime = time;
            }

            private string EditCopyPath
            {
                get { return Path.Combine(Path.GetTempPath(), "ExternalFiles", Id, Path.GetFileName(_stPath)); }
            }

            public string GetAbsolutePath(bool bEmbeddedCopy)
            {
                return bEmbeddedCopy && Embedded ? EditCopyPath : _stPath;
            }

            public string GetEditPath()
            {
                if (!Embedded)
                    return _stPath;
                if (!Frozen && AutoUpdateMode != AutoUpdateMode.Never && File.Exists(_stPath) && File.GetLastWriteTimeUtc(_stPath) > CopyTime
                    && (AutoUpdateMode == AutoUpdateMode.Always || SystemInstances.Engine.MessageService.Prompt(
                        "The file '" + _stPath + "' has changed. Update the copy in the project?", PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes))
                {
                    SetCopy(File.ReadAllBytes(_stPath), File.GetLastWriteTimeUtc(_stPath));
                    DeleteEditCopy();
                }
                string stEditPath = EditCopyPath;
                if (!File.Exists(stEditPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(stEditPath));
                    File.WriteAllBytes(stEditPath, _copy);
                }
                return stEditPath;
            }

            /// <summary>The copy, with what was changed in the edited copy.</summary>
            internal byte[] TakeBackCopy()
            {
                if (_copy != null && File.Exists(EditCopyPath))
                    _copy = File.ReadAllBytes(EditCopyPath);
                return _copy;
            }

            internal void DeleteEditCopy()
            {
                string stFolder = Path.GetDirectoryName(EditCopyPath);
                if (Directory.Exists(stFolder))
                    Directory.Delete(stFolder, true);
            }

            public void Release(Guid objectGuid)
            {
                Users.Remove(objectGuid);
            }
        }
    }
}
