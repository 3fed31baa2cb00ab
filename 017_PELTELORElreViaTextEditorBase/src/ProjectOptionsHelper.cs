/*
 * Keeps the per-editor expansion strings that ExpansionStateTracker reads. They are stored as
 * string values, named by persistence string, inside an ExpansionStates subkey under a fixed key
 * of the PathsData option root.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TextEditorBase {
    internal static class ProjectOptionsHelper {

        public static void StoreExpansionState(string persistenceString, string expansionState) {
            OptionKey.CreateSubKey(EXPANSION_STATES)[persistenceString] = expansionState;
        }
        
        public static void RemoveExpansionState(string persistenceString) {
            // Checks first, so removing an absent key does nothing.
            if(OptionKey.CreateSubKey(EXPANSION_STATES).HasValue(persistenceString, typeof(string))) {
                OptionKey.CreateSubKey(EXPANSION_STATES).DeleteValue(persistenceString);
            }
        }
        
        public static string GetExpansionState(string persistenceString) {
            // Returns null when nothing is stored for the key or the stored value is not a string;
            // ExpansionStateTracker treats null as no saved state.
            if(OptionKey.CreateSubKey(EXPANSION_STATES).HasValue(persistenceString, typeof(string))) {
                return (string) OptionKey.CreateSubKey(EXPANSION_STATES)[persistenceString];
            }
            return null;
        }
        
        public static string[] GetExpansionStatePersistenceStrings() {
            return OptionKey.CreateSubKey(EXPANSION_STATES).ValueNames;
        }
        
        private static IOptionKey OptionKey {
            get {
                return SystemInstances.OptionStorage
                    .GetRootKey(OptionRoot.PathsData)
                    .CreateSubKey(SUB_KEY);
            }
        }

        private static readonly string EXPANSION_STATES = "ExpansionStates";
        private static readonly string SUB_KEY = "{54F452C6-6C14-492B-B6E2-513EC256C1C4}";
    }
}
