using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using System.Collections;
using System.Collections.Generic;
using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Hilfsklasse, um im Zusammenhang mit IDs für Objekte des LanguageModels effizient aus einem Namen heraus
    /// eine Guid zu verwenden.
    /// </summary>
    [TypeGuid("{3BCE4913-F2C1-4B54-84E8-6D7EC1809176}")]
    [StorageVersion("3.3.0.0")]
    public class LanguageModelGuidHelper : GenericObject2
    {
        public LanguageModelGuidHelper()
        {
        }

        /// <param name="prov">Liefert die Namen der Einträge. Darf nicht null sein.</param>
        /// <exception cref="ArgumentNullException">Falls prov null ist.</exception>
        /// <exception cref="ArgumentException">EntryNames der Instanz gibt null zurück.</exception>
        public LanguageModelGuidHelper(ILanguageModelGuidEntryProvider prov)
        {
            if (prov == null)
            {
                throw new ArgumentNullException("prov");
            }
            string[] names = prov.EntryNames;
            if (names == null)
            {
                throw new ArgumentException("prov");
            }
            // Keys are stored upper-case, so names differing only by case collapse into one entry.
            // Each name gets a fresh Guid.
            foreach (string stName in names)
            {
                _htGuids[stName.ToUpperInvariant()] = System.Guid.NewGuid();
            }
        }

        /// <summary>
        /// Neue Guid als Ergebnis, falls der angegebene Name nicht als Eintrag hinzugefügt worden ist.
        /// Diese Guid bleibt für den Namen bis zum Hinzufügen als Eintrag erhalten.
        /// </summary>
        /// <param name="stName">Name. Darf nicht null sein.</param>
        public System.Guid this[string stName]
        {
            // A name not yet added gets a Guid kept in _dictReadonlyGuids. Repeated reads return
            // the same value, and AddGuid later adopts it.
            get
            {
                string stNameUc = stName.ToUpperInvariant();
                if (!_htGuids.Contains(stNameUc))
                {
                    System.Guid tempGuid;
                    if (_dictReadonlyGuids.TryGetValue(stNameUc, out tempGuid))
                    {
                        return tempGuid;
                    }
                    tempGuid = System.Guid.NewGuid();
                    _dictReadonlyGuids.Add(stNameUc, tempGuid);
                    return tempGuid;
                }
                return (System.Guid)_htGuids[stNameUc];
            }
        }

        /// <exception cref="ArgumentNullException">Falls stName null ist.</exception>
        public void AddGuid(string stName)
        {
            if (stName == null)
            {
                throw new System.ArgumentNullException("");
            }

            System.Guid tempGuid;
            // Reuses the Guid the indexer already handed out, so IDs read before adding stay
            // valid. This dictionary ignores case, matching the upper-case keys.
            if (!_dictReadonlyGuids.TryGetValue(stName, out tempGuid))
            {
                tempGuid = System.Guid.NewGuid();
            }

            // Hashtable.Add throws ArgumentException if the name, ignoring case, is already an
            // entry.
            _htGuids.Add(stName.ToUpperInvariant(), tempGuid);
        }

        /// <summary>
        /// Prüft, ob der angegebene Name als Eintrag hinzugefügt worden ist. Dazu zählt nicht, wenn der Name als
        /// Präfix für einen bestehenden Eintrag dient. Dafür gibt es andere Funktion.
        /// </summary>
        /// <exception cref="ArgumentNullException">Falls stName null ist.</exception>
        public bool Contains(string stName)
        {
            if (stName == null)
            {
                throw new ArgumentNullException("");
            }

            return _htGuids.Contains(stName.ToUpperInvariant());
        }

        /// <exception cref="ArgumentNullException">Falls stPrefix null ist.</exception>
        public bool ContainsByPrefix(string stPrefix)
        {
            bool dummyBool;
            GetEntryByPrefix(stPrefix, out dummyBool);
            return dummyBool;
        }
        
        /// <exception cref="ArgumentNullException">Falls stPrefix null ist.</exception>
        public System.Guid GetGuidByPrefix(string stPrefix)
        {
            bool bFound;
            DictionaryEntry entry = GetEntryByPrefix(stPrefix, out bFound);
            if (!bFound)
            {
                return System.Guid.Empty;
            }
            return (System.Guid)entry.Value;
        }

        /// <exception cref="ArgumentNullException">Falls stPrefix null ist.</exception>
        public string GetNameByPrefix(string stPrefix)
        {
            bool bFound;
            DictionaryEntry entry = GetEntryByPrefix(stPrefix, out bFound);
            if (!bFound)
            {
                return null;
            }
            return (string)entry.Key;
        }

        /// <exception cref="ArgumentNullException">Falls stPrefix null ist.</exception>
        private DictionaryEntry GetEntryByPrefix(string stPrefix, out bool bFound)
        {
            if (stPrefix == null)
            {
                throw new ArgumentNullException("");
            }
            string stUpperPrefix = stPrefix.ToUpperInvariant();
            // Hashtable order is not defined, so with several matching keys any one of them may be
            // returned. Keys are compared in upper case.
            foreach (DictionaryEntry de in _htGuids)
            {
                if (((string)de.Key).StartsWith(stUpperPrefix))
                {
                    bFound = true;
                    return de;
                }
            }
            bFound = false;
            return new DictionaryEntry();
        }

        /// <summary>
        /// Both tables are deep-copied on duplication. Keys in this table are always upper-case.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Deep)]
        [DefaultSerialization("NamesAndGuids")]
        [StorageVersion("3.3.0.0")]
        private Hashtable _htGuids = new Hashtable();

        [DefaultDuplication(DuplicationMethod.Deep)]
        private Dictionary<string, System.Guid> _dictReadonlyGuids = new Dictionary<string, System.Guid>(StringComparer.OrdinalIgnoreCase);
    }
}
