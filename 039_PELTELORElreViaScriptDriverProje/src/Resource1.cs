using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	static class Resource1
	{
		static ResourceManager STR_Resources;

		static Resource1()
		{
			// The base name must match the embedded resource name in this assembly, or every
			// lookup throws MissingManifestResourceException.
			STR_Resources = new ResourceManager("PELTELOR.ElreVia.ScriptDriverProjects.Resource1", Assembly.GetExecutingAssembly());
		}

		private static string GetResourceString(string i_stResourceName)
		{
			// Uses CurrentCulture and falls back to the neutral resources. A key found nowhere
			// yields null, not an exception.
			String str = STR_Resources.GetString(i_stResourceName, CultureInfo.CurrentCulture);
			return str;
		}


		public static string UserManagementNotAvailable
		{
			get { return GetResourceString("UserManagementNotAvailable"); }
		}

		public static string UserManagement3NotAvailable
		{
			get { return GetResourceString("UserManagement3NotAvailable"); }
		}

		public static string CheckerNotAvailable
		{
			get { return GetResourceString("CheckerNotAvailable"); }
		}

		public static string CommandManager4NotAvailable
		{
			get { return GetResourceString("CommandManager4NotAvailable"); }
		}

		public static string ObjectManagerMustImplementObjectManager2
		{
			get { return GetResourceString("ObjectManagerMustImplementObjectManager2"); }
		}
	}
}
