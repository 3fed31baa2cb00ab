/*
 * Works out the dotted namespace path under which a library project is referenced. The search
 * starts from the primary project's library managers and goes depth-first into the libraries they
 * reference. GetNamespaceFromProject resolves the target project by id and then calls
 * GetNamespaceFromProjectRecursive. That method pushes each library entry's namespace onto a
 * shared stack while it searches and pops it again on a miss. On success the stack holds the chain
 * of namespaces from the primary project down to the target, which is reversed and joined with
 * dots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    // This code asks the multiple LibManObjects for Namespaces and ToString them.
    public class NamespaceSearcher_Before35_1
    {
        /// <summary>
        /// Returns an empty string when stProjectId matches no loaded project or matches one that
        /// is not a library. Returns null when that library cannot be reached from the primary
        /// project, and the joined namespace path otherwise. At the top level, only library
        /// managers with no parent object or with gdCurrentApplication as parent are searched.
        /// </summary>
        public static string GetNamespaceFromProject(Guid gdCurrentApplication, string stProjectId)
        {
            if (stProjectId == null)
                throw new System.ArgumentNullException("stProjectId");

            IProject currentProject = GetProjectById(stProjectId);
            if (currentProject == null || !currentProject.Library)
                return String.Empty;

            // The primary project is checked only after the lookup, so an unknown or non-library
            // id still returns empty when there is no primary project.
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                throw new System.InvalidOperationException("GetNamespaceFromProject only allowed if there is a primary project");

            Stack<string> namespacePath = new Stack<string>();
            bool fFoundNamespace = GetNamespaceFromProjectRecursive(
                namespacePath, SystemInstances.Engine.Projects.PrimaryProject, gdCurrentApplication, currentProject);
            if (fFoundNamespace)
            {
                // Stack.ToArray yields the most recently pushed, innermost namespace first, so the
                // array is reversed to put the primary project's reference first; e.g. pushing 'A'
                // then 'B' gives [B, A], reversed to [A, B], returned as 'A.B'.
                string[] st = namespacePath.ToArray();
                // The capacity of 50 characters per segment is only a starting size; the builder
                // grows as needed.
                StringBuilder sb = new StringBuilder(st.Length * 50);
                // bottom-up -> must reverse
                Array.Reverse(st);
                for (int i = 0; i < st.Length; i++)
                {
                    sb.Append(st[i]);
                    if (i < st.Length - 1)
                        sb.Append(".");
                }
                return sb.ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// Searches proToLookIn and, recursively, the libraries it references. On true,
        /// stNamespacePath ends with the matching entry's namespace on top. On false, it is left as
        /// it was on entry, because every push in a failed branch is popped again. For each
        /// manager, all direct entries are compared first, and only then are its entries descended
        /// into.
        /// </summary>
        private static bool GetNamespaceFromProjectRecursive(
            Stack<string> stNamespacePath, IProject proToLookIn, Guid gdAllowedApplicationGuid, IProject proToLookFor)
        {
            System.Diagnostics.Debug.Assert(proToLookFor != null);
            System.Diagnostics.Debug.Assert(proToLookIn != null);
            System.Diagnostics.Debug.Assert(stNamespacePath != null);

            // Keeps only library manager objects that sit directly in the project (no parent) or
            // belong to the allowed application; the recursive calls pass Guid.Empty, so only
            // parentless managers count there.
            Guid[] gdExistingLibMans = SystemInstances.ObjectMgr.GetAllObjects(proToLookIn.Handle);
            List<ILibManObject> lstAvailableLibMans = new List<ILibManObject>();
            foreach (Guid gd in gdExistingLibMans)
            {
                IMetaObjectStub metaExistingLm = SystemInstances.ObjectMgr.GetMetaObjectStub(proToLookIn.Handle, gd);
                if (typeof(ILibManObject).IsAssignableFrom(metaExistingLm.ObjectType))
                {
                    if (metaExistingLm.ParentObjectGuid == Guid.Empty ||
                        metaExistingLm.ParentObjectGuid == gdAllowedApplicationGuid)
                    {
                        IMetaObject metaExistingLm2 = SystemInstances.ObjectMgr.GetObjectToRead(proToLookIn.Handle, gd);
                        lstAvailableLibMans.Add((ILibManObject)metaExistingLm2.Object);
                    }
                }
            }

            foreach (ILibManObject lm in lstAvailableLibMans)
            {
                // First pass: the entry's namespace is pushed before the id comparison, so a match
                // returns with it already on the stack; a miss pops it again. Exceptions from one
                // entry are swallowed and the loop moves to the next entry.
                ILibManItem[] l = lm.GetAllLibraries(false);
                for (int i = 0; i < l.Length; ++i)
                    try
                    {
                        ILibManItem c = l[i];
                        string stItemId = GetProjectIdFromLibManItem(c);
                        stNamespacePath.Push(c.Namespace);
                        if (String.Compare(stItemId, proToLookFor.Id, StringComparison.OrdinalIgnoreCase) == 0)
                            return true;

                        stNamespacePath.Pop();
                    }
                    catch {}

                // also check for underlying libraries
                for (int i = 0; i < l.Length; ++i)
                    try
                    {
                        ILibManItem c = l[i];
                        // Second pass: an entry is descended into only if its id resolves to a
                        // loaded project that is a library; other entries are skipped.
                        IProject p = GetProjectFromLibManItem(c);
                        if (p == null)
                            continue;

                        // Because a namespace already on the path is never pushed again, a
                        // reference that leads back to such a namespace is not searched, which
                        // also bounds the recursion depth.
                        if (!stNamespacePath.Contains(c.Namespace)) // ensure that the surrounding namespace is not already in the path
                        {
                            stNamespacePath.Push(c.Namespace);
                            bool fFound;
                            try
                            {
                                // Nested projects are searched with Guid.Empty, so only their
                                // project-level library managers are considered.
                                fFound = GetNamespaceFromProjectRecursive(stNamespacePath, p, Guid.Empty, proToLookFor);
                            }
                            catch
                            {
                                // Pops this level's namespace before rethrowing; the enclosing
                                // catch then swallows the exception and continues with the next
                                // entry, keeping the stack consistent.
                                stNamespacePath.Pop();
                                throw;
                            }
                            if (fFound)
                                return true;
                            else
                                stNamespacePath.Pop();
                        }
                    }
                    catch {}
            }
            return false;
        }

        private static IProject GetProjectFromLibManItem(ILibManItem lmi)
        {
            System.Diagnostics.Debug.Assert(lmi != null);
            IProject lib = GetProjectById(GetProjectIdFromLibManItem(lmi));
            if (lib == null || !lib.Library)
                return null;

            return lib;
        }

        /// <summary>
        /// Picks the id to compare against project ids: the effective resolution's display name for
        /// a resolved placeholder item, otherwise the managed library's display name, and otherwise
        /// the item's Name.
        /// </summary>
        private static string GetProjectIdFromLibManItem(ILibManItem lmi)
        {
            System.Diagnostics.Debug.Assert(lmi != null);

            IPlaceholderLibManItem plmi = lmi as IPlaceholderLibManItem;
            IManagedLibManItem mlmi = lmi as IManagedLibManItem;

            // Older versions of ILibManObject did not support all these explicit interface implementations, do manually what interface method GetLibraryIdForLibManItem() at the moment does.
            if (plmi != null && plmi.EffectiveResolution != null)
                return plmi.EffectiveResolution.DisplayName;
            else if (mlmi != null && mlmi.ManagedLibrary != null)
                return mlmi.ManagedLibrary.DisplayName;
            return lmi.Name;
        }

        /// <summary>
        /// Linear scan over the engine's projects that returns the first whose Id equals stId
        /// ignoring case, or null when none matches.
        /// </summary>
        private static IProject GetProjectById(string stId)
        {
            SortedList projectsByIds = new SortedList();
            foreach (IProject proC in SystemInstances.Engine.Projects.Projects)
            {
                if (!projectsByIds.ContainsKey(proC.Id))
                    projectsByIds.Add(proC.Id, null);
                if (String.Compare(proC.Id, stId, StringComparison.OrdinalIgnoreCase) == 0)
                    return proC;
            }
            return null;
        }

    }
}
