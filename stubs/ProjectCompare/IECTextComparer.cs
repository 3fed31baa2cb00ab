// Part of the stand-in for the platform: the IEC text comparer of the project compare ({0DE75C6C-...}),
// which the declaration and ST comparers (parts 077, 144) create by GUID.
using System.Text;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.ProjectCompare
{
    /// <summary>
    /// Compares two IEC texts; with bIgnoreComments the comments ((* *), /* */, //) don't count, with
    /// bIgnoreWhitespace whitespace counts only where it separates two words. String literals stay as they are.
    /// </summary>
    [TypeGuid("{0DE75C6C-57AC-4718-806D-B36009CA45DE}")]
    public class IECTextComparer : IIECTextComparer
    {
        public bool CheckEquality(string stLeft, string stRight, bool bIgnoreWhitespace, bool bIgnoreComments)
        {
            return Normalize(stLeft ?? string.Empty, bIgnoreWhitespace, bIgnoreComments) == Normalize(stRight ?? string.Empty, bIgnoreWhitespace, bIgnoreComments);
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private static string Normalize(string st, bool bIgnoreWhitespace, bool bIgnoreComments)
        {
            StringBuilder sb = new StringBuilder(st.Length);
            bool bPendingSpace = false;
            int i = 0;
            while (i < st.Length)
            {
                char c = st[i];
                if (bIgnoreComments && c == '(' && i + 1 < st.Length && st[i + 1] == '*')
                {
                    int nEnd = st.IndexOf("*)", i + 2);
                    i = nEnd < 0 ? st.Length : nEnd + 2;
                    bPendingSpace = true;
                    continue;
                }
                if (bIgnoreComments && c == '/' && i + 1 < st.Length && st[i + 1] == '*')
                {
                    int nEnd = st.IndexOf("*/", i + 2);
                    i = nEnd < 0 ? st.Length : nEnd + 2;
                    bPendingSpace = true;
                    continue;
                }
                if (bIgnoreComments && c == '/' && i + 1 < st.Length && st[i + 1] == '/')
                {
                    while (i < st.Length && st[i] != '\n')
                        i++;
                    continue;
                }
                if (bIgnoreWhitespace && char.IsWhiteSpace(c))
                {
                    bPendingSpace = true;
                    i++;
                    continue;
                }
                if (bPendingSpace)
                {
                    if (!bIgnoreWhitespace || (sb.Length > 0 && IsWordChar(sb[sb.Length - 1]) && IsWordChar(c)))
                        sb.Append(' ');
                    bPendingSpace = false;
                }
                if (c == '\'' || c == '"')
                {
                    int nEnd = st.IndexOf(c, i + 1);
                    nEnd = nEnd < 0 ? st.Length : nEnd + 1;
                    sb.Append(st, i, nEnd - i);
                    i = nEnd;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }
    }
}
