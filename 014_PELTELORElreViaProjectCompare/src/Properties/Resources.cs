// The strongly typed resource class of the part (its designer file is missing); the strings and the icon are in Resources.resx.
namespace PELTELOR.ElreVia.ProjectCompare.Properties {
    /// <summary>
    /// Every member is static and internal, and the class keeps no instance state. Each property is
    /// a thin wrapper that looks up its key through the single shared ResourceManager below.
    /// </summary>
    internal class Resources {
        /// <summary>
        /// Stays null until ResourceManager is first read, and is reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// This getter is the only place the manager is created. Every property below goes through
        /// it, so no lookup sees a null manager.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // ReferenceEquals compares with null without calling any equality operator, and
                // the branch runs only while the field is still unset.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name is the namespace-qualified name under which Resources.resx is
                    // embedded, and the lookup covers this class's assembly plus any satellite
                    // assemblies for other cultures. If the name matches no embedded resource,
                    // this constructor does not fail; the first lookup through a property throws
                    // MissingManifestResourceException instead.
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.ProjectCompare.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Passed to every lookup. While it is null, the ResourceManager uses the current thread's
        /// UI culture. Setting it switches all strings and the icon at once, falling back to the
        /// neutral resources for keys a culture lacks.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Fetched as an object and cast, so a resource under this key that is not an Icon throws
        /// InvalidCastException, while a missing key yields null.
        /// </summary>
        internal static System.Drawing.Icon DiffViewSmallIcon {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("DiffViewSmallIcon", Culture); }
        }

        /// <summary>
        /// Each string property follows the same pattern: the literal passed to GetString is the
        /// resource key, and it is looked up on every read with no caching here beyond what the
        /// ResourceManager does itself.
        /// </summary>
        internal static string AcceptingAccessRightsNotImplemented {
            get { return ResourceManager.GetString("AcceptingAccessRightsNotImplemented", Culture); }
        }

        internal static string AccessRightsAccepted {
            get { return ResourceManager.GetString("AccessRightsAccepted", Culture); }
        }

        internal static string AccessRightsDifferent {
            get { return ResourceManager.GetString("AccessRightsDifferent", Culture); }
        }

        internal static string ActionCannotTakePlace {
            get { return ResourceManager.GetString("ActionCannotTakePlace", Culture); }
        }

        internal static string AdditionAccepted {
            get { return ResourceManager.GetString("AdditionAccepted", Culture); }
        }

        internal static string AdditionsCount {
            get { return ResourceManager.GetString("AdditionsCount", Culture); }
        }

        internal static string ApplyingDeviceNotImplemented {
            get { return ResourceManager.GetString("ApplyingDeviceNotImplemented", Culture); }
        }

        internal static string ApplyingWorkspaceNotImplemented {
            get { return ResourceManager.GetString("ApplyingWorkspaceNotImplemented", Culture); }
        }

        internal static string CannotCompareDifferentObjectTypes {
            get { return ResourceManager.GetString("CannotCompareDifferentObjectTypes", Culture); }
        }

        /// <summary>
        /// GetString returns null for a key that is absent from every culture's resources, so a
        /// caller displaying or formatting one of these values gets null rather than an exception.
        /// </summary>
        internal static string Changes {
            get { return ResourceManager.GetString("Changes", Culture); }
        }

        internal static string ChangesCount {
            get { return ResourceManager.GetString("ChangesCount", Culture); }
        }

        internal static string CompareCmdLineSwitchNeedsTwoSubjects {
            get { return ResourceManager.GetString("CompareCmdLineSwitchNeedsTwoSubjects", Culture); }
        }

        internal static string CompareProject {
            get { return ResourceManager.GetString("CompareProject", Culture); }
        }

        internal static string ComparingTwoProjects {
            get { return ResourceManager.GetString("ComparingTwoProjects", Culture); }
        }

        internal static string ContentAccepted {
            get { return ResourceManager.GetString("ContentAccepted", Culture); }
        }

        internal static string ContentDifferent {
            get { return ResourceManager.GetString("ContentDifferent", Culture); }
        }

        internal static string CurrentProject {
            get { return ResourceManager.GetString("CurrentProject", Culture); }
        }

        internal static string DeletionAccepted {
            get { return ResourceManager.GetString("DeletionAccepted", Culture); }
        }

        internal static string DeletionsCount {
            get { return ResourceManager.GetString("DeletionsCount", Culture); }
        }

        internal static string DiffViewCaption {
            get { return ResourceManager.GetString("DiffViewCaption", Culture); }
        }

        internal static string DiffViewDescription {
            get { return ResourceManager.GetString("DiffViewDescription", Culture); }
        }

