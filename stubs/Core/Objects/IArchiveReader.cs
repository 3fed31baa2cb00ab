// Part of the stand-in for the platform: an archive reader, created by its type GUID, that reads an
// archivable object tree back from a file or stream.
using System.IO;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IArchiveReader
    {
        void Initialize(string stFileName);

        void Initialize(Stream stream);

        /// <summary>Reads the root object. One of the Initialize methods is called first.</summary>
        IArchivable Load();

        /// <summary>Sets the values read into the given object.</summary>
        void Fill(IArchivable obj);

        /// <summary>If true, a stored type that can't be found makes Load throw.</summary>
        bool ThrowIfTypeIsMissing { get; set; }
    }

    /// <summary>A reader of archives whose shared data lies in a shared data storage.</summary>
    public interface IArchiveReader2 : IArchiveReader
    {
        ISharedDataStorage CreateSharedDataStorage();

        IArchivable Load(ISharedDataStorage sds);

        void Fill(IArchivable obj, ISharedDataStorage sds);
    }

    public interface IArchiveReader3 : IArchiveReader2
    {
        IArchivable Load(IArchiveReporter reporter);

        IArchivable Load(ISharedDataStorage sds, IArchiveReporter reporter);
    }
}
