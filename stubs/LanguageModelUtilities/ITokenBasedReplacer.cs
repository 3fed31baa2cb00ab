// Part of the stand-in for the platform: the token based replacer (TypeGuid {5AD43649-...}) that
// replaces whole identifiers in IEC text, outside string literals and comments.
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    public interface ITokenBasedReplacer
    {
        /// <summary>The text with each identifier equal to stToReplace (case-insensitive) replaced by stReplacement.</summary>
        string ReplaceTokenInString(string stOrg, string stToReplace, string stReplacement);

        /// <summary>Whether the text has an identifier equal to stToken (case-insensitive), strings and comments left out.</summary>
        bool ContainsTokenInString(string stOrg, string stToken);
    }

    [TypeGuid("{5AD43649-7A58-4136-9D10-E30374E5B9C5}")]
    public class TokenBasedReplacer : ITokenBasedReplacer
    {
        public bool ContainsTokenInString(string stOrg, string stToken)
        {
            if (string.IsNullOrEmpty(stOrg) || string.IsNullOrEmpty(stToken))
                return false;
            int i = 0;
            while (i < stOrg.Length)
            {
                char c = stOrg[i];
                if (c == '\'' || c == '"')
                {
                    int end = stOrg.IndexOf(c, i + 1);
                    i = end < 0 ? stOrg.Length : end + 1;
                }
                else if (c == '(' && i + 1 < stOrg.Length && stOrg[i + 1] == '*')
                {
                    int end = stOrg.IndexOf("*)", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? stOrg.Length : end + 2;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < stOrg.Length && (char.IsLetterOrDigit(stOrg[i]) || stOrg[i] == '_'))
                        i++;
                    if (string.Equals(stOrg.Substring(start, i - start), stToken, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                else
                {
                    i++;
                }
            }
            return false;
        }

        public string ReplaceTokenInString(string stOrg, string stToReplace, string stReplacement)
        {
            if (string.IsNullOrEmpty(stOrg) || string.IsNullOrEmpty(stToReplace))
                return stOrg;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < stOrg.Length)
            {
                char c = stOrg[i];
                if (c == '\'' || c == '"')
                {
                    int end = stOrg.IndexOf(c, i + 1);
                    end = end < 0 ? stOrg.Length : end + 1;
                    sb.Append(stOrg, i, end - i);
                    i = end;
                }
                else if (c == '(' && i + 1 < stOrg.Length && stOrg[i + 1] == '*')
                {
                    int end = stOrg.IndexOf("*)", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? stOrg.Length : end + 2;
                    sb.Append(stOrg, i, end - i);
                    i = end;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < stOrg.Length && (char.IsLetterOrDigit(stOrg[i]) || stOrg[i] == '_'))
                        i++;
                    string stToken = stOrg.Substring(start, i - start);
                    sb.Append(string.Equals(stToken, stToReplace, StringComparison.OrdinalIgnoreCase) ? stReplacement : stToken);
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }
    }
}
