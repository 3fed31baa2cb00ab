/*
 * Keeps three per-user display flags for the editor in the option storage, under a sub key of the
 * current user settings. Each flag is read lazily into a nullable cache and defaults to true when
 * no boolean is stored; setters write through to the storage only when the value differs. The
 * option key is created on first use, which also subscribes to the storage's change and delete
 * events. Those events clear the matching caches and raise PropertyChanged, so observers that
 * re-read a flag get the stored value.
 */
using System;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    internal static class OptionsHelper
    {
        /// <summary>
        /// Null until OptionKey first runs, and set back to null when the storage deletes that key,
        /// so the next access creates it again.
        /// </summary>
        private static IOptionKey s_option_key = null;
        /// <summary>
        /// Cached flag values; null means not yet loaded or cleared by Refresh.
        /// </summary>
        private static bool? s_show_libraries = null;
        private static bool? s_show_all = null;
        private static bool? s_show_attribute_exported = null;

        internal static readonly string SHOW_LIBRARIES = "ShowLibraries";
        internal static readonly string SHOW_ALL = "ShowAll";
        internal static readonly string SHOW_ATTRIBUTE_EXPORTED = "ShowAttributeExported";

        /// <summary>
        /// Used when the whole key is deleted, or changed without a value name, so that every flag
        /// is refreshed.
        /// </summary>
        private static readonly string[] ALL_PROPERTIES = new string[] { SHOW_ALL, SHOW_LIBRARIES, SHOW_ATTRIBUTE_EXPORTED };
        private static readonly string SUB_KEY = "{166B68FD-5FAE-46cf-96DE-414DF9C1C532}";

        internal static event PropertyChangedEventHandler PropertyChanged;

        public static bool ShowLibraries
        {
            get
            {
                // Loaded on first read; a missing value, or one that is not stored as a bool,
                // gives the default true.
                if (s_show_libraries == null)
                {
                    if (OptionKey.HasValue(SHOW_LIBRARIES, typeof(bool)))
                        s_show_libraries = (bool)OptionKey[SHOW_LIBRARIES];
                    else
                        s_show_libraries = true;
                }
                return s_show_libraries.Value;
            }
            set
            {
                // If the flag was never read, null is unequal to any bool, so the value is written
                // anyway; the assignment updates the cache and the storage in a single expression.
                if (s_show_libraries != value)
                    OptionKey[SHOW_LIBRARIES] = (object)(s_show_libraries = value);
            }
        }

        public static bool ShowAll
        {
            get
            {
                if (s_show_all == null)
                {
                    if (OptionKey.HasValue(SHOW_ALL, typeof(bool)))
                        s_show_all = (bool)OptionKey[SHOW_ALL];
                    else
                        s_show_all = true;
                }
                return s_show_all.Value;
            }
            set
            {
                if (s_show_all != value)
                    OptionKey[SHOW_ALL] = (object)(s_show_all = value);
            }
        }

        public static bool ShowAttributeExported
        {
            get
            {
                if (s_show_attribute_exported == null)
                {
                    if (OptionKey.HasValue(SHOW_ATTRIBUTE_EXPORTED, typeof(bool)))
                        s_show_attribute_exported = (bool)OptionKey[SHOW_ATTRIBUTE_EXPORTED];
                    else
                        s_show_attribute_exported = true;
                }
                return s_show_attribute_exported.Value;
            }
            set
            {
                if (s_show_attribute_exported != value)
                    OptionKey[SHOW_ATTRIBUTE_EXPORTED] = (object)(s_show_attribute_exported = value);
            }
        }

        private static IOptionKey OptionKey
        {
            get
            {
                if (object.ReferenceEquals(s_option_key, null))
                {
                    s_option_key = SystemInstances.OptionStorage
                        .GetRootKey(OptionRoot.CurrentUserSettings)
                        .CreateSubKey(SUB_KEY);

                    // Removing the handlers before adding them leaves one subscription each, even
                    // when the key is recreated after a deletion; delegates to the same static
                    // method compare equal, so the removal matches.
                    SystemInstances.OptionStorage.OptionChanged -= new OptionEventHandler(OptionStorage_OptionChanged);
                    SystemInstances.OptionStorage.OptionDeleted -= new OptionEventHandler(OptionStorage_OptionDeleted);
                    SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(OptionStorage_OptionChanged);
                    SystemInstances.OptionStorage.OptionDeleted += new OptionEventHandler(OptionStorage_OptionDeleted);
                }
                return s_option_key;
            }
        }

        private static void OptionStorage_OptionDeleted(object sender, OptionEventArgs e)
        {
            // Events for other keys are ignored; the check is by reference, so it matches only the
            // key instance this class created.
            if (!object.ReferenceEquals(e.OptionKey, s_option_key))
                return;

            // Dropping the key makes the next flag access create it again, and all caches are
            // cleared so that reads load fresh values or the defaults.
            s_option_key = null;
            Refresh(sender, ALL_PROPERTIES);
        }

        private static void OptionStorage_OptionChanged(object sender, OptionEventArgs e)
        {
            if (!object.ReferenceEquals(e.OptionKey, s_option_key))
                return;

            // An empty value name is treated as a change to the whole key; otherwise only the
            // named flag is refreshed, e.g. "ShowAll" clears only s_show_all.
            if (string.IsNullOrEmpty(e.Value))
                Refresh(sender, ALL_PROPERTIES);
            else
                Refresh(sender, e.Value);
        }

        private static void Refresh(object sender, params string[] properties)
        {
            // The handler is copied once, so subscribers added or removed during the loop do not
            // change this round of notifications.
            PropertyChangedEventHandler handler = PropertyChanged;

            foreach (string current_property in properties)
            {
                // Names are matched case-sensitively; an unknown name clears no cache but still
                // raises PropertyChanged with that name.
                if (SHOW_ALL.Equals(current_property))
                    s_show_all = null;
                else if (SHOW_LIBRARIES.Equals(current_property))
                    s_show_libraries = null;
                else if (SHOW_ATTRIBUTE_EXPORTED.Equals(current_property))
                    s_show_attribute_exported = null;

                //Weiterleitung der Benachrichtigung, dass sich die Eigenschaft verändert hat, an alle Beobachter, die sich an diesem delegaten Ereignis registriert haben
                if (handler != null)
                    handler(sender, new PropertyChangedEventArgs(current_property));
            }
        }
    }
}
