/*
 * Reads an XML element of String entries into two dictionaries keyed by id: one holds a required
 * neutral text, the other the texts per culture. Lookups fall back from a culture through its
 * parents to the neutral text. After Parse, the editing methods change the same maps: the setters
 * raise ItemChanged and the deleters do not. StringTableString and StringTablePath keep only an id
 * and call back into this table, so edits show through them at once. Calling Parse again adds to
 * the maps and rejects ids already present in the localized map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Xml.Schema;
using System.Linq;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PackageManagement.Properties;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Represents the parsed string table as present in the LocalizableStrings.xml.
    /// </summary>
    class StringTable : IModifiable, ITable, IPackageDesignEntity, IHasAssociatedOnlineHelpTopic
    {
        //key: string id, value: localized texts by culture
        private Dictionary<string, Dictionary<CultureInfo, String>> _localizedStrings = new Dictionary<string, Dictionary<CultureInfo, string>>();
        /// <summary>
        /// Neutral text per id. After Parse every id is in both maps, but SetNeutralString and
        /// SetLocalizedString each fill only one of them.
        /// </summary>
        private Dictionary<string, String> _neutralStrings = new Dictionary<string, String>();

        #region ISerializable Members
        public void Parse(XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The root may contain only String elements and has no attributes. Non-element nodes
            // such as whitespace and comments are skipped in the loop.
            XmlHelper.CheckAllowedElementsNoAttributes(element, new string[] { "String" });

            foreach (XmlNode childNode in element.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement stringElement = (XmlElement)childNode;
                String stId = XmlHelper.GetRequiredStringAttribute(stringElement, "Id");

                // An id already present in the localized map, whether from this Parse, an earlier
                // one or SetLocalizedString, is rejected as a duplicate. The assert checks in
                // debug builds that the two maps agree.
                bool bLocalizedDefined = _localizedStrings.ContainsKey(stId);
                bool bNeutralDefined = _neutralStrings.ContainsKey(stId);
                Debug.Assert(bLocalizedDefined == bNeutralDefined);

                if (bLocalizedDefined)
                {
                    throw new XmlSchemaException(String.Format(Resources.DuplicateStringTableEntries, stId));
                }

                XmlHelper.CheckAllowedElements(stringElement, new string[] { "Neutral", "Localized" });
                XmlHelper.CheckAllowedAttributes(stringElement, new string[] { "Id" });

                // Texts are gathered in locals and stored only once the whole String element has
                // validated. A failing element therefore leaves no partial entry for its id,
                // although String elements before it remain stored.
                String neutralText = null;
                Dictionary<CultureInfo, String> localizedTexts = new Dictionary<CultureInfo, string>();

                foreach (XmlNode childNode2 in stringElement.ChildNodes)
                {
                    if (childNode2.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    XmlElement element2 = (XmlElement)childNode2;

                    if (element2.Name == "Neutral")
                    {
                        // A second Neutral element throws. Neutral may have neither child elements
                        // nor attributes, so its InnerText is plain text.
                        if (neutralText != null)
                        {
                            throw new XmlSchemaException(String.Format(Resources.DuplicateNeutralElement, stId));
                        }

                        XmlHelper.CheckAllowedElementsNoAttributes(element2, new string[0]);

                        neutralText = element2.InnerText;
                    }
                    else if (element2.Name == "Localized")
                    {
                        XmlHelper.CheckAllowedElements(element2, new string[0]); //no child-elements allowed
                        XmlHelper.CheckAllowedAttributes(element2, new string[] { "Culture" });

                        CultureInfo culture = XmlHelper.GetRequiredCultureInfoAttribute(element2, "Culture");
                        String text = element2.InnerText;

                        // The same culture twice within one String throws, for example two
                        // Localized elements both for de.
                        if (localizedTexts.ContainsKey(culture))
                        {
                            throw new XmlSchemaException(String.Format(Resources.DuplicateLocalizedElement, stId, culture));
                        }
                        
                        localizedTexts[culture] = text;
                    }
                }

                // Neutral is mandatory, so every parsed id can fall back to it. Example: String Id
                // "t" with Neutral "Title" and a Localized "Titel" for de stores neutral "Title"
                // and {de: "Titel"} under "t".
                if (neutralText == null)
                {
                    throw new XmlSchemaException(String.Format(Resources.MissingNeutralElement, stId));
                }

                _localizedStrings[stId] = localizedTexts;
                _neutralStrings[stId] = neutralText;
            }
        }
        #endregion

        #region StringTable Members

        public CultureInfo[] GetDefinedCultures(String stId)
        {
            Dictionary<CultureInfo, String> localizedTexts;

            if (!_localizedStrings.TryGetValue(stId, out localizedTexts))
            {
                throw new XmlSchemaException(String.Format(Resources.UnresolvedStringTableReference, stId));
            }

            // Copies the keys into a new array, so callers cannot change the table through it. An
            // unknown id throws.
            return new List<CultureInfo>(localizedTexts.Keys).ToArray();
        }

        public string GetLocalizedString(string stId, CultureInfo culture)
        {
            Dictionary<CultureInfo, string> localizedTexts;

            if (!_localizedStrings.TryGetValue(stId, out localizedTexts))
            {
                throw new XmlSchemaException(String.Format(Resources.UnresolvedStringTableReference, stId));
            }

            // Tries the culture and then each Parent, stopping at null or the invariant culture,
            // which is its own parent. A stored null text counts as missing. Example: fr-CA
            // without a text tries fr next, then ends at the neutral text.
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

        public string GetNeutralString(string stId)
        {
            String neutralText;

            if (!_neutralStrings.TryGetValue(stId, out neutralText))
            {
                throw new XmlSchemaException(String.Format(Resources.UnresolvedStringTableReference, stId));
            }

            return neutralText;
        }

        public string GetLocalizedString(String stId)
        {
            // The wrappers' LocalizedString and LocalizedPath go through here, so their result
            // depends on the calling thread's UI culture.
            return GetLocalizedString(stId, Thread.CurrentThread.CurrentUICulture);
        }
        #endregion
        #region ITable2 Members


        public Dictionary<string, string> GetStringByCulture(CultureInfo ci)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (ci == null)
                throw new ArgumentNullException("culture");

            // A culture whose DisplayName is "neutral" in any letter case selects the neutral map.
            // That map itself is returned, not a copy, so a caller's edits land in the table.
            if (ci.DisplayName.Equals("neutral", StringComparison.OrdinalIgnoreCase))
            {
                result = _neutralStrings;
            }
            else
            {
                // Collects only exact culture matches, with no parent fallback. Ids without that
                // culture are absent from the result.
                foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedStrings.Where(p => p.Value.Keys.Contains(ci)))
                {
                    String strValue;
                    kv.Value.TryGetValue(ci, out strValue);
                    result[kv.Key] = strValue;
                }
            }

            return result;

        }

        public void SetNeutralString(string stId, string stValue)
        {
            // Replaces or adds the neutral text only; an id created this way has no localized
            // entry until SetLocalizedString gives it one.
            _neutralStrings[stId] = stValue;
            if (null != _itemChanged)
                _itemChanged(this, new EventArgs());
        }

        public void SetLocalizedString(string stId, CultureInfo culture, string stText)
        {
            Dictionary<CultureInfo, string> dictLanCultureStr = null;
            // There are three cases. A null or empty id changes nothing and raises no event. A
            // null culture only makes sure a localized entry exists, possibly empty, so that
            // lookups reach the neutral fallback. Any other culture stores or replaces that
            // culture's text.
            if (!string.IsNullOrEmpty(stId) && culture != null)
            {
                _localizedStrings.TryGetValue(stId, out dictLanCultureStr);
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
                _localizedStrings.TryGetValue(stId, out dictLanCultureStr);
                if (dictLanCultureStr == null)
                {
                    dictLanCultureStr = new Dictionary<CultureInfo, string>();
                }
            }

            if (dictLanCultureStr != null)
            {
                // This store matters for a newly created dictionary; for an existing one it writes
                // the same reference back.
                _localizedStrings[stId] = dictLanCultureStr;
                if (null != _itemChanged)
                    _itemChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// A null culture removes the whole entry from both maps. A culture removes only its text
        /// and keeps the entry even when it is left empty. A null id throws from the dictionary
        /// calls, an empty or unknown id changes nothing, and no ItemChanged is raised.
        /// </summary>
        public void DeleteString(string stId, System.Globalization.CultureInfo culture)
        {
            // a table entry can only be deleted using null as culture
            if (culture == null)
            {
                _neutralStrings.Remove(stId);
                if (_localizedStrings.ContainsKey(stId))
                {
                    _localizedStrings.Remove(stId);
                }
            }
            else
            {
                //remove localized strings
                Dictionary<CultureInfo, string> dictLanCultureStr;
                _localizedStrings.TryGetValue(stId, out dictLanCultureStr);
                if (dictLanCultureStr != null)
                {
                    dictLanCultureStr.Remove(culture);
                    _localizedStrings[stId] = dictLanCultureStr;
                }
            }

        }

        public string[] GetIdList()
        {
            List<string> list = new List<string>();
            list.AddRange(_neutralStrings.Keys);
            return list.Distinct().ToArray();
        }

        /// <summary>
        /// Builds new StringTableString wrappers bound to this table on each read, one per neutral
        /// id. The list is a snapshot, but each wrapper reads live values.
        /// </summary>
        public List<ILocalizedString2> NeutralStrings
        {
            get
            {
                List<ILocalizedString2> result = new List<ILocalizedString2>();

                _neutralStrings.ToList().ForEach(p =>
                {
                    result.Add(new StringTableString(p.Key, this));
                });

                return result;
            }
        }

        /// <summary>
        /// Delete a language in localized entries, if the language is defined in table but
        /// only have a neutral string, doesn't delete the neutral string
        /// </summary>
        public void DeleteLanguage(System.Globalization.CultureInfo culture)
        {
            // Keys whose last culture is removed are collected here and removed after the loop,
            // because removing from _localizedStrings while enumerating it would throw. Example:
            // "a" = {de, fr} with a neutral text becomes {fr}, while "b" = {de} without one is
            // dropped.
            List<string> lstDelete = null;
            
            //re-set the _localized string
            Dictionary<string, Dictionary<CultureInfo, string>> dictEntries = new Dictionary<string,Dictionary<CultureInfo,string>>();
            foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedStrings)
            {
                Dictionary<CultureInfo, string> value = kv.Value;
                if (value.Keys.Contains(culture))
                {
                    value.Remove(culture);
                    // An entry left with no cultures and no neutral text is dropped from the
                    // localized dictionary; an entry with a neutral text is kept with no cultures.
                    if (value.Count == 0 && !_neutralStrings.ContainsKey(kv.Key))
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
                lstDelete.ForEach(p => _localizedStrings.Remove(p));

            foreach (KeyValuePair<String, Dictionary<CultureInfo, string>> kv1 in dictEntries)
            {
                _localizedStrings[kv1.Key] = kv1.Value;
            }
        }

        public CultureInfo[] GetDefinedLanguages()
        {
            List<CultureInfo> lstLan = new List<CultureInfo>();

            // Combines the cultures of all entries with a NeutralCulture marker and removes
            // repeats. Example: {de, fr} and {de} give de, fr, neutral.
            foreach (KeyValuePair<string, Dictionary<CultureInfo, string>> kv in _localizedStrings)
            {
                lstLan.AddRange(kv.Value.Keys);
            }

            //add neutral
            lstLan.Add(new NeutralCulture());

            return lstLan.Distinct().ToArray();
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
                // Lock-free add: combines the handler into a snapshot of the list and publishes it
                // only if no other thread changed the field meanwhile; otherwise it retries.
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
                // Same retry loop for removal. Removing a handler that was never added leaves the
                // list as it was.
                do
                {
                    oldHandler = _itemChanged;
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
            if (_localizedStrings.TryGetValue(stId, out localizedTexts))
            {
                return localizedTexts;
            }
            else
            {
                return new Dictionary<CultureInfo,string>();
            }
        }

        public void DeleteEntry(String stId)
        {
            // Removes the id from both maps without raising ItemChanged; an absent id changes
            // nothing.
            _neutralStrings.Remove(stId);
            _localizedStrings.Remove(stId);
        }

        #region IHasAssociatedOnlineHelpTopic Members

        public string GetOnlineHelpKeyword()
        {
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            return "ELREVIA_Package_Designer.chm::/PD_StringTable.htm";
        }

        #endregion
    }
}
