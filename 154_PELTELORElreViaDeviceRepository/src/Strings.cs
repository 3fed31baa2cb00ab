/*
 * Exposes each localized text of the assembly as a static read-only property. Every getter calls
 * GetString on one shared ResourceManager, created on first use for the embedded Strings
 * resources, passing the entry name and the Culture property. Nothing is cached per text, so each
 * read does a fresh lookup. While Culture is null, ResourceManager uses the current UI culture of
 * the calling thread, and falls back to the neutral resources when that culture has no entry.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>The texts of the part (Strings.resx).</summary>
	internal class Strings
	{
		/// <summary>
		/// Holds the manager once the first property read has created it; it is null before that.
		/// </summary>
		private static ResourceManager s_resourceManager;

		/// <summary>
		/// The base name must match the full name of the embedded resource: the namespace plus the
		/// file name without its extension. If no matching resources exist for the neutral culture,
		/// every lookup throws MissingManifestResourceException.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				// Created lazily, so the type does no loading until the first text is read. Later
				// reads reuse the same instance and the resource sets it has already loaded.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager("PELTELOR.ElreVia.DeviceRepository.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Because it is static, setting it changes the language of every later read in the
		/// process. Leaving it null makes lookups follow the thread's UI culture.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		internal static string AllDeviceDescriptionConverter_Filter
		{
			// The entry name is a literal that must equal the key in the resource file. If that
			// key is missing, GetString returns null rather than throwing.
			get { return ResourceManager.GetString("AllDeviceDescriptionConverter_Filter", Culture); }
		}

		internal static string AllDeviceDescriptionConverter_Name
		{
			get { return ResourceManager.GetString("AllDeviceDescriptionConverter_Name", Culture); }
		}

		/// <summary>
		/// Like every property here, this getter returns the text the resources hold for the
		/// culture, including any format placeholders, which it does not fill in.
		/// </summary>
		internal static string CannotImportDeviceDescription
		{
			get { return ResourceManager.GetString("CannotImportDeviceDescription", Culture); }
		}

		internal static string ColumnNameName
		{
			get { return ResourceManager.GetString("ColumnNameName", Culture); }
		}

		internal static string ColumnNameVendor
		{
			get { return ResourceManager.GetString("ColumnNameVendor", Culture); }
		}

		internal static string ColumnNameVersion
		{
			get { return ResourceManager.GetString("ColumnNameVersion", Culture); }
		}

		internal static string DeviceCommandCategoryDescription
		{
			get { return ResourceManager.GetString("DeviceCommandCategoryDescription", Culture); }
		}

		internal static string DeviceCommandCategoryText
		{
			get { return ResourceManager.GetString("DeviceCommandCategoryText", Culture); }
		}

		/// <summary>
		/// Singular and plural texts are separate entries with their own keys, as with
		/// DevicesInstalledSuccessfully and the two delete prompts.
		/// </summary>
		internal static string DeviceInstalledSuccessfully
		{
			get { return ResourceManager.GetString("DeviceInstalledSuccessfully", Culture); }
		}

		internal static string DeviceInvalid
		{
			get { return ResourceManager.GetString("DeviceInvalid", Culture); }
		}

		internal static string DeviceOutdated
		{
			get { return ResourceManager.GetString("DeviceOutdated", Culture); }
		}

		internal static string DeviceRepositoryCommandDescription
		{
			get { return ResourceManager.GetString("DeviceRepositoryCommandDescription", Culture); }
		}

		internal static string DeviceRepositoryCommandName
		{
			get { return ResourceManager.GetString("DeviceRepositoryCommandName", Culture); }
		}

		internal static string DevicesInstalledSuccessfully
		{
			get { return ResourceManager.GetString("DevicesInstalledSuccessfully", Culture); }
		}

		internal static string EntryAllLocations
		{
			get { return ResourceManager.GetString("EntryAllLocations", Culture); }
		}

		internal static string EntryAllVendors
		{
			get { return ResourceManager.GetString("EntryAllVendors", Culture); }
		}

		internal static string ErrorUnknownFile
		{
			get { return ResourceManager.GetString("ErrorUnknownFile", Culture); }
		}

		internal static string ExternalConverterMissing
		{
			get { return ResourceManager.GetString("ExternalConverterMissing", Culture); }
		}

		internal static string ExternalConverterOutdated
		{
			get { return ResourceManager.GetString("ExternalConverterOutdated", Culture); }
		}

		internal static string ImportDeviceDescriptionNotification
		{
			get { return ResourceManager.GetString("ImportDeviceDescriptionNotification", Culture); }
		}

		internal static string InformationDescription
		{
			get { return ResourceManager.GetString("InformationDescription", Culture); }
		}

		internal static string InformationGroups
		{
			get { return ResourceManager.GetString("InformationGroups", Culture); }
		}

		internal static string InformationID
		{
			get { return ResourceManager.GetString("InformationID", Culture); }
		}

		internal static string InformationModelNumber
		{
			get { return ResourceManager.GetString("InformationModelNumber", Culture); }
		}

		internal static string InformationName
		{
			get { return ResourceManager.GetString("InformationName", Culture); }
		}

		internal static string InformationType
		{
			get { return ResourceManager.GetString("InformationType", Culture); }
		}

		internal static string InformationVendor
		{
			get { return ResourceManager.GetString("InformationVendor", Culture); }
		}

		internal static string InformationVersion
		{
			get { return ResourceManager.GetString("InformationVersion", Culture); }
		}

		internal static string InstallDeviceCommandDescription
		{
			get { return ResourceManager.GetString("InstallDeviceCommandDescription", Culture); }
		}

		internal static string InstallDeviceCommandName
		{
			get { return ResourceManager.GetString("InstallDeviceCommandName", Culture); }
		}

		internal static string InstallDeviceDescriptionTitle
		{
			get { return ResourceManager.GetString("InstallDeviceDescriptionTitle", Culture); }
		}

		internal static string MessageUpdate
		{
			get { return ResourceManager.GetString("MessageUpdate", Culture); }
		}

		internal static string MiscellaneousCategoryName
		{
			get { return ResourceManager.GetString("MiscellaneousCategoryName", Culture); }
		}

		internal static string MissingFile
		{
			get { return ResourceManager.GetString("MissingFile", Culture); }
		}

		internal static string NativeDeviceDescriptionConverter_Filter
		{
			// Each converter has a Name entry and a Filter entry whose keys differ only in their
			// suffix. Renaming one entry without the other leaves one of the two properties
			// returning null.
			get { return ResourceManager.GetString("NativeDeviceDescriptionConverter_Filter", Culture); }
		}

		internal static string NativeDeviceDescriptionConverter_Name
		{
			get { return ResourceManager.GetString("NativeDeviceDescriptionConverter_Name", Culture); }
		}

		internal static string ProjectArchiveCategoryDescription
		{
			get { return ResourceManager.GetString("ProjectArchiveCategoryDescription", Culture); }
		}

		internal static string ProjectArchiveCategoryName
		{
			get { return ResourceManager.GetString("ProjectArchiveCategoryName", Culture); }
		}

		/// <summary>
		/// PromptDeleteDevice and PromptDeleteDevices are read independently. Each uses the culture
		/// set at the moment of the read, not the one in effect when the manager was created.
		/// </summary>
		internal static string PromptDeleteDevice
		{
			get { return ResourceManager.GetString("PromptDeleteDevice", Culture); }
		}

		internal static string PromptDeleteDevices
		{
			get { return ResourceManager.GetString("PromptDeleteDevices", Culture); }
		}

		internal static string QueryReimportRepository
		{
			get { return ResourceManager.GetString("QueryReimportRepository", Culture); }
		}

		internal static string RebuildDeviceCache
		{
			get { return ResourceManager.GetString("RebuildDeviceCache", Culture); }
		}

		internal static string RebuildSaveCache
		{
			get { return ResourceManager.GetString("RebuildSaveCache", Culture); }
		}

		/// <summary>
		/// Lookup goes by name, so the order of these properties in the class has no effect. The
		/// EditLocations group can sit after the alphabetical run without any change in behaviour.
		/// </summary>
		internal static string EditLocationsTitle
		{
			get { return ResourceManager.GetString("EditLocationsTitle", Culture); }
		}

		internal static string EditLocationsAdd
		{
			get { return ResourceManager.GetString("EditLocationsAdd", Culture); }
		}

		internal static string EditLocationsEdit
		{
			get { return ResourceManager.GetString("EditLocationsEdit", Culture); }
		}

		internal static string EditLocationsRemove
		{
			get { return ResourceManager.GetString("EditLocationsRemove", Culture); }
		}

		internal static string EditLocationsMoveUp
		{
			get { return ResourceManager.GetString("EditLocationsMoveUp", Culture); }
		}

		internal static string EditLocationsMoveDown
		{
			get { return ResourceManager.GetString("EditLocationsMoveDown", Culture); }
		}

		internal static string EditLocationsClose
		{
			get { return ResourceManager.GetString("EditLocationsClose", Culture); }
		}

		internal static string PromptRemoveLocation
		{
			// A property added here needs a matching entry in the neutral resource file. Without
			// one, it returns null for every culture that lacks the entry.
			get { return ResourceManager.GetString("PromptRemoveLocation", Culture); }
		}
	}
}
