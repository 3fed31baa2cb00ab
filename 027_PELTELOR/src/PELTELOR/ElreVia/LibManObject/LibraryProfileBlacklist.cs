/*
 * Keeps a case-insensitive set of library display names that the profile manager fills while
 * reading profiles and writes back as BlacklistEntry elements.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.LibManObject
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// A blacklist of library display names which have to be filtered.
    /// </summary>
    class LibraryProfileBlacklist : ILibraryProfileBlacklist
	{
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Contains the blacklisted display names. Comparisons are done
		/// using <see cref="StringComparer.OrdinalIgnoreCase"/>
		/// </summary>
		private HashSet<string> _set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region ILibraryProfileBlacklist Members
		//////////////////////////////////////////////////////////////////////////
		public string[] GetEntries()
		{
			// The copy follows the set's enumeration order, which is not insertion order.
			string[] result = new string[_set.Count];
			int i = 0;
			foreach (string s in _set)
			{
				result[i++] = s;
			}
			return result;
		}

		//////////////////////////////////////////////////////////////////////////
		public bool Contains(string displayName)
		{
			return _set.Contains(displayName);
		}
		//////////////////////////////////////////////////////////////////////////
		public void Add(string displayName)
		{
			// Adding a name that differs only in case, such as "LIB, 1.0" after "Lib, 1.0", is a
			// no-op and keeps the first spelling.
			_set.Add(displayName);
		}
		//////////////////////////////////////////////////////////////////////////
		public void Remove(string displayName)
		{
			// Removing a name that is absent is ignored.
			_set.Remove(displayName);
		}
		#endregion //ILibraryProfileBlacklist Members
	}
}
