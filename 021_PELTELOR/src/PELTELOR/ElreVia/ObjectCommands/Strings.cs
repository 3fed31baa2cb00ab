/*
 * Supplies the object commands' localized texts: each property looks up its key through one
 * ResourceManager, created on first use, in the culture held by Culture.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// The texts of the object commands (Strings.resx beside this file).
	/// </summary>
	internal class Strings
	{
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// The base name is this class's full name, so the embedded resources must carry
				// exactly that name or the lookups fail.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// While this stays null, each lookup uses the thread's current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string AvailableItems_Text
		{
			get { return ResourceManager.GetString("AvailableItems_Text", Culture); }
		}

		internal static string SelectedItems_Text
		{
			get { return ResourceManager.GetString("SelectedItems_Text", Culture); }
		}

		internal static string SelectItems_Text
		{
			get { return ResourceManager.GetString("SelectItems_Text", Culture); }
		}

		internal static string ExportFileAlreadyExisting
		{
			get { return ResourceManager.GetString("ExportFileAlreadyExisting", Culture); }
		}
	}
}
