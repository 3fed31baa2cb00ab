/*
 * Forwards every member of the library manager interfaces to one UnderlyingManagedLibraryManager
 * held in a static field, so the instances keep no state of their own. Each member is an explicit
 * interface implementation, reachable only through a reference typed as one of those interfaces.
 * Arguments, out parameters and results pass through unchanged. The shared instance is created on
 * the first call of any member.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>
    /// The managed library manager that the parts create by its TypeGuid: every instance hands the
    /// calls on to the one UnderlyingManagedLibraryManager of the program, so all of them see the
    /// same repositories and events.
    /// </summary>
    [TypeGuid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}")]
    public class ManagedLibraryManager : IManagedLibraryManager9
    {
        /// <summary>
        /// Shared by every ManagedLibraryManager instance; it is set only by the Singleton getter
        /// and never replaced in this class.
        /// </summary>
        private static UnderlyingManagedLibraryManager s_singleton;

        internal static UnderlyingManagedLibraryManager Singleton
        {
            get
            {
                // The underlying manager is created on first access, so constructing a
                // ManagedLibraryManager does no work of its own.
                if (s_singleton == null)
                    s_singleton = new UnderlyingManagedLibraryManager();
                return s_singleton;
            }
        }

        string[] IManagedLibraryManager7.MoveBlacklistLibrariesIntoQuarantine(PELTELOR.ElreVia.Core.IProgressCallback callback)
        {
            return Singleton.MoveBlacklistLibrariesIntoQuarantine(callback);
        }

        /// <summary>
        /// Forwarded without any checks; whether Begin and End calls match for a repository is left
        /// to the underlying manager.
        /// </summary>
        void IManagedLibraryManager8.BeginCompoundOperation(IManagedLibraryRepository repos)
        {
            Singleton.BeginCompoundOperation(repos);
        }

        void IManagedLibraryManager8.EndCompoundOperation(IManagedLibraryRepository repos)
        {
            Singleton.EndCompoundOperation(repos);
        }

        /// <summary>
        /// This overload takes bNewestVersionsOnly. The IManagedLibraryManager overload further
        /// down takes only the callback and forwards to the other underlying overload.
        /// </summary>
        PELTELOR.ElreVia.Controls.ILibraryBrowser IManagedLibraryManager9.GetLibraryBrowser(PELTELOR.ElreVia.Core.IProgressCallback callback, bool bNewestVersionsOnly)
        {
            return Singleton.GetLibraryBrowser(callback, bNewestVersionsOnly);
        }

        /// <summary>
        /// Read from the shared manager on each access, so the count follows repositories inserted
        /// or removed through any instance.
        /// </summary>
        int IManagedLibraryManager.RepositoryCount
        {
            get { return Singleton.RepositoryCount; }
        }

        IManagedLibraryRepository IManagedLibraryManager.GetRepository(int nIndex)
        {
            return Singleton.GetRepository(nIndex);
        }

        IManagedLibraryRepository[] IManagedLibraryManager.GetAllRepositories()
        {
            return Singleton.GetAllRepositories();
        }

        /// <summary>
        /// Inserts, removals and moves all go to the shared manager, so every instance sees the
        /// same repository list at once.
        /// </summary>
        IManagedLibraryRepository IManagedLibraryManager.InsertRepository(int nIndex, string stRootFolder, string stName)
        {
            return Singleton.InsertRepository(nIndex, stRootFolder, stName);
        }

        void IManagedLibraryManager.RemoveRepository(IManagedLibraryRepository repos, bool bDestroy)
        {
            Singleton.RemoveRepository(repos, bDestroy);
        }

        void IManagedLibraryManager.MoveRepository(IManagedLibraryRepository repos, int nNewIndex)
        {
            Singleton.MoveRepository(repos, nNewIndex);
        }

        IManagedLibrary IManagedLibraryManager.GetLibrary(IManagedLibraryRepository repos, string stDisplayName)
        {
            return Singleton.GetLibrary(repos, stDisplayName);
        }

        IManagedLibrary[] IManagedLibraryManager.GetAllLibraries(IManagedLibraryRepository repos)
        {
            return Singleton.GetAllLibraries(repos);
        }

        IManagedLibrary[] IManagedLibraryManager.GetAllLibraries(bool bExcludeShadowedLibs)
        {
            return Singleton.GetAllLibraries(bExcludeShadowedLibs);
        }

        IManagedLibrary IManagedLibraryManager.InstallLibrary(IManagedLibraryRepository repos, string stPath, bool bOverwrite)
        {
            return Singleton.InstallLibrary(repos, stPath, bOverwrite);
        }

        void IManagedLibraryManager.UninstallLibrary(IManagedLibraryRepository repos, IManagedLibrary library)
        {
            Singleton.UninstallLibrary(repos, library);
        }

        /// <summary>
        /// The out repository is assigned by the underlying call; this wrapper does not touch it.
        /// </summary>
        IManagedLibrary IManagedLibraryManager.FindLibrary(string stDisplayName, out IManagedLibraryRepository repos)
        {
            return Singleton.FindLibrary(stDisplayName, out repos);
        }

        string IManagedLibraryManager.GetFilePath(IManagedLibrary managedLibrary)
        {
            return Singleton.GetFilePath(managedLibrary);
        }

        /// <summary>
        /// The messages array is filled by the underlying check, and its bool result is returned as
        /// is.
        /// </summary>
        bool IManagedLibraryManager.CheckConsistency(string stRootPath, out string[] messages)
        {
            return Singleton.CheckConsistency(stRootPath, out messages);
        }

        PELTELOR.ElreVia.Controls.ILibraryBrowser IManagedLibraryManager.GetLibraryBrowser(PELTELOR.ElreVia.Core.IProgressCallback callback)
        {
            return Singleton.GetLibraryBrowser(callback);
        }

        PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory IManagedLibraryManager2.GetLibraryCategory(System.Guid categoryId)
        {
            return Singleton.GetLibraryCategory(categoryId);
        }

        PELTELOR.ElreVia.ProjectInfoObject.ILibraryCategory[] IManagedLibraryManager2.GetAllLibraryCategories(bool bTopLevelOnly)
        {
            return Singleton.GetAllLibraryCategories(bTopLevelOnly);
        }

        string[] IManagedLibraryManager2.GetLibraryMappingSources()
        {
            return Singleton.GetLibraryMappingSources();
        }

        /// <summary>
        /// The bool result and the out mapping target both come unchanged from the underlying
        /// manager.
        /// </summary>
        bool IManagedLibraryManager2.GetLibraryMappingTarget(string stMappingSource, out string stMappingTarget)
        {
            return Singleton.GetLibraryMappingTarget(stMappingSource, out stMappingTarget);
        }

        void IManagedLibraryManager2.SetLibraryMappingTarget(string stMappingSource, string stMappingTarget)
        {
            Singleton.SetLibraryMappingTarget(stMappingSource, stMappingTarget);
        }

        void IManagedLibraryManager2.RemoveLibraryMappingTarget(string stLibrary)
        {
            Singleton.RemoveLibraryMappingTarget(stLibrary);
        }

        void IManagedLibraryManager3.SavePrimaryProjectAsCompiledLibrary(string stPath)
        {
            Singleton.SavePrimaryProjectAsCompiledLibrary(stPath);
        }

        /// <summary>
        /// Each read returns what the shared manager holds at that moment; no profile manager is
        /// cached here.
        /// </summary>
        ILibraryProfileManager IManagedLibraryManager5.LibraryProfileMgr
        {
            get { return Singleton.LibraryProfileMgr; }
        }
    }
}
