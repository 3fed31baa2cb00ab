// Part of the stand-in for the platform: a file that a project refers to (linked or embedded), and the
// engine's manager of them (SystemInstances.Engine.FileReferenceManager; the stand-in is FileReferenceManager).
using System;

namespace PELTELOR.ElreVia.Core.External
{
    public interface IFileReference
    {
        /// <summary>The id under which the project stores the reference.</summary>
        string Id { get; }

        /// <summary>The project the reference belongs to.</summary>
        int ProjectHandle { get; }

        /// <summary>Takes the file's content again into an embedded copy that is not frozen.</summary>
        void Update();

        /// <summary>The file's path relative to the project's folder where it lies below it, else its full path.</summary>
        string RelativePath { get; }

        /// <summary>Whether the project keeps a copy of the file (setting it takes the file's content).</summary>
        bool Embedded { get; set; }

        /// <summary>Whether an embedded copy stays as it is when the file changes.</summary>
        bool Frozen { get; set; }

        AutoUpdateMode AutoUpdateMode { get; set; }

        /// <summary>The full path of the file; with bEmbeddedCopy, of the copy where the file is embedded.</summary>
        string GetAbsolutePath(bool bEmbeddedCopy);

        /// <summary>The file to open for editing: the file itself where it is linked, else the project's copy
        /// (written out first, and updated first where the file has changed and AutoUpdateMode allows it).</summary>
        string GetEditPath();

        /// <summary>The object no longer uses the reference.</summary>
        void Release(Guid objectGuid);

        /// <summary>The file's data: the embedded copy, else the file's content (empty where the file is gone).</summary>
        byte[] GetPhysicalData();

        /// <summary>A checksum of GetPhysicalData (equal data, equal checksum).</summary>
        long GetChecksum();

        /// <summary>The referenced file's data changed.</summary>
        event EventHandler<FileReferenceEventArgs> DataChanged;
    }

    public class FileReferenceEventArgs : EventArgs
    {
        public FileReferenceEventArgs(IFileReference fileReference) { FileReference = fileReference; }
        public IFileReference FileReference { get; private set; }
    }

    public interface IFileReferenceManager
    {
        /// <summary>
        /// With stPath: a new reference to that file, used by the object (a new id where stFileId is null).
        /// Without: the reference that the project holds under stFileId, which the object uses from now on;
        /// throws where the project holds none. Ids are unique in the project whether bDeviceUnique and
        /// idUniqueGuid are given or not.
        /// </summary>
        IFileReference CreateExternalFile(string stFileId, int nProjectHandle, Guid objectGuid, bool bDeviceUnique, Guid idUniqueGuid, string stPath);
    }
}
