// Part of the stand-in for the platform: a file that an installed device description refers to
// (an icon, a picture, the native description), kept beside it in the repository.
using System.IO;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IRepositoryFileReference
    {
        /// <summary>Opens the file for reading; null where it is missing.</summary>
        Stream OpenFileStream();
    }

    /// <summary>The file references by key.</summary>
    /// <summary>A file reference that tells its file's name.</summary>
    public interface IRepositoryFileReference2 : IRepositoryFileReference
    {
        string Name { get; }
    }

    public interface IRepositoryFileReferenceCollection
    {
        /// <summary>The reference of the key, null for none.</summary>
        IRepositoryFileReference this[string stKey] { get; }
    }

    /// <summary>The file references with their keys.</summary>
    public interface IRepositoryFileReferenceCollection2 : IRepositoryFileReferenceCollection
    {
        System.Collections.Generic.IEnumerable<string> FileRefKeys { get; }
    }
}
