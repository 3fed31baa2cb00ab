/*
 * Collects the change descriptions needed for a profile switch, together with a map from library
 * (title, company) to the guid of the component that provides its updaters. Each description calls
 * GetProviderGuid from its Execute to find that component, so every library a description
 * references must first be registered with AddProvider. Both collections are persisted through
 * private array and Hashtable properties. CalculateId folds the contents of both collections into
 * one CRC32 checksum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Compression.Checksums;
using System.Diagnostics; 

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {
    [TypeGuid("{B03366A8-B5C0-4b9a-A00E-EB86011104C3}")]
    [StorageVersion("3.3.0.0")]
    public class ProfileSwitchUpdateInformation : GenericObject2 {
        private List<ProfileSwitchChangeDescriptionBase> _updates = new List<ProfileSwitchChangeDescriptionBase>();
        /// <summary>
        /// Keys are the lower-cased title and company, so lookups through the public methods ignore
        /// case; values added through AddProvider are never Guid.Empty.
        /// </summary>
        private Dictionary<KeyValuePair<string, string>, Guid> _updateProviders = new Dictionary<KeyValuePair<string, string>, Guid>();
        public ProfileSwitchUpdateInformation() {
        }

        public void AddNecessaryUpdate(ProfileSwitchChangeDescriptionBase update) {
            if (update == null)
                throw new ArgumentNullException("update");
            _updates.Add(update);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it also affect
        /// serialization and CalculateId.
        /// </summary>
        public ICollection<ProfileSwitchChangeDescriptionBase> NecessaryUpdates {
            get { return _updates; }
        }

        public void AddProvider(string stLibTitle, string stLibCompany, Guid gdProvider) {
            if (stLibTitle == null)
                throw new ArgumentNullException("stLibTitle");
            if (stLibTitle.Length == 0)
                throw new ArgumentException("stLibTitle");
            if (stLibCompany == null)
                throw new ArgumentNullException("stLibCompany");
            if (stLibCompany.Length == 0)
                throw new ArgumentException("stLibCompany");
            if (gdProvider == Guid.Empty)
                throw new ArgumentException("gdProvider");
            KeyValuePair<string, string> kvp = GetLibraryDictionaryKey(stLibTitle, stLibCompany);
            // Duplicates are guarded only by a debug assertion; in every build, Dictionary.Add
            // then throws ArgumentException for a library that is already registered, even if the
            // new entry differs only in case.
            Debug.Assert(false == _updateProviders.ContainsKey(kvp));
            _updateProviders.Add(kvp, gdProvider);
        }

        public Guid GetProviderGuid(string stLibTitle, string stLibCompany) {
            if (stLibTitle == null)
                throw new ArgumentNullException("stLibTitle");
            if (stLibTitle.Length == 0)
                throw new ArgumentException("stLibTitle");
            if (stLibCompany == null)
                throw new ArgumentNullException("stLibCompany");
            if (stLibCompany.Length == 0)
                throw new ArgumentException("stLibCompany");
            KeyValuePair<string, string> kvp = GetLibraryDictionaryKey(stLibTitle, stLibCompany);
            // If no provider is registered for the library, the indexer throws
            // KeyNotFoundException; the base Execute catches this and rethrows it as
            // AutomaticVisuUpdateFailedException.
            Debug.Assert(_updateProviders.ContainsKey(kvp));
            return _updateProviders[kvp];
        }

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Updates")]
        [DefaultDuplication(DuplicationMethod.ByReference)]
        private ProfileSwitchChangeDescriptionBase[] UpdatesForSerialize {
            get { return _updates.ToArray(); }
            // The setter appends rather than replaces, so any descriptions already in the list
            // stay there when deserialization assigns the array.
            set { _updates.AddRange(value); }
        }

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("UpdateProviders")]
        [DefaultDuplication(DuplicationMethod.ByReference)]
        private Hashtable UpdateProvidersForSerialize {
            // Each key is stored as a two-element string array, title first and company second,
            // which the setter reads back by index.
            get {
                Hashtable result = new Hashtable();
                foreach (KeyValuePair<KeyValuePair<string, string>, Guid> kvp in _updateProviders) {
                    result.Add(new string[] { kvp.Key.Key, kvp.Key.Value }, kvp.Value);
                }
                return result;
            }
            set {
                foreach (DictionaryEntry entry in value) {
                    string[] library = (string[])entry.Key;
                    Guid provider = (Guid)entry.Value;
                    _updateProviders.Add(new KeyValuePair<string, string>(library[0], library[1]), provider);
                }
            }
        }

        internal long CalculateId() {
            // With no updates the id is 0, no matter how many providers are registered.
            if (_updates.Count == 0) {
                return 0;
            }

            // Updatedescription
            List<string> descriptions = new List<string>();
            foreach (ProfileSwitchChangeDescriptionBase update in _updates) {
                descriptions.Add(update.CompatibilityRelevantInfo);
            }

            // libraries
            foreach (KeyValuePair<KeyValuePair<string, string>, Guid> kvp in _updateProviders) {
                descriptions.Add(string.Format("{0},{1},{2}",
                    kvp.Key.Key, kvp.Key.Value, kvp.Value)
                    );
            }
            // Sorting makes the id independent of the order in which descriptions were added and
            // of the dictionary's enumeration order. For example, a provider added as ("Foo",
            // "Acme", g) contributes the line "foo,acme," followed by the text of g, because the
            // keys were lower-cased on insertion.
            descriptions.Sort();
            StringBuilder sb = new StringBuilder();
            foreach (string s in descriptions) {
                sb.AppendLine(s);
            }

            // now we have the relevant info
            Crc32 crc32 = new Crc32();
            // AppendLine ends each sorted line with the environment's newline, and the joined text
            // is UTF-8 encoded before the checksum is computed.
            byte[] showmenot = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            crc32.Update(showmenot);
            return crc32.Value;
        }

        private KeyValuePair<string, string> GetLibraryDictionaryKey(string stTitle, string stCompany) {
            return new KeyValuePair<string, string>(stTitle.ToLowerInvariant(), stCompany.ToLowerInvariant());
        }
    }
}
