using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	/// <summary>
	/// A class to generate library namespaces from a given stLibId
	/// </summary>
	public class NamespaceBuilder_Before351 : INamespaceBuilder
	{
		private Guid _gdCurrentApplication;
		/// <summary>
		/// Set after the first placeholder scan, so only one library manager ever supplies
		/// placeholder resolutions.
		/// </summary>
		private bool _bPlaceholdersFilled;

		private LibraryId2NamespaceTable _namespaceTable = new LibraryId2NamespaceTable();
		/// <summary>
		/// Maps a placeholder name to the library item it stands for. The first entry per name is
		/// kept.
		/// </summary>
		private LDictionary<string, ILibManItem> _dictPlaceholders = new LDictionary<string, ILibManItem>();

		/// <summary>
		/// Scans the primary project and every library project reachable from it, all during
		/// construction.
		/// </summary>
		public NamespaceBuilder_Before351(Guid gdCurrentApplication)
		{
			_gdCurrentApplication = gdCurrentApplication;
			FillLibrariesTable();
		}

		#region public methods

		/// <summary>
		/// Fills the table of libraries that are known from a pro file.
		/// </summary>
		private void FillLibrariesTable()
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				throw new InvalidOperationException("FillLibrariesTable only allowed if there is a primary project");
			}
			
			LStack<string> lstNamespacePath = new LStack<string>();
			// The stack holds the namespaces entered so far. It starts empty at the primary
			// project.
			FillLibrariesTableRecursive(lstNamespacePath, SystemInstances.Engine.Projects.PrimaryProject);
		}

		/// <summary>
		/// Gets the namespace that has to be used for a given library
		/// </summary>
		/// <param name="stLibId">Id of library whose namespaces is wanted
		/// (including version and company)
		/// </param>
		/// <returns>An array of strings with subsequent namespaces, or
		/// null if no matching library is found.
		/// An empty array will be returned for namespaces at root level.
		/// </returns>
		public string[] GetNamespaceFromLibraryIdAsArray(string stLibId, bool bCheckVersion)
		{
			if (string.IsNullOrEmpty(stLibId))
			{
				throw new InvalidOperationException("stLibId must be a valid library identification");
			}
			// Ids whose version constraint contains '*' are rejected, because only exact versions
			// map to a table entry.
			if (NamespaceUtils.IsLibraryIdWithNonExactConstraint(stLibId))
			{
				throw new ArgumentException(string.Format("GetNamespaceFromLibraryIdAsArray only allowed with exact version constraints: {0}", stLibId), "stLibId");
			}

			return _namespaceTable.GetShortestNamespace(stLibId, bCheckVersion);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Determines whether two libraries are already the same
		/// </summary>
		/// <param name="stLibDisplayName">One library</param>
		/// <param name="stProjectId">Another library</param>
		/// <returns>True, if the libraries are considered equal</returns>
		private static bool LibrariesEqualByStringAndEffectiveVersion(string stLibDisplayName, string stProjectId, string stEffectiveVersion, bool bCheckVersion)
		{
			Debug.Assert(stLibDisplayName != null);
			Debug.Assert(stProjectId != null);
			Debug.Assert(stEffectiveVersion != null);

			ILibraryLoader3 lls = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader3;
			if (lls == null)
			{
				return false;
			}

			string stConstraint, stCompany, stLibrary;
			if (!lls.ParseDisplayName(stLibDisplayName, out stLibrary, out stCompany, out stConstraint))
			{
				return false;
			}

			string stPro_Lib, stPro_Version, stPro_Company;
			if (!lls.ParseDisplayName(stProjectId, out stPro_Lib, out stPro_Version, out stPro_Company))
			{
				return false;
			}

			// Compare stLibrary name
			if (string.Compare(stLibrary, stPro_Lib, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}

			// Compare company
			if (string.Compare(stConstraint, stPro_Company, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}

			// Compare Version
			if (bCheckVersion && string.Compare(stEffectiveVersion, stPro_Version, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}


			return true;
		}

		/// <summary>
		/// Determines whether two libraries are already the same
		/// </summary>
		/// <param name="stLib1">One library</param>
		/// <param name="stLib2">Another library</param>
		/// <returns>True, if the stLibraries are considered equal</returns>
		private static bool LibrariesEqualByString(string stLib1, string stLib2)
		{
			Debug.Assert(stLib1 != null);
			Debug.Assert(stLib2 != null);

			return string.Compare(stLib1, stLib2, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Retrieves the corresponding ElreVia project for a given library identifier
		/// </summary>
		private static IProject GetProjectById(string stLibId)
		{
			
			foreach (IProject pro in SystemInstances.Engine.Projects.Projects)
			{
				if (string.Compare(pro.Id, stLibId, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return pro;
				}
			}
			
			return null;
		}

		private void FillLibrariesTableRecursive(LStack<string> stNamespacePath, IProject proToLookIn)
		{
			Debug.Assert(proToLookIn != null);
			Debug.Assert(stNamespacePath != null);

			// 1. Find library managers in this project and fill the library table

			Guid[] gdsInThisProject = SystemInstances.ObjectMgr.GetAllObjects(proToLookIn.Handle);

			// Get all sub-library managers of this project
			LList<ILibManObject> lstLibMans = new LList<ILibManObject>();
			// This first pass only collects managers. Placeholders are therefore known before any
			// library of this project is resolved below, and in nested projects too.
			foreach (Guid gd in gdsInThisProject)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(proToLookIn.Handle, gd);
				if (typeof(ILibManObject).IsAssignableFrom(mos.ObjectType))
				{
					// Standalone library manager that works on this pro file
					if (mos.ParentObjectGuid == Guid.Empty || mos.ParentObjectGuid == _gdCurrentApplication)
					{
						IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(proToLookIn.Handle, gd);
						lstLibMans.Add((ILibManObject)mo.Object);

						// Also store placeholders
						if (mos.ParentObjectGuid != Guid.Empty)
						{
							FillPlaceholderTable((ILibManObject)mo.Object);
						}
					}
				}
			}
			// Fill library table with the gotten libs
			foreach (ILibManObject lmo in lstLibMans)
			{
				// Get all physical (non recursive) libraries of this library manager
				ILibManItem[] lmisDirect = lmo.GetAllLibraries(/*bRecursive =*/false);
				// A library that throws is skipped, so the rest of the manager is still processed.
				for (int i = 0; i < lmisDirect.Length; i++)
				{
					try
					{
						// Fill a table
						ILibManItem lmiToProcess = GetCorrectlyResolvedLibManItem(lmisDirect[i]);

						// Pushed before the id lookup so the stored path includes this library's
						// own namespace.
						stNamespacePath.Push(lmiToProcess.Namespace);
						try
						{
							string stLibraryId = LibraryIdByLibManItem(lmiToProcess);
							// Items without a resolvable id are left out of the table.
							if (stLibraryId != null)
							{
								string[] stNamespaceArray = stNamespacePath.ToArray();

								_namespaceTable.AddNamespace(stLibraryId, stNamespaceArray);
							}
						}
						finally
						{
							stNamespacePath.Pop();
						}
					}
					catch
					{
					}
				}

				// 2. Recursively dive into local libraries that are not yet in the library table

				// Get all physical (non recursive) libraries of this library manager
				for (int i = 0; i < lmisDirect.Length; i++)
				{
					try
					{
						// Look for sub-projects that are not processed yet
						ILibManItem lmiToProcess = GetCorrectlyResolvedLibManItem(lmisDirect[i]);

						// A referenced library is descended into only if a library project with
						// matching version is open.
						IProject proSub = GetProjectFromLibManItem(lmiToProcess, /*bCheckVersion=*/true);
						if (proSub == null)
						{
							continue;
						}

						// A namespace already on the current path is not entered again. This keeps
						// libraries that reference each other from recursing endlessly.
						if (!stNamespacePath.Contains(lmiToProcess.Namespace))
						{

							stNamespacePath.Push(lmiToProcess.Namespace);
							FillLibrariesTableRecursive(stNamespacePath, proSub);
							stNamespacePath.Pop();
						}
					}
					catch
					{
						continue;
					}
				}
			}
		}

		private void FillPlaceholderTable(ILibManObject lmo)
		{
			Debug.Assert(lmo != null);
			// Only the first manager passed in fills the table. Later calls do nothing.
			if (_bPlaceholdersFilled)
			{
				return;
			}

			// Recursive, so placeholders nested in referenced libraries are collected too.
			ILibManItem[] lmis = lmo.GetAllLibraries(/*bRecursive=*/true);
			foreach (ILibManItem lmi in lmis)
			{
				IPlaceholderLibManItem lmip = lmi as IPlaceholderLibManItem;
				if (lmip != null)
				{
					// The first item per placeholder name wins, and later ones are ignored.
					if (!_dictPlaceholders.ContainsKey(lmip.PlaceholderName))
					{
						_dictPlaceholders.Add(lmip.PlaceholderName, lmi);
					}
				}
			}
			_bPlaceholdersFilled = true;
		}


		/// <summary>
		/// Resolve placeholders for the lmi (if it is from type placeholder)
		/// </summary>
		private ILibManItem GetCorrectlyResolvedLibManItem(ILibManItem lmi)
		{
			// Unresolved placeholders and ordinary items are returned unchanged.
			IPlaceholderLibManItem lmiPh = lmi as IPlaceholderLibManItem;
			ILibManItem lmiToReturn = null;
			if (lmiPh != null)
			{
				if (_dictPlaceholders.TryGetValue(lmiPh.PlaceholderName, out lmiToReturn))
				{
					return lmiToReturn;
				}
			}

			return lmi;
		}

		/// <summary>
		/// Get a library id by a given library manager item
		/// </summary>
		/// <param name="lmi">Library manager item</param>
		private static string LibraryIdByLibManItem(ILibManItem lmi)
		{
			Debug.Assert(lmi != null);

			IManagedLibManItem mlmi = lmi as IManagedLibManItem;
			IPlaceholderLibManItem plmi = lmi as IPlaceholderLibManItem;

			// A managed library takes precedence over a placeholder's effective resolution. The
			// result is null when neither is available.
			if (mlmi != null && mlmi.ManagedLibrary != null)
			{
				return mlmi.ManagedLibrary.DisplayName;
			}
			else if (plmi != null && plmi.EffectiveResolution != null)
			{
				return plmi.EffectiveResolution.DisplayName;
			}

			return null;
		}

		/// <summary>
		/// Checks if the given library manager item is the same library as the given project (describe by its id).
		/// </summary>
		/// <param name="stProjectId">Library project as string as given by the symbol configuration (pro file)</param>
		/// <param name="lmi">Library manager item</param>
		private static bool LibraryEqualsIdByLibManItem(string stProjectId, ILibManItem lmi, bool bCheckVersion)
		{
			Debug.Assert(stProjectId != null);
			Debug.Assert(lmi != null);

			IManagedLibManItem mlmi = lmi as IManagedLibManItem;
			IPlaceholderLibManItem plmi = lmi as IPlaceholderLibManItem;

			// Compare the "real" name of the library with the string. Note that the name is not the same as the project id, which is built dynamically.
			if (LibrariesEqualByString(lmi.Name, stProjectId))
			{
				return true;
			}
			if (mlmi != null)
			{
				if (LibraryEqualsByManagedLibrary(lmi.Name, mlmi.ManagedLibrary, stProjectId, bCheckVersion))
				{
					return true;
				}
			}
			// For placeholders, the resolved library's display name is compared.
			if (plmi != null && plmi.EffectiveResolution != null)
			{
				if (LibraryEqualsByManagedLibrary(plmi.EffectiveResolution.DisplayName, plmi.EffectiveResolution, stProjectId, bCheckVersion))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks if the given ManagedLibrary is the same library as the given project (describe by its id).
		/// </summary>
		/// <param name="stProjectId">Library project as string as given by the symbol configuration (pro file)</param>
		/// <param name="ml">The managed library to compare</param>
		private static bool LibraryEqualsByManagedLibrary(string stLibDisplayName, IManagedLibrary ml, string stProjectId, bool bCheckVersion)
		{
			Debug.Assert(stProjectId != null);
			Debug.Assert(stLibDisplayName != null);
			// A null managed library never matches.
			if (ml != null && LibrariesEqualByStringAndEffectiveVersion(stLibDisplayName, stProjectId, ml.Version.ToString(), bCheckVersion))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Retrieves the corresponding ElreVia project for a given library manager item
		/// </summary>
		private static IProject GetProjectFromLibManItem(ILibManItem lmi, bool bCheckVersion)
		{
			Debug.Assert(lmi != null);

			// Only library projects are candidates, and the first match is returned.
			foreach (IProject pro in SystemInstances.Engine.Projects.Projects)
			{
				if (pro.Library)
				{
					if (LibraryEqualsIdByLibManItem(pro.Id, lmi, bCheckVersion))
					{
						return pro;
					}
				}
			}
			
			return null;
		}

		#endregion
	}
}
