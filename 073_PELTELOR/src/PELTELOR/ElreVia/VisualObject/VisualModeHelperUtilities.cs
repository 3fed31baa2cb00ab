/*
 * Reacts to visualization clients being added, modified or removed by switching the owning
 * application's visualization between integrated mode and target mode, and adds library references
 * that the clients need. Each handler derives the wanted mode from the client's
 * RequiresDownloadedVisualization flag, its build exclusion and the VisualModeUtilities check of
 * the remaining clients, then lets a VisualModeHelper perform the switch. After a switch,
 * ResolveAllLibrariesGlobally runs VisuModeMaySwitched for every application in the project that
 * has a visual manager. Library insertion first looks for an already referenced library with the
 * same name and vendor through FindCorrelatingLibIf, and loads a placeholder library only when
 * none is found. Exceptions in the event handlers are caught and reported through the message
 * service instead of propagating.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.VisualObject
{
	internal static class VisualModeHelperUtilities
	{
        public const string VisuUserMgmtPlaceholder = "VisuUserManagement";
        public const string VisuUserMgmtLibrary = "VisuUserMgmt";

        /// <summary>
        /// Resolver GUID passed to the loader only when the license placeholder is loaded; the
        /// user-management placeholder gets Guid.Empty instead.
        /// </summary>
        private static readonly Guid LICENSE_PLACEHOLDER_RESOLVER = new Guid("{97C3B452-D9FA-4ac2-9D0C-3D420AA6D95B}");
        private static readonly string DefaultLicenseLibrary = "3SLicense, 3.4.4.0 (PELTELOR - Smart Software Solutions GmbH)";
        private static readonly string DefaultLicensePlaceholder = "3SLicense";

        /// <summary>
        /// Handles a removed client. If the whole application was deleted, no mode switch is
        /// attempted and only libraries are re-resolved. Otherwise, a client that does not need a
        /// downloaded visualization changes nothing. For one that does, the application switches to
        /// integrated mode when its remaining clients allow internal mode, and libraries are then
        /// re-resolved.
        /// </summary>
        public static void VisualizationClientRemoved(IVisualizationClientObject vco, bool bWholeApplicationDeleted)
        {
            try
            {
                Debug.Assert(vco != null);
                if (vco == null)
                    throw new ArgumentNullException("vco");

                // Starts true for a deleted application so that library resolution still runs,
                // even though the switch is skipped.
                bool bForceSwitchToIntegratedMode = bWholeApplicationDeleted;
                if (!bWholeApplicationDeleted)
                {
                    if (!vco.RequiresDownloadedVisualization)
                        return;
                    Guid gdApplication = GetApplicationGuidFromRemovedObject(((IObject)vco).MetaObject);
                    IMetaObjectStub mosApp =
                        SystemInstances.ObjectMgr.GetMetaObjectStub(
                            ((IObject)vco).MetaObject.ProjectHandle, gdApplication);

                    // No ignore item is passed here, unlike in the add and modify handlers, so the
                    // check counts every client the manager still lists.
                    if (VisualModeUtilities.IsVisualizationUsedInInternalMode(mosApp))
                    {
                        VisualModeHelper visuModeHelper = new VisualModeHelper(((IObject)vco).MetaObject.ProjectHandle, gdApplication);
                        visuModeHelper.SwitchToIntegratedMode();
                        bForceSwitchToIntegratedMode = true;
                    }
                }

                if (bForceSwitchToIntegratedMode)
                {                    
                    // Re-resolves for the whole project, not only for the affected application.
                    ResolveAllLibrariesGlobally(((IObject)vco).MetaObject.ProjectHandle);
                }
            }
            catch (Exception e)
            {
                // Shows an error message with the exception text appended; the caller never sees
                // the exception.
                SystemInstances.Engine.MessageService.Error(Strings.VisuModeHelper_SwitchToIntegratedModeFailed + e.Message);
            }
        }

        /// <summary>
        /// Attempts to find a loaded library with same name and same version
        /// in the <param name="stsCurrentLibs"> collection. If no exact match can be find
        /// first correlating lib is returned. The criteria for "STate is Current":"
        /// name and vendor are identically
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="stLibtoLoad"></param>
        /// <param name="stsCurrentLibs"></param>
        /// <returns></returns>
        public static string FindCorrelatingLibIf(ILibraryLoader3 loader, string stLibtoLoad, IEnumerable<string> stsCurrentLibs, out bool bExactMatch)
        {
            Debug.Assert(loader != null);
            Debug.Assert(stLibtoLoad != null);
            Debug.Assert(stsCurrentLibs != null);
            
            // Set before parsing, so every null return leaves it false.
            bExactMatch = false;

            string stName;
            string stVersion;
            string stVendor;

            // If the requested display name cannot be parsed, the method returns null without
            // looking at the list.
            if (!loader.ParseDisplayName(stLibtoLoad, out stName, out stVersion, out stVendor))
                return null;

            string stLibNameOfCurrentItem, stLibVersionOfCurrentItem, stLibVendorOfCurrentItem;
            // Returns the first referenced entry whose name and vendor equal the requested ones;
            // entries that fail to parse are skipped. Example: the list holds the same library at
            // version 2.0 and then 1.0, and 1.0 is requested; the 2.0 entry is returned with
            // bExactMatch false, because the search stops at the first name-and-vendor match.
            foreach (string stCurrentItem in stsCurrentLibs)
            {
                if (loader.ParseDisplayName(stCurrentItem, out stLibNameOfCurrentItem,
                    out stLibVersionOfCurrentItem, out stLibVendorOfCurrentItem) == false)
                    continue;

                if (stLibVendorOfCurrentItem == stVendor 
                    && stLibNameOfCurrentItem == stName)
                {
                    // The version affects only this flag, never which entry is returned.
                    bExactMatch = (stLibVersionOfCurrentItem == stVersion);
                    return stCurrentItem;
                }
            }

            return null;
        }


        /// <summary>
        /// Inserts a License Library to the References
        /// </summary>
        /// <param name="nProjectHandle">Project Handle</param>
        /// <param name="gdApplication">GUID of container</param>
        /// <returns>success result</returns>
        public static bool InsertLicenseLibrary(int nProjectHandle, Guid gdApplication)
        {
            // Returns false when no loader implementing ILibraryLoader6 is available or when
            // loading throws.
            return TryLoadLibrary(nProjectHandle, gdApplication, DefaultLicensePlaceholder, DefaultLicenseLibrary, false);
        }

        /// <summary>
        /// Inserts a VisuUserMgmt Library to the References
        /// </summary>
        /// <param name="nProjectHandle">Project Handle</param>
        /// <param name="gdApplication">GUID of container</param>
        /// <returns>success result</returns>
        public static bool InsertVisuUserMgmtLibrary(int nProjectHandle, Guid gdApplication)
        {
            // The user-management variant passes true, so LoadLibrary loads it with an empty
            // resolver GUID.
            return TryLoadLibrary(nProjectHandle, gdApplication, VisuUserMgmtPlaceholder, VisuUserMgmtLibrary + ", * (System)", true);
        }

        private static bool TryLoadLibrary(int nProjectHandle, Guid gdApplication, string stPlaceholder, string stDefaultDisplayName, bool bVisuUserMgmt)
        {
            if (stPlaceholder == null)
                throw new ArgumentNullException("stPlaceholder");
            if (stDefaultDisplayName == null)
                throw new ArgumentNullException("stDefaultDisplayName");
            try
            {
                // The loader is requested under the ILibraryLoader type name and must also
                // implement ILibraryLoader6; otherwise nothing is loaded and false is returned.
                // Any exception during loading is swallowed and also turns into false.
                ILibraryLoader6 libLoader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
                    typeof (ILibraryLoader).FullName) as ILibraryLoader6;
                if (libLoader != null)
                {
                    LoadLibrary(libLoader, nProjectHandle, gdApplication, stPlaceholder, stDefaultDisplayName, bVisuUserMgmt);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
		
        /// <summary>
        /// Loads the library given by <paramref name="stPlaceholderToLoad"/> and 
        /// <paramref name="stDefaultDisplayNameToLoad"/> into the given project/application,
        /// unless a library with the same name and vendor is already referenced.
        /// </summary>
        /// <param name="loader">library loader</param>
        /// <param name="nProjectHandle">project handle of the project where to load the lib</param>
        /// <param name="gdApplication">application guid of the application in which to load the lib or
        /// empty guid of the project where to load the lib</param>
        /// <param name="stPlaceholderToLoad">placeholder name of the library</param>
        /// <param name="stDefaultDisplayNameToLoad">default display name of the library</param>
        /// <param name="bVisuUserMgmt">True: VisuUserMgmt library, False: license library</param>
        private static void LoadLibrary(ILibraryLoader6 loader, int nProjectHandle, Guid gdApplication, string stPlaceholderToLoad, string stDefaultDisplayNameToLoad, bool bVisuUserMgmt)
        {
            if (loader == null) 
                throw new ArgumentNullException("loader");
            if (stDefaultDisplayNameToLoad == null)
                throw new ArgumentNullException("stsLibsToLoad");
            
            // Project-level references (Guid.Empty) are always collected, and application
            // references are added only when an application GUID is given, so a matching library
            // at either level prevents a second load.
            List<string> stListReferenced =
                new List<string>(loader.GetReferencedLibraries(nProjectHandle, Guid.Empty, null, null));
            if(gdApplication != Guid.Empty)
                stListReferenced.AddRange(loader.GetReferencedLibraries(nProjectHandle, gdApplication, null, null));

            bool bExactMatch;
            string stCorrelating = FindCorrelatingLibIf(loader, stDefaultDisplayNameToLoad, stListReferenced,
                                                      out bExactMatch);

            // A placeholder is loaded only when no name-and-vendor match exists; an existing
            // reference with a different version is left unchanged.
            if (stCorrelating == null && stPlaceholderToLoad != null)
            {
                // Only the resolver GUID differs between the two branches: empty for user
                // management, the license resolver constant otherwise.
                if(bVisuUserMgmt)
                    loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultDisplayNameToLoad, nProjectHandle, gdApplication,
                        Guid.Empty, true);
                else
                    loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultDisplayNameToLoad, nProjectHandle, gdApplication,
                        LICENSE_PLACEHOLDER_RESOLVER, true);
            }
        }

        /// <summary>
        /// Inserts a library, to the object's references or tries resolve a existing library, 
        /// if an existing library is already available, nothing is done.
        /// </summary>
        /// <param name="loader">LibraryLoader</param>
        /// <param name="nProjectHandle">Project Handle</param>
        /// <param name="stLib">Libraryname</param>
        /// <param name="objectGuid">Guid of the object</param>
        /// <param name="bVisuUserMgmt">Insert VisuUserMamagement Library else 3SLicence</param>
        private static void TryToInsertLibrary(ILibraryLoader3 loader, int nProjectHandle, string stLib, Guid objectGuid, bool bVisuUserMgmt)
        {
            Debug.Assert(loader != null);

            // Inside an Online-Project, we have a problem, with the nProjectHandle
            // (which is not the Primary Project, but the VirtualProject containing LibManager.gId as Guid)
            bool bUsePrimaryProject = false;
            int nPrimaryProjectHandle = 0;
            // Uses the primary project's handle whenever a primary project is open; the handle
            // passed in is used only when none is open.
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                nPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                bUsePrimaryProject = true;
            }

            Guid gdObject = Guid.Empty;
            IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            // References are read at the level of the object's parent. If the object is not found
            // or has no parent, Guid.Empty selects the project level.
            if (mosParent != null && mosParent.ParentObjectGuid != Guid.Empty)
            {
                gdObject = mosParent.ParentObjectGuid;
            }

            // The same handle choice is repeated for the insert calls below, so lookup and
            // insertion always target the same project.
            string[] stListReferenced = loader.GetReferencedLibraries(
                bUsePrimaryProject ? nPrimaryProjectHandle : nProjectHandle, gdObject, null, null);

            bool bExactMatch;
            string stCorrelating = FindCorrelatingLibIf(loader, stLib, stListReferenced,
                                                      out bExactMatch);
            // Insertion goes through the public Insert methods, which collect references again in
            // LoadLibrary and check for a match once more before loading.
            if (stCorrelating == null)
            {
                if (bVisuUserMgmt)
                    InsertVisuUserMgmtLibrary(bUsePrimaryProject ? nPrimaryProjectHandle : nProjectHandle, gdObject);
                else
                    InsertLicenseLibrary(bUsePrimaryProject ? nPrimaryProjectHandle : nProjectHandle, gdObject);
            }
            
        }

        /// <summary>
        /// Tries to Insert License Library into a given target project and originating object.
        /// </summary>
        /// <param name="nProjectHandle">project handle.</param>
        /// <param name="objectGuid">guid of object.</param>
        /// <returns>success result.</returns>
        public static bool TryToInsertLicenseLibrary(int nProjectHandle, Guid objectGuid)
        {
            // Returns true even when the loader lacks ILibraryLoader3 and nothing is inserted.
            // Returns false only when an exception occurs, including a failed cast of the system
            // instance.
            try
            {
                ILibraryLoader loader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
                    typeof(ILibraryLoader).FullName);

                ILibraryLoader3 loader3 = loader as ILibraryLoader3;

                string stLib = DefaultLicenseLibrary;

                if (loader3 != null)
                {
                    TryToInsertLibrary(loader3, nProjectHandle, stLib, objectGuid, false);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to Insert VisuUserMgmt Library into a given target project and originating object.
        /// </summary>
        /// <param name="nProjectHandle">project handle.</param>
        /// <param name="objectGuid">guid of object.</param>
        /// <returns>success result.</returns>
        public static bool TryToInsertVisuUserMgmtLibrary(int nProjectHandle, Guid objectGuid)
        {
            // Same flow as the license variant, but it passes only the bare user-management
            // library name to the correlation check.
            try
            {
                ILibraryLoader loader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
                    typeof(ILibraryLoader).FullName);

                ILibraryLoader3 loader3 = loader as ILibraryLoader3;

                string stLib = VisuUserMgmtLibrary;

                if (loader3 != null)
                {
                    TryToInsertLibrary(loader3, nProjectHandle, stLib, objectGuid, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static Boolean IsVisualizationProfileWithWVClientSupport()
        {
            Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");

            // Check if we have an Visualization Profile, with version < 3.5.2.0
            // in this case, we must take care to not to automatically install the 3SLicense reference 
            // with the presence of a WebVisuTarget, to avoid incompatibilities with older profiles
            foreach (IVisualizationLibrary library in Common.VisualProfileManager.ActiveProfile.Libraries)
            {
                if (library.Title.Equals("visuelems", StringComparison.OrdinalIgnoreCase) && library.Version < new Version(3, 5, 2, 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a new client. For a client that does not need a downloaded visualization, the
        /// license library may be inserted and the method then returns. For a downloading client,
        /// the application switches to target mode if its other clients would leave it in internal
        /// mode, and libraries are then re-resolved for the whole project.
        /// </summary>
        public static void VisualizationClientAdded(IMetaObjectStub mosNewClient)
        {
            try
            {
                IVisualizationClientObject vco;
                CheckVisualizationClientArgument(mosNewClient, out vco);
                Debug.Assert(vco != null);

                // Automatically insert library 3SLicense reference, to enable user to activate License for Webvisu
                // ...only in case of a non-targetvisu is newly added (certainly we need this library for webvisu)
                if ((vco != null) && (!vco.RequiresDownloadedVisualization) && (IsVisualizationProfileWithWVClientSupport()))
                {
                    // Passes the parent GUID as the object GUID, so TryToInsertLibrary looks up
                    // references at the level of the parent's parent; the success result is
                    // ignored.
                    TryToInsertLicenseLibrary(mosNewClient.ProjectHandle, mosNewClient.ParentObjectGuid);
                }

                if (!vco.RequiresDownloadedVisualization)
                    return;

                Guid gdApplication = Utilities.GetApplicationGuid(mosNewClient);

                IMetaObjectStub mosApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(mosNewClient.ProjectHandle, gdApplication);
                // The new client is ignored here, so the check asks whether the application would
                // be in internal mode without it.
                if (VisualModeUtilities.IsVisualizationUsedInInternalMode(
                    mosApplication, new VisualizationModeIgnoreItems(mosNewClient)))
                {
                    VisualModeHelper visuModeHelper = new VisualModeHelper(mosNewClient.ProjectHandle, gdApplication);
                    visuModeHelper.SwitchToTargetMode();

                    ResolveAllLibrariesGlobally(mosNewClient.ProjectHandle);
                }
            }
            
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(Strings.VisuModeHelper_SwitchToTargetModeFailed + e.Message);
            }
        }

       /// <summary>
       /// Handles a changed client, with three cases. A client excluded from build triggers a
       /// switch to integrated mode if the application is in target mode but its other clients
       /// allow internal mode. An included downloading client triggers a switch to target mode if
       /// the application is currently integrated. Any other client is treated like the excluded
       /// case. Libraries are re-resolved only after a switch.
       /// </summary>
       public static void VisualizationClientModified(IMetaObjectStub mosClient)
        {
            try
            {
                IVisualizationClientObject vco;
                CheckVisualizationClientArgument(mosClient, out vco);

                bool bExcluded = Utilities.IsExcludedFromBuild(mosClient);

                Guid gdApplication = Utilities.GetApplicationGuid(mosClient);
                // The current mode comes from precompile signatures, while the wanted mode comes
                // from the client list; a switch happens only when the two disagree.
                bool bCurrentlyIntegratedMode = CurrentlyInIntegratedMode(mosClient.ProjectHandle, gdApplication);
                bool bApplicationModified = false;

                if (bExcluded)
                {
                    if (!bCurrentlyIntegratedMode)
                    {
                        IMetaObjectStub mosApp =
                            SystemInstances.ObjectMgr.GetMetaObjectStub(mosClient.ProjectHandle, gdApplication);
                        if (VisualModeUtilities.IsVisualizationUsedInInternalMode(mosApp,
                                                                                  new VisualizationModeIgnoreItems(
                                                                                      mosClient)))
                        {
                            VisualModeHelper visuModeHelper = new VisualModeHelper(mosClient.ProjectHandle,
                                                                                   gdApplication);
                            visuModeHelper.SwitchToIntegratedMode();
                            bApplicationModified = true;
                        }
                    }
                }
                else if (vco.RequiresDownloadedVisualization)
                {
                    // No check of other clients is needed here, because one included downloading
                    // client is enough for target mode.
                    if (bCurrentlyIntegratedMode == true)
                    {
                        VisualModeHelper visuModeHelper = new VisualModeHelper(mosClient.ProjectHandle, gdApplication);
                        visuModeHelper.SwitchToTargetMode();
                        bApplicationModified = true;
                    }
                }
                else
                {
                    if (!bCurrentlyIntegratedMode)
                    {
                        IMetaObjectStub mosApp =
                            SystemInstances.ObjectMgr.GetMetaObjectStub(mosClient.ProjectHandle, gdApplication);
                        if (VisualModeUtilities.IsVisualizationUsedInInternalMode(mosApp,
                                                                                  new VisualizationModeIgnoreItems(
                                                                                      mosClient)))
                        {
                            VisualModeHelper visuModeHelper = new VisualModeHelper(mosClient.ProjectHandle,
                                                                                   gdApplication);
                            visuModeHelper.SwitchToIntegratedMode();
                            bApplicationModified = true;
                        }
                    }
                }

                // Skips the project-wide resolution when neither branch switched.
                if (bApplicationModified)
                {                    
                    ResolveAllLibrariesGlobally (mosClient.ProjectHandle);
                }
            }
            catch (Exception e)
            {
                SystemInstances.Engine.MessageService.Error(Strings.VisuModeHelper_UpdateFailed + e.Message);
            }
        }
       
        /// <summary>
        /// Walks every object in the project. For each application with at least one direct
        /// visual-manager child, a new VisualModeHelper runs VisuModeMaySwitched; applications
        /// without such a child are skipped.
        /// </summary>
        private static void ResolveAllLibrariesGlobally(int nProjectHandle)
        {
            // Ensure that all libraries of this project are added
            // otherwise wrong visu compile
            foreach (Guid gdApp in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApp);
                if (typeof (IApplicationObject).IsAssignableFrom(mosApp.ObjectType))
                {
                    bool bGoInside = false;
                    // Only direct children are checked, and the first visual manager found ends
                    // the search.
                    foreach (Guid gdChild in mosApp.SubObjectGuids)
                    {
                        IMetaObjectStub mosChild =
                            SystemInstances.ObjectMgr.GetMetaObjectStub(mosApp.ProjectHandle, gdChild);
                        if (typeof (IVisualManagerObject).IsAssignableFrom(mosChild.ObjectType))
                        {
                            bGoInside = true;
                            break;
                        }
                    }
                    if (bGoInside)
                    {
                        VisualModeHelper visuModeHelperLoading =
                            new VisualModeHelper(nProjectHandle, gdApp);
                        visuModeHelperLoading.VisuModeMaySwitched();
                    }
                }
            }
        }

        /// <summary>
        /// Validates the stub, then loads the object for reading and casts it to the client
        /// interface handed back through the out parameter.
        /// </summary>
        private static void CheckVisualizationClientArgument(IMetaObjectStub mos, out IVisualizationClientObject clientObject)
        {
            CheckVisualizationClientArgument(mos);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
            clientObject = (IVisualizationClientObject) mo.Object;
        }

        private static void CheckVisualizationClientArgument(IMetaObjectStub mos)
        {
            Debug.Assert(mos != null);
            if (mos == null)
                throw new ArgumentNullException("mos");
            
            // Enforced in release builds as well, by throwing ArgumentException, not only by the
            // assertion.
            bool bOk = typeof(IVisualizationClientObject).IsAssignableFrom(mos.ObjectType);
            Debug.Assert(bOk);
            
            if (! bOk)
                throw new ArgumentException("No IVisualizationClientObject", "mos");
        }

        private static Guid GetApplicationGuidFromRemovedObject(IMetaObject mo)
        {
            Debug.Assert(mo != null);
            // before the object is really deleted, we have to determine his parent application
            // now the object is already removed and we have to look, if his parent has vis-manager objects
            IMetaObjectStub mosParentApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ParentObjectGuid);
            // The parent's stub is passed on, so the application is found from the parent rather
            // than from the removed object itself.
            return Utilities.GetApplicationGuid(mosParentApplication);
        }

        /// <summary>
        /// Assumes integrated mode unless some visual object directly under the application has a
        /// signature in the application's precompile context. Returns true when there is no such
        /// object or no context at all. Example: an application with two visual objects, one of
        /// them with a signature, yields false.
        /// </summary>
        private static bool CurrentlyInIntegratedMode(int iProjectHandle, Guid gdApplication)
        {
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdApplication);
            foreach (Guid gdSubObject in mosApp.SubObjectGuids)
            {
                IMetaObjectStub mosSubObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdSubObject);
                if (typeof (IVisualObject).IsAssignableFrom(mosSubObject.ObjectType))
                {
                    IPreCompileContext context =
                        SystemInstances.LanguageModelMgr.GetPrecompileContext(gdApplication);
                    if (context != null)
                        if (context.GetSignature(mosSubObject.ObjectGuid) != null)
                            return false;
                }
            }
            return true;
        }
	}
}
