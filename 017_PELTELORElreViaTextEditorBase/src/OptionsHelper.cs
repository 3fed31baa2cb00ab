/*
 * Stores the view-whitespace and view-indentation-guide flags as boolean values under a fixed
 * subkey of the PathsData option root.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TextEditorBase {
    internal static class OptionsHelper {

        public static bool ViewWhitespace {
            get {
                // A missing value, or one stored as a non-boolean, reads as false.
                return OptionKey.HasValue(VIEW_WHITESPACE, typeof(bool)) && (bool) OptionKey[VIEW_WHITESPACE];
            }
            set {
                OptionKey[VIEW_WHITESPACE] = value;
            }
        }

        public static bool ViewIndentationGuides {
            get {
                return OptionKey.HasValue(VIEW_INDENTATION_GUIDES, typeof(bool)) && (bool) OptionKey[VIEW_INDENTATION_GUIDES];
            }
            set {
                OptionKey[VIEW_INDENTATION_GUIDES] = value;
            }
        }
        
        /// <summary>
        /// Resolved again on every access; CreateSubKey is called each time instead of the key
        /// being cached.
        /// </summary>
        private static IOptionKey OptionKey {
            get {
                return SystemInstances.OptionStorage
                    .GetRootKey(OptionRoot.PathsData)
                    .CreateSubKey(SUB_KEY);
            }
        }

        private static readonly string VIEW_WHITESPACE = "ViewWhitespace";
        private static readonly string VIEW_INDENTATION_GUIDES = "ViewIndentationGuides";
        
        private static readonly string SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";
    }
}
