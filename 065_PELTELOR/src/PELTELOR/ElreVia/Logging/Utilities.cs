/*
 * Static helpers for logging: reading a category's Guid from its TypeGuid attribute, paging every
 * entry of a backend into MyLogEntry wrappers, and querying user names and the logged-in user
 * through user management, with failures turned into fallback values.
 */
using System;
using PELTELOR.ElreVia.Logging;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Logging
{
	public static class Utilities
	{
		public static Guid GetCategoryGuid(ILogCategory category)
		{
			if (category == null) {
				throw new ArgumentNullException("category");
			}
			// Only attributes declared on the category's own type are read, because inherit is
			// false.
			object[] attr = category.GetType().GetCustomAttributes(typeof(TypeGuidAttribute), false);
			if (attr == null || attr.Length < 1) {
				throw new ArgumentException("Log category does not have a type GUID.");
			}
			return ((TypeGuidAttribute)attr[0]).Guid;
		}

		/// <summary>
		/// Reads pages of 1000 until the backend returns an empty page: 2300 entries are read at
		/// offsets 0, 1000, 2000 and 2300, and each entry is appended to the caller's list.
		/// </summary>
		public static void LoadAllEntries(List<MyLogEntry> lEntries, ILogBackend backend)
		{
			if (lEntries == null) {
				throw new ArgumentNullException("lEntries");
			}
			if (backend == null) {
				throw new ArgumentNullException("backend");
			}
			int i = 0;
			while (true) {
				ILogEntry[] enties;
				backend.Read(1000, i, out enties);
				if (enties.Length == 0) {
					break;
				}
				foreach (ILogEntry j in enties) {
					lEntries.Add(new MyLogEntry(j));
				}
				i += enties.Length;
			}
		}

		/// <summary>
		/// Guid.Empty maps to the localized nobody text; any exception during the lookup returns
		/// "&lt;unknown&gt;".
		/// </summary>
		public static string GetUserNameSafe(int nProjectHandle, Guid gdId)
		{
			try {
				if (gdId == Guid.Empty) {
					return Strings.User_Nobody;
				} else {
					return Common.UserManagement.GetUsers(nProjectHandle)[gdId].Name;
				}
			} catch {
				return "<unknown>";
			}
		}

		/// <summary>
		/// Any exception while reading the session sets bInvalid and returns Guid.Empty, so callers
		/// check bInvalid rather than the Guid.
		/// </summary>
		public static Guid GetCurrentLoggedInUser(int nProjectHandle, out bool bInvalid)
		{
			try {
				Guid gdUser = Common.UserManagement.GetSession(nProjectHandle).LoggedOnUserId;
				bInvalid = false;
				return gdUser;
			} catch {
				bInvalid = true;
				return Guid.Empty;
			}
		}
	}
}
