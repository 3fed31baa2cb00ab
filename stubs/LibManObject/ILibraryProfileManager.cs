// Part of the stand-in for the platform: library profiles (implemented by part 027): which library a
// placeholder resolves to for a range of compiler versions, and the blacklist of libraries.
using System;
using System.IO;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ICompilerVersionRange
    {
        Version FromVersion { get; }
        Version ToVersion { get; }
    }

    public interface ILibraryProfileEntry
    {
        string PlaceholderName { get; }
        Version CompilerVersion { get; }
        string Resolution { get; }
        string GroupName { get; }
    }

    public interface ILibraryProfileEntry2 : ILibraryProfileEntry
    {
        ICompilerVersionRange CompilerVersionRange { get; }
    }

    public interface ILibraryProfileBlacklist
    {
        string[] GetEntries();
        bool Contains(string displayName);
        void Add(string displayName);
        void Remove(string displayName);
    }

    /// <summary>True to replace the existing entry by the new one.</summary>
    public delegate bool LibraryProfileImportOverwriteHandler(ILibraryProfileEntry existingEntry, ILibraryProfileEntry newEntry);

    public delegate bool LibraryProfileImportOverwriteHandler2(ILibraryProfileEntry existingEntry, ILibraryProfileEntry newEntry, bool defaultResolution);

    public interface ILibraryProfileManager
    {
        ILibraryProfileEntry Resolve(string stPlaceholderName);
        ILibraryProfileEntry[] GetEntries();
        ILibraryProfileEntry[] GetEntries(string stPlaceholderName);
        ILibraryProfileBlacklist Blacklist { get; }
        /// <summary>Reads a profile into the manager; the entries taken and the profile's blacklist.</summary>
        ILibraryProfileEntry[] Import(Stream stream, LibraryProfileImportOverwriteHandler overwriteHandler);
        void Export(Stream stream, System.Collections.Generic.IEnumerable<ILibraryProfileEntry> entries);
    }

    public interface ILibraryProfileManager2 : ILibraryProfileManager { }

    public interface ILibraryProfileManager3 : ILibraryProfileManager2
    {
        /// <summary>With defaultResolution, the entry of the placeholder's default resolutions.</summary>
        ILibraryProfileEntry Resolve(string placeholderName, bool defaultResolution);
    }
}
