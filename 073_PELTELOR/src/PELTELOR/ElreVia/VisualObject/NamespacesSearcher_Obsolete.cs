using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Finds the namespace path depth-first and reads every object of each visited project again at
    /// every level. No results are kept between calls.
    /// </summary>
    [Obsolete("This class is obsolete due to a bad performance. Please use the class NamespacesSearcher instead.")]
    public class NamespacesSearcher_Obsolete
    {
        /// <summary>
        /// When false, library managers that are child objects of another application are skipped.
        /// Nested levels search with an empty application guid, so there only library managers
        /// without a parent object are used.
        /// </summary>
        private bool _bAllApplications;

        /// <summary>
        /// Not allows reference to other implementations than Application
        /// </summary>
        public NamespacesSearcher_Obsolete()
            : this(false) { }

        /// <summary>
        /// Allows or disallows reference to other implementations than Application
        /// </summary>
        /// <param name="bAllApplications">true: Allows reference to other Implementations than Application</param>
        public NamespacesSearcher_Obsolete(bool bAllApplications)
        {
            _bAllApplications = bAllApplications;
        }

        /// <summary>
        /// Determines (recursively) the NameSpacePath from the RootApplication to the Library (iProjectHandleToSearchFor)
        /// </summary>
        /// <param name="iProjectHandleToSearchFor">Handle of the project the path should be determined</param>
        /// <param name="gdSearchingApplication">guid of the application the search should be based on. should be System.Guid.Empty if all applications should be looked at</param>
        /// <returns>string containing the namespace path (points go in both directions)</returns>
        public string GetNamespaceFromProject(int iProjectHandleToSearchFor, System.Guid gdSearchingApplication)
        {
            // An unknown handle raises InvalidProjectHandleException instead of returning null.
            IProject projectToSearchFor = SystemInstances.Engine.Projects.GetProjectByHandle(iProjectHandleToSearchFor);
            if (projectToSearchFor == null)
            {
                throw new Core.Objects.InvalidProjectHandleException(iProjectHandleToSearchFor);
            }
            return GetNamespaceFromProject(projectToSearchFor, gdSearchingApplication);
        }

        /// <summary>
        /// Determines (recursively) the NameSpacePath from the RootApplication to the Library (projectToSearchFor)
        /// </summary>
        /// <param name="projectToSearchFor">Handle of the project the path should be determined</param>
        /// <param name="gdSearchingApplication">guid of the application the search should be based on. should be System.Guid.Empty if all applications should be looked at</param>
        /// <returns>string containing the namespace path (points go in both directions)</returns>
        public string GetNamespaceFromProject(IProject projectToSearchFor, System.Guid gdSearchingApplication)
        {
            if (projectToSearchFor == null)
            {
                throw new ArgumentNullException("projectToSearchFor");
            }
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
            {
                throw new InvalidOperationException("GetNamespaceFromProject only allowed if there is a primary project");
            }

            // A project that is not a library gives an empty string. Null below means a library
            // that the primary project does not reach.
            if (!projectToSearchFor.Library) return string.Empty;

            Stack<string> stNamespacePath = new Stack<string>();

            // The search always starts at the primary project, whatever project the caller works
            // in.
            bool bNamespacePathFound = GetNamespaceFromProjectRecursive(stNamespacePath, SystemInstances.Engine.Projects.PrimaryProject, gdSearchingApplication, projectToSearchFor);
            if (bNamespacePathFound)
            {
                // ToArray yields the top of the stack first, so the array is reversed to get
                // root-first order. Pushes "A", "B", "C" give C,B,A, which is reversed to A,B,C
                // and joined as "A.B.C".
                string[] arNamespaces = stNamespacePath.ToArray();

                // Create string containing the whole Namespace path
                StringBuilder sbNamespace = new StringBuilder(arNamespaces.Length * 20);
                Array.Reverse(arNamespaces);
                for (int i = 0; i < arNamespaces.Length; i++)
                {
                    sbNamespace.Append(arNamespaces[i]);
                    if (i < arNamespaces.Length - 1)
                        sbNamespace.Append(".");
                }

                return sbNamespace.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Recursively searches for a Namespacepath from a project to another project (proToLookFor)
        /// </summary>
        /// <param name="stNamespacePath">Array of string containing the Namespacepath from Root to current project (proToLookIn)</param>
        /// <param name="proToLookIn">Contains the current LibMan to search in</param>
        /// <param name="gdAllowedApplicationGuid">Guid of the root project the search should be based on</param>
        /// <param name="proToLookFor">Contains the project which should be reached; Guids must be equal</param>
        /// <returns>true: Found the Project; false: Project didn't reference proToLookFor; Strings of array stNamespacePath contain namespaces from Root to proToLookFor (points go in both directions, backwards)</returns>
        private bool GetNamespaceFromProjectRecursive(Stack<string> stNamespacePath, IProject proToLookIn, System.Guid gdAllowedApplicationGuid, IProject proToLookFor)
        {
            System.Diagnostics.Debug.Assert(proToLookFor != null);
            System.Diagnostics.Debug.Assert(proToLookIn != null);
            System.Diagnostics.Debug.Assert(stNamespacePath != null);

            // Think of following structure:
            //  - Application
            //    |- RegularLibrary (ILibManObject inside)
            //        |- ManagedLibrary (Project DisplayName is 'MyManagedLibrary')
            // -> references ILibManItems under ILibManObject. if one item cannot be resolved it is then an ILibManNode (and not ManagedLibrary)

            #region Gathering of ILibManOject

            Guid[] guAllGuids = SystemInstances.ObjectMgr.GetAllObjects(proToLookIn.Handle);
            List<ILibManObject> alContainingLibManObjects = new List<ILibManObject>();
            foreach (Guid guId in guAllGuids)
            {
                IMetaObjectStub meSearchingObject = SystemInstances.ObjectMgr.GetMetaObjectStub(proToLookIn.Handle, guId);
                if (!typeof(ILibManObject).IsAssignableFrom(meSearchingObject.ObjectType))
                    continue; 

                // A library manager directly under the project (empty parent) is always searched.
                // One under an application is searched only if it is the allowed one or all
                // applications are allowed.
                if (meSearchingObject.ParentObjectGuid != System.Guid.Empty && meSearchingObject.ParentObjectGuid != gdAllowedApplicationGuid && !_bAllApplications)
                    continue; // If ParentObjectGuid is empty it is probably not a child object, otherwise search only in gdAllowedApplicationGuid

                IMetaObject meContainingLibManObject = SystemInstances.ObjectMgr.GetObjectToRead(proToLookIn.Handle, guId);
                alContainingLibManObjects.Add((ILibManObject)meContainingLibManObject.Object);
            }

            #endregion

            // run through for each ILibManObject
            foreach (ILibManObject libManObject in alContainingLibManObjects)
            {
                ILibManItem[] araManLibs = libManObject.GetAllLibraries(false);

                #region DEPTH SEARCH

                // All direct references of this library manager are compared before any is
                // descended into, so a direct hit beats a deeper one in the same library manager.
                for (int i = 0; i < araManLibs.Length; i++)
                {
                    // Errors while reading one item are swallowed so the remaining items are still
                    // checked.
                    try
                    {
                        ILibManItem curLibManItem = araManLibs[i];
                        string stProjectId = GetProjectIdFromLibManItem(curLibManItem);
                        // The namespace is pushed before the comparison so that on a match it
                        // stays on the stack as the last path element. It is popped only on a
                        // mismatch.
                        stNamespacePath.Push(curLibManItem.Namespace);

                        #region compare curLibManItem

                        // The project id is compared, ignoring case, against the resolved display
                        // name or the item name.
                        if (string.Compare(stProjectId, proToLookFor.Id, StringComparison.OrdinalIgnoreCase) == 0) // Found the Project 
                        {
                            return true;
                        }
                        #endregion

                        stNamespacePath.Pop(); // remove from top of stack
                    }
                    catch 
                    { // next try (maybe some read issues) 
                    }
                }

                #endregion

                // otherwise check the inner libraries
                for (int i = 0; i < araManLibs.Length; i++)
                {
                    try
                    {                
                        ILibManItem curLibManItem = araManLibs[i];

                        IProject proInnerLib = GetProjectFromLibManItem(curLibManItem);
                        // Items that resolve to no library project cannot lead further and are
                        // skipped.
                        if (proInnerLib == null)
                            continue;// there are no project and no document that is not searchable anyway

                        // A namespace already on the path is not entered again. This ends cycles
                        // between libraries, and it also skips any other library that reuses a
                        // namespace already on the path.
                        if (!stNamespacePath.Contains(curLibManItem.Namespace))
                        {
                            stNamespacePath.Push(curLibManItem.Namespace);
                            // Nested levels pass an empty guid, so the application filter only
                            // narrows the primary project's library managers.
                            bool bProjectFound;
                            try
                            {
                                bProjectFound = GetNamespaceFromProjectRecursive(stNamespacePath, proInnerLib, System.Guid.Empty, proToLookFor); // search recursive
                            }
                            catch
                            {
                                stNamespacePath.Pop(); // remove from top of stack
                                throw;
                            }
                            if (bProjectFound)
                            {
                                return true; // reached super Project (proToLookFor)
                            }
                            // Restores the path so the next sibling starts from the same prefix.
                            stNamespacePath.Pop(); // remove from top of stack           
                        }
                    }
                    catch 
                    { // check next
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns IProject corresponding to the ILibManItem. If no corresponding Project is found null is returned.
        /// </summary>
        /// <param name="lmi">the ILibManItem contains the IdentityString of the Library or the alternative names for the library related to the IProject</param>
        /// <returns>IProject corresponding to the ILibManItem</returns> 
        private IProject GetProjectFromLibManItem(ILibManItem lmi)
        {
            System.Diagnostics.Debug.Assert(lmi != null);
            IProject proLibManItem = GetProjectById(GetProjectIdFromLibManItem(lmi));
            // A found project that is not a library is treated like an unresolved item.
            if (proLibManItem == null || !proLibManItem.Library)
                return null;

            return proLibManItem;
        }

        /// <summary>
        /// Returns the name used to identify an item's project: the placeholder's effective
        /// resolution first, then the managed library, then the item's own name.
        /// </summary>
        private string GetProjectIdFromLibManItem(ILibManItem lmi)
        {
            System.Diagnostics.Debug.Assert(lmi != null);

            // Succeeded in resolving an ILibManItem (from IRegularLibManItem header), 
            // the header is related to a Library via alternative names (on situations where file cant be found but other info in ILibManItem)
            // search the Libraries which are refereced via alternative names
            IPlaceholderLibManItem pli = lmi as IPlaceholderLibManItem;
            IManagedLibManItem pli2 = lmi as IManagedLibManItem; // also process Libraries/Libmans based on mpa files

            if (pli != null && pli.EffectiveResolution != null)
            {
                return pli.EffectiveResolution.DisplayName;
            }
            else if (pli2 != null && pli2.ManagedLibrary != null)
            {
                return pli2.ManagedLibrary.DisplayName;
            }

            return lmi.Name;
        }

        /// <summary>
        /// Gets the referenced project by the project name <paramref name="stId"/> 
        /// </summary>
        /// <param name="stId">Name of the searched project.</param>
        /// <returns>The IProject corresponding to the string. if not found null is returned</returns>
        private IProject GetProjectById(string stId)
        {
            SortedList htAlreadyLookedAt = new SortedList();
            // Linear scan over all open projects; the first id that is equal ignoring case wins.
            foreach (IProject proFrom in SystemInstances.Engine.Projects.Projects)
            {
                if (!htAlreadyLookedAt.ContainsKey(proFrom.Id))
                    htAlreadyLookedAt.Add(proFrom.Id, null);

                if (string.Compare(proFrom.Id, stId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return proFrom;
                }
            }
            return null;
        }
    }
}
