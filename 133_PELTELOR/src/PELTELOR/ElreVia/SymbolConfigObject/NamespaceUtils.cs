/*
 * Tells whether a library id's parsed version constraint contains a '*' wildcard; both builders
 * use it to reject non-exact ids.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.LibManObject;
using System.Diagnostics;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	/// <summary>
	/// Helper methods
	/// </summary>
	internal static class NamespaceUtils
	{
		internal static bool IsLibraryIdWithNonExactConstraint(string stLibId)
		{
			Debug.Assert(stLibId != null);

			ILibraryLoader3 lls = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader3;
			// With no loader available, or an id that cannot be parsed, the id counts as exact, so
			// callers let it through.
			if (lls == null)
			{
				return false;
			}

			string stLibrary, stVersionConstraint, stCompany;
			if (!lls.ParseDisplayName(stLibId, out stLibrary, out stVersionConstraint, out stCompany))
			{
				return false;
			}

			return stVersionConstraint.IndexOf('*') >= 0;
		}
	}
}
