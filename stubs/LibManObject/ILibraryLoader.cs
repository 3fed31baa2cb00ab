// Part of the stand-in for the platform: the library loader (a system instance; implemented by part
// 027): it puts libraries and library placeholders into the library manager of an application.
using System;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryLoader
    {
        /// <summary>Puts the library of the display name into the library manager of the application.</summary>
        void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid, bool bSystemLibrary);

        /// <summary>Puts the system library of the display name into the library manager of the application.</summary>
        void LoadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid);

        /// <summary>Takes the system library of the display name out of the library manager of the application.</summary>
        void UnloadSystemLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid);
    }

    public interface ILibraryLoader2 : ILibraryLoader
    {
        /// <summary>The handle of the loaded library project of the file, or -1.</summary>
        int GetProjectHandle(string stPath);
    }

    public interface ILibraryLoader3 : ILibraryLoader2
    {
        /// <summary>Splits a display name "Title, Version (Company)"; false where it isn't one.</summary>
        bool ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stCompany);

        /// <summary>The display names of the libraries of that title and company that the application references.</summary>
        string[] GetReferencedLibraries(int nProjectHandle, Guid applicationObjectGuid, string stTitle, string stCompany);
    }

    public interface ILibraryLoader4 : ILibraryLoader3
    {
        void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationObjectGuid, bool bSystemLibrary);
    }

    public interface ILibraryLoader5 : ILibraryLoader4
    {
        /// <summary>Raised when all libraries of a project have loaded.</summary>
        event LoadLibrariesEventHandler AfterLoadingAllLibraries;
    }

    public interface ILibraryLoader6 : ILibraryLoader5
    {
        /// <summary>Puts the placeholder into the application's library manager; the resolved library, or null.</summary>
        string LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle, Guid applicationObjectGuid, Guid resolverGuid, bool bSystemLibrary);

        void UnloadSystemPlaceholderLibrary(string stPlaceholderName, int nProjectHandle, Guid applicationObjectGuid, Guid resolverGuid);
    }

    public interface ILibraryLoader7 : ILibraryLoader6
    {
        /// <summary>Resolves the placeholders of the application (Guid.Empty: of every application) and loads their libraries.</summary>
        void ResolveAllLibraries(int nProjectHandle, Guid applicationObjectGuid);
    }
    public interface ILibraryLoader8 : ILibraryLoader7
    {
        /// <summary>Loads a copy of the installed library (its file at stPath) as a project of its own; its
        /// library id, for UnloadTemporaryLibrary.</summary>
        string LoadTemporaryLibrary(IManagedLibrary library, string stPath, out PELTELOR.ElreVia.Core.External.IFileReference fr);

        void UnloadTemporaryLibrary(string stTemporaryLibraryId);
    }

    public interface ILibraryLoader9 : ILibraryLoader8
    {
        string LoadSystemPlaceholderLibrary(string stPlaceholderName, string stDefaultResolution, int nProjectHandle, Guid applicationObjectGuid, Guid resolverGuid, bool bLinkAll);
    }
}

namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryLoader10 : ILibraryLoader9 { }
    public interface ILibraryLoader11 : ILibraryLoader10 { }
    public interface ILibraryLoader12 : ILibraryLoader11
    {
        Guid DefaultPlaceholderResolverTypeGuid { get; }
        string ResolvePlaceholderLibrary(int projectHandle, Guid appObjectGuid, string placeholderName, string defaultResolution, bool considerRedirection, Guid resolverGuid, out string resolutionInfo, out bool hasBeenRedirected);
    }
}
