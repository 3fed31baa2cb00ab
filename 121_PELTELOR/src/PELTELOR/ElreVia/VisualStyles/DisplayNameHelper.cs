/*
 * Formats a style identification as "name, version (company)" and parses such text back into an
 * identification. The identification overload of BuildDisplayName passes its name, company and
 * version to the string overload. TryParseDisplayName reads the name up to the first ',', then the
 * version up to the next '(', then the company up to the next ')'.
 */
using System;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.VisualStyles
{
    internal static class DisplayNameHelper
    {
        internal static string BuildDisplayName(string stName, string stCompany, Version version)
        {
            return string.Format("{0}, {1} ({2})", stName, version, stCompany);
        }

        internal static string BuildDisplayName(IVisualizationStyleIdentification ident)
        {
            return BuildDisplayName(ident.Name, ident.Company, (Version)ident.Version);
        }

        public static bool TryParseDisplayName(string stDisplayName, out IVisualizationStyleIdentification ident)
        {
            // Null input throws; any other malformed input ends in a false return.
            if (stDisplayName == null)
                throw new ArgumentNullException("stDisplayName");

            // The three loops share this index, so each one resumes just past the delimiter the
            // previous loop consumed. If a delimiter is missing, the later parts stay empty, and
            // any text after ')' is ignored.
            int index = 0;
            var sbStyleName = new StringBuilder();
            var sbVersionNumber = new StringBuilder();
            var sbCompany = new StringBuilder();

            while (index < stDisplayName.Length)
            {
                if (stDisplayName[index] == ',')
                {
                    index++;
                    break; // style name ended
                }
                else
                    sbStyleName.Append(stDisplayName[index]);

                index++;
            }

            while (index < stDisplayName.Length)
            {
                if (stDisplayName[index] == '(')
                {
                    index++;
                    break; // version number ended
                }
                else
                    sbVersionNumber.Append(stDisplayName[index]);

                index++;
            }

            while (index < stDisplayName.Length)
            {
                if (stDisplayName[index] == ')')
                {
                    index++;
                    break; // company ended
                }
                else
                    sbCompany.Append(stDisplayName[index]);

                index++;
            }

            // An empty or malformed version part makes the Version constructor throw, so parsing
            // fails and ident is null.
            try
            {
                ident = new VisualizationStyleIdentification(sbStyleName.ToString(),
                    sbCompany.ToString(),
                    new Version(sbVersionNumber.ToString()),
                    null,
                    null);
                return true;
            }
            catch
            {
                ident = null;
                return false;
            }
        }
    }
}
