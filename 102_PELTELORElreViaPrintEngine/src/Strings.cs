/*
 * Gives the print engine's localised texts: one resource manager over this type's resources, built
 * on first use, and one property per resource key that looks its text up again on each read.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// The strings of the print engine (Strings.resx): read through the engine's resource manager
	/// with this type as the key, or through the properties below.
	/// </summary>
	internal class Strings
	{
		private static ResourceManager s_resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				// Made on first access and kept for later reads; its base name is this type's full
				// name, in this type's assembly.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// With Culture left null, lookups use the thread's current UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		/// <summary>
		/// Each text is looked up on every read, so a change of Culture takes effect on the next
		/// access; a key missing from the resources gives null.
		/// </summary>
		internal static string DocumentTaskObjects { get { return ResourceManager.GetString("DocumentTaskObjects", Culture); } }
		internal static string DocumentTaskObjectsUnit { get { return ResourceManager.GetString("DocumentTaskObjectsUnit", Culture); } }
		internal static string PreviewClose { get { return ResourceManager.GetString("PreviewClose", Culture); } }
		internal static string PreviewErrorOccured { get { return ResourceManager.GetString("PreviewErrorOccured", Culture); } }
		internal static string PreviewFit { get { return ResourceManager.GetString("PreviewFit", Culture); } }
		internal static string PreviewNoPages { get { return ResourceManager.GetString("PreviewNoPages", Culture); } }
		internal static string PreviewPageOf { get { return ResourceManager.GetString("PreviewPageOf", Culture); } }
		internal static string PreviewPrint { get { return ResourceManager.GetString("PreviewPrint", Culture); } }
		internal static string PreviewProgress1 { get { return ResourceManager.GetString("PreviewProgress1", Culture); } }
		internal static string PreviewProgress2 { get { return ResourceManager.GetString("PreviewProgress2", Culture); } }
		internal static string PrintPreviewCaption { get { return ResourceManager.GetString("PrintPreviewCaption", Culture); } }
		internal static string TableOfContents { get { return ResourceManager.GetString("TableOfContents", Culture); } }
	}
}
