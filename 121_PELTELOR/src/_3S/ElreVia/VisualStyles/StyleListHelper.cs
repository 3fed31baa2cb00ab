/*
 * Builds the list of visualization styles offered for selection. GetAllAvailableStyles copies
 * every style from Repository.Singleton and sorts by localized name, localized company and
 * version. When the caller asks for it and Common.EnableSimplifiedStylesHandling is on,
 * FilterStyles cuts each name/company run down to its last entry. Each remaining style becomes a
 * StyleItem whose shown text may be shortened, while the name it stores stays the full display
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualStyles
{
    [TypeGuid("{0CD79BA6-C8DB-437c-95BD-4B2C8E3C51C2}")]
    public class StyleListHelper : IStyleListHelper
    {
        #region IStyleListHelper Members

        public IEnumerable<IStyleListItem> GetAllAvailableStyles(string stStyleWithExactVersion, bool bRespectSimplifiedHandling)
        {
            List<IVisualizationStyleIdentification> allVisuStyles = new List<IVisualizationStyleIdentification>(Repository.Singleton.GetAllStyles());

            // Sort them
            allVisuStyles.Sort(CompareDeviceIdent);

            if (bRespectSimplifiedHandling && Common.EnableSimplifiedStylesHandling)
                FilterStyles(allVisuStyles, stStyleWithExactVersion);

            return allVisuStyles.ConvertAll<IStyleListItem>((IVisualizationStyleIdentification ident) => new StyleItem(ident, bRespectSimplifiedHandling));
        }

        #endregion

        /// <summary>
        /// Ascending order places the versions of one name and company next to each other, oldest
        /// first. FilterStyles relies on this when it keeps the last entry of each run.
        /// </summary>
        private int CompareDeviceIdent(IVisualizationStyleIdentification style1, IVisualizationStyleIdentification style2)
        {   
            int result = style1.LocalizedName.CompareTo(style2.LocalizedName);
            if (result != 0)
                return result;

            result = style1.LocalizedCompany.CompareTo(style2.LocalizedCompany);
            if (result != 0)
                return result;

            return style1.Version.CompareTo(style2.Version);
        }

        private void FilterStyles(List<IVisualizationStyleIdentification> styles, string stStyleWithExactVersion)
        {
            if (styles.Count == 0)
                return;

            // The requested exact version is parsed once. Styles with its Company and Name are
            // kept only at that version, and all of them are dropped if none matches.
            IVisualizationStyleIdentification idStyleWithExactVersion = stStyleWithExactVersion != null ? Repository.Singleton.ParseDisplayName(stStyleWithExactVersion) : null;

            List<IVisualizationStyleIdentification> toReturn = new List<IVisualizationStyleIdentification>(styles.Count);

            for (int i = 0; i < styles.Count; i++)
            {
                IVisualizationStyleIdentification style = styles[i];

                // Respect the exact version requested
                if (idStyleWithExactVersion != null				// There is an exact style requested
                    && style.Company == idStyleWithExactVersion.Company && style.Name == idStyleWithExactVersion.Name)		// And we have a style that users are asking for
                {
                    if (idStyleWithExactVersion.Version == style.Version)
                        toReturn.Add(style);

                    continue;
                }

                // Found a style with the same name, check if it's the last and add it
                IVisualizationStyleIdentification styleCur = style;
                // Trace with no exact request, sorted A1, A2, A3, B1: at A1 the while loop moves i
                // to 2, sees that B1 differs and adds A3. The outer loop then reaches B1 as the
                // last element and adds it, giving A3, B1.
                if (i == styles.Count - 1)
                {
                    toReturn.Add(style);
                    continue;
                }

                // Otherwhise let's check if there are more of the same type
                while (i < styles.Count - 1)
                {
                    style = styles[i + 1];
                    // Runs are grouped by localized name and company, while the exact-version
                    // check above compares Name and Company.
                    if (style.LocalizedName != styleCur.LocalizedName || style.LocalizedCompany != styleCur.LocalizedCompany)
                    {
                        toReturn.Add(styles[i]);
                        break;
                    }

                    i = i + 1;
                }

                // i sits at the end here only when the run reaches the last element, which is then
                // the run's newest entry.
                if (i == styles.Count - 1)
                    toReturn.Add(styles[i]);
            }

            // Now store the selected now
            styles.Clear();
            styles.AddRange(toReturn);
        }

        [DebuggerDisplay("StyleItem: Displayed: {ToString()}, Ident: {_ident.DisplayName}")]
        private class StyleItem : IStyleListItem
        {
            public StyleItem(IVisualizationStyleIdentification ident, bool bRespectSimplifiedHandling)
            {
                _ident = ident;

                if (bRespectSimplifiedHandling && Common.EnableSimplifiedStylesHandling)
                {
                    Match match = s_DisplayExtractor.Match(_ident.LocalizedDisplayName);
                    // For example, "Alpha, x (Beta)" is shown as "Alpha, Beta"; text that does not
                    // match the pattern is shown unchanged.
                    if (match.Success && match.Groups.Count == 3)
                        _stDisplay = match.Groups[1].Value + match.Groups[2].Value;
                    else
                        _stDisplay = _ident.LocalizedDisplayName;
                }
                else
                    this._stDisplay = _ident.LocalizedDisplayName;
            }

            public override string ToString()
            {
                return this._stDisplay;
            }

            public string DisplayNameToStore
            {
                get
                {
                    // The stored value is the unlocalized, unshortened display name, whatever
                    // ToString shows.
                    return _ident.DisplayName;
                }
            }

            private readonly IVisualizationStyleIdentification _ident;
            private readonly string _stDisplay;

            private static readonly Regex s_DisplayExtractor = new Regex(@"(.*, ).* \((.*)\)");
        }
    }
}
