/*
 * Exposes localized name and description strings for the package factories as static properties,
 * each read by key from the assembly's embedded resources. Every getter goes through
 * ResourceManager, which creates one shared System.Resources.ResourceManager on first use and
 * reuses it after that. Lookups use Culture; while Culture is null, GetString uses the current
 * thread's UI culture. Each key equals its property name, spelling included, so renaming a
 * property or a resource entry on its own makes that getter return null.
 */
namespace PELTELOR.ElreVia.PackageManagement {
    /// <summary>
    /// DebuggerNonUserCode marks the members as non-user code, so the debugger steps over these
    /// getters.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FactoryStrings {
        
        /// <summary>
        /// Created on demand and shared; null until the ResourceManager getter first runs.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture override for every lookup; null means the current thread's UI culture applies.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor has no body. All members are static, so reading a string needs no
        /// instance.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FactoryStrings() {
        }
        
        /// <summary>
        /// Single access point for the shared ResourceManager that every string property below
        /// uses.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // There is no lock here. If two threads arrive at once, each may create an
                // instance and the later assignment is kept; both instances use the same base name
                // and assembly.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the namespace-qualified name of the embedded
                    // resources. Otherwise the lookups below throw
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.PackageManagement.FactoryStrings", typeof(FactoryStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Setting Culture changes the language of every later read of any property here. Strings
        /// already fetched are not affected.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                // Assigning null returns lookups to the current UI culture.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// The key is the property name. The value comes from the resourceCulture resources,
        /// falling back to the neutral ones, or is null if the key is absent.
        /// </summary>
        internal static string AddMenuCommandItemFactoryDescription {
            get {
                return ResourceManager.GetString("AddMenuCommandItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the AddMenuCommandItemFactory pair. It is read from ResourceManager on
        /// every access; this class caches no strings itself.
        /// </summary>
        internal static string AddMenuCommandItemFactoryName {
            get {
                return ResourceManager.GetString("AddMenuCommandItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for the AddToolBarCommandItemFactory key. A missing entry yields null rather
        /// than an exception.
        /// </summary>
        internal static string AddToolBarCommandItemFactoryDescription {
            get {
                return ResourceManager.GetString("AddToolBarCommandItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Resolved with resourceCulture, so changing Culture changes the value the next read
        /// returns.
        /// </summary>
        internal static string AddToolBarCommandItemFactoryName {
            get {
                return ResourceManager.GetString("AddToolBarCommandItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looked up under AddViewItemFactoryDescription; the key must match the resource entry
        /// exactly, case included.
        /// </summary>
        internal static string AddViewItemFactoryDescription {
            get {
                return ResourceManager.GetString("AddViewItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of AddViewItemFactoryDescription, resolved with the same culture.
        /// </summary>
        internal static string AddViewItemFactoryName {
            get {
                return ResourceManager.GetString("AddViewItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Uses the same pattern as the rest: ResourceManager.GetString with the shared culture
        /// override.
        /// </summary>
        internal static string AssignShortcutItemFactoryDescription {
            get {
                return ResourceManager.GetString("AssignShortcutItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Null when neither the culture's resources nor their fallbacks contain
        /// AssignShortcutItemFactoryName.
        /// </summary>
        internal static string AssignShortcutItemFactoryName {
            get {
                return ResourceManager.GetString("AssignShortcutItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for the ComponentFactory key. Each read is a fresh resource lookup.
        /// </summary>
        internal static string ComponentFactoryDescription {
            get {
                return ResourceManager.GetString("ComponentFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// The returned string comes straight from the resource entry, with no formatting applied.
        /// </summary>
        internal static string ComponentFactoryName {
            get {
                return ResourceManager.GetString("ComponentFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for DeviceDescriptionItemFactory, paired with
        /// DeviceDescriptionItemFactoryName below.
        /// </summary>
        internal static string DeviceDescriptionItemFactoryDescription {
            get {
                return ResourceManager.GetString("DeviceDescriptionItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Culture fallback applies: a culture without this entry gets the neutral resource value.
        /// </summary>
        internal static string DeviceDescriptionItemFactoryName {
            get {
                return ResourceManager.GetString("DeviceDescriptionItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key ExternalCallItemFactoryDescription; null if the resources lack it.
        /// </summary>
        internal static string ExternalCallItemFactoryDescription {
            get {
                return ResourceManager.GetString("ExternalCallItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the ExternalCallItemFactory pair.
        /// </summary>
        internal static string ExternalCallItemFactoryName {
            get {
                return ResourceManager.GetString("ExternalCallItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for the ExternalDependencyFactory key, read with resourceCulture.
        /// </summary>
        internal static string ExternalDependencyFactoryDescription {
            get {
                return ResourceManager.GetString("ExternalDependencyFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Read through the shared ResourceManager, which loads the resource set on first use.
        /// </summary>
        internal static string ExternalDependencyFactoryName {
            get {
                return ResourceManager.GetString("ExternalDependencyFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for FileItemFactory; the value tracks Culture at the moment of the read.
        /// </summary>
        internal static string FileItemFactoryDescription {
            get {
                return ResourceManager.GetString("FileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the FileItemFactory pair, looked up by its exact property name.
        /// </summary>
        internal static string FileItemFactoryName {
            get {
                return ResourceManager.GetString("FileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key FolderItemFactoryDescription; a missing entry returns null.
        /// </summary>
        internal static string FolderItemFactoryDescription {
            get {
                return ResourceManager.GetString("FolderItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of FolderItemFactoryDescription.
        /// </summary>
        internal static string FolderItemFactoryName {
            get {
                return ResourceManager.GetString("FolderItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for the GACResourceFileItemFactory key; the key text is case-sensitive as
        /// written.
        /// </summary>
        internal static string GACResourceFileItemFactoryDescription {
            get {
                return ResourceManager.GetString("GACResourceFileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the GACResourceFileItemFactory pair.
        /// </summary>
        internal static string GACResourceFileItemFactoryName {
            get {
                return ResourceManager.GetString("GACResourceFileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for InformationalProfileItemFactory, resolved with the culture override.
        /// </summary>
        internal static string InformationalProfileItemFactoryDescription {
            get {
                return ResourceManager.GetString("InformationalProfileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Paired with InformationalProfileItemFactoryDescription above.
        /// </summary>
        internal static string InformationalProfileItemFactoryName {
            get {
                return ResourceManager.GetString("InformationalProfileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key InstallationFactoryDescription; each access performs a new lookup.
        /// </summary>
        internal static string InstallationFactoryDescription {
            get {
                return ResourceManager.GetString("InstallationFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the InstallationFactory pair.
        /// </summary>
        internal static string InstallationFactoryName {
            get {
                return ResourceManager.GetString("InstallationFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for InterfaceResourceFileItemFactory, read from the embedded resources.
        /// </summary>
        internal static string InterfaceResourceFileItemFactoryDescription {
            get {
                return ResourceManager.GetString("InterfaceResourceFileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of InterfaceResourceFileItemFactoryDescription.
        /// </summary>
        internal static string InterfaceResourceFileItemFactoryName {
            get {
                return ResourceManager.GetString("InterfaceResourceFileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for KeyboardConfigurationItemFactory; null if the key is not found.
        /// </summary>
        internal static string KeyboardConfigurationItemFactoryDescription {
            get {
                return ResourceManager.GetString("KeyboardConfigurationItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the KeyboardConfigurationItemFactory pair.
        /// </summary>
        internal static string KeyboardConfigurationItemFactoryName {
            get {
                return ResourceManager.GetString("KeyboardConfigurationItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key LibraryItemFactoryDescription, resolved with resourceCulture.
        /// </summary>
        internal static string LibraryItemFactoryDescription {
            get {
                return ResourceManager.GetString("LibraryItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of LibraryItemFactoryDescription.
        /// </summary>
        internal static string LibraryItemFactoryName {
            get {
                return ResourceManager.GetString("LibraryItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is spelled exactly LibraryProfileItemFactoryDesciption, so the resource entry
        /// must use the same spelling to resolve.
        /// </summary>
        internal static string LibraryProfileItemFactoryDesciption {
            get {
                return ResourceManager.GetString("LibraryProfileItemFactoryDesciption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the LibraryProfileItemFactory pair, under the regular spelling.
        /// </summary>
        internal static string LibraryProfileItemFactoryName {
            get {
                return ResourceManager.GetString("LibraryProfileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for MenuConfigurationItemFactory, read through the shared ResourceManager.
        /// </summary>
        internal static string MenuConfigurationItemFactoryDescription {
            get {
                return ResourceManager.GetString("MenuConfigurationItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of MenuConfigurationItemFactoryDescription.
        /// </summary>
        internal static string MenuConfigurationItemFactoryName {
            get {
                return ResourceManager.GetString("MenuConfigurationItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key MinimumPlugInVersionDependencyFactoryDescription; null when absent.
        /// </summary>
        internal static string MinimumPlugInVersionDependencyFactoryDescription {
            get {
                return ResourceManager.GetString("MinimumPlugInVersionDependencyFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the MinimumPlugInVersionDependencyFactory pair.
        /// </summary>
        internal static string MinimumPlugInVersionDependencyFactoryName {
            get {
                return ResourceManager.GetString("MinimumPlugInVersionDependencyFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for MinimumProfileDependencyFactory, resolved with the culture override.
        /// </summary>
        internal static string MinimumProfileDependencyFactoryDescription {
            get {
                return ResourceManager.GetString("MinimumProfileDependencyFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of MinimumProfileDependencyFactoryDescription.
        /// </summary>
        internal static string MinimumProfileDependencyFactoryName {
            get {
                return ResourceManager.GetString("MinimumProfileDependencyFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for OnlineHelpFileItemFactory; each read asks ResourceManager again.
        /// </summary>
        internal static string OnlineHelpFileItemFactoryDescription {
            get {
                return ResourceManager.GetString("OnlineHelpFileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the OnlineHelpFileItemFactory pair.
        /// </summary>
        internal static string OnlineHelpFileItemFactoryName {
            get {
                return ResourceManager.GetString("OnlineHelpFileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key OnlineHelpMergeItemFactoryDescription, looked up with resourceCulture.
        /// </summary>
        internal static string OnlineHelpMergeItemFactoryDescription {
            get {
                return ResourceManager.GetString("OnlineHelpMergeItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of OnlineHelpMergeItemFactoryDescription.
        /// </summary>
        internal static string OnlineHelpMergeItemFactoryName {
            get {
                return ResourceManager.GetString("OnlineHelpMergeItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for OpenProjectPostInstallActionFactory; a missing entry gives null.
        /// </summary>
        internal static string OpenProjectPostInstallActionFactoryDescription {
            get {
                return ResourceManager.GetString("OpenProjectPostInstallActionFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the OpenProjectPostInstallActionFactory pair.
        /// </summary>
        internal static string OpenProjectPostInstallActionFactoryName {
            get {
                return ResourceManager.GetString("OpenProjectPostInstallActionFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key OptionItemFactoryDescription, read from the embedded resources.
        /// </summary>
        internal static string OptionItemFactoryDescription {
            get {
                return ResourceManager.GetString("OptionItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of OptionItemFactoryDescription.
        /// </summary>
        internal static string OptionItemFactoryName {
            get {
                return ResourceManager.GetString("OptionItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for PackageFactory, resolved with the shared culture.
        /// </summary>
        internal static string PackageFactoryDescription {
            get {
                return ResourceManager.GetString("PackageFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the PackageFactory pair.
        /// </summary>
        internal static string PackageFactoryName {
            get {
                return ResourceManager.GetString("PackageFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling PlugInItemFactoryDescpription; the resource entry must match
        /// it to resolve.
        /// </summary>
        internal static string PlugInItemFactoryDescpription {
            get {
                return ResourceManager.GetString("PlugInItemFactoryDescpription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of PlugInItemFactoryDescpription, under the regular spelling.
        /// </summary>
        internal static string PlugInItemFactoryName {
            get {
                return ResourceManager.GetString("PlugInItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for PlugInResourceFileItemFactory; null if the key is missing.
        /// </summary>
        internal static string PlugInResourceFileItemFactoryDescription {
            get {
                return ResourceManager.GetString("PlugInResourceFileItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the PlugInResourceFileItemFactory pair.
        /// </summary>
        internal static string PlugInResourceFileItemFactoryName {
            get {
                return ResourceManager.GetString("PlugInResourceFileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key ProfileChangeItemFactoryDescription, looked up with resourceCulture.
        /// </summary>
        internal static string ProfileChangeItemFactoryDescription {
            get {
                return ResourceManager.GetString("ProfileChangeItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of ProfileChangeItemFactoryDescription.
        /// </summary>
        internal static string ProfileChangeItemFactoryName {
            get {
                return ResourceManager.GetString("ProfileChangeItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is spelled ProfileItemFactoryDescpription, and the lookup succeeds only if the
        /// resource entry uses that same spelling.
        /// </summary>
        internal static string ProfileItemFactoryDescpription {
            get {
                return ResourceManager.GetString("ProfileItemFactoryDescpription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the ProfileItemFactory pair.
        /// </summary>
        internal static string ProfileItemFactoryName {
            get {
                return ResourceManager.GetString("ProfileItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for TargetDirectoryDefinitionFactory, read through the shared
        /// ResourceManager.
        /// </summary>
        internal static string TargetDirectoryDefinitionFactoryDescription {
            get {
                return ResourceManager.GetString("TargetDirectoryDefinitionFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of TargetDirectoryDefinitionFactoryDescription.
        /// </summary>
        internal static string TargetDirectoryDefinitionFactoryName {
            get {
                return ResourceManager.GetString("TargetDirectoryDefinitionFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key ToolbarConfigurationItemFactoryDescription; note "Toolbar", unlike "ToolBar" in
        /// AddToolBarCommandItemFactory.
        /// </summary>
        internal static string ToolbarConfigurationItemFactoryDescription {
            get {
                return ResourceManager.GetString("ToolbarConfigurationItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the ToolbarConfigurationItemFactory pair.
        /// </summary>
        internal static string ToolbarConfigurationItemFactoryName {
            get {
                return ResourceManager.GetString("ToolbarConfigurationItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for UninstallationFactory, resolved with the culture override.
        /// </summary>
        internal static string UninstallationFactoryDescription {
            get {
                return ResourceManager.GetString("UninstallationFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of UninstallationFactoryDescription.
        /// </summary>
        internal static string UninstallationFactoryName {
            get {
                return ResourceManager.GetString("UninstallationFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Key VendorDescriptionItemFactoryDescription; null when absent.
        /// </summary>
        internal static string VendorDescriptionItemFactoryDescription {
            get {
                return ResourceManager.GetString("VendorDescriptionItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the VendorDescriptionItemFactory pair.
        /// </summary>
        internal static string VendorDescriptionItemFactoryName {
            get {
                return ResourceManager.GetString("VendorDescriptionItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for VisualizationExtensionItemFactory, looked up with resourceCulture.
        /// </summary>
        internal static string VisualizationExtensionItemFactoryDescription {
            get {
                return ResourceManager.GetString("VisualizationExtensionItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name counterpart of VisualizationExtensionItemFactoryDescription.
        /// </summary>
        internal static string VisualizationExtensionItemFactoryName {
            get {
                return ResourceManager.GetString("VisualizationExtensionItemFactoryName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Description for VisualizationStyleItemFactory; each read performs a fresh lookup.
        /// </summary>
        internal static string VisualizationStyleItemFactoryDescription {
            get {
                return ResourceManager.GetString("VisualizationStyleItemFactoryDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Name half of the VisualizationStyleItemFactory pair, the last key in this class.
        /// </summary>
        internal static string VisualizationStyleItemFactoryName {
            get {
                return ResourceManager.GetString("VisualizationStyleItemFactoryName", resourceCulture);
            }
        }
    }
}