        internal static string FolderAccepted {
            get { return ResourceManager.GetString("FolderAccepted", Culture); }
        }

        internal static string FolderDifferent {
            get { return ResourceManager.GetString("FolderDifferent", Culture); }
        }

        internal static string HostRequired {
            get { return ResourceManager.GetString("HostRequired", Culture); }
        }

        /// <summary>
        /// Renaming a property does not rename its resource key. The string literal must still
        /// match an entry in Resources.resx, or the property returns null.
        /// </summary>
        internal static string IgnoreComments {
            get { return ResourceManager.GetString("IgnoreComments", Culture); }
        }

        internal static string IgnoreProperties {
            get { return ResourceManager.GetString("IgnoreProperties", Culture); }
        }

        internal static string IgnoreWhitespace {
            get { return ResourceManager.GetString("IgnoreWhitespace", Culture); }
        }

        internal static string Off {
            get { return ResourceManager.GetString("Off", Culture); }
        }

        internal static string On {
            get { return ResourceManager.GetString("On", Culture); }
        }

        internal static string OriginalProject {
            get { return ResourceManager.GetString("OriginalProject", Culture); }
        }

        internal static string PortInvalid {
            get { return ResourceManager.GetString("PortInvalid", Culture); }
        }

        internal static string PortRequired {
            get { return ResourceManager.GetString("PortRequired", Culture); }
        }

        internal static string ProjectCompareCommandDescription {
            get { return ResourceManager.GetString("ProjectCompareCommandDescription", Culture); }
        }

        internal static string ProjectCompareCommandName {
            get { return ResourceManager.GetString("ProjectCompareCommandName", Culture); }
        }

        internal static string ProjectCompareOptionIgnoreProperties_Description {
            get { return ResourceManager.GetString("ProjectCompareOptionIgnoreProperties_Description", Culture); }
        }

        internal static string ProjectCompareOptionIgnoreWhitespace_Description {
            get { return ResourceManager.GetString("ProjectCompareOptionIgnoreWhitespace_Description", Culture); }
        }

        /// <summary>
        /// Key lookup is case-sensitive because the manager's IgnoreCase stays at its default of
        /// false, so this literal must match its resx entry exactly, including the lowercase c in
        /// Ignorecomments.
        /// </summary>
        internal static string ProjectCompareOptionIgnorecomments_Description {
            get { return ResourceManager.GetString("ProjectCompareOptionIgnorecomments_Description", Culture); }
        }

        internal static string ProjectCompareSwitchCompare_Description {
            get { return ResourceManager.GetString("ProjectCompareSwitchCompare_Description", Culture); }
        }

        internal static string ProjectDoesNotExist {
            get { return ResourceManager.GetString("ProjectDoesNotExist", Culture); }
        }

        internal static string ProjectLocationRequired {
            get { return ResourceManager.GetString("ProjectLocationRequired", Culture); }
        }

        internal static string PromptCommitChanges {
            get { return ResourceManager.GetString("PromptCommitChanges", Culture); }
        }

        internal static string PropertiesAccepted {
            get { return ResourceManager.GetString("PropertiesAccepted", Culture); }
        }

        internal static string PropertiesDifferent {
            get { return ResourceManager.GetString("PropertiesDifferent", Culture); }
        }

        internal static string SCLocationDoesNotExist {
            get { return ResourceManager.GetString("SCLocationDoesNotExist", Culture); }
        }

        internal static string SCLocationRequired {
            get { return ResourceManager.GetString("SCLocationRequired", Culture); }
        }

        internal static string SnapshotRequiresNewerEngineAndObjectManager {
            get { return ResourceManager.GetString("SnapshotRequiresNewerEngineAndObjectManager", Culture); }
        }

        internal static string ToolTipTitleFolder {
            get { return ResourceManager.GetString("ToolTipTitleFolder", Culture); }
        }

        internal static string ToolTipTitleName {
            get { return ResourceManager.GetString("ToolTipTitleName", Culture); }
        }

        internal static string ToolTipTitleState {
            get { return ResourceManager.GetString("ToolTipTitleState", Culture); }
        }

        internal static string TwoObjectsAreEqual {
            get { return ResourceManager.GetString("TwoObjectsAreEqual", Culture); }
        }

        /// <summary>
        /// Like every other getter here, this reads through Culture. While Culture is null, two
        /// threads with different UI cultures can get different text from the same property.
        /// </summary>
        internal static string TwoProjectsAreEqual {
            get { return ResourceManager.GetString("TwoProjectsAreEqual", Culture); }
        }
    }
}
