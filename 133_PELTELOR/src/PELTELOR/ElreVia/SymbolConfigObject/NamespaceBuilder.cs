/*
 * Builds a lookup from library display names to namespace paths by walking, once at construction,
 * the library hierarchies of the primary project's library managers, and answers later queries
 * from that table. The constructor stores the application Guid before FillNamespaceTable runs,
 * because GetLibraryManagers filters managers by it. Each managed library node adds the chain of
 * namespaces from itself up to its root. LibraryId2NamespaceTable keeps every chain added under an
 * id and returns the shortest one, reversed so that it reads from the root down.
 */
using System;

using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    public class NamespaceBuilder: INamespaceBuilder
    {
		private Guid _currentApplication;
		private LibraryId2NamespaceTable _namespaceTable = new LibraryId2NamespaceTable();

		public NamespaceBuilder(Guid app)
        { 
            _currentApplication = app;
            FillNamespaceTable();
        }

		/// <summary>
		/// Rejects null or empty ids and ids whose version constraint contains a wildcard; an id
		/// with no entry in the table yields null rather than an exception.
		/// </summary>
		public string[] GetNamespaceFromLibraryIdAsArray(string stLibId, bool bCheckVersion)
		{
			if (string.IsNullOrEmpty(stLibId))
			{
				throw new InvalidOperationException("stLibId must be a valid library identification");
			}
			if (NamespaceUtils.IsLibraryIdWithNonExactConstraint(stLibId))
			{
				throw new ArgumentException(string.Format("GetNamespaceFromLibraryIdAsArray only allowed with exact version constraints: {0}", stLibId), "stLibId");
			}
			
			return _namespaceTable.GetShortestNamespace(stLibId, bCheckVersion);
		}

        /// <summary>
        /// Throws when no primary project is open, so the constructor throws in that case too.
        /// </summary>
        private void FillNamespaceTable()
        {
            IProject primaryPro = SystemInstances.Engine.Projects.PrimaryProject;
            if (primaryPro == null)
            {
                throw new InvalidOperationException("FillNamespaceTable only allowed when there is a primary project");
            }

            foreach (ILibManObject6 lmo in GetLibraryManagers(primaryPro.Handle))
            {
                foreach(ILibManNode lmn in lmo.GetLibraryHierarchy())
                {
                    AddLibrariesRecursive(lmo, lmn);
                }
            }
        }

        private void AddLibrariesRecursive(ILibManObject6 lmo, ILibManNode lib)
        {
            Debug.Assert(lmo != null, "lmo != null");
            Debug.Assert(lib != null, "lib != null");

			// A node that has a RecursionNode is not added, and returning here also skips all of
			// its children.
			if (lib.RecursionNode != null)
			{
				return;
			}
			
			// A node without a managed library is skipped together with its whole subtree.
			if (lib.ManagedLibrary == null)
            {
                return;
            }
			// The key is the library's display name; if the same library appears in several
			// places, each chain becomes one more candidate for that key.
			_namespaceTable.AddNamespace(lib.ManagedLibrary.DisplayName, GetNamespaceFromNode(lmo, lib));

            foreach (ILibManNode lmnChild in lib.ChildNodes)
            {
                AddLibrariesRecursive(lmo, lmnChild);
            }
        }

        private string[] GetNamespaceFromNode(ILibManObject6 lmo, ILibManNode lib)
        {
			Debug.Assert(lmo != null, "lmo != null");
			Debug.Assert(lib != null, "");
			
			LList<string> lstNamespace = new LList<string>();

			// Walks from the node to the root, so the array is innermost first: a node C under B
			// under A gives [C's, B's, A's namespace], and the table reverses the shortest such
			// array on lookup.
			while(lib != null)
			{
				ILibManItem lmi = lmo.Find(lib.Id);
				Debug.Assert(lmi != null, "lmi != null");
				lstNamespace.Add(lmi.Namespace);
            
				lib = lib.ParentNode;
			}
			return lstNamespace.ToArray();
		}
		
		private IEnumerable<ILibManObject6> GetLibraryManagers(int projectHandle)
        {
            // Preconditions
            Debug.Assert(projectHandle >= 0, "projectHandle >= 0");

            LList<ILibManObject6> lstLibManager = new LList<ILibManObject6>();
            foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, gd);
                Debug.Assert(mos != null, "mos != null");
				if (typeof(ILibManObject).IsAssignableFrom(mos.ObjectType))
                {
                    // Only managers with no parent object or with the current application as
                    // parent are taken, so managers of other applications are ignored.
                    if (mos.ParentObjectGuid == Guid.Empty || mos.ParentObjectGuid == _currentApplication)
                    { 
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, gd);
                        Debug.Assert(mo != null, "mo != null");
                        ILibManObject6 lmo = mo.Object as ILibManObject6;
						// Throws instead of skipping a manager that lacks ILibManObject6, because
						// the walk needs GetLibraryHierarchy from that interface.
						if (lmo == null)
						{
							throw new InvalidOperationException("Interface ILibManObject6 not implemented. Please use older compilerversion");
						}
						lstLibManager.Add(lmo);
                    }
                }
            }

            return lstLibManager;
        }
    }
}
