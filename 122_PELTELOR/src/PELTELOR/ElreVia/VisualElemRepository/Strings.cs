// The string resources of the element repository (read from Strings.resx beside this file).
namespace PELTELOR.ElreVia.VisualElemRepository
{
	using System.Resources;

	/// <summary>
	/// Each property reads the resource whose key is the literal string it passes to GetString,
	/// through the shared ResourceManager and with Culture. A key found in no culture's resources
	/// comes back as null rather than raising an error.
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Null until the first property read; from then on the same instance is reused.
		/// </summary>
		private static ResourceManager resourceMan;

		/// <summary>
		/// Every property goes through this getter, so the resource set is located once and not on
		/// each lookup.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				// The base name must equal the embedded resource's full name, the namespace plus
				// Strings. If it does not, GetString throws MissingManifestResourceException on
				// every property instead of returning text.
				if (resourceMan == null)
					resourceMan = new ResourceManager("PELTELOR.ElreVia.VisualElemRepository.Strings", typeof(Strings).Assembly);
				// Later reads skip the creation step and return the stored instance.
				return resourceMan;
			}
		}

		/// <summary>
		/// While this is null, GetString uses the current thread's UI culture. Setting it affects
		/// only lookups made afterwards; strings a caller already holds keep the language they were
		/// read in.
		/// </summary>
		internal static System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>
		/// Each getter looks the value up again on every access and caches nothing, so a change of
		/// Culture or of the UI culture shows on the next read.
		/// </summary>
		internal static string AccessDenied_Pattern { get { return ResourceManager.GetString("AccessDenied_Pattern", Culture); } }
		internal static string ActiveProfileChangedAutomaticallyCompatibility_Pattern { get { return ResourceManager.GetString("ActiveProfileChangedAutomaticallyCompatibility_Pattern", Culture); } }
		internal static string ActiveProfileChangedAutomatically_Pattern { get { return ResourceManager.GetString("ActiveProfileChangedAutomatically_Pattern", Culture); } }
		internal static string ActiveProfileChanged_Pattern { get { return ResourceManager.GetString("ActiveProfileChanged_Pattern", Culture); } }
		internal static string AddElementLibrariesCommand_Description { get { return ResourceManager.GetString("AddElementLibrariesCommand_Description", Culture); } }
		internal static string AddElementLibrariesCommand_Name { get { return ResourceManager.GetString("AddElementLibrariesCommand_Name", Culture); } }
		internal static string AllRepositories_Name { get { return ResourceManager.GetString("AllRepositories_Name", Culture); } }
		/// <summary>
		/// The key string, spelling included, must match the entry in Strings.resx. Renaming the
		/// property leaves the lookup intact, but changing the literal breaks it.
		/// </summary>
		internal static string AmbigousMainLibrariesException { get { return ResourceManager.GetString("AmbigousMainLibrariesException", Culture); } }
		internal static string ArchiveReposProfile_Description { get { return ResourceManager.GetString("ArchiveReposProfile_Description", Culture); } }
		internal static string ArchiveReposProfile_Name { get { return ResourceManager.GetString("ArchiveReposProfile_Name", Culture); } }
		internal static string ArchiveRepos_Description { get { return ResourceManager.GetString("ArchiveRepos_Description", Culture); } }
		internal static string ArchiveRepos_Name { get { return ResourceManager.GetString("ArchiveRepos_Name", Culture); } }
		internal static string ArchiveRepos_OverwritingExistingRepository { get { return ResourceManager.GetString("ArchiveRepos_OverwritingExistingRepository", Culture); } }
		internal static string ArchiveRepos_OverwritingExistingRepositoryProfile { get { return ResourceManager.GetString("ArchiveRepos_OverwritingExistingRepositoryProfile", Culture); } }
		internal static string AssignProfileForExistingProject { get { return ResourceManager.GetString("AssignProfileForExistingProject", Culture); } }
		internal static string AutomaticVisuUpdateFailedException { get { return ResourceManager.GetString("AutomaticVisuUpdateFailedException", Culture); } }
		internal static string AutomaticallyFixedWrongArrayUpperBorder { get { return ResourceManager.GetString("AutomaticallyFixedWrongArrayUpperBorder", Culture); } }
		internal static string CheckElements_Description { get { return ResourceManager.GetString("CheckElements_Description", Culture); } }
		internal static string CheckElements_Name { get { return ResourceManager.GetString("CheckElements_Name", Culture); } }
		internal static string CheckElements_Tooltip { get { return ResourceManager.GetString("CheckElements_Tooltip", Culture); } }
		internal static string CheckVisuElements_BarMessage { get { return ResourceManager.GetString("CheckVisuElements_BarMessage", Culture); } }
		internal static string CheckVisuElements_Meter { get { return ResourceManager.GetString("CheckVisuElements_Meter", Culture); } }
		internal static string CheckingLocalization_InputConfigurations { get { return ResourceManager.GetString("CheckingLocalization_InputConfigurations", Culture); } }
		internal static string CheckingLocalization_VisuElements { get { return ResourceManager.GetString("CheckingLocalization_VisuElements", Culture); } }
		internal static string ClosingOpenVisuEditors { get { return ResourceManager.GetString("ClosingOpenVisuEditors", Culture); } }
		internal static string CollectingObjectsToUpdate { get { return ResourceManager.GetString("CollectingObjectsToUpdate", Culture); } }
		/// <summary>
		/// The Column_ keys are plain labels. Those shown in use serve both as dialog row labels
		/// and as tree column headers.
		/// </summary>
		internal static string Column_Library { get { return ResourceManager.GetString("Column_Library", Culture); } }
		internal static string Column_Location { get { return ResourceManager.GetString("Column_Location", Culture); } }
		/// <summary>
		/// The extension dialog reads this key twice, as the label of its name row and as its
		/// window title. The extension tree reads it again as the header of its first column.
		/// </summary>
		internal static string Column_Name { get { return ResourceManager.GetString("Column_Name", Culture); } }
		internal static string Column_Profiles { get { return ResourceManager.GetString("Column_Profiles", Culture); } }
		internal static string Column_Repositories { get { return ResourceManager.GetString("Column_Repositories", Culture); } }
		internal static string Column_Repository { get { return ResourceManager.GetString("Column_Repository", Culture); } }
		/// <summary>
		/// Header of the extension tree's second column, the checkbox column that picks a version
		/// for the profile properties.
		/// </summary>
		internal static string Column_Selected { get { return ResourceManager.GetString("Column_Selected", Culture); } }
		/// <summary>
		/// The extension dialog labels its company row with this key, so this text stands for the
		/// company part of the display name.
		/// </summary>
		internal static string Column_Vendor { get { return ResourceManager.GetString("Column_Vendor", Culture); } }
		/// <summary>
		/// Label of the extension dialog's version row, the middle part of "Name, Version
		/// (Company)".
		/// </summary>
		internal static string Column_Version { get { return ResourceManager.GetString("Column_Version", Culture); } }
		internal static string CommandConsistencyCheck_Errors { get { return ResourceManager.GetString("CommandConsistencyCheck_Errors", Culture); } }
		internal static string Compatibility_Profile { get { return ResourceManager.GetString("Compatibility_Profile", Culture); } }
		internal static string CompileErrorException { get { return ResourceManager.GetString("CompileErrorException", Culture); } }
		internal static string ConsistencyCheck_Proposal { get { return ResourceManager.GetString("ConsistencyCheck_Proposal", Culture); } }
		internal static string Consistency_FileMissing { get { return ResourceManager.GetString("Consistency_FileMissing", Culture); } }
		internal static string Consistency_IncompatibleProfile { get { return ResourceManager.GetString("Consistency_IncompatibleProfile", Culture); } }
		internal static string Consistency_IncompatibleVersion { get { return ResourceManager.GetString("Consistency_IncompatibleVersion", Culture); } }
		internal static string Consistency_MultipleFiles { get { return ResourceManager.GetString("Consistency_MultipleFiles", Culture); } }
		internal static string Consistency_NotNeededFile { get { return ResourceManager.GetString("Consistency_NotNeededFile", Culture); } }
		internal static string Consistency_RootfolderNotExisting { get { return ResourceManager.GetString("Consistency_RootfolderNotExisting", Culture); } }
		internal static string ConverterNotAvailable_Error { get { return ResourceManager.GetString("ConverterNotAvailable_Error", Culture); } }
		internal static string CouldNotCreateTypenodeTree { get { return ResourceManager.GetString("CouldNotCreateTypenodeTree", Culture); } }
		internal static string DuplicateTypeTableEntryException { get { return ResourceManager.GetString("DuplicateTypeTableEntryException", Culture); } }
		internal static string Elements_Unit { get { return ResourceManager.GetString("Elements_Unit", Culture); } }
		internal static string EmptySortFlag_Message { get { return ResourceManager.GetString("EmptySortFlag_Message", Culture); } }
		internal static string Error_EventSinkNotSupported_Pattern { get { return ResourceManager.GetString("Error_EventSinkNotSupported_Pattern", Culture); } }
		internal static string ExceptionDuringRepositoryInit { get { return ResourceManager.GetString("ExceptionDuringRepositoryInit", Culture); } }
		/// <summary>
		/// The key equals the name of the exception class that passes only the element name to its
		/// base. The profile, extension and source it also receives stay on its own properties.
		/// </summary>
		internal static string ExtensionElementInProfileException { get { return ResourceManager.GetString("ExtensionElementInProfileException", Culture); } }
		internal static string ExtensionsArchiveReposProfile_Description { get { return ResourceManager.GetString("ExtensionsArchiveReposProfile_Description", Culture); } }
		internal static string ExtensionsArchiveReposProfile_Name { get { return ResourceManager.GetString("ExtensionsArchiveReposProfile_Name", Culture); } }
		internal static string FinishingOperation_Title { get { return ResourceManager.GetString("FinishingOperation_Title", Culture); } }
		internal static string InputLibraryNotLoaded { get { return ResourceManager.GetString("InputLibraryNotLoaded", Culture); } }
		internal static string InstallingElements_Title { get { return ResourceManager.GetString("InstallingElements_Title", Culture); } }
		internal static string InvalidChildElementsListAttribute_Error { get { return ResourceManager.GetString("InvalidChildElementsListAttribute_Error", Culture); } }
		internal static string InvalidPluginVersionConstraintException { get { return ResourceManager.GetString("InvalidPluginVersionConstraintException", Culture); } }
		/// <summary>
		/// The key equals the exception class name. That class hands only the rejected name to its
		/// base, and the extension flag and type number stay on its properties.
		/// </summary>
		internal static string InvalidProfileNameException { get { return ResourceManager.GetString("InvalidProfileNameException", Culture); } }
		internal static string InvalidRepositoryTarget { get { return ResourceManager.GetString("InvalidRepositoryTarget", Culture); } }
		internal static string InvalidRuntimeDllInterfaceVersion_Pattern { get { return ResourceManager.GetString("InvalidRuntimeDllInterfaceVersion_Pattern", Culture); } }
		internal static string InvalidRuntimeDllVersionException { get { return ResourceManager.GetString("InvalidRuntimeDllVersionException", Culture); } }
		internal static string InvalidTypeTableEntryException { get { return ResourceManager.GetString("InvalidTypeTableEntryException", Culture); } }
		internal static string InvalidUpdateProviderGuid { get { return ResourceManager.GetString("InvalidUpdateProviderGuid", Culture); } }
		/// <summary>
		/// As elsewhere, the lookup depends only on the literal key. Its spelling has to stay
		/// identical to the resx entry even if the property is renamed.
		/// </summary>
		internal static string InvalidVisuElementUpdateAttibuteException { get { return ResourceManager.GetString("InvalidVisuElementUpdateAttibuteException", Culture); } }
		internal static string InvalidVisuUpdateAttributeException { get { return ResourceManager.GetString("InvalidVisuUpdateAttributeException", Culture); } }
		internal static string LegacyProfileReadonlyException { get { return ResourceManager.GetString("LegacyProfileReadonlyException", Culture); } }
		internal static string Legacy_Profile { get { return ResourceManager.GetString("Legacy_Profile", Culture); } }
		internal static string LibrariesNotCompatibleToProfile_Warning { get { return ResourceManager.GetString("LibrariesNotCompatibleToProfile_Warning", Culture); } }
		internal static string LibrariesNotInstalledException { get { return ResourceManager.GetString("LibrariesNotInstalledException", Culture); } }
		internal static string LibraryNotAvailable_Pattern { get { return ResourceManager.GetString("LibraryNotAvailable_Pattern", Culture); } }
		internal static string LibraryNotFound_MisplacedMessages { get { return ResourceManager.GetString("LibraryNotFound_MisplacedMessages", Culture); } }
		internal static string LibraryNotInstalledException { get { return ResourceManager.GetString("LibraryNotInstalledException", Culture); } }
		internal static string LibraryPlaceholdersNotResolvedException { get { return ResourceManager.GetString("LibraryPlaceholdersNotResolvedException", Culture); } }
		internal static string LibraryTextIdsNotUpToDate { get { return ResourceManager.GetString("LibraryTextIdsNotUpToDate", Culture); } }
		internal static string LoadingLibs_Title { get { return ResourceManager.GetString("LoadingLibs_Title", Culture); } }
		/// <summary>
		/// Title and unit are separate keys, so each can be translated and changed on its own.
		/// </summary>
		internal static string LoadingLibs_Unit { get { return ResourceManager.GetString("LoadingLibs_Unit", Culture); } }
		internal static string LocalizationCheck_Errors { get { return ResourceManager.GetString("LocalizationCheck_Errors", Culture); } }
		internal static string LocalizationCheck_Success { get { return ResourceManager.GetString("LocalizationCheck_Success", Culture); } }
		internal static string LocalizationCheck_Warning { get { return ResourceManager.GetString("LocalizationCheck_Warning", Culture); } }
		internal static string MainLibraryNoPlaceholderReplacementsException { get { return ResourceManager.GetString("MainLibraryNoPlaceholderReplacementsException", Culture); } }
		internal static string MainLibraryNotDeterminedException { get { return ResourceManager.GetString("MainLibraryNotDeterminedException", Culture); } }
		internal static string MainLibraryNotInstalledException { get { return ResourceManager.GetString("MainLibraryNotInstalledException", Culture); } }
		internal static string MainLibraryNotSetException { get { return ResourceManager.GetString("MainLibraryNotSetException", Culture); } }
		internal static string MissingCrcIdAttribute_Error { get { return ResourceManager.GetString("MissingCrcIdAttribute_Error", Culture); } }
		internal static string ModifyRepositoryPrompt { get { return ResourceManager.GetString("ModifyRepositoryPrompt", Culture); } }
		internal static string NoActiveProfileException { get { return ResourceManager.GetString("NoActiveProfileException", Culture); } }
		internal static string NoConverterContext3AttachedElementInstances_Error { get { return ResourceManager.GetString("NoConverterContext3AttachedElementInstances_Error", Culture); } }
		internal static string NoDescriptionTextIdAttribute { get { return ResourceManager.GetString("NoDescriptionTextIdAttribute", Culture); } }
		internal static string NoDisplayTextIdAttribute { get { return ResourceManager.GetString("NoDisplayTextIdAttribute", Culture); } }
		internal static string NoLocalizationAttribute { get { return ResourceManager.GetString("NoLocalizationAttribute", Culture); } }
		internal static string NoPrimaryProjectException { get { return ResourceManager.GetString("NoPrimaryProjectException", Culture); } }
		internal static string NoProfile { get { return ResourceManager.GetString("NoProfile", Culture); } }
		internal static string NoProfileAvailableException { get { return ResourceManager.GetString("NoProfileAvailableException", Culture); } }
		internal static string NoValidVisualElement { get { return ResourceManager.GetString("NoValidVisualElement", Culture); } }
		internal static string NoVisualElements_Error { get { return ResourceManager.GetString("NoVisualElements_Error", Culture); } }
		internal static string NonnumericSortFlag_Message { get { return ResourceManager.GetString("NonnumericSortFlag_Message", Culture); } }
		internal static string NotInstalled_Profile { get { return ResourceManager.GetString("NotInstalled_Profile", Culture); } }
		internal static string Package_OverwritingExistingRepositoryExtension { get { return ResourceManager.GetString("Package_OverwritingExistingRepositoryExtension", Culture); } }
		internal static string ProblemDuringPutLanguageModel { get { return ResourceManager.GetString("ProblemDuringPutLanguageModel", Culture); } }
		/// <summary>
		/// The extension dialog fills this with string.Format and a single argument, the display
		/// name, for example "Name, 1.0 (Company)". A translation that adds a placeholder beyond
		/// {0} makes string.Format throw a FormatException when the duplicate is reported.
		/// </summary>
		internal static string ProfileAlreadyExisting { get { return ResourceManager.GetString("ProfileAlreadyExisting", Culture); } }
		internal static string ProfileNameNotUniqueException { get { return ResourceManager.GetString("ProfileNameNotUniqueException", Culture); } }
		/// <summary>
		/// The key equals the ProfileNotAvailableException class name. That class passes only the
		/// profile name to its base and keeps the repository source on its own property.
		/// </summary>
		internal static string ProfileNotAvailableException { get { return ResourceManager.GetString("ProfileNotAvailableException", Culture); } }
		internal static string ProfileNotFoundException { get { return ResourceManager.GetString("ProfileNotFoundException", Culture); } }
		internal static string ProfileNotLoadedException { get { return ResourceManager.GetString("ProfileNotLoadedException", Culture); } }
		internal static string ProfileNotValidDueToVersionConstraints { get { return ResourceManager.GetString("ProfileNotValidDueToVersionConstraints", Culture); } }
		internal static string ProfileOnlyWithNewerLibrariesException { get { return ResourceManager.GetString("ProfileOnlyWithNewerLibrariesException", Culture); } }
		internal static string ProfileProperties_Description { get { return ResourceManager.GetString("ProfileProperties_Description", Culture); } }
		internal static string ProfileProperties_Name { get { return ResourceManager.GetString("ProfileProperties_Name", Culture); } }
		internal static string PromptChangeVisuProfile { get { return ResourceManager.GetString("PromptChangeVisuProfile", Culture); } }
		internal static string PromptChangeVisuProfileExtension { get { return ResourceManager.GetString("PromptChangeVisuProfileExtension", Culture); } }
		/// <summary>
		/// The extension and profile variants are separate keys, so the two delete prompts can be
		/// worded and translated on their own.
		/// </summary>
		internal static string PromptDeleteExtension_Pattern { get { return ResourceManager.GetString("PromptDeleteExtension_Pattern", Culture); } }
		internal static string PromptDeleteProfile_Pattern { get { return ResourceManager.GetString("PromptDeleteProfile_Pattern", Culture); } }
		internal static string PromptOverwriteProfile_Pattern { get { return ResourceManager.GetString("PromptOverwriteProfile_Pattern", Culture); } }
		internal static string ReadingLibs_Title { get { return ResourceManager.GetString("ReadingLibs_Title", Culture); } }
		internal static string RemoveRepositoryPrompt { get { return ResourceManager.GetString("RemoveRepositoryPrompt", Culture); } }
		internal static string RepositoryCommand_Description { get { return ResourceManager.GetString("RepositoryCommand_Description", Culture); } }
		internal static string RepositoryCommand_Name { get { return ResourceManager.GetString("RepositoryCommand_Name", Culture); } }
		internal static string ResolutionInfoActiveVisuProfile { get { return ResourceManager.GetString("ResolutionInfoActiveVisuProfile", Culture); } }
		internal static string ResolutionInfoVisuProfileDefault { get { return ResourceManager.GetString("ResolutionInfoVisuProfileDefault", Culture); } }
		internal static string ResolutionInfoVisuProfileUnknown { get { return ResourceManager.GetString("ResolutionInfoVisuProfileUnknown", Culture); } }
		internal static string RuntimeConnectionTimeOutException { get { return ResourceManager.GetString("RuntimeConnectionTimeOutException", Culture); } }
		internal static string RuntimeDllNotAvailableException { get { return ResourceManager.GetString("RuntimeDllNotAvailableException", Culture); } }
		internal static string SelectProfileForInsertVisuLibraries { get { return ResourceManager.GetString("SelectProfileForInsertVisuLibraries", Culture); } }
		internal static string SelectedProfileNotAvailable { get { return ResourceManager.GetString("SelectedProfileNotAvailable", Culture); } }
		internal static string SignatureAmbigous { get { return ResourceManager.GetString("SignatureAmbigous", Culture); } }
		internal static string SignatureNotFound { get { return ResourceManager.GetString("SignatureNotFound", Culture); } }
		internal static string TextSearchFailed { get { return ResourceManager.GetString("TextSearchFailed", Culture); } }
		internal static string TooComplexNamespace_Error { get { return ResourceManager.GetString("TooComplexNamespace_Error", Culture); } }
		internal static string TooFewParameters { get { return ResourceManager.GetString("TooFewParameters", Culture); } }
		internal static string TooLowRuntimeDllMinorVersion_Pattern { get { return ResourceManager.GetString("TooLowRuntimeDllMinorVersion_Pattern", Culture); } }
		internal static string UninstallingElements_Title { get { return ResourceManager.GetString("UninstallingElements_Title", Culture); } }
		internal static string UnknownProviderType_Pattern { get { return ResourceManager.GetString("UnknownProviderType_Pattern", Culture); } }
		/// <summary>
		/// The literal key is what must match the resx entry. Correcting the property name alone is
		/// harmless, but changing the string makes the lookup return nothing.
		/// </summary>
		internal static string Upating_Repository { get { return ResourceManager.GetString("Upating_Repository", Culture); } }
		internal static string UpdateAnythingNecessaryException { get { return ResourceManager.GetString("UpdateAnythingNecessaryException", Culture); } }
		internal static string UpdateProviderTypeNotFound_Pattern { get { return ResourceManager.GetString("UpdateProviderTypeNotFound_Pattern", Culture); } }
		internal static string UpdaterInstanceNotCreatedException { get { return ResourceManager.GetString("UpdaterInstanceNotCreatedException", Culture); } }
		internal static string UpdaterInstanceNotCreated_Pattern { get { return ResourceManager.GetString("UpdaterInstanceNotCreated_Pattern", Culture); } }
		internal static string UpdatingLanguageModel { get { return ResourceManager.GetString("UpdatingLanguageModel", Culture); } }
		internal static string UpdatingLibraryManagers { get { return ResourceManager.GetString("UpdatingLibraryManagers", Culture); } }
		internal static string UpdatingVisualizations { get { return ResourceManager.GetString("UpdatingVisualizations", Culture); } }
		internal static string UsedExtensionNotFound { get { return ResourceManager.GetString("UsedExtensionNotFound", Culture); } }
		internal static string VersionExceedingLibversion { get { return ResourceManager.GetString("VersionExceedingLibversion", Culture); } }
		/// <summary>
		/// The VersionSelection_ keys form a naming group only. Each is looked up on its own, and a
		/// missing one returns null without affecting the others.
		/// </summary>
		internal static string VersionSelection_DoNotUpdate { get { return ResourceManager.GetString("VersionSelection_DoNotUpdate", Culture); } }
		internal static string VersionSelection_Missing { get { return ResourceManager.GetString("VersionSelection_Missing", Culture); } }
		internal static string VersionSelection_Ok { get { return ResourceManager.GetString("VersionSelection_Ok", Culture); } }
		internal static string VersionSelection_Outdated { get { return ResourceManager.GetString("VersionSelection_Outdated", Culture); } }
		internal static string VersionSelection_ProviderName { get { return ResourceManager.GetString("VersionSelection_ProviderName", Culture); } }
		internal static string VersionSelection_UpdateToVersion { get { return ResourceManager.GetString("VersionSelection_UpdateToVersion", Culture); } }
		internal static string VisuProfileNotUpToDate_Question { get { return ResourceManager.GetString("VisuProfileNotUpToDate_Question", Culture); } }
		internal static string VisuRuntimeStartupException { get { return ResourceManager.GetString("VisuRuntimeStartupException", Culture); } }
		internal static string VisualElementCannotDeleteSystemRepositoryException { get { return ResourceManager.GetString("VisualElementCannotDeleteSystemRepositoryException", Culture); } }
		internal static string VisualElementInterfaceNotAvailable_Error { get { return ResourceManager.GetString("VisualElementInterfaceNotAvailable_Error", Culture); } }
		internal static string VisualElementNoEditInternalRepository { get { return ResourceManager.GetString("VisualElementNoEditInternalRepository", Culture); } }
		internal static string VisualElementNotInstalledException { get { return ResourceManager.GetString("VisualElementNotInstalledException", Culture); } }
		internal static string VisualElementRepositoryElementNotFoundException { get { return ResourceManager.GetString("VisualElementRepositoryElementNotFoundException", Culture); } }
		/// <summary>
		/// The key is named after the base class that the three exception types shown here derive
		/// from.
		/// </summary>
		internal static string VisualElementRepositoryExceptionBase { get { return ResourceManager.GetString("VisualElementRepositoryExceptionBase", Culture); } }
		internal static string VisualElementRepositoryInvalidLocationException { get { return ResourceManager.GetString("VisualElementRepositoryInvalidLocationException", Culture); } }
		internal static string VisualElementRepositoryInvalidNameException { get { return ResourceManager.GetString("VisualElementRepositoryInvalidNameException", Culture); } }
		internal static string VisualElementRepositoryMessageCategory { get { return ResourceManager.GetString("VisualElementRepositoryMessageCategory", Culture); } }
		internal static string VisualElementRepositoryNameCollisionException { get { return ResourceManager.GetString("VisualElementRepositoryNameCollisionException", Culture); } }
		internal static string VisualElementRepositoryNoTwoSameElementTypesException { get { return ResourceManager.GetString("VisualElementRepositoryNoTwoSameElementTypesException", Culture); } }
		internal static string VisualElementRepositoryNoVisuElementException { get { return ResourceManager.GetString("VisualElementRepositoryNoVisuElementException", Culture); } }
		internal static string VisualElementRepositoryNotFoundException { get { return ResourceManager.GetString("VisualElementRepositoryNotFoundException", Culture); } }
		internal static string VisualElementRepositoryReadingException { get { return ResourceManager.GetString("VisualElementRepositoryReadingException", Culture); } }
		internal static string VisualElementToolkitNotAvailable_Error { get { return ResourceManager.GetString("VisualElementToolkitNotAvailable_Error", Culture); } }
		/// <summary>
		/// The unit keys (Elements_Unit, LoadingLibs_Unit and this one) are separate entries. None
		/// is built from another.
		/// </summary>
		internal static string Visualizations_Unit { get { return ResourceManager.GetString("Visualizations_Unit", Culture); } }
		/// <summary>
		/// The lowercase properties are read the same way. Each property name matches its key
		/// exactly, because the key is the literal string passed to GetString.
		/// </summary>
		internal static string name { get { return ResourceManager.GetString("name", Culture); } }
		internal static string needs { get { return ResourceManager.GetString("needs", Culture); } }
		internal static string resx { get { return ResourceManager.GetString("resx", Culture); } }
	}
}
