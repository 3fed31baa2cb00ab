// Part of the stand-in for the platform: the managed library manager's interfaces (its service is
// part 027's), as far as the repository tool manages library repositories and libraries with it.
using System;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryManager
    {
        int RepositoryCount { get; }
        IManagedLibraryRepository GetRepository(int nIndex);
        IManagedLibraryRepository[] GetAllRepositories();
        IManagedLibraryRepository InsertRepository(int nIndex, string stRootFolder, string stName);
        void RemoveRepository(IManagedLibraryRepository repos, bool bDestroy);
        void MoveRepository(IManagedLibraryRepository repos, int nNewIndex);
        IManagedLibrary GetLibrary(IManagedLibraryRepository repos, string stDisplayName);
        IManagedLibrary[] GetAllLibraries(IManagedLibraryRepository repos);
        /// <summary>The libraries of all repositories (without those that others of the same name shadow).</summary>
        IManagedLibrary[] GetAllLibraries(bool bExcludeShadowedLibs);
        IManagedLibrary InstallLibrary(IManagedLibraryRepository repos, string stPath, bool bOverwrite);
        void UninstallLibrary(IManagedLibraryRepository repos, IManagedLibrary library);
        IManagedLibrary FindLibrary(string stDisplayName, out IManagedLibraryRepository repos);
        string GetFilePath(IManagedLibrary managedLibrary);
        /// <summary>Whether the folder holds a consistent repository; what is wrong where it doesn't.</summary>
        bool CheckConsistency(string stRootPath, out string[] messages);
        /// <summary>The libraries of the repositories with their objects, for browsing and searching.</summary>
        PELTELOR.ElreVia.Controls.ILibraryBrowser GetLibraryBrowser(PELTELOR.ElreVia.Core.IProgressCallback callback);
    }

    public interface IManagedLibraryManager2 : IManagedLibraryManager
    {
        ILibraryCategory GetLibraryCategory(Guid categoryId);
        ILibraryCategory[] GetAllLibraryCategories(bool bTopLevelOnly);

        /// <summary>The mapping of unmanaged libraries (source file) to managed ones (target).</summary>
        string[] GetLibraryMappingSources();
        bool GetLibraryMappingTarget(string stMappingSource, out string stMappingTarget);
        void SetLibraryMappingTarget(string stMappingSource, string stMappingTarget);
        void RemoveLibraryMappingTarget(string stLibrary);
    }
}
