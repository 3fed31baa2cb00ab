// The visualization options the code generation and the download read; the class was missing from the source
// and is written from its callers. It reads the option keys as the visualization elements (part 064, OptionHelper)
// do: the project option first where a project may set it, then the system-user option.
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.VisualObject
{
    internal class VisualOptionsWatcher
    {
        /// <summary>The subkey holding the visualization options (as part 064's OptionHelper).</summary>
        private const string SUB_KEY = "{246001F4-279D-43AC-B241-948EB31120E1}";

        private const string GENERAL_PROPERTY_SUPPORT = "GeneralPropertySupport";
        private const string USE_UNICODE_STRINGS = "UseUnicodeStrings";
        private const string GLOBAL_TEXTLIST_FILE_PATH = "GlobalTextListFilePath";
        private const string TEXTLIST_FILES_WITHOUT_PATH = "TextListFilesWithoutPath";
        private const string LAST_USED_VISUALIZATION_STYLE = "LastUsedVisualizationStyle";
        private const string USER_DATA_DOWNLOAD = "UserDataDownload";

        private static readonly VisualOptionsWatcher s_singleton = new VisualOptionsWatcher();

        public static VisualOptionsWatcher Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>Whether the project is loaded with general properties support (project, user, OEM "Visualization").</summary>
        public bool GeneralPropertySupport
        {
            get
            {
                if (ProjectOptionKey.HasValue(GENERAL_PROPERTY_SUPPORT, typeof(bool)))
                    return (bool)ProjectOptionKey[GENERAL_PROPERTY_SUPPORT];
                if (OptionKey.HasValue(GENERAL_PROPERTY_SUPPORT, typeof(bool)))
                    return (bool)OptionKey[GENERAL_PROPERTY_SUPPORT];
                IEngine3 engine3 = SystemInstances.Engine as IEngine3;
                if (engine3 != null && engine3.OEMCustomization.HasValue("Visualization", GENERAL_PROPERTY_SUPPORT))
                    return engine3.OEMCustomization.GetBoolValue("Visualization", GENERAL_PROPERTY_SUPPORT);
                return false;
            }
        }

        /// <summary>Whether texts of the visualization are WSTRINGs (project option, else user option; default off).</summary>
        public bool UseUnicodeStrings
        {
            get { return GetBool(ProjectOptionKey, USE_UNICODE_STRINGS) ?? GetBool(OptionKey, USE_UNICODE_STRINGS) ?? false; }
        }

        /// <summary>The folder of the global text list files (user option; empty where not set).</summary>
        public string GlobalTextListFilePath
        {
            get { return GetString(OptionKey, GLOBAL_TEXTLIST_FILE_PATH) ?? string.Empty; }
        }

        /// <summary>The folder of the global text list files, the project's setting before the user's.</summary>
        public string GlobalTextListFilePathWithProjectOption
        {
            get { return GetString(ProjectOptionKey, GLOBAL_TEXTLIST_FILE_PATH) ?? GlobalTextListFilePath; }
        }

        /// <summary>Whether text list files are downloaded by name without their path.</summary>
        public bool TextListFilesWithoutPath
        {
            get { return GetBool(ProjectOptionKey, TEXTLIST_FILES_WITHOUT_PATH) ?? GetBool(OptionKey, TEXTLIST_FILES_WITHOUT_PATH) ?? false; }
        }

        /// <summary>The style chosen last (user option; empty where none).</summary>
        public string LastUsedVisualizationStyle
        {
            get { return GetString(OptionKey, LAST_USED_VISUALIZATION_STYLE); }
            set { OptionKey[LAST_USED_VISUALIZATION_STYLE] = value; }
        }

        /// <summary>How the user management data is downloaded (project option, else user option).</summary>
        public VisuUserDataDownload UserDataDownload
        {
            get
            {
                foreach (IOptionKey key in new IOptionKey[] { ProjectOptionKey, OptionKey })
                {
                    if (key.HasValue(USER_DATA_DOWNLOAD, typeof(int)))
                        return (VisuUserDataDownload)(int)key[USER_DATA_DOWNLOAD];
                    if (key.HasValue(USER_DATA_DOWNLOAD, typeof(VisuUserDataDownload)))
                        return (VisuUserDataDownload)key[USER_DATA_DOWNLOAD];
                }
                return VisuUserDataDownload.DownloadAlwaysWhenNotAlreadyExisting;
            }
        }

        private static bool? GetBool(IOptionKey key, string stName)
        {
            return key.HasValue(stName, typeof(bool)) ? (bool?)(bool)key[stName] : null;
        }

        private static string GetString(IOptionKey key, string stName)
        {
            return key.HasValue(stName, typeof(string)) ? (string)key[stName] : null;
        }

        private static IOptionKey ProjectOptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY); }
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.SystemUser).CreateSubKey(SUB_KEY); }
        }
    }
}
