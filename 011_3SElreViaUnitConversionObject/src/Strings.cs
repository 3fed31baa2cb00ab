/*
 * Exposes the unit conversion object's localized texts as static properties. Each property looks
 * up its key through one shared resource manager, created on first use, in the calling thread's
 * current UI culture.
 */
namespace PELTELOR.ElreVia.UnitConversionObject
{
	/// <summary>
	/// The texts of the part (Strings.resx); also the type by which the engine's resource manager finds them.
	/// </summary>
	internal class Strings
	{
		private static System.Resources.ResourceManager s_resourceManager;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// The base name must match the embedded resource name in this assembly; if no
				// resources can be found under it, GetString throws
				// MissingManifestResourceException.
				if (s_resourceManager == null)
					s_resourceManager = new System.Resources.ResourceManager("PELTELOR.ElreVia.UnitConversionObject.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// GetString returns null for a key missing from the resources, so a renamed key yields no
		/// text instead of an exception.
		/// </summary>
		internal static string UnitConversion { get { return ResourceManager.GetString("UnitConversion"); } }
		internal static string UnitConversionDescription { get { return ResourceManager.GetString("UnitConversionDescription"); } }
		internal static string ConvLanguage { get { return ResourceManager.GetString("ConvLanguage"); } }
		internal static string ConvVariable { get { return ResourceManager.GetString("ConvVariable"); } }
		internal static string Conversion { get { return ResourceManager.GetString("Conversion"); } }
		internal static string Setting { get { return ResourceManager.GetString("Setting"); } }
		internal static string Condition_1 { get { return ResourceManager.GetString("Condition_1"); } }
		internal static string OutOfRange { get { return ResourceManager.GetString("OutOfRange"); } }
		internal static string Error_language { get { return ResourceManager.GetString("Error_language"); } }
		internal static string ConditionVal { get { return ResourceManager.GetString("ConditionVal"); } }
	}
}
