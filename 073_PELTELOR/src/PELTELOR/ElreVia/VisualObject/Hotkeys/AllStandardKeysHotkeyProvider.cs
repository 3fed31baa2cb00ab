/*
 * Builds, once per process in a static constructor, a fixed table of keyboard keys: letters,
 * function keys, digits, numpad digits, and a set of named and symbol keys. Each key has a
 * canonical name, a display name and an integer key code. Two static dictionaries keyed by
 * canonical name hold the display names and the codes, and a sorted copy of the names is cached
 * for AvailableKeys. The instance members only read these shared tables, so every instance gives
 * the same answers and needs no setup.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.Hotkeys
{
    /// <summary>
    /// Implements an <see cref="IAvailableHotkeysProvider"/> that provides all normally
    /// available keys, in contrast to the Windows.Forms.Keys-enumeration.
    /// E.g. like Key_A-Z, keys like "Num5", "F1", "BACKSPACE", etc.
    /// </summary>
    [TypeGuid ("{CB73A13E-6CCC-4bc6-8859-F5AA98BB116B}")]
    public class AllStandardKeysHotkeyProvider : IAvailableHotkeysProvider
    {
        /// <summary>
        /// Reads the TypeGuid attribute declared on this class by reflection on every access;
        /// indexing [0] relies on that attribute being present on the class.
        /// </summary>
        public static Guid Guid
        {
            get { return ((TypeGuidAttribute)typeof (AllStandardKeysHotkeyProvider).GetCustomAttributes (typeof (TypeGuidAttribute), false)[0]).Guid; }
        }


        /// <summary>
        /// Maps each canonical name to its display name; keys without a translation map to
        /// themselves.
        /// </summary>
        private static Dictionary<string, string> s_dictLocalization;
        /// <summary>
        /// Maps each canonical name to its key code; it holds exactly the same names as
        /// s_dictLocalization because both are filled in the same loops.
        /// </summary>
        private static Dictionary<string, int> s_dictKeyCodes;
        /// <summary>
        /// Holds the canonical names, sorted once and handed out as the same array instance on
        /// every AvailableKeys call.
        /// </summary>
        private static string[] s_allKeys;

        static AllStandardKeysHotkeyProvider ()
        {
            s_dictLocalization = new Dictionary<string, string> ();
            s_dictKeyCodes = new Dictionary<string, int> ();

            List<KeyValuePair<string, int>> keyValues = new List<KeyValuePair<string, int>> ();

            // Keys without localization
            // A-Z
            for (int i = 'A'; i <= 'Z'; i++) {
                // Since 'A' is 65 as a char value, each letter's code equals its own character
                // code, e.g. 'C' gives 67 - 65 + 65 = 67.
                keyValues.Add (new KeyValuePair<string, int> (((char)i).ToString (), i - 'A' + 65));
            }
            // F1-12
            for (int i = 1; i <= 12; i++) {
                // F1 maps to 112 and each next function key adds one, e.g. F5 gives 5 - 1 + 112 =
                // 116.
                keyValues.Add (new KeyValuePair<string, int> (string.Format ("F{0}", i), i - 1 + 112));
            }
            // 0-9 and NUM0-9
            for (int i = 0; i <= 9; i++) {
                // Top-row digits get 48 plus the digit (7 gives 55), while the NUM variants below
                // get 96 plus the digit (NUM7 gives 103).
                keyValues.Add (new KeyValuePair<string, int> (i.ToString (), i + 48));
                keyValues.Add (new KeyValuePair<string, int> (string.Format ("NUM{0}", i), i + 96));
            }
            // Keys with partly non trivial localization
            List<KeyValuePair<string, KeyValuePair<string, int>>> locPersistValues = new List<KeyValuePair<string, KeyValuePair<string, int>>> ();

            // Each entry pairs a persisted canonical name with its display text and key code; the
            // display texts in this group come from KeyLocalizations.
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("BACKSPACE", new KeyValuePair<string, int> (KeyLocalizations.BACKSPACE, 0x08)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("TAB", new KeyValuePair<string, int> (KeyLocalizations.TAB, 0x09)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("RETURN_KEY", new KeyValuePair<string, int> (KeyLocalizations.RETURN, 0x0D)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("PAUSE", new KeyValuePair<string, int> (KeyLocalizations.PAUSE, 0x13)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("ESCAPE", new KeyValuePair<string, int> (KeyLocalizations.ESCAPE, 0x1B)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("SPACE", new KeyValuePair<string, int> (KeyLocalizations.SPACE, 0x20)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("END", new KeyValuePair<string, int> (KeyLocalizations.END, 0x23)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("HOME", new KeyValuePair<string, int> (KeyLocalizations.HOME, 0x24)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("LEFT", new KeyValuePair<string, int> (KeyLocalizations.LEFT, 0x25)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("UP", new KeyValuePair<string, int> (KeyLocalizations.UP, 0x26)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("RIGHT", new KeyValuePair<string, int> (KeyLocalizations.RIGHT, 0x27)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("DOWN", new KeyValuePair<string, int> (KeyLocalizations.DOWN, 0x28)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("PRINT", new KeyValuePair<string, int> (KeyLocalizations.PRINT, 0x2A)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("INSERT", new KeyValuePair<string, int> (KeyLocalizations.INSERT, 0x2D)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("DELETE", new KeyValuePair<string, int> (KeyLocalizations.DELETE, 0x2E)));

            // Keys in this group use a fixed symbol as display text instead of a localized string.
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("MULTIPLY", new KeyValuePair<string, int> ("*", 0x6A)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("ADDITION", new KeyValuePair<string, int> ("+", 0x6B)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("SUBTRACT", new KeyValuePair<string, int> ("-", 0x6D)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("COMMA", new KeyValuePair<string, int> (",", 0x6E)));
            locPersistValues.Add (new KeyValuePair<string, KeyValuePair<string, int>> ("DIVIDE", new KeyValuePair<string, int> ("/", 0x6F)));


            // Fill dictionaries
            foreach (KeyValuePair<string, int> kvp in keyValues) {
                // Dictionary.Add throws on a repeated name, so any new key needs a canonical name
                // not already used above; an exception here aborts the static constructor and
                // leaves the type unusable.
                s_dictLocalization.Add (kvp.Key, kvp.Key);
                s_dictKeyCodes.Add (kvp.Key, kvp.Value);
            }
            foreach (KeyValuePair<string, KeyValuePair<string, int>> kvp in locPersistValues) {
                s_dictLocalization.Add (kvp.Key, kvp.Value.Key);
                s_dictKeyCodes.Add (kvp.Key, kvp.Value.Value);
            }

            // Build cached array for AvailableKeys
            s_allKeys = new string[s_dictLocalization.Keys.Count];
            s_dictLocalization.Keys.CopyTo (s_allKeys, 0);

            // Array.Sort uses the default string comparison, so digits sort before letters and
            // "F10" sorts before "F2".
            Array.Sort (s_allKeys);
        }


        public HotkeyModifiers AvailableModifiers
        {
            // Every instance offers all three modifiers.
            get { return HotkeyModifiers.Shift | HotkeyModifiers.Ctrl | HotkeyModifiers.Alt; }
        }

        public string[] AvailableKeys
        {
            // Callers receive the shared cached array, not a copy.
            get { return s_allKeys; }
        }

        /// <summary>
        /// Returns the display name from the static table, or the given name unchanged when it is
        /// not in the table; a null name throws.
        /// </summary>
        public string GetLocalizedKeyName (string stCanonicalKeyName)
        {
            if (stCanonicalKeyName == null) {
                throw new ArgumentNullException ("stCanonicalKeyName");
            }
            string locname;
            if (s_dictLocalization.TryGetValue (stCanonicalKeyName, out locname)) {
                return locname;
            }
            return stCanonicalKeyName;
        }

        /// <summary>
        /// Returns the stored code for a known canonical name and -1 for any other; the lookup is
        /// case-sensitive, so "a" yields -1.
        /// </summary>
        public int GetKeyCodeByCanonicalKeyName (string stCanonicalKeyName)
        {
            if (stCanonicalKeyName == null) {
                throw new ArgumentNullException ("stCanonicalKeyName");
            }
            int kc;
            if (s_dictKeyCodes.TryGetValue (stCanonicalKeyName, out kc)) {
                return kc;
            }
            return -1;
        }
    }
}
