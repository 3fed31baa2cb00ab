// Part of the stand-in for the platform: an archive writer, created by its type GUID, that writes an
// archivable object tree to a file or stream.
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IArchiveWriter
    {
        void Initialize(string stFileName, Encoding encoding);

        void Initialize(Stream stream, Encoding encoding);

        /// <summary>Writes the object and the objects it holds. Initialize is called first.</summary>
        void Save(IArchivable rootObject);
    }

    /// <summary>A writer that writes objects for the versions of a profile.</summary>
    public interface IArchiveWriter2 : IArchiveWriter
    {
        void Save(IArchivable2 rootObject, Profile profile, IArchiveReporter reporter);

        void Save(IArchivable2 obj, ISharedDataStorage sds, Profile profile, IArchiveReporter reporter);

        /// <summary>Writes the object; values kept in the shared data storage are written once there.</summary>
        void Save(IArchivable obj, ISharedDataStorage sds);

        void Initialize(string stFileName, Encoding encoding, bool bOmitXMLDeclaration);

        void Initialize(Stream stream, Encoding encoding, bool bOmitXMLDeclaration);
    }

    public interface IArchiveWriter4 : IArchiveWriter2
    {
        /// <summary>If true, generic lists and dictionaries are written as ArrayList and Hashtable.</summary>
        bool ForceNonGenericCollectionSerialization { get; set; }
    }
}
