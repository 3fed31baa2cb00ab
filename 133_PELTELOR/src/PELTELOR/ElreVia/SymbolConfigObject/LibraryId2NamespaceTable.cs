using System;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	/// <summary>
	/// Table that allows a namespace lookup for a specified Library-ID of the symbol configuration.
	/// </summary>
	internal class LibraryId2NamespaceTable
	{
		/// <summary>
		/// Duplicates are kept, so every call adds another candidate. Keys compare
		/// case-insensitively.
		/// </summary>
		public void AddNamespace(string stLibId, string[] stsNamespace)
		{
			if (stLibId == null)
			{
				throw new ArgumentNullException("stLibId");
			}
			if (stsNamespace == null)
			{
				throw new ArgumentNullException("stsNamespace");
			}

			// Get collection of all namespace candidates for the specified library id
			LList<string[]> lstLibNamespaces;
			if (!_dictLibId2NamespaceCandidates.TryGetValue(stLibId, out lstLibNamespaces))
			{
				lstLibNamespaces = new LList<string[]>();
				_dictLibId2NamespaceCandidates.Add(stLibId, lstLibNamespaces);
			}

			lstLibNamespaces.Add(stsNamespace);
		}

		public string[] GetShortestNamespace(string stLibId, bool bCheckVersion)
		{
			if (stLibId == null)
			{
				throw new ArgumentNullException("stLibId");
			}

			// Compare namespaces length and return the original namespace with the smallest category count
			string[] stsNamespace = null;
			// Results are cached per id, and a cached result is returned whatever bCheckVersion
			// is.
			if (_dictLibId2ShortestNamespace.TryGetValue(stLibId, out stsNamespace))
			{
				return stsNamespace;
			}

			string[] stsNamespace_shortest = null;

			// Get collection of all namespace candidates for the specified library id
			ILibraryLoader3 lls = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader3;
			// Exact lookup is also used when the library loader is unavailable, since ids cannot
			// be parsed then.
			if (bCheckVersion || lls == null)
			{
				LList<string[]> lstLibNamespaces = null;
				if (!_dictLibId2NamespaceCandidates.TryGetValue(stLibId, out lstLibNamespaces))
				{
					// Null means the library was never seen in the project.
					return null;
				}

				stsNamespace_shortest = GetShortestNamespace(lstLibNamespaces, bCheckVersion);
				_dictLibId2ShortestNamespace.Add(stLibId, stsNamespace_shortest);
			}
			else
			{
				// Entry for library with different version identified? Get the namespace count for this library, remember the id (needed when found by id, it may be different from the requested one)

				// Remember "our" id
				string stLibrary;
				string stVersionConstraint;
				string stCompany;

				string stOurIdConstraint = null;
				if (lls.ParseDisplayName(stLibId, out stLibrary, out stVersionConstraint, out stCompany))
				{
					stOurIdConstraint = stLibrary + " (" + stCompany + ")";
				}

				string stFoundLibId = null;

				// Look for another matching library id
				foreach (KeyValuePair<string, LList<string[]>> kvp in _dictLibId2NamespaceCandidates)
				{
					string stLibIdTemp = kvp.Key;
					if (lls.ParseDisplayName(stLibIdTemp, out stLibrary, out stVersionConstraint, out stCompany))
					{
						// Compare
						string stIdConstraintTemp = stLibrary + " (" + stCompany + ")";
						if (stOurIdConstraint != null && stOurIdConstraint.ToLower() == stIdConstraintTemp.ToLower())
						{
							// Found a namespace for a library of another version
							stFoundLibId = stLibIdTemp;
							stsNamespace_shortest = GetShortestNamespace(kvp.Value, bCheckVersion);
						}
					}
				}

				if (stsNamespace_shortest == null)
				{
					return null;
				}
				else
				{
					// Double mapping (not yet existing in the table)
					if ((stFoundLibId != null) && !_dictLibId2ShortestNamespace.ContainsKey(stFoundLibId))
					{
						_dictLibId2ShortestNamespace.Add(stFoundLibId, stsNamespace_shortest);
					}
					else
					{
						_dictLibId2ShortestNamespace.Add(stLibId, stsNamespace_shortest);
					}
				}
			}

			return stsNamespace_shortest;
		}

		#region private methods

		private string[] GetShortestNamespace(LList<string[]> namespaces)
		{
			return GetShortestNamespace(namespaces, /*bCheckVersion=*/true);
		}

		private string[] GetShortestNamespace(LList<string[]> namespaces, bool bCheckVersion)
		{
			// Strict less-than keeps the first of equally short candidates. Every stored list has
			// at least one entry, so index 0 is always valid. Example: lengths 3, 1, 1 pick index
			// 1.
			int nLengthMin = int.MaxValue;
			int nIndex = 0;
			for (int i = 0; i < namespaces.Count; i++)
			{
				if (namespaces[i].Length < nLengthMin)
				{
					nLengthMin = namespaces[i].Length;
					nIndex = i;
				}
			}

			string[] stsShortestNamespace = (string[])namespaces[nIndex].Clone();

			// Namespace is reverse, so reverse it
			Array.Reverse(stsShortestNamespace);

			return stsShortestNamespace;
		}

		#endregion

		#region Fields

		private LDictionary<string, LList<string[]>> _dictLibId2NamespaceCandidates = new LDictionary<string, LList<string[]>>(StringComparer.OrdinalIgnoreCase);
		private LDictionary<string, string[]> _dictLibId2ShortestNamespace = new LDictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		#endregion
	}
}
