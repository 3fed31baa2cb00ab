using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;


namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// This class extracts all helper methods from the VisualObject class.
	/// </summary>
	internal abstract class ObjectUtils
	{

		#region FindVisualObject

        /// <summary>
        /// Finds a Visualization within a project
        /// </summary>
        /// <param name="stLibDisplayName">The path to the library, in which the Visualization object has to reside, NULL if our own project</param>
        /// <param name="gdObj">The id of the Visualization to look for</param>
        /// <returns>The Visualization object found or NULL if not found</returns>
        public static IMetaObjectStub FindVisualObject(string stLibDisplayName, Guid gdObj)
        {
            // search in the primary project

            if (stLibDisplayName == null || stLibDisplayName.Length == 0)
            {
                // A null or empty library name selects the primary project, which must be set at
                // this point.
                return GetObjectIfAvailable(SystemInstances.Engine.Projects.PrimaryProject.Handle, gdObj);
            }

            // must be in a library; start searching libraries
            IProject proj = FindProjectByLibraryDisplayName(stLibDisplayName);

            // found library?
            if (proj != null)
            {
                // The library name is matched case-insensitively against project Ids by
                // FindProjectByLibraryDisplayName.
                return GetObjectIfAvailable(proj.Handle, gdObj);
            }

            // An unknown library gives the same null as a missing visualization.
            return null;
        }


	    /// <summary>
        /// Finds a visualization within a project
        /// </summary>
		/// <param name="stPath">The path to the visu to search for (rules see below)</param>
        /// <param name="iSearchingProjectHandle">The handle of the project in which to start searching from</param>
        /// <param name="iProjectHandle">The project handle of the project containing the Visualization object found (return value)</param>
		/// <param name="gdObject">The guid of the Visualization to look for (return value)</param>
		/// <returns>Was the visualization found?</returns>
		/// <remarks>
        /// The searching below does depend on path.
        /// It can be: project.visualization, Device.Application.Visualization, Device.Visualization or Visualization
        /// project is the namespace of a highlevel-library
        /// Device is the name of the plc-type device (such a PLC_PRG type), which should be visible in the tree. 
        /// Plain visu container are first search in our own project and afterwards they are searched in all primarily referenced projects.
        /// </remarks>
        /// <remarks>for Device both kinds the 'Device' at development time and configured 'PlcLogic' names are allowed. This is true also for subobjects like Applications</remarks>
        public static bool FindVisualObjectBefore33(string stPath, int iSearchingProjectHandle, out int iProjectHandle,
            out Guid gdObject)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");

            // The outputs are set first so every return path leaves them defined. On failure they
            // stay 0 and Guid.Empty.
            iProjectHandle = 0;
            gdObject = Guid.Empty;

            int iOurProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IMetaObjectStub metaResult = null;

            // The number of '.' segments selects the case. A path with more than three segments
            // matches no case and returns false.
            string[] stSubNames = stPath.Split('.');

            switch (stSubNames.Length)
            {
                case 0:
                    break;
                    
                // Root-level visual objects of the searching project, meaning ParentObjectGuid is
                // empty, are tried by name.
                case 1:
                    // search visualization in our own project - no DeviceObject or Application folder - visualization container
                    foreach (Guid rootObjectId in SystemInstances.ObjectMgr.GetAllObjects(iSearchingProjectHandle, stPath))
	                {
                        var rootObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iSearchingProjectHandle, rootObjectId);
    		            if (typeof(IVisualObject).IsAssignableFrom(rootObject.ObjectType) && rootObject.ParentObjectGuid == Guid.Empty)
    		            {
    			            metaResult = rootObject;
    			            break;
    		            }
	                }

                    // This loop looks at nested visual objects of the primary project. Its name
                    // comparison is case-sensitive, unlike the other branches.
                    IObjectManager om = SystemInstances.ObjectMgr;
                    foreach (Guid gdObjectRoot in om.GetAllObjects(iOurProj))
                    {
                        IMetaObjectStub moRoot = om.GetMetaObjectStub(iOurProj, gdObjectRoot);

                        // is it a visualization container, not nested or not nested in root
                        if (metaResult == null && typeof (IVisualObject).IsAssignableFrom(moRoot.ObjectType) && moRoot.ParentObjectGuid != Guid.Empty
                            && moRoot.Name.Equals(stPath))
                        {
                            metaResult = moRoot;
                            break;
                        }
                    }
                    break;

                case 2:
                    // search visualization in own project, but deviceObject present
                    
                    // find possibly DeviceObject with name
                    IMetaObjectStub metaDeviceObject = Utilities.FindDeviceObject(stSubNames[0], iOurProj);

                    if (metaDeviceObject != null)
                    {
                        // search visualization with this name under the device
                        foreach (Guid gdObject2 in metaDeviceObject.SubObjectGuids)
                        {
                            IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(iOurProj, gdObject2);

                            if (typeof(IVisualObject).IsAssignableFrom(mo.ObjectType) && String.Compare(mo.Name, stSubNames[1], StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                metaResult = mo;
                                break;
                            }
                        }
                    }
                    
                    // search all primary refs, other projects
                    // the namespace might not be unique
                    if (metaResult == null)
                    {
                        // Fallback: the first non-primary project whose computed namespace equals
                        // the first segment, ignoring case. The loop stops after that project even
                        // if it holds no matching visual object, so later projects with the same
                        // namespace are not tried.
                        IProject[] projs = SystemInstances.Engine.Projects.Projects;

                        foreach (IProject p in projs)
                        {
                            if (! p.Primary)
                            {
                                bool isFound = false;

                                // The flag passed to the obsolete searcher follows GE_V32_0_4. The
                                // namespace is computed with Guid.Empty as the application.
                                var namespaceSearcher = CompilerVersions.GE_V32_0_4
                                    ? new NamespacesSearcher_Obsolete(true)
                                    : new NamespacesSearcher_Obsolete(false);

                                isFound = String.Compare(namespaceSearcher.GetNamespaceFromProject(p.Handle, Guid.Empty), stSubNames[0], StringComparison.OrdinalIgnoreCase) == 0;

                                if (isFound)
                                {
                                    // find VO with that name in all apps below root and return
                                    Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(p.Handle, stSubNames[1]);
                                    // The name lookup covers the whole library project, not only
                                    // its root level. The first visual object wins.
                                    for (int i = 0; i < objectGuids.Length; i++)
                                    {
                                        IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(p.Handle, objectGuids[i]);

                                        if (typeof(IVisualObject).IsAssignableFrom(mo.ObjectType))
                                        {
                                            metaResult = mo;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case 3:
                    // search visualization with PLC inside i.e.
                    // DeviceObject.Application.Visualization
                    
                    // find possibly DeviceObject with name
                    metaDeviceObject = Utilities.FindDeviceObject(stSubNames[0], iOurProj);

                    if (metaDeviceObject != null)
                    {
                        // find PLC application
                        IMetaObjectStub metaApp = Utilities.FindApplicationObject(metaDeviceObject, stSubNames[1]);

                        if (metaApp != null)
                        {
                            foreach (Guid gd in metaApp.SubObjectGuids)
                            {
                                IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(iOurProj, gd);

                                if (String.Compare(mo.Name, stSubNames[2], StringComparison.OrdinalIgnoreCase) == 0
                                    && typeof(IVisualObject).IsAssignableFrom(mo.ObjectType))
                                {
                                    metaResult = mo;
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }

            // The handle is read from the stub, so for a hit in a library it is the library
            // project's handle.
            if (metaResult != null)
            {
                iProjectHandle = metaResult.ProjectHandle;
                gdObject = metaResult.ObjectGuid;
                return true;
            }
            
            return false;
		}


        /// <summary>
        /// Finds a visualization. Namespaces and/or projects to use must be read in advance
        /// Unique within a project for application in the tree, expressions are globally unique
        /// </summary>
        /// <param name="stPath">full qualified path of desired visualization</param>
        /// <param name="iSearchingProjectHandle">The handle of the project in which to start searching from</param>
        /// <param name="gdSearchingApplication">The handler of the application in which to start searching from</param>
        /// <param name="libsCache">The cached data from the start project / optional</param>
        /// <param name="returnAllProjectLibMans">use LibManObjects of all projects or only that ones for the apps if at root level</param>
        /// <param name="iProjectHandle">returned project handle of the visualization</param>
        /// <param name="gdObject">returned object guid of the visualization</param>
        /// <remarks>
        /// The searching below does depend on path.
        /// It can be: 
        /// * project.visualization, 
        /// * Device.Application.Visualization, 
        /// * Device.Visualization or 
        /// * Visualization. 
        /// * optimization of getting note of projects
        /// </remarks>
        /// <returns>True if the visualization was found, false otherwise</returns>
        internal static bool FindVisualObject(string stPath, int iSearchingProjectHandle, Guid gdSearchingApplication, LibraryInfoCache libsCache, bool returnAllProjectLibMans, out int iProjectHandle, out Guid gdObject)
        {
            if (stPath == null)
                throw new ArgumentNullException("stPath");

            iProjectHandle = 0;
            gdObject = Guid.Empty;

            string[] names = stPath.Split('.');

            switch (names.Length)
            {
                case 0:
                    return false;

                // A single name is searched only in iSearchingProjectHandle. When that project is
                // not the primary project, the application guid is dropped, so
                // FindVisualObjectInProject skips its parent-restricted pass.
                case 1:
                    // not optimized, because only single case, no library object with own namespaces
                    if (SystemInstances.Engine.Projects.PrimaryProject != null 
                        && SystemInstances.Engine.Projects.PrimaryProject.Handle != iSearchingProjectHandle)
                    {
                        gdSearchingApplication = Guid.Empty;
                    }
                    return FindVisualObjectInProject(iSearchingProjectHandle, gdSearchingApplication, returnAllProjectLibMans, names[0], out iProjectHandle, out gdObject);

                default:
                    // copy all names in the chain execept the last one into another array we can use as input
                    var curriedNames = new string[names.Length-1];
                    // All segments except the last name the library chain. Example:
                    // "LibA.LibB.Visu" gives curriedNames ["LibA", "LibB"], which resolves to a
                    // library project, and "Visu" is then searched in that project.
                    System.Array.Copy(names, curriedNames, names.Length - 1);

                    // resolve current project first
                    int libProjectHandle = SearchLibraryProjectHandleByNamespace(iSearchingProjectHandle, gdSearchingApplication, libsCache, returnAllProjectLibMans, curriedNames);
                    // -1 is the not-found value of SearchLibraryProjectHandleByNamespace.
                    if (libProjectHandle == -1)
                    {
                        return false;
                    }

                    // ... when found, search visu inside found project and return guid and handle
                    return FindVisualObjectInProject(libProjectHandle, Guid.Empty, false,names[names.Length - 1], out iProjectHandle, out gdObject);
            }
        }


        /// <summary>
        /// Searches inside the LibManObjects for the one containing the libary of the specified namespace hierarchy and returns the project handle of this library
        /// </summary>
        /// <param name="startProjectHandle">The Projecthandle of the device containing the application (case 1) or the project in which to start searching (case 2)</param>
        /// <param name="searchingApp">The application object guid (case1) or the guid of the library manager </param>
        /// <param name="libInfoCache">The cache used</param>
        /// <param name="returnAllProjectLibMans">if started from a library project with multiple lib mans we must get all of them</param>
        /// <param name="hierarchicalNamespace">hierarchical namespace split up by '.'</param>
        /// <returns>if found the handle of the project which contains the library (-1 otherwise)</returns>
        private static int SearchLibraryProjectHandleByNamespace(int startProjectHandle, Guid searchingApp, LibraryInfoCache libInfoCache, bool returnAllProjectLibMans, string[] hierarchicalNamespace)
        {
            Debug.Assert(hierarchicalNamespace != null, "hierarchicalNamespace != null");

            // use current compiler version
            if (CompilerVersions.GE_V35_1 && libInfoCache != null)
            {
                Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
                // Library info is always indexed from the primary project. startProjectHandle only
                // selects the referenced-library nodes the walk begins with.
                int startProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                foreach (var info in libInfoCache[startProject, searchingApp, returnAllProjectLibMans])
                {
                    // if program projects are used (i.e. visualisation is currently done at controller but rendering is done at panel), the root in the lib is chosen
                    IEnumerable<ISearchLibManNode> nodes = info.ReferencedLibsByProjectHandle(startProjectHandle, libInfoCache.ProjectIds);
                    if (nodes != null)
                    {
                        ISearchLibManNode searchManNode = null;
                        // Each segment is searched among the children of the previous match.
                        // Example: for "A.B", find A among nodes, then B among A's children. If a
                        // segment is missing, searchManNode is null and the next library info is
                        // tried.
                        for (int i = 0; i < hierarchicalNamespace.Length; i++)
                        {
                            searchManNode = FindLibManNodeByNamespace(nodes, info.RootLibManObject, hierarchicalNamespace[i]);
                            if (searchManNode == null)
                                break;

                            // Children are only converted when another segment follows, so the
                            // last match keeps its own node.
                            if (i < hierarchicalNamespace.Length - 1)
                            {
                                nodes = info.LibManNodes2SearchNodes(searchManNode.ChildNodes);
                            }
                        }

                        if (searchManNode != null)
                        {
                            // A negative handle means no loaded project was found for the managed
                            // library, and the search goes on with the next library info.
                            int iProjectHandle = info.ProjectHandleFromManagedLib(searchManNode.ManagedLibrary, libInfoCache.ProjectIds);
                            if (iProjectHandle >= 0)
                                return iProjectHandle;
                        }
                    }
                }

                // The newer path returns -1 here and never falls back to the older walk.
                return -1;
            }

            return SearchLibraryProjectHandleByNamespace_Before351(startProjectHandle, searchingApp, returnAllProjectLibMans, hierarchicalNamespace);
        }


        /// <summary>
        /// Finds the library in given nodes of the given libman object by its namespace
        /// </summary>
        /// <param name="nodes">the search nodes for the seaching</param>
        /// <param name="lmo">the library manager object to get the search node from</param>
        /// <param name="nameSpace">the namespace for searching</param>
        /// <returns>the found library node/null if not found</returns>
        /// <remarks>We have to use an unresolved node for searching</remarks>
        private static ISearchLibManNode FindLibManNodeByNamespace(IEnumerable<ISearchLibManNode> nodes, ILibManObject lmo, string nameSpace)
        {
            Debug.Assert(nodes != null, "nodes != null");
            Debug.Assert(lmo != null, "lmo != null");
            Debug.Assert(nameSpace != null, "nameSpace != null");

            // The first node whose namespace matches, ignoring case, wins. The order of nodes
            // decides between duplicates.
            foreach (var node in nodes)
            {
                ILibManItem item = lmo.Find(node.Id);
                Debug.Assert(item != null, "item != null");

                if (item.Namespace.Equals(nameSpace, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
            }

            return null;
        }


        /// <summary>
        /// This method returns the displayname for a given project handle.
        /// </summary>
        /// <param name="iProjLib">The project handle</param>
        /// <returns></returns>
        public static string GetLibraryDisplayName(int iProjLib)
        {
            IManagedLibrary proj = FindLibraryByHandle(iProjLib);
            if (proj != null)
                return proj.DisplayName;
            // Returns an empty string, not null, when no managed library matches the handle.
            return "";
        }

		#endregion

        #region private methods

        /// <summary>
        /// Finds a visualization in a given project
        /// </summary>
        /// <param name="iSearchingProjectHandle">The project handle to search in</param>
        /// <param name="gdOptParentObject">Optional: the parent node where the visualization must reside</param>
        /// <param name="returnAllProjectLibMans">look in all libman objects or only in optional gdOptParentObject/=Guid.Empty than all}</param>
        /// <param name="stName">The name of the visualization to find</param>
        /// <param name="iProjectHandle">The project handle of the project containing the visualization found (return value)</param>
        /// <param name="gdObject">The guid of the visualization found</param>
        /// <returns>Wxs the Visualization found in the given project</returns>
        private static bool FindVisualObjectInProject(int iSearchingProjectHandle, Guid gdOptParentObject, 
            bool returnAllProjectLibMans, string stName, out int iProjectHandle,
            out Guid gdObject)
        {
            // is there a given object used? Only then searching within application and PLC_PRG
            if (! returnAllProjectLibMans && gdOptParentObject != Guid.Empty)
            { 
                // Only direct children of the given parent are tried in this pass. It is skipped
                // when returnAllProjectLibMans is set or no parent is given.
                IMetaObjectStub moRootParent = SystemInstances.ObjectMgr.GetMetaObjectStub(iSearchingProjectHandle, gdOptParentObject);
                foreach (Guid gdObject2 in moRootParent.SubObjectGuids)
                {
                    IMetaObjectStub moChild = SystemInstances.ObjectMgr.GetMetaObjectStub(iSearchingProjectHandle, gdObject2);

                    if (typeof (IVisualObject).IsAssignableFrom (moChild.ObjectType) && moChild.Name.Equals(stName, StringComparison.OrdinalIgnoreCase))
                    {
                        iProjectHandle = moChild.ProjectHandle;
                        gdObject = moChild.ObjectGuid;
                        return true;
                    }
                }
            }

            // now the search must be started for more general library objects
            foreach (Guid gdObject2 in SystemInstances.ObjectMgr.GetAllObjects(iSearchingProjectHandle))
            {
                // Fallback over all objects of the project. With returnAllProjectLibMans any
                // nesting depth matches; otherwise only root-level objects match.
                IMetaObjectStub moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(iSearchingProjectHandle, gdObject2);

                // return only the ones from app level, not underneath
                if (returnAllProjectLibMans || moTemp.ParentObjectGuid == Guid.Empty)
                {
                    if (typeof(IVisualObject).IsAssignableFrom(moTemp.ObjectType) && moTemp.Name.Equals(stName, StringComparison.OrdinalIgnoreCase))
                    {
                        iProjectHandle = moTemp.ProjectHandle;
                        gdObject = moTemp.ObjectGuid;
                        return true;
                    }

                }
            }
            // Failure sets the handle to -1 here, unlike the 0 used by FindVisualObjectBefore33.
            iProjectHandle = -1;
            gdObject = Guid.Empty;
            return false;
        }


        /// <summary>
        /// Searches inside the LibManObjects for the one containing the libary of the specified namespace hierarchy and returns the project handle of this library
        /// </summary>
        /// <param name="startProjectHandle">The handle of the device containing the application (case 1) or the project (case 2) to search in</param>
        /// <param name="searchingApp">The application object guid (case 1) or the guid of the library manager </param>
        /// <param name="returnAllProjectLibMans">search in all libman objects or in optional gdOptApplication and not subordinates than all}</param>
        /// <param name="hierarchicalNamespace">The hierarchical namespace split up by '.'</param>
        /// <returns>if found the handle of the project which contains the library (iProjectHandle is -1 otherwise)</returns>
        [Obsolete("This method is for compatibility reasons only. Has been replaced by SearchLibraryProjectHandleByNamespace")]
        private static int SearchLibraryProjectHandleByNamespace_Before351(int startProjectHandle, Guid searchingApp,
            bool returnAllProjectLibMans, string[] hierarchicalNamespace)
        {
            Debug.Assert(hierarchicalNamespace != null, "hierarchicalNamespace != null");
            // if not the primary (or not running in debug/direct mode), there is no application we can use
            if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != startProjectHandle)
            {
                // need to search through root of the mentioned project
                searchingApp = Guid.Empty;
            }

            int iNestedProjectToLookInto = startProjectHandle;

            // Each segment resolves to a library project, which becomes the project searched for
            // the next segment. Example: for "A.B", A found from startProjectHandle gives project
            // PA, then B is looked up among PA's library managers.
            for (int i = 0; i < hierarchicalNamespace.Length; i++)
            {
                // special case: only(!) try to find in libman objects of application gdOptApplication referenced current project                 
                Guid searchApp = searchingApp;
                // From the second segment on, the application and returnAllProjectLibMans are
                // cleared. FindLibraryByNamespaceAndObjectGuids then accepts only library managers
                // at the root of the nested project.
                if (i > 0)
                {
                    // only nested libraries are accessable
                    // no passing of a searchingApp is possible (i.e. command in vis at primary is referenced by external application library, that library might reference a third library
                    // (hierarchical, no network!)
                    searchApp = Guid.Empty;

                    // change search type, because all nested libraries must be returned
                    returnAllProjectLibMans = false;
                }
                // try to find library manager object with given namespace
                // not perfect, because the namespace of the whole path must be verified and not each lib man object encountered!
                if (! FindLibrary(hierarchicalNamespace[i], iNestedProjectToLookInto, searchApp, returnAllProjectLibMans, out iNestedProjectToLookInto))
                {
                    // The first unresolved segment ends the walk with -1.
                    return -1;
                }
            }

            return iNestedProjectToLookInto;
        }


        /// <summary>
        /// This method tries to find a library. First, a check for the optional given application is done. If this is not successful, the method will check all other objects inside the given project.
        /// </summary>
        /// <param name="stLibNamespace">The namespace to search for</param>
        /// <param name="iProjectToSearchIn">The project to search in</param>
        /// <param name="gdOptApplication">The optional application guid to search for</param>
        /// <param name="returnAllProjectLibMans">return all libman objects (e.g. of all apps not only at gdOptApplication,/=Guid.Empty)</param>
        /// <param name="iProjectHandle">The project handle found</param>
        /// <returns>Was the library found?</returns>
        [Obsolete("This method is for compatibility reasons only. Has been replaced by SearchLibraryProjectHandleByNamespace")]
        private static bool FindLibrary(string stLibNamespace, int iProjectToSearchIn, Guid gdOptApplication, bool returnAllProjectLibMans, out int iProjectHandle)
        {
            // Two passes. The first covers direct sub-objects of the application whose parent is
            // that application. The second covers all objects of the project, at root level or at
            // any level when returnAllProjectLibMans is set.
            if (gdOptApplication != Guid.Empty)
            {
                // first try to find referenced libraries within this application subtree
                IMetaObjectStub moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectToSearchIn, gdOptApplication);
                if (FindLibraryByNamespaceAndObjectGuids(iProjectToSearchIn, moTemp.SubObjectGuids, gdOptApplication, false, stLibNamespace, out iProjectHandle))
                {
                    // found
                    return true;
                }
            }

            // second try to find referenced libraries at the "global" application level
            return FindLibraryByNamespaceAndObjectGuids(iProjectToSearchIn, SystemInstances.ObjectMgr.GetAllObjects(iProjectToSearchIn),
                Guid.Empty, returnAllProjectLibMans, stLibNamespace, out iProjectHandle);
        }


        /// <summary>
        /// Finds a library by its namespace and optional by its parent being one of the given application guids
        /// </summary>
        /// <param name="nProjectHandle">The project handle</param>
        /// <param name="guids">The guids to search in</param>
        /// <param name="gdParentObjectGuid">The parent application to check for</param>
        /// <param name="returnAllProjectLibMans">return library of this and all others or only these at gdParentObjectGuid}</param>
        /// <param name="stNamespace">The namespace tp search for</param>
        /// <param name="iProjectHandle">The project handle of the library found</param>
        /// <returns>Was the library found?</returns>
        [Obsolete("This method is for compatibility reasons only. Has been replaced by SearchLibraryProjectHandleByNamespace")]
        private static bool FindLibraryByNamespaceAndObjectGuids(int nProjectHandle, Guid[] guids, Guid gdParentObjectGuid, 
            bool returnAllProjectLibMans, string stNamespace, out int iProjectHandle)
        {
            foreach (Guid gdObject in guids)
            {
                IMetaObjectStub moTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);

                if (typeof(ILibManObject).IsAssignableFrom(moTemp.ObjectType))
                {
                    // acces only on application's own libraries, global or nested inside
                    if (returnAllProjectLibMans || moTemp.ParentObjectGuid == gdParentObjectGuid)
                    {
                        // The object is only loaded for reading after the type and parent checks
                        // pass, so stubs that do not match are never loaded.
                        ILibManObject lmoTemp = (ILibManObject) SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdObject).Object;
                        foreach (ILibManItem lmi in lmoTemp.GetAllLibraries(false))
                        {
                            if (stNamespace.Equals(lmi.Namespace, StringComparison.OrdinalIgnoreCase))
                            {
                                // A managed item gives its library directly and a placeholder
                                // gives its EffectiveResolution. Other item kinds, or a null
                                // result, are skipped and the search continues.
                                var mlmi = lmi as IManagedLibManItem;
                                var plmi = lmi as IPlaceholderLibManItem;
                                IManagedLibrary libraryProject = null;
                                if (mlmi != null)
                                {
                                    libraryProject = mlmi.ManagedLibrary;
                                }
                                else if (plmi != null)
                                {
                                    libraryProject = plmi.EffectiveResolution;
                                }

                                // was library found (if unresolved only)?
                                if (libraryProject != null)
                                {

                                    // OK, found right application, namespace and library manager object
                                    IProject pProj = FindProjectByLibraryDisplayName(libraryProject.DisplayName);
                                    if (pProj != null)
                                    {
                                        iProjectHandle = pProj.Handle;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Failure sets the handle to -1.
            iProjectHandle = -1;
            return false;
        }


        /// <summary>
        /// This method returns the project of which the display name matches the given display name for the library (if any)
        /// </summary>
        /// <param name="stLibDisplayName">The display name of the library</param>
        /// <returns>The project matching the display name</returns>
        public static IProject FindProjectByLibraryDisplayName(string stLibDisplayName)
        {
            // search in libman folder
            foreach (IProject pProj in SystemInstances.Engine.Projects.Projects)
            {
                // Compared case-insensitively with the project Id. The first match wins, and the
                // primary project takes part too.
                if (String.Compare(pProj.Id, stLibDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return pProj;
                }
            }

            // library not found
            return null;
        }


        /// <summary>
        /// This method returns the library with the given handle, if found.
        /// </summary>
        /// <param name="iProjectHandle">The project handle to search for</param>
        /// <returns>The library found or NULL otherwise</returns>
        private static IManagedLibrary FindLibraryByHandle(int iProjectHandle)
        {
            // Returns the first managed library whose DisplayName equals the project's Id,
            // ignoring case.
            foreach (IManagedLibrary proj in Common.ManagedLibraryManager.GetAllLibraries(true))
            {
                IProject pProj = SystemInstances.Engine.Projects.GetProjectByHandle(iProjectHandle);

                if (String.Compare(pProj.Id, proj.DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return proj;
                }
            }

            // library not found
            return null;
        }

		/// <summary>
		/// Returns null both when the object is missing and when it exists but is not a visual
		/// object.
		/// </summary>
		private static IMetaObjectStub GetObjectIfAvailable(int iProjectHandle, Guid gdObj)
		{
			// check if object exists
			if (SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, gdObj))
			{
				IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdObj);

				// check instance type
				if (typeof(IVisualObject).IsAssignableFrom(mo.ObjectType))
				{
					// object found
					return mo;
				}
			}

			// no matching object
            return null;
		}

        /// <summary>
        /// Adds the Visualizations form the given list to the result
        /// </summary>
        /// <param name="list">The list to add the visualizations to</param>
        /// <param name="objects">The objects to use</param>
        /// <param name="iProjectHandle">The project handle to use</param>
        /// <param name="bOnlyDialogs">Should only dialogues be added?</param>
        /// <param name="bOnlyLinkAlways">Should only link always visualizations be added?</param>
        /// <param name="bPool">Should the visu be retrieved from the pool?</param>
        private static void AddVisualizations(System.Collections.Generic.List<IMetaObjectStub> list, Guid[] objects, int iProjectHandle, bool bOnlyDialogs, bool bOnlyLinkAlways, bool bPool)
        {
            // collect all Visu's
            foreach (Guid gdVisuProject in objects)
            {
                IMetaObjectStub metaVisu = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdVisuProject);

                // Tests the concrete VisualObject class, whereas the lookup methods above test
                // IVisualObject.
                if (typeof(VisualObject).IsAssignableFrom(metaVisu.ObjectType))
                {
                    // With bPool only root-level objects are taken. Otherwise nested objects are
                    // taken as well.
                    if (!bPool || metaVisu.ParentObjectGuid == Guid.Empty)
                    {
                        SystemInstances.ObjectMgr.GetObjectToRead(metaVisu.ProjectHandle, metaVisu.ObjectGuid);

                        bool bHasLinkAlways = false;
                        bool bIsDialog = false;
                        // A flag is set if any property qualifies. Dialog and MouseMonitor usage
                        // both count as a dialog.
                        foreach (IObjectProperty property in metaVisu.Properties)
                        {
                            if (property is IBuildProperty2)
                            {
                                IBuildProperty2 prop = (IBuildProperty2)property;
                                if (prop.LinkAlways)
                                {
                                    bHasLinkAlways = true;
                                }
                            }
                            else if (property is IVisualProperty)
                            {
                                IVisualProperty prop = (IVisualProperty)property;
                                if (prop.UsageType == VisualUsageType.Dialog
                                    || prop.UsageType == VisualUsageType.MouseMonitor)
                                {
                                    bIsDialog = true;
                                }
                            }
                        }


                        // The two filters combine: with both flags set, only dialogs that are also
                        // link-always are added.
                        if (!bOnlyDialogs || bIsDialog)
                        {
                            if (!bOnlyLinkAlways || bHasLinkAlways)
                            {
                                // add to selected list of visu
                                list.Add(metaVisu);
                            }
                        }

                    }
                }
            }
        }

		/// <summary>
		/// This method returns the visualizations in the given project
		/// </summary>
		/// <param name="iProjectHandle">The project into which the visu belongs</param>
		/// <param name="gdApp">The application, in which this method should look</param>
		/// <param name="bOnlyDialogs">Should only dialogue visu be returned?</param>
	    /// <param name="bOnlyLinkAlways">Should only 'link always' dialog be returned?</param>
		/// <returns>The found visualizations</returns>
		public static System.Collections.Generic.IEnumerable<IMetaObjectStub> GetAllVisualizations(int iProjectHandle, Guid gdApp, bool bOnlyDialogs, bool bOnlyLinkAlways) 
		{
			// result list
			System.Collections.Generic.List<IMetaObjectStub> list = new System.Collections.Generic.List<IMetaObjectStub>();

		    // The helper must be initialized with the project and application before
		    // AllLibraryProjects is read.
		    ReferencedLibrariesHelper helper = new ReferencedLibrariesHelper();
            helper.Initialize(iProjectHandle, gdApp);

		    // projects used by the device
            IProject[] libProjects = helper.AllLibraryProjects;

            // The primary project is always collected first, whatever iProjectHandle is, and only
            // at root level because bPool is true. Library projects contribute visual objects at
            // any level.
            int iOurProj = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] visuProjects = SystemInstances.ObjectMgr.GetAllObjects(iOurProj);
            AddVisualizations(list, visuProjects, iOurProj, bOnlyDialogs, bOnlyLinkAlways, true);

            // search all "global" visu in all used projects. They will be used by this plc 
		    foreach (IProject project in libProjects)
			{
                visuProjects = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
                AddVisualizations(list, visuProjects, project.Handle, bOnlyDialogs, bOnlyLinkAlways, false);
			}

		    // No duplicate filtering: a project that is both primary and in libProjects
		    // contributes its objects twice.
		    return list;
		}


		#endregion

	    /// <summary>
	    /// Never create this type
	    /// </summary>
	    protected ObjectUtils()
	    {
	    }
	}
}
