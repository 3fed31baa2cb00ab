/*
 * Reads and writes two per-user boolean dialog settings stored under one subkey of the user option
 * root. Each get or set fetches that subkey again through GetUserOptionKey. When the key or a bool
 * value is absent, OnlyRecentLibraries reads as true and OverwriteProfileWithoutPrompt reads as
 * false.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    internal static class DialogOptionsHelper
    {
        private const string ONLY_RECENT_LIBRARIES_KEY = "OnlyRecentLibraries";
        private const string OVERWRITEPROFILE_WITHOUT_PROMPT = "OverwriteProfileWithoutPrompt";
        private const string SUB_KEY = "{AAB3D6D6-EC65-4daf-80A8-375C59DDB43C}";

        
        public static bool OnlyRecentLibraries
        {
            get
            {
                IOptionKey key = GetUserOptionKey();

                // A null key, or a missing or non-bool value, short-circuits to true, so only a
                // stored false gives false.
                return key == null || !key.HasValue(ONLY_RECENT_LIBRARIES_KEY, typeof(bool)) || (bool)key[ONLY_RECENT_LIBRARIES_KEY];
            }
            set
            {
                IOptionKey key = GetUserOptionKey();
                key[ONLY_RECENT_LIBRARIES_KEY] = value;
            }
        }

        public static bool OverwriteProfileWithoutPrompt
        {
            get 
            {
                IOptionKey key = GetUserOptionKey();

                // The reverse default: only a stored true gives true; a null key or a missing
                // value gives false.
                return key != null && key.HasValue(OVERWRITEPROFILE_WITHOUT_PROMPT, typeof(bool)) && (bool)key[OVERWRITEPROFILE_WITHOUT_PROMPT];
            }
            set
            {
                IOptionKey key = GetUserOptionKey();
                key[OVERWRITEPROFILE_WITHOUT_PROMPT] =  value;
            }
        }

        static IOptionKey GetUserOptionKey()
        {
            // Both settings live under this same SUB_KEY name.
            return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
        }

    }
}
