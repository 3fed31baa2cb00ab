/*
 * Holds a table of path texts keyed by id, with one neutral text per id in one dictionary and
 * per-culture texts in a second dictionary under the same id. SetNeutralString and
 * SetLocalizedString fill the two maps separately and raise ItemChanged. DeleteString,
 * DeleteLanguage and DeleteEntry remove entries without raising it. A lookup by culture walks up
 * the culture's parent chain and ends at the neutral text, so an id resolves only when it has a
 * localized entry (even an empty one) and a neutral text. Handlers are added and removed without a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml.Schema;
using System.Linq;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PackageManagement.Properties;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Represents the parsed <see cref="FileTable"/> as present in the LocalizableStrings.xml.
    /// </summary>
    class FileTable : IModifiable, ITable, IPackageDesignEntity, IHasAssociatedOnlineHelpTopic
    {
        //key: path id, value: localized paths by culture
        private Dictionary<string, Dictionary<CultureInfo, String>> _localizedPaths = new Dictionary<string, Dictionary<CultureInfo, string>>();
        /// <summary>
        /// Neutral text per id. GetIdList and GetNeutralPaths read only this map, so an id that has
        /// only localized texts does not appear in their results.
        /// </summary>
        private Dictionary<string, String> _neutralPaths = new Dictionary<string, String>();

        #region IPath Members

        public List<ILocalizedPath2> GetNeutralPaths(IPackage3 package)
        {
            List<ILocalizedPath2> result = new List<ILocalizedPath2>();

            // Builds one StringTablePath per neutral id. Each one stores just the id and the
            // package, and reads its text later from the package's StringTable. The cast throws
            // InvalidCastException for an IPackage3 that is not a Package.
            _neutralPaths.ToList().ForEach(p =>
                {
                    result.Add(new StringTablePath(p.Key, (Package)package));
                });

            return result;
        }

        /// <summary>
        /// Delete a language in localized entries, if the language is defined in table but
        /// only have a neutral string, doesn't delete the neutral string
        /// </summary>
        public void DeleteLanguage(System.Globalization.CultureInfo culture)
        {
            // Keys whose last culture is removed are collected here and removed after the loop,
            // because removing from _localizedPaths while enumerating it would throw. Example: if
            // "a" holds {de, fr} with a neutral text and "b" holds {de} with none, deleting de
            // leaves "a" = {fr} and drops "b".
            List<string> lstDelete = null;

            //re-set the _localized string
            Dictionary<string, Dictionary<CultureInfo, string>> dictEntries = new Dictionary<string, Dictionary<CultureInfo, string>>();
            foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedPaths)
            {
                Dictionary<CultureInfo, string> value = kv.Value;
                if (value.Keys.Contains(culture))
                {
                    value.Remove(culture);
                    // An entry left without cultures and without a neutral path leaves the
                    // localized dictionary; an entry with a neutral path keeps an empty one.
                    if (value.Count == 0 && !_neutralPaths.ContainsKey(kv.Key))
                    {
                        if (lstDelete == null)
                            lstDelete = new List<string>();
                        lstDelete.Add(kv.Key);
                    }
                    else
                        dictEntries[kv.Key] = value;
                }
            }

            //delete the entries without remaining localized strings
            if (lstDelete != null)
                lstDelete.ForEach(p => _localizedPaths.Remove(p));

            foreach (KeyValuePair<String, Dictionary<CultureInfo, string>> kv1 in dictEntries)
            {
                _localizedPaths[kv1.Key] = kv1.Value;
            }
        }

        /// <summary>
        /// Adds or replaces the neutral text only; the localized map is left as it is.
        /// </summary>
        public void SetNeutralString(string stId, string stValue)
        {
            _neutralPaths[stId] = stValue;
            if (null != _itemChanged)
                _itemChanged(this, new EventArgs());
        }

        public void SetLocalizedString(string stId, CultureInfo culture, string stText)
        {
            Dictionary<CultureInfo, string> dictLanCultureStr = null;
            // There are three cases. A null or empty id changes nothing and raises no event. A
            // null culture only makes sure the id has a localized entry, creating an empty one if
            // needed. Any other culture stores the text, replacing an earlier one. Example: ("x",
            // null, "t") on an unknown id stores "x" = {} and discards "t".
            if (!string.IsNullOrEmpty(stId) && culture != null)
            {
                _localizedPaths.TryGetValue(stId, out dictLanCultureStr);
                if (dictLanCultureStr != null)
                {
                    dictLanCultureStr[culture] = stText;
                }
                else
                {
                    dictLanCultureStr = new Dictionary<CultureInfo, string>();
                    dictLanCultureStr[culture] = stText;
                }
            }
            else if (!string.IsNullOrEmpty(stId) && culture == null)
            {
                _localizedPaths.TryGetValue(stId, out dictLanCultureStr);
                if (dictLanCultureStr == null)
                {
                    dictLanCultureStr = new Dictionary<CultureInfo, string>();
                }
            }

            if (dictLanCultureStr != null)
            {
                // This store matters for a newly created dictionary; for an existing one it writes
                // the same reference back.
                _localizedPaths[stId] = dictLanCultureStr;
                if (null != _itemChanged)
                    _itemChanged(this, new EventArgs());
            }
        }

        public void DeleteString(string stId, System.Globalization.CultureInfo culture)
        {
            // A null or empty id is ignored. With a culture, only that text is removed, and the
            // entry stays even when no culture is left. An unknown id or culture changes nothing,
            // and no ItemChanged event is raised.
            if (!string.IsNullOrEmpty(stId))
            {

                // a table entry can only be deleted using null as culture
                if (culture == null)
                {
                    _neutralPaths.Remove(stId);
                    if (_localizedPaths.ContainsKey(stId))
                    {
                        _localizedPaths.Remove(stId);
                    }
                }
                else
                {
                    //remove localized strings
                    Dictionary<CultureInfo, string> dictLanCultureStr;
                    _localizedPaths.TryGetValue(stId, out dictLanCultureStr);
                    if (dictLanCultureStr != null)
                    {
                        dictLanCultureStr.Remove(culture);
                        _localizedPaths[stId] = dictLanCultureStr;
                    }

                }
            }

        }

        public Dictionary<string, string> GetStringByCulture(CultureInfo ci)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (ci == null)
                throw new ArgumentNullException("culture");

            // A culture whose DisplayName is "neutral" in any letter case selects the neutral map.
            // That map itself is returned, not a copy, so edits made by the caller change the
            // table.
            if (ci.DisplayName.Equals("neutral", StringComparison.OrdinalIgnoreCase))
            {
                result = _neutralPaths;
            }
            else
            {
                // Only exact culture matches are collected, with no parent fallback. Ids without
                // that culture are left out of the result instead of being mapped to their neutral
                // text.
                foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedPaths.Where(p => p.Value.Keys.Contains(ci)))
                {
                    String strValue;
                    kv.Value.TryGetValue(ci, out strValue);
                    result[kv.Key] = strValue;
                }
            }

            return result;
        }

        public string[] GetIdList()
        {
            return _neutralPaths.Keys.ToArray();
        }

        public CultureInfo[] GetDefinedLanguages()
        {
            List<CultureInfo> lstLan = new List<CultureInfo>();

            // Combines every culture used by any entry with a NeutralCulture marker, and Distinct
            // drops repeats. Example: entries {de, fr} and {de} give de, fr, neutral.
            foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedPaths)
            {
                lstLan.AddRange(kv.Value.Keys);
            }

            //add neutral
            lstLan.Add(new NeutralCulture());

            return lstLan.Distinct().ToArray();
        }

        public string GetLocalizedPath(string stId)
        {
            // Uses the thread's CurrentCulture, whereas StringTable.GetLocalizedString(string)
            // uses CurrentUICulture.
            return GetLocalizedPath(stId, Thread.CurrentThread.CurrentCulture);
        }

        public string GetNeutralString(string stId)
        {
            String neutralText;

            if (!_neutralPaths.TryGetValue(stId, out neutralText))
            {
                throw new XmlSchemaException(String.Format(Resources.UnresolvedStringTableReference, stId));
            }

            return neutralText;
        }

        public string GetLocalizedPath(string stId, CultureInfo culture)
        {
            Dictionary<CultureInfo, string> localizedTexts;

            // The id needs a localized entry, even an empty one, or this throws before any
            // fallback. An id that has only a neutral text therefore cannot be resolved here.
            if (!_localizedPaths.TryGetValue(stId, out localizedTexts))
            {
                throw new XmlSchemaException(String.Format(Resources.UnresolvedStringTableReference, stId));
            }

            // Climbs the Parent chain until null or the invariant culture, which is its own
            // parent. A stored null text counts as missing. Example: de-CH tries de-CH, then de,
            // then reaches the invariant culture and falls back to the neutral text.
            while (culture != null && culture != CultureInfo.InvariantCulture)
            {
                String localizedText;

                localizedTexts.TryGetValue(culture, out localizedText);

                if (localizedText != null)
                {
                    return localizedText;
                }

                culture = culture.Parent;

            }

            // Passing null or InvariantCulture skips the walk and comes straight here. This throws
            // XmlSchemaException when the id has no neutral text.
            return GetNeutralString(stId);
        }

        public string GetLocalizedString(string stId, CultureInfo culture)
        {
            return GetLocalizedPath(stId, culture);
        }
        #endregion

        #region IModifiable Members
        private ItemChangedEventHandler _itemChanged;

        protected virtual void OnItemChanged(EventArgs e)
        {
            if (_itemChanged != null)
                _itemChanged(this, new EventArgs());
        }

        public event ItemChangedEventHandler ItemChanged
        {
            add
            {
                ItemChangedEventHandler oldHandler;
                ItemChangedEventHandler newHandler;
                // Combines the handler into a snapshot of the list and publishes it only if no
                // other thread replaced the field in the meantime; otherwise it retries with the
                // fresh value.
                do
                {
                    oldHandler = _itemChanged;
                    newHandler = (ItemChangedEventHandler)Delegate.Combine(oldHandler, value);
                } while (!Object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<ItemChangedEventHandler>(ref _itemChanged, newHandler, oldHandler), oldHandler));
            }
            remove
            {
                ItemChangedEventHandler oldHandler;
                ItemChangedEventHandler newHandler;
                do
                {
                    oldHandler = _itemChanged;
                    // Same retry loop for removal. Removing a handler that was never added leaves
                    // the list unchanged.
                    newHandler = (ItemChangedEventHandler)Delegate.Remove(oldHandler, value);
                } while (!Object.ReferenceEquals(System.Threading.Interlocked.CompareExchange<ItemChangedEventHandler>(ref _itemChanged, newHandler, oldHandler), oldHandler));
            }
        }
        #endregion

        #region IPackageDesignEntity Members

        public bool AcceptsChild(object child)
        {
            return false;
        }

        #endregion

        public Dictionary<CultureInfo, String> GetLocalizations(String stId)
        {
            Dictionary<CultureInfo, String> localizedTexts;

            // Returns the table's own per-culture dictionary, so edits through it change the
            // table. An unknown id gets a new empty dictionary, which is not stored.
            if (_localizedPaths.TryGetValue(stId, out localizedTexts))
            {
                return localizedTexts;
            }
            else
            {
                return new Dictionary<CultureInfo, string>();
            }
        }

        /// <summary>
        /// Removes the id from both maps without raising ItemChanged. An absent id changes nothing,
        /// and a null id makes Dictionary.Remove throw ArgumentNullException.
        /// </summary>
        public void DeleteEntry(String stId)
        {
            _neutralPaths.Remove(stId);
            _localizedPaths.Remove(stId);
        }

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_FileTable.htm";
        }

        #endregion
    }
}
