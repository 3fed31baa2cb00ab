/*
 * Typed access to the editor's localized texts. Each property reads one key through a
 * ResourceManager that is created on first use and then reused. A lookup without a culture uses
 * the calling thread's current UI culture, so the same property can return different text once
 * that culture changes.
 */
namespace PELTELOR.ElreVia.UnitConversionEditor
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
				// The base name must be the root namespace plus the resource file name. Otherwise
				// GetString throws MissingManifestResourceException on the first lookup.
				if (s_resourceManager == null)
					s_resourceManager = new System.Resources.ResourceManager("PELTELOR.ElreVia.UnitConversionEditor.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Every read looks the key up again rather than caching it. A key missing from the
		/// resources gives null, so string concatenation such as ConditionLanguage + ":" yields
		/// just ":".
		/// </summary>
		internal static string ChooseConversion { get { return ResourceManager.GetString("ChooseConversion"); } }
		internal static string ColumnCondBase { get { return ResourceManager.GetString("ColumnCondBase"); } }
		internal static string ColumnCondValue { get { return ResourceManager.GetString("ColumnCondValue"); } }
		internal static string ColumnName { get { return ResourceManager.GetString("ColumnName"); } }
		internal static string ColumnSetting { get { return ResourceManager.GetString("ColumnSetting"); } }
		internal static string ColumnType { get { return ResourceManager.GetString("ColumnType"); } }
		internal static string ConditionLanguage { get { return ResourceManager.GetString("ConditionLanguage"); } }
		internal static string ConditionVariable { get { return ResourceManager.GetString("ConditionVariable"); } }
		internal static string Factor { get { return ResourceManager.GetString("Factor"); } }
		internal static string NameEmpty { get { return ResourceManager.GetString("NameEmpty"); } }
		internal static string Offset { get { return ResourceManager.GetString("Offset"); } }
		internal static string OffsetAndFactor { get { return ResourceManager.GetString("OffsetAndFactor"); } }
		internal static string OnlyFactor { get { return ResourceManager.GetString("OnlyFactor"); } }
		internal static string OnlyOffset { get { return ResourceManager.GetString("OnlyOffset"); } }
		internal static string OutOfRange { get { return ResourceManager.GetString("OutOfRange"); } }
		internal static string RefConversionName { get { return ResourceManager.GetString("RefConversionName"); } }
		internal static string Switchable { get { return ResourceManager.GetString("Switchable"); } }
		internal static string TypeEmpty { get { return ResourceManager.GetString("TypeEmpty"); } }
		internal static string TypeGroupBox { get { return ResourceManager.GetString("TypeGroupBox"); } }
		internal static string UnitConversion { get { return ResourceManager.GetString("UnitConversion"); } }
		internal static string UnitConversionDescription { get { return ResourceManager.GetString("UnitConversionDescription"); } }
		/// <summary>
		/// The key string equals the property name as spelled here, so renaming either one requires
		/// renaming the matching entry in the resource file.
		/// </summary>
		internal static string meassage_switchable { get { return ResourceManager.GetString("meassage_switchable"); } }
		internal static string message_factor { get { return ResourceManager.GetString("message_factor"); } }
		internal static string message_offset { get { return ResourceManager.GetString("message_offset"); } }
		internal static string message_offsetAndFactor { get { return ResourceManager.GetString("message_offsetAndFactor"); } }
		internal static string message_switch_CondTrue { get { return ResourceManager.GetString("message_switch_CondTrue"); } }
	}
}
