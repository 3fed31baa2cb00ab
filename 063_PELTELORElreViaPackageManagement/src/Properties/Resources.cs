/*
 * Gives typed, read-only access to the texts and images of one embedded resource set. A single
 * ResourceManager, created the first time any property is read, serves every lookup, and each
 * property passes its own key and the shared Culture to it. The properties keep no copy of what
 * they return, so each read is a fresh lookup that follows the current Culture. String properties
 * yield null for a key the set lacks, and image properties cast the stored object to Icon or
 * Bitmap.
 */
namespace PELTELOR.ElreVia.PackageManagement.Properties {
    using System;

    /// <summary>The texts and icons of Resources.resx, read by name.</summary>
    internal class Resources {
        /// <summary>
        /// Holds the one manager that all properties share. It stays null until ResourceManager is
        /// first read and is never cleared afterwards, so the instance created then answers every
        /// lookup for as long as the program runs.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Every property below goes through this getter, so whichever of them is read first
        /// triggers the creation. Reading the getter by itself performs no resource lookup and
        /// loads no text.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // ReferenceEquals compares the field with null by reference alone, so the test
                // does not depend on any equality operator that the manager type might define.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the name of the embedded .resources stream in this
                    // assembly. If it does not, creation still succeeds, but the first GetString
                    // or GetObject throws MissingManifestResourceException instead of returning
                    // null. Satellite assemblies for other cultures are searched relative to
                    // typeof(Resources).Assembly.
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.PackageManagement.Properties.Resources", typeof(Resources).Assembly);
                }
                // Later calls get the same instance that the first call created.
                return resourceMan;
            }
        }

        /// <summary>
        /// Null unless set, in which case ResourceManager uses the calling thread's
        /// CurrentUICulture for every lookup. Because this is static, a value set here applies to
        /// all properties and all threads until it is set again. For example, with Culture set to
        /// de-DE a read searches the de-DE resources, then de, then the neutral resources embedded
        /// in this assembly, and returns the first match.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Each string property passes a key literal that here equals the property's own name. The
        /// two are tied only by that literal: renaming the property keeps the lookup working, while
        /// renaming the entry in the .resx file without changing the literal leaves the property
        /// returning null, with no compiler error.
        /// </summary>
        internal static string AddMenuCommandInsertionPosition {
            // GetString yields null when neither the chosen culture nor any fallback holds the
            // key. It throws InvalidOperationException when the entry exists but holds something
            // other than a string, such as an image.
            get { return ResourceManager.GetString("AddMenuCommandInsertionPosition", Culture); }
        }

        internal static string AddMenuCommandItem {
            get { return ResourceManager.GetString("AddMenuCommandItem", Culture); }
        }

        internal static string AddMenuCommandPopupNoCommandOrName {
            get { return ResourceManager.GetString("AddMenuCommandPopupNoCommandOrName", Culture); }
        }

        internal static string AddName {
            get { return ResourceManager.GetString("AddName", Culture); }
        }

        internal static string AddOperationIsNotDefinedYet {
            get { return ResourceManager.GetString("AddOperationIsNotDefinedYet", Culture); }
        }

        internal static string AddPopupMenu {
            get { return ResourceManager.GetString("AddPopupMenu", Culture); }
        }

        /// <summary>
        /// Properties that share a prefix are still independent keys, and nothing groups them at
        /// run time. Adding, removing or renaming one touches only that entry and the literal
        /// passed here.
        /// </summary>
        internal static string AddProjectArchiveItemsButtonText {
            get { return ResourceManager.GetString("AddProjectArchiveItemsButtonText", Culture); }
        }

        internal static string AddToolbarCommandInsertionPosition {
            get { return ResourceManager.GetString("AddToolbarCommandInsertionPosition", Culture); }
        }

        internal static string AddToolbarCommandItem {
            get { return ResourceManager.GetString("AddToolbarCommandItem", Culture); }
        }

        internal static string AddViewItem {
            get { return ResourceManager.GetString("AddViewItem", Culture); }
        }

        internal static string AdjustPackageFolderMessageCaption {
            get { return ResourceManager.GetString("AdjustPackageFolderMessageCaption", Culture); }
        }

        internal static string AdjustPackageFolderMessageText {
            get { return ResourceManager.GetString("AdjustPackageFolderMessageText", Culture); }
        }

        internal static string AssignShortcutItem {
            get { return ResourceManager.GetString("AssignShortcutItem", Culture); }
        }

        internal static string AttributeIsNotACulture {
            get { return ResourceManager.GetString("AttributeIsNotACulture", Culture); }
        }

        internal static string AttributeNotABoolean {
            get { return ResourceManager.GetString("AttributeNotABoolean", Culture); }
        }

        /// <summary>
        /// Like every string here, this one is read anew on each access. A caller that stores the
        /// result keeps the text of the culture in effect at that moment, and a later change of
        /// Culture reaches only new reads.
        /// </summary>
        internal static string ButtonAddLanguageToolTipText {
            get { return ResourceManager.GetString("ButtonAddLanguageToolTipText", Culture); }
        }

        internal static string ButtonDeleteLanguageToolTipText {
            get { return ResourceManager.GetString("ButtonDeleteLanguageToolTipText", Culture); }
        }

        internal static string ConstraintsDirectoryNotExist {
            get { return ResourceManager.GetString("ConstraintsDirectoryNotExist", Culture); }
        }

        internal static string ConstraintsFileNotExist {
            get { return ResourceManager.GetString("ConstraintsFileNotExist", Culture); }
        }

        internal static string ConstraintsNoEnumeration {
            get { return ResourceManager.GetString("ConstraintsNoEnumeration", Culture); }
        }

        internal static string ConstraintsNoGuid {
            get { return ResourceManager.GetString("ConstraintsNoGuid", Culture); }
        }

        internal static string ConstraintsNoPath {
            get { return ResourceManager.GetString("ConstraintsNoPath", Culture); }
        }

        internal static string ConstraintsNoSingleAttribute {
            get { return ResourceManager.GetString("ConstraintsNoSingleAttribute", Culture); }
        }

        internal static string ConstraintsNoValidFileItemId {
            get { return ResourceManager.GetString("ConstraintsNoValidFileItemId", Culture); }
        }

        internal static string ContextMenuAddText {
            get { return ResourceManager.GetString("ContextMenuAddText", Culture); }
        }

        internal static string ContextMenuComponentsText {
            get { return ResourceManager.GetString("ContextMenuComponentsText", Culture); }
        }

        internal static string ContextMenuDeleteText {
            get { return ResourceManager.GetString("ContextMenuDeleteText", Culture); }
        }

        internal static string ContextMenuDependenciesText {
            get { return ResourceManager.GetString("ContextMenuDependenciesText", Culture); }
        }

        internal static string ContextMenuExternalCallText {
            get { return ResourceManager.GetString("ContextMenuExternalCallText", Culture); }
        }

        internal static string ContextMenuInstallationText {
            get { return ResourceManager.GetString("ContextMenuInstallationText", Culture); }
        }

        internal static string ContextMenuItemsText {
            get { return ResourceManager.GetString("ContextMenuItemsText", Culture); }
        }

        internal static string ContextMenuPostInstallActionsText {
            get { return ResourceManager.GetString("ContextMenuPostInstallActionsText", Culture); }
        }

        internal static string ContextMenuUninstallationText {
            get { return ResourceManager.GetString("ContextMenuUninstallationText", Culture); }
        }

        /// <summary>
        /// Key literals keep the property's spelling exactly as it stands. ResourceManager matches
        /// keys case-sensitively unless its IgnoreCase is set, and this class never sets it, so the
        /// .resx entry must carry this exact spelling and casing.
        /// </summary>
        internal static string ContraintsReferenceNotDefinedInFileTable {
            get { return ResourceManager.GetString("ContraintsReferenceNotDefinedInFileTable", Culture); }
        }

        internal static string ContraintsReferenceNotDefinedInStringTable {
            get { return ResourceManager.GetString("ContraintsReferenceNotDefinedInStringTable", Culture); }
        }

        internal static string CopyName {
            get { return ResourceManager.GetString("CopyName", Culture); }
        }

        internal static string CreateProfileChange {
            get { return ResourceManager.GetString("CreateProfileChange", Culture); }
        }

        internal static string CreateProfileChangeCaption {
            get { return ResourceManager.GetString("CreateProfileChangeCaption", Culture); }
        }

        internal static string CutName {
            get { return ResourceManager.GetString("CutName", Culture); }
        }

        internal static string DeleteName {
            get { return ResourceManager.GetString("DeleteName", Culture); }
        }

        internal static string DeviceDescriptionItem {
            get { return ResourceManager.GetString("DeviceDescriptionItem", Culture); }
        }

        internal static string DirectoryReferenceNotFound {
            get { return ResourceManager.GetString("DirectoryReferenceNotFound", Culture); }
        }

        internal static string DuplicateComponent {
            get { return ResourceManager.GetString("DuplicateComponent", Culture); }
        }

        internal static string DuplicateElement {
            get { return ResourceManager.GetString("DuplicateElement", Culture); }
        }

        internal static string DuplicateIdInfoString {
            get { return ResourceManager.GetString("DuplicateIdInfoString", Culture); }
        }

        internal static string DuplicateLocalizedElement {
            get { return ResourceManager.GetString("DuplicateLocalizedElement", Culture); }
        }

        internal static string DuplicateNeutralElement {
            get { return ResourceManager.GetString("DuplicateNeutralElement", Culture); }
        }

        /// <summary>
        /// Manager.CheckDuplicateStringId passes this text to string.Format with one argument: the
        /// id that caused the failure, which is null or empty when an empty id was the cause. The
        /// stored text may therefore use {0} but no higher index, or string.Format throws
        /// FormatException. If the key is absent, the null text makes string.Format throw
        /// ArgumentNullException.
        /// </summary>
        internal static string DuplicateStringTableEntries {
            get { return ResourceManager.GetString("DuplicateStringTableEntries", Culture); }
        }

        internal static string DuplicateTargetDirectoryDefinition {
            get { return ResourceManager.GetString("DuplicateTargetDirectoryDefinition", Culture); }
        }

        internal static string EditPopupMenuCaption {
            get { return ResourceManager.GetString("EditPopupMenuCaption", Culture); }
        }

        internal static string ElementIsNotABool {
            get { return ResourceManager.GetString("ElementIsNotABool", Culture); }
        }

        internal static string ElementIsNotACulture {
            get { return ResourceManager.GetString("ElementIsNotACulture", Culture); }
        }

        internal static string ElementIsNotAGuid {
            get { return ResourceManager.GetString("ElementIsNotAGuid", Culture); }
        }

        internal static string ElementIsNotAShortcut {
            get { return ResourceManager.GetString("ElementIsNotAShortcut", Culture); }
        }

        internal static string ElementIsNotAVersion {
            get { return ResourceManager.GetString("ElementIsNotAVersion", Culture); }
        }

        internal static string ElementIsNotAnInt {
            get { return ResourceManager.GetString("ElementIsNotAnInt", Culture); }
        }

        internal static string ErrorDuringCopy {
            get { return ResourceManager.GetString("ErrorDuringCopy", Culture); }
        }

        internal static string ErrorDuringZip {
            get { return ResourceManager.GetString("ErrorDuringZip", Culture); }
        }

        internal static string ErrorFileCouldNotBeAccessed {
            get { return ResourceManager.GetString("ErrorFileCouldNotBeAccessed", Culture); }
        }

        internal static string ExternalCallError {
            get { return ResourceManager.GetString("ExternalCallError", Culture); }
        }

        internal static string ExternalCallInstallation {
            get { return ResourceManager.GetString("ExternalCallInstallation", Culture); }
        }

        /// <summary>
        /// Inside this class the simple name ExternalCallItem resolves to this string property, not
        /// to the package's ExternalCallItem type, because member lookup finds the property first.
        /// Code added here that needs the type has to qualify it with its namespace.
        /// </summary>
        internal static string ExternalCallItem {
            get { return ResourceManager.GetString("ExternalCallItem", Culture); }
        }

        internal static string ExternalCallUninstallation {
            get { return ResourceManager.GetString("ExternalCallUninstallation", Culture); }
        }

        internal static string FileItem {
            get { return ResourceManager.GetString("FileItem", Culture); }
        }

        internal static string FileReferenceNotFound {
            get { return ResourceManager.GetString("FileReferenceNotFound", Culture); }
        }

        internal static string Finalizing {
            get { return ResourceManager.GetString("Finalizing", Culture); }
        }

        internal static string InformationalProfileItem {
            get { return ResourceManager.GetString("InformationalProfileItem", Culture); }
        }

        internal static string InsertionPath2Popup {
            get { return ResourceManager.GetString("InsertionPath2Popup", Culture); }
        }

        internal static string InstallButtonText {
            get { return ResourceManager.GetString("InstallButtonText", Culture); }
        }

        internal static string InstallationDisplayText {
            get { return ResourceManager.GetString("InstallationDisplayText", Culture); }
        }

        internal static string InstallationEnvironmentVariable {
            get { return ResourceManager.GetString("InstallationEnvironmentVariable", Culture); }
        }

        internal static string InterfaceResourceFileItem {
            get { return ResourceManager.GetString("InterfaceResourceFileItem", Culture); }
        }

        internal static string InvalidPackageFileFormat {
            get { return ResourceManager.GetString("InvalidPackageFileFormat", Culture); }
        }

        internal static string KeyboardConfigurationItem {
            get { return ResourceManager.GetString("KeyboardConfigurationItem", Culture); }
        }

        internal static string LabelSelectionTextCommand {
            get { return ResourceManager.GetString("LabelSelectionTextCommand", Culture); }
        }

        internal static string LabelSelectionTextPopup {
            get { return ResourceManager.GetString("LabelSelectionTextPopup", Culture); }
        }

        /// <summary>
        /// Keys such as "Language" and "Text" are ordinary entry names. The lookup treats them like
        /// any other, and they have no link to the Culture property or to the culture being
        /// searched.
        /// </summary>
        internal static string Language {
            get { return ResourceManager.GetString("Language", Culture); }
        }

        internal static string LibraryItem {
            get { return ResourceManager.GetString("LibraryItem", Culture); }
        }

        internal static string LibraryProfileItem {
            get { return ResourceManager.GetString("LibraryProfileItem", Culture); }
        }

        internal static string LocalDriveRequired {
            get { return ResourceManager.GetString("LocalDriveRequired", Culture); }
        }

        internal static string ManifestNotFound {
            get { return ResourceManager.GetString("ManifestNotFound", Culture); }
        }

        internal static string MenuConfigurationItem {
            get { return ResourceManager.GetString("MenuConfigurationItem", Culture); }
        }

        internal static string MessageCategoryName {
            get { return ResourceManager.GetString("MessageCategoryName", Culture); }
        }

        internal static string MissingAttribute {
            get { return ResourceManager.GetString("MissingAttribute", Culture); }
        }

        internal static string MissingDefaultValue {
            get { return ResourceManager.GetString("MissingDefaultValue", Culture); }
        }

        internal static string MissingElement {
            get { return ResourceManager.GetString("MissingElement", Culture); }
        }

        internal static string MissingFrameConfiguration {
            get { return ResourceManager.GetString("MissingFrameConfiguration", Culture); }
        }

        /// <summary>
        /// A key separate from MissingFrameConfiguration. Each of the two resolves only its own
        /// entry, and neither falls back to the other when one is absent from the .resx file.
        /// </summary>
        internal static string MissingFrameConfiguration2 {
            get { return ResourceManager.GetString("MissingFrameConfiguration2", Culture); }
        }

        internal static string MissingNeutralElement {
            get { return ResourceManager.GetString("MissingNeutralElement", Culture); }
        }

        internal static string More {
            get { return ResourceManager.GetString("More", Culture); }
        }

        internal static string Node {
            get { return ResourceManager.GetString("Node", Culture); }
        }

        internal static string OnlineHelpFileItem {
            get { return ResourceManager.GetString("OnlineHelpFileItem", Culture); }
        }

        internal static string OnlineHelpMergeItem {
            get { return ResourceManager.GetString("OnlineHelpMergeItem", Culture); }
        }

        internal static string OpenFileDialogProjectArchiveTitle {
            get { return ResourceManager.GetString("OpenFileDialogProjectArchiveTitle", Culture); }
        }

        internal static string OpenFileDialogTitle {
            get { return ResourceManager.GetString("OpenFileDialogTitle", Culture); }
        }

        internal static string OpenProjectAction {
            get { return ResourceManager.GetString("OpenProjectAction", Culture); }
        }

        internal static string OptionItem {
            get { return ResourceManager.GetString("OptionItem", Culture); }
        }

        internal static string PackageAlreadyInstalled {
            get { return ResourceManager.GetString("PackageAlreadyInstalled", Culture); }
        }

        internal static string PackageCreationError {
            get { return ResourceManager.GetString("PackageCreationError", Culture); }
        }

        /// <summary>
        /// GetObject returns the stored object as it is, and the cast throws InvalidCastException
        /// if that object is not an Icon. For an absent key GetObject returns null, which the cast
        /// passes through, so the caller receives a null icon rather than an exception.
        /// </summary>
        internal static System.Drawing.Icon PackageDesigner {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("PackageDesigner", Culture); }
        }

        internal static string PackageDesignerCaption {
            get { return ResourceManager.GetString("PackageDesignerCaption", Culture); }
        }

        internal static string PackageDesignerDescription {
            get { return ResourceManager.GetString("PackageDesignerDescription", Culture); }
        }

        /// <summary>
        /// The key is spelled as it stands and differs from the neighbouring Successfully keys.
        /// Because keys are matched literally, the lookup needs the .resx entry to use this exact
        /// spelling.
        /// </summary>
        internal static string PackageSuccesfullyCreated {
            get { return ResourceManager.GetString("PackageSuccesfullyCreated", Culture); }
        }

        internal static string PackageSuccessfullyInstalled {
            get { return ResourceManager.GetString("PackageSuccessfullyInstalled", Culture); }
        }

        internal static string PackageSuccessfullyUninstalled {
            get { return ResourceManager.GetString("PackageSuccessfullyUninstalled", Culture); }
        }

        internal static string PasteName {
            get { return ResourceManager.GetString("PasteName", Culture); }
        }

        internal static string PleaseDefineThePlaceholderFirstText {
            get { return ResourceManager.GetString("PleaseDefineThePlaceholderFirstText", Culture); }
        }

        internal static string PlugInItem {
            get { return ResourceManager.GetString("PlugInItem", Culture); }
        }

        internal static string PlugInResourceFileItem {
            get { return ResourceManager.GetString("PlugInResourceFileItem", Culture); }
        }

        /// <summary>
        /// Despite the suffix in its name, this yields only the stored text; reading it neither
        /// creates nor throws an exception.
        /// </summary>
        internal static string ProfileCannotBeInstalledException2 {
            get { return ResourceManager.GetString("ProfileCannotBeInstalledException2", Culture); }
        }

        internal static string ProfileChangeItem {
            get { return ResourceManager.GetString("ProfileChangeItem", Culture); }
        }

        internal static string ProfileItem {
            get { return ResourceManager.GetString("ProfileItem", Culture); }
        }

        internal static string RemoveOperationIsNotDefinedYet {
            get { return ResourceManager.GetString("RemoveOperationIsNotDefinedYet", Culture); }
        }

        internal static string RequiredInstallerVersion {
            get { return ResourceManager.GetString("RequiredInstallerVersion", Culture); }
        }

        internal static string RequirementNotFulfilled {
            get { return ResourceManager.GetString("RequirementNotFulfilled", Culture); }
        }

        internal static string SaveFileDialogTitle {
            get { return ResourceManager.GetString("SaveFileDialogTitle", Culture); }
        }

        internal static string StringTableIdColumnText {
            get { return ResourceManager.GetString("StringTableIdColumnText", Culture); }
        }

        internal static string StringTableNewPlaceholder {
            get { return ResourceManager.GetString("StringTableNewPlaceholder", Culture); }
        }

        internal static string StringTableNewValue {
            get { return ResourceManager.GetString("StringTableNewValue", Culture); }
        }

        internal static string TableDuplicatePlaceholdersError {
            get { return ResourceManager.GetString("TableDuplicatePlaceholdersError", Culture); }
        }

        internal static string Text {
            get { return ResourceManager.GetString("Text", Culture); }
        }

        internal static string ToolbarConfigurationItem {
            get { return ResourceManager.GetString("ToolbarConfigurationItem", Culture); }
        }

        internal static string ToolbarNameRequired {
            get { return ResourceManager.GetString("ToolbarNameRequired", Culture); }
        }

        /// <summary>
        /// The string properties run in ordinal order of their keys, so the lowercase resx sorts
        /// after all capitalized names; the order has no effect on lookups.
        /// </summary>
        internal static string UninstallButtonText {
            get { return ResourceManager.GetString("UninstallButtonText", Culture); }
        }

        internal static string UninstallationDisplayText {
            get { return ResourceManager.GetString("UninstallationDisplayText", Culture); }
        }

        internal static string UninstallationEnvironmentVariable {
            get { return ResourceManager.GetString("UninstallationEnvironmentVariable", Culture); }
        }

        internal static string UnknownAttribute {
            get { return ResourceManager.GetString("UnknownAttribute", Culture); }
        }

        internal static string UnknownElement {
            get { return ResourceManager.GetString("UnknownElement", Culture); }
        }

        internal static string UnknownValue {
            get { return ResourceManager.GetString("UnknownValue", Culture); }
        }

        internal static string UnresolvedComponentReference {
            get { return ResourceManager.GetString("UnresolvedComponentReference", Culture); }
        }

        internal static string UnresolvedFileItemReference {
            get { return ResourceManager.GetString("UnresolvedFileItemReference", Culture); }
        }

        internal static string UnresolvedStringTableReference {
            get { return ResourceManager.GetString("UnresolvedStringTableReference", Culture); }
        }

        internal static string UnresolvedTargetDirectoryDefinitionReference {
            get { return ResourceManager.GetString("UnresolvedTargetDirectoryDefinitionReference", Culture); }
        }

        internal static string ValidPackage {
            get { return ResourceManager.GetString("ValidPackage", Culture); }
        }

        internal static string ValueColumnText {
            get { return ResourceManager.GetString("ValueColumnText", Culture); }
        }

        internal static string VendorDescriptionItem {
            get { return ResourceManager.GetString("VendorDescriptionItem", Culture); }
        }

        internal static string VisualizationExtensionItem {
            get { return ResourceManager.GetString("VisualizationExtensionItem", Culture); }
        }

        internal static string VisualizationStyle {
            get { return ResourceManager.GetString("VisualizationStyle", Culture); }
        }

        /// <summary>
        /// The key is the lowercase literal "resx", matched exactly. With IgnoreCase left false, an
        /// entry named "Resx" would not be found and the property would return null.
        /// </summary>
        internal static string resx {
            get { return ResourceManager.GetString("resx", Culture); }
        }

        /// <summary>
        /// The image properties follow the strings. Inside this class the simple name Component
        /// names this Icon property, not the package's Component type that the element factories
        /// test parents against, so code here that needs the type must qualify it.
        /// </summary>
        internal static System.Drawing.Icon Component {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("Component", Culture); }
        }

        internal static System.Drawing.Icon EditCopy {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("EditCopy", Culture); }
        }

        internal static System.Drawing.Icon EditCut {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("EditCut", Culture); }
        }

        internal static System.Drawing.Icon EditPaste {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("EditPaste", Culture); }
        }

        /// <summary>
        /// This entry is read as a Bitmap, as is GrantPermissionSmall, unlike the Icon entries
        /// above. The cast must match the type stored in the .resx file, or reading the property
        /// throws InvalidCastException.
        /// </summary>
        internal static System.Drawing.Bitmap Delete {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Delete", Culture); }
        }

        /// <summary>
        /// The same rule as for Delete applies: a stored Bitmap is returned, null comes back for an
        /// absent key, and any other stored type makes the cast throw.
        /// </summary>
        internal static System.Drawing.Bitmap GrantPermissionSmall {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("GrantPermissionSmall", Culture); }
        }

    }
}
