/*
 * Looks up the dialog's texts in the resource table named after this class's full name in its
 * assembly. The culture is the one Culture holds, and a null culture means the current UI culture,
 * as ResourceManager rules. The manager is created on first use and reused after that.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.ProjectInfoEditor
{
	/// <summary>
	/// The texts of the Project Information dialog and its command (Strings.resx beside this file).
	/// </summary>
	internal class Strings
	{
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		internal static CultureInfo Culture { get; set; }

		internal static string IllegalTitleCharacters
		{
			get { return ResourceManager.GetString("IllegalTitleCharacters", Culture); }
		}

		internal static string IllegalCompanyCharacters
		{
			get { return ResourceManager.GetString("IllegalCompanyCharacters", Culture); }
		}

		internal static string ERROR_ChangeSettingGeneratePropertyAccessPOUs
		{
			get { return ResourceManager.GetString("ERROR_ChangeSettingGeneratePropertyAccessPOUs", Culture); }
		}
	}
}
