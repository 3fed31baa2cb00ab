/*
 * Both classes turn per-repository configuration into lookups. PredefinedPropertiesCategoriesMap
 * maps keys to localized category strings and falls back to fixed defaults. CodegenerationTypesMap
 * maps type names to namespace prefixes. Each can be rebuilt from comment text made of "key:
 * value" lines, or merged with another instance of the same class. The two merges behave
 * differently: the categories map lets the incoming entries win, while the types map keeps its own
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.LanguageModel;
    public class PredefinedPropertiesCategoriesMap : IPredefinedPropertyCategories
    {
        private Dictionary<string, LocalizedEntity<string>> _dictKey2CategoryLocalization = new Dictionary<string,LocalizedEntity<string>>();

        public PredefinedPropertiesCategoriesMap()
        { 
        }

        /// <summary>
        /// A null localization dictionary leaves the map empty. A key with no entry in dictDefaults
        /// gets string.Empty as its default. For example, {"ColumnsCategory": {...}} with null
        /// defaults stores an entity whose default is "".
        /// </summary>
        public PredefinedPropertiesCategoriesMap(Dictionary<string, Dictionary<string, string>> dictLocalizations, Dictionary<string, string> dictDefaults)
        {
            if (dictLocalizations == null)
            {
                return;
            }
            if (dictDefaults == null)
            {
                dictDefaults = new Dictionary<string,string>();
            }

            string defaultvalue;
            foreach(KeyValuePair<string, Dictionary<string, string>> entry in dictLocalizations)
            {
                if (!dictDefaults.TryGetValue(entry.Key, out defaultvalue))
                {
                    defaultvalue = string.Empty;
                }
                _dictKey2CategoryLocalization[entry.Key] = new LocalizedEntity<string>(entry.Value, defaultvalue);
            }    
        }

        /// <summary>
        /// Builds a new dictionary on each call from every entity's language entries. Together with
        /// CategoryDefaultLocalizations, it yields the two dictionaries in the shape the second
        /// constructor accepts.
        /// </summary>
        internal Dictionary<string, Dictionary<string, string>> CategoryLocalizations
        {
            get 
            { 
                Dictionary<string, Dictionary<string, string>> dictCategories = new Dictionary<string,Dictionary<string,string>>();
                foreach(KeyValuePair<string, LocalizedEntity<string>> entry in _dictKey2CategoryLocalization)
                {
                    dictCategories.Add(entry.Key, entry.Value.GetAllLanguageEntries());
                }
                return dictCategories;
            }
        }

        internal Dictionary<string, string> CategoryDefaultLocalizations
        {
            get
            {
                Dictionary<string, string> dictDefaults = new Dictionary<string, string>();
                foreach (KeyValuePair<string, LocalizedEntity<string>> entry in _dictKey2CategoryLocalization)
                {
                    dictDefaults.Add(entry.Key, entry.Value.GetDefault());
                }
                return dictDefaults;
            }
        }

        /// <summary>
        /// The four category properties read through GetValue, each with its own hard-coded
        /// fallback.
        /// </summary>
        public string DefaultCategory
        {
            get
            {
                return GetValue("DefaultCategory", "Standard");
            }
        }


        public string HotkeyRootCategory
        {
            get
            {
                return GetValue("HotkeyRootCategory", "Input");
            }
        }

        public string ColumnsCategory
        {
            get
            {
                return GetValue("ColumnsCategory", "Columns");
            }
        }

        public string ConfiguredInputActionsCategory
        {
            get
            {
                return GetValue("ConfiguredInputActionsCategory", "Input|Simple|Standard");
            }
        }

        /// <summary>
        /// Entries from map replace any entry with the same key. The LocalizedEntity references are
        /// shared rather than copied. A null map is ignored, unlike
        /// CodegenerationTypesMap.MergeWith, which throws.
        /// </summary>
        public void MergeWith(PredefinedPropertiesCategoriesMap map)
        {
            if (map == null)
            {
                return;
            }
            foreach(KeyValuePair<string,LocalizedEntity<string>> entry in map._dictKey2CategoryLocalization)
            {
                _dictKey2CategoryLocalization[entry.Key] = entry.Value; // overwrite existing pairs
            }
        }

        /// <summary>
        /// Returns the fallback in three cases: the key is absent, its entity is null, or the
        /// entity yields no localization. For example, a "DefaultCategory" entry whose
        /// GetLocalization returns null still gives "Standard".
        /// </summary>
        private string GetValue(string stKey, string stDefault)
        {
            LocalizedEntity<string> optEntity;
            if (!_dictKey2CategoryLocalization.TryGetValue(stKey, out optEntity))
            {
                return stDefault;
            }

            string stLocalization;
            if ((optEntity == null) || ((stLocalization = optEntity.GetLocalization()) == null))
            {
                return stDefault;
            }
            return stLocalization;
        }

        /// <summary>
        /// Clears the map first, then parses each signature's text with a TextLocalizationHelper
        /// built from that signature's LibraryPath. Splitting on both '\r' and '\n' leaves empty
        /// strings between CRLF pairs, and those are skipped. Only lines with exactly one colon are
        /// used. "DefaultCategory: Basic" sets key "DefaultCategory" from the value "Basic", while
        /// "A:B:C" is silently ignored. A later line or signature overwrites an earlier one with
        /// the same key.
        /// </summary>
        internal void LoadFromComments(List<KeyValuePair<ISignature, string>> lstCommentsAndSignsCategories)
        {
            _dictKey2CategoryLocalization.Clear();
            TextLocalizationHelper localization;
            string stComments;
            string[] comments;
            foreach (KeyValuePair<ISignature, string> pair in lstCommentsAndSignsCategories)
            {
                Debug.Assert(pair.Key != null);
                localization = new TextLocalizationHelper(pair.Key.LibraryPath);
                stComments = pair.Value;
                comments = stComments.Split(new char[] { '\r', '\n' });
                foreach (string entry in comments)
                {
                    if (!string.IsNullOrEmpty(entry))
                    {
                        string [] keyvalue = entry.Split(new char[] {':'});
                        if (keyvalue.Length == 2)
                        {
                            string key = keyvalue[0].Trim();
                            string value = keyvalue[1].Trim();
                            _dictKey2CategoryLocalization[key] = Utilities.GetLocalizableCategories(localization, value);
                        }
                    }
                }
            }
        }
    }

    public class CodegenerationTypesMap : ICodegenerationTypesMap
    {
        private Dictionary<string, string> _dictTypes;

        public CodegenerationTypesMap()
        {
            // Type names are matched ignoring case, so "Foo" and "foo" are one entry.
            _dictTypes = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The caller's dictionary is stored as it is, keeping its own comparer, and later changes
        /// through this map are visible to the caller.
        /// </summary>
        public CodegenerationTypesMap(Dictionary<string, string> dict)
        {
            if (dict == null)
            {
                throw new ArgumentNullException("dict");
            }
            _dictTypes = dict;
        }

        /// <summary>
        /// An unknown type yields string.Empty rather than null.
        /// </summary>
        public string GetNamespacePrefix(string stType)
        {
            if (stType == null)
            {
                throw new ArgumentNullException("stType");
            }
            string stValue;
            if (_dictTypes.TryGetValue(stType, out stValue))
            {
                return stValue;
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Only keys missing here are added, so existing prefixes are kept. Duplicate() relies on
        /// this when it copies into a fresh, empty map.
        /// </summary>
        public void MergeWith(CodegenerationTypesMap other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            foreach(KeyValuePair<string, string> entry in other._dictTypes)
            {
                if (!_dictTypes.ContainsKey(entry.Key))
                {
                    _dictTypes.Add(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Exposes the live dictionary, so edits through it change this map.
        /// </summary>
        internal Dictionary<string, string> InternalMap
        {
            get 
            { 
                return _dictTypes; 
            }
        }

        /// <summary>
        /// The map is cleared before parsing, so an exception leaves it partly filled. Every
        /// non-empty line must have exactly one colon, or InvalidTypeTableEntryException is thrown.
        /// A type seen again with a prefix that differs ignoring case throws
        /// DuplicateTypeTableEntryException. With the default comparer, "Foo: Ns" followed by "foo:
        /// NS" passes the check, and the value becomes "NS".
        /// </summary>
        internal void LoadFromComments(ICollection<KeyValuePair<string, string>> lstTypeCommentsBySignName)
        {
            _dictTypes.Clear();
            foreach (KeyValuePair<string, string> entry in lstTypeCommentsBySignName)
            {
                string stComments = entry.Value;
                string signName = entry.Key;
                string[] comments = stComments.Split(new char[]{'\r', '\n'});
                foreach(string comment in comments)
                {
                    if (!string.IsNullOrEmpty(comment))
                    {
                        string [] keyvalue = comment.Split(new char[] {':'});
                        if (keyvalue.Length != 2)
                        {
                            throw new InvalidTypeTableEntryException(signName, stComments);
                        }
                        string type = keyvalue[0].Trim();
                        string nsprefix = keyvalue[1].Trim();
                        string old;
                        if (_dictTypes.TryGetValue(type, out old))
                        {
                            if (!nsprefix.Equals(old, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new DuplicateTypeTableEntryException(signName, type);
                            }
                        }
                        _dictTypes[type] = nsprefix;
                    }
                }
            }
        }
    }
}
