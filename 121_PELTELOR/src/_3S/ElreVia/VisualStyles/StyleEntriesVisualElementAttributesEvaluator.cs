/*
 * Reads numbered, '|'-separated attributes of an installed visual element and turns them into
 * three lists: required style entries, recommended style entries and initializations from style.
 * Intialize finds the element by type name in Common.VisualElementRepository and, if it supports
 * IVisualElementIdentification5, passes it to Initialize, which fills the lists in that order.
 * Type parts go through Utilities.EvaluateTypeString and default values through
 * EvaluateDefaultValue. The query methods only read the lists, so they return nothing before
 * initialization, and since nothing clears the lists, a second initialization appends to them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;

namespace PELTELOR.ElreVia.VisualStyles
{
    [TypeGuid("{08C77AF1-81AE-481c-A350-839D6B136966}")]
    public class StyleEntriesVisualElementAttributesEvaluator : IStyleEntriesVisualElementAttributesEvaluator
    {
        /// <summary>
        /// Required and recommended entries share one parser and differ only in prefix, as in
        /// visustyle_required1, visustyle_required2. An exception thrown by EvaluateDefaultValue in
        /// those two calls reaches the caller, while the third call catches its own.
        /// </summary>
        internal void Initialize(IVisualElementIdentification5 elemIdent)
        {
            if (elemIdent == null)
                throw new ArgumentNullException("elemIdent");

            FillEntriesFromElemIdent(elemIdent, "visustyle_required", _requiredEntries);
            FillEntriesFromElemIdent(elemIdent, "visustyle_recommended", _recommendedEntries);
            FillEntriesWithStyleValues(elemIdent, "initfromstyle", _StyleEntries);            
        }

        /// <summary>
        /// Initilization of this class from a type name. Using this method is the only way to initialize an instance of this class.
        /// </summary>
        /// <param name="stElementTypeName"></param>
        public void Intialize(string stElementTypeName)
        {
            if (stElementTypeName == null)
                throw new ArgumentNullException("stElementTypeName");

            IVisualElementIdentification elemIdent = Common.VisualElementRepository.FindInstalledElement(stElementTypeName);

            // A null lookup means the type is not installed in the active profile, and it is
            // reported as an out-of-range argument.
            if (elemIdent == null)
                throw new ArgumentOutOfRangeException("stElementTypeName", string.Format("The requested element type '{0}' is not available in the active visualization profile.", stElementTypeName));

            // An element without IVisualElementIdentification5 is not an error: the method returns
            // and every query stays empty.
            IVisualElementIdentification5 sth = elemIdent as IVisualElementIdentification5;
            if (sth == null)
                return;

            Initialize(sth);
        }

        #region IStyleEntriesVisualElementAttributesEvaluator Members

        public IEnumerable<IReferencedStyleEntry> AllRequiredStyleEntries()
        {
            // AsReadOnly wraps the live list, so callers see the entries but cannot add or remove
            // any.
            return this._requiredEntries.AsReadOnly();
        }

        public IEnumerable<IReferencedStyleEntry> AllRecommendedStyleEntries()
        {
            return this._recommendedEntries.AsReadOnly();
        }

        public IEnumerable<IReferencedStyleEntry> RequiredStyleEntriesOfType(VisualizationStyleEntryType type)
        {
            // FindAll builds a new list on each call, holding the entries of the given type in
            // attribute order.
            return this._requiredEntries.FindAll(delegate(IReferencedStyleEntry entry) { return entry.Type == type; });
        }

        public IEnumerable<IReferencedStyleEntry> RecommendedStyleEntriesOfType(VisualizationStyleEntryType type)
        {
            return this._recommendedEntries.FindAll(delegate(IReferencedStyleEntry entry) { return entry.Type == type; });
        }

        public IEnumerable<IInitializationFromStyle> GetStyleInitializations()
        {
            return this._StyleEntries;
        }

        #endregion
  
        #region Implementation

        private void FillEntriesFromElemIdent(IVisualElementIdentification5 elem, string stAttrPrefix, List<IReferencedStyleEntry> lstToFill)
        {
            // Scans numbers from 1 upward and stops at the first gap or malformed value, keeping
            // the entries read so far. If attributes 1, 2 and 4 exist, entry 4 is never read.
            for (int i = 1; true; i++)
            {
                string stAttrName = stAttrPrefix + i.ToString();
                             
                if (!elem.HasAttribute(stAttrName))
                    return;

                string stAttrValue = elem.GetAttributeValue(stAttrName);

                // The expected layout is Name|Type or Name|Type|Default; parts beyond the third
                // are ignored.
                string[] parts = stAttrValue.Split(new char[] { '|' });

                if (parts.Length < 2)
                    return;

                bool bValid;

                VisualizationStyleEntryType type = Utilities.EvaluateTypeString(parts[1], out bValid);

                if (!bValid)
                    return;

                object value = null;

                // The default is evaluated only when a third part exists, and a default that does
                // not parse ends the scan just like a bad type.
                if (parts.Length >= 3)
                {
                    value = EvaluateDefaultValue(type, parts[2], out bValid);

                    if (!bValid)
                        return;
                }

                // value is null only when there was no third part, because every valid branch of
                // EvaluateDefaultValue returns an object. An empty third part on a String entry
                // still gives a default of empty text.
                if(value != null)
                   lstToFill.Add(new ReferencedStyleEntryWithDefaultValue(parts[0], type, value, parts[2]));
                else
                   lstToFill.Add(new ReferencedStyleEntry(parts[0], type));
            }
        }

        private void FillEntriesWithStyleValues(IVisualElementIdentification5 elem, string stAttrPrefix, List<IInitializationFromStyle> lstToFill)
        {
            for (int i = 1; true; i++)
            {
                // An exception in any step skips that number, and the scan goes on with the next
                // one.
                try
                {
                    string stAttrName = stAttrPrefix + i.ToString();
                    if (!elem.HasAttribute(stAttrName))
                        break;

                    string stAttrValue = elem.GetAttributeValue(stAttrName);
                    //Format StyleEntryName|EntryType|Fallback|DefaultValue
                    string[] parts = stAttrValue.Split(new char[] { '|' });

                    // Exactly four parts are required here; fewer or more ends the scan.
                    if (parts.Length != 4)
                        break;

                    string stStyleEntryName = parts[0];

                    bool bValid;
                    VisualizationStyleEntryType type = Utilities.EvaluateTypeString(parts[1], out bValid);

                    if (!bValid)
                        break;

                    string stFallbackValueName;

                    // An empty fallback part is replaced by the text "empty".
                    if (parts[2].Length > 0)
                        stFallbackValueName = parts[2];
                    else
                        stFallbackValueName = "empty";

                    string stDefaultValue = parts[3];

                    bool valid;
                    object oDefValue = EvaluateDefaultValue(type, stDefaultValue, out valid);

                    // Unlike a bad type, a default that does not parse only skips this number, and
                    // the scan continues.
                    if (!valid)
                        continue;

                    // Part 0 goes into the member-path argument of InitStyleReference, and the
                    // fallback name goes into its style-entry-name argument.
                    lstToFill.Add(new InitStyleReference(stStyleEntryName, type, stFallbackValueName, oDefValue, stDefaultValue));
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Translates a string into a font by parsing in each individual part.
        /// </summary>
        /// <param name="stDefaultValue">The string to parse</param>
        /// <returns>The newly created VisualizationStyleFont</returns>
        private VisualizationStyleFont ParseFont(string stDefaultValue)
        {
            string stFontFamily = null;
            FontStyle styleBitsToSet = FontStyle.Regular;
            int nEmSize = -1;

            // The layout is Family;Size;Styles. For example, "Arial;12;1,2" gives family Arial,
            // size 12 and Bold|Italic, since FontStyle.Bold is 1 and Italic is 2.
            string[] subparts = stDefaultValue.Split(new char[] { ';' });

            if (subparts[0] != null)
                stFontFamily = subparts[0];
            else
                stFontFamily = "Arial";

            // Without a size part the size is 12. A size part that is not an int leaves nEmSize at
            // 0, because TryParse overwrites the -1.
            if (subparts.Length > 1 && subparts[1] != null)
                int.TryParse(subparts[1], out nEmSize);
            else
                nEmSize = 12;

            if (subparts.Length > 2)
            {
                string[] styleStrings = subparts[2].Split(new char[] { ',' });
                foreach (string styleString in styleStrings)
	            {
		            int style;
                    // Each comma-separated number is matched against the single FontStyle values
                    // and ORed in. Combined values such as 3 add nothing, and neither does
                    // unparsable text, which becomes 0.
                    int.TryParse(styleString, out style);
                    switch (style)
                    {
                        case (int)FontStyle.Regular: styleBitsToSet |= FontStyle.Regular; break;
                        case (int)FontStyle.Bold: styleBitsToSet |= FontStyle.Bold; break;
                        case (int)FontStyle.Italic: styleBitsToSet |= FontStyle.Italic; break;
                        case (int)FontStyle.Underline: styleBitsToSet |= FontStyle.Underline; break;
                        case (int)FontStyle.Strikeout: styleBitsToSet |= FontStyle.Strikeout; break;
                        default: break;
                    }
                }
            }

            return new VisualizationStyleFont(stFontFamily, nEmSize, styleBitsToSet);
        }

        private object EvaluateDefaultValue(VisualizationStyleEntryType type, string stDefaultValue, out bool valid)
        {
            // valid turns false only when Color, UDInt or DInt text fails to parse; those cases
            // fall through and return null.
            valid = true;

            switch (type)
            {
                case VisualizationStyleEntryType.Color:
                    uint uiColor;
                    if (ValueParser.ParseUDint(stDefaultValue, out uiColor))
                    {
                        // The alpha byte is forced to 255, so 0x00FF0000 becomes 0xFFFF0000, an
                        // opaque red. The cast from uint to int keeps the bits for Color.FromArgb.
                        uiColor = (uint)(uiColor | 0xFF000000);
                        Color col = Color.FromArgb((int)uiColor);
                        return col;
                    }
                    else
                        valid = false;
                    break;
                case VisualizationStyleEntryType.Font:
                    return ParseFont(stDefaultValue);
                case VisualizationStyleEntryType.String:
                    return stDefaultValue;
                case VisualizationStyleEntryType.UDInt:
                    uint uiValue;
                    if (ValueParser.ParseUDint(stDefaultValue, out uiValue))
                        return uiValue;
                    else
                        valid = false;
                    break;
                case VisualizationStyleEntryType.DInt:
                    int iValue;
                    if (ValueParser.ParseDInt(stDefaultValue, out iValue))
                        return iValue;
                    else
                        valid = false;
                    break;
                case VisualizationStyleEntryType.Image:
                    return new VisualizationStyleImage(stDefaultValue, stDefaultValue);
                default:
                    // Any other entry type throws. FillEntriesWithStyleValues catches the
                    // exception; FillEntriesFromElemIdent does not.
                    throw new Exception("Unexpected type for evaluation of the default value: " + type);
            }

            return null;
        }

        #endregion

        private List<IReferencedStyleEntry> _requiredEntries = new List<IReferencedStyleEntry>();
        private List<IReferencedStyleEntry> _recommendedEntries = new List<IReferencedStyleEntry>();
        private List<IInitializationFromStyle> _StyleEntries = new List<IInitializationFromStyle>();
    }
}
