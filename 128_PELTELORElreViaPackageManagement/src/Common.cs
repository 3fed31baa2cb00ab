/*
 * Shared helpers for the package UI. The package engine is fetched lazily from the component
 * manager and then cached in a static field. Localized strings are normalized so that an empty
 * text becomes null, and path strings are checked against a regular expression. The class also
 * decides whether administrator rights are needed up front, and whether the current Windows user
 * has them.
 */
using System.Security.Principal;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal static class Common
	{
		/// <summary>
		/// Accepts a drive letter with a colon, or a leading backslash, followed by a lone
		/// backslash or by backslash-led segments; "C:\" and "C:\Temp" match, while "Temp" and "C:"
		/// do not.
		/// </summary>
		private static readonly Regex REGEX_PATH = new Regex(@"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$");

		private static IPackageEngine s_packageEngine;
		internal static IPackageEngine PackageEngine
		{
			get
			{
				// The lookup by the interface's full type name runs only while the cache is empty;
				// later calls reuse the stored instance.
				if (s_packageEngine == null)
					s_packageEngine = (IPackageEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName);
				return s_packageEngine;
			}
		}

		internal static string GetLocalizedString(ILocalizedString lst)
		{
			if (lst == null)
				return null;
			string text = lst.LocalizedString;
			if (string.IsNullOrEmpty(text))
				text = null;
			return text;
		}

		internal static bool CheckValidPathSpecification(string stPath)
		{
			return REGEX_PATH.IsMatch(stPath);
		}

		internal static bool NeedsToBeAdministratorAPriori()
		{
			// An engine without IPackageEngine5 is assumed to need administrator rights. Otherwise
			// they are needed only when the engine lacks UAC support.
			IPackageEngine5 engine5 = PackageEngine as IPackageEngine5;
			if (engine5 == null)
				return true;
			return !engine5.SupportsUAC();
		}

		internal static bool IsAdministrator()
		{
			// Any failure while reading the identity counts as "not an administrator".
			try
			{
				WindowsIdentity user = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = user == null ? null : new WindowsPrincipal(user);
				return principal == null ? false : principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch
			{
				return false;
			}
		}

	}
	
}
