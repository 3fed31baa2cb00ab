using System;
using System.Collections.Generic;
using System.Text;

using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This helper masks control characters and quotes in the values of the recipe file.
    /// Masking characters are doubled, except where they start a $N or $R.
    /// \t &gt; $T
    /// \f &gt; $P
    /// \" &gt; $"
    /// \' &gt; $'
    /// </summary>
    static class StringMaskHelper
    {
        private const string MaskingChar = "$";

        static StringMaskHelper()
        {
            // Keys are the raw characters, and values are the letters written after $.
            s_dictMaskedStrings.Add("\f", "P");
            s_dictMaskedStrings.Add("\t", "T");
            s_dictMaskedStrings.Add("\"", "\"");
            s_dictMaskedStrings.Add("'", "'");
        }

        /// <summary>
        /// masks &#x0c; to $P
        /// masks &#x09; to $T
        /// masks quotes inside the value; enclosing quotes of string literals are kept
        /// </summary>
        /// <param name="st">An unmasked string</param>
        /// <param name="bMaskLineBreaksToo">True, when $R and $N should be masked too.</param>
        /// <returns>A masked string</returns>
        /// <remarks>Note: never mask unicode character, as long as we don't mask into ascii</remarks>
        public static string MaskString(string st, bool bMaskLineBreaksToo)
        {
            if (String.IsNullOrEmpty(st))
                return st;

            // Enclosing quotes are removed before masking so they do not become $' or $", and they
            // are put back afterwards.
            char cEnclosingQuote = '\0'; // zero for "no enclosing quote"
            // in case of string literals: remove enclosing quotes, and restore them in the end
            if (st.Length >= 2 && (st.StartsWith("'") && st.EndsWith("'") || st.StartsWith("\"") && st.EndsWith("\"")))
            {
                cEnclosingQuote = st[0];
                st = st.Substring(1, st.Length - 2);
            }

            // $ is doubled before the table runs. In the reverse order, the $ of every inserted
            // $T, $P, $" and $' would be doubled as well. For example, "a$b" followed by a tab
            // becomes "a$$b$T".
            SafeReplaceMaskChars(ref st, bMaskLineBreaksToo);
            foreach (KeyValuePair<string, string> p in s_dictMaskedStrings)
                st = st.Replace(p.Key, MaskingChar + p.Value);

            if (cEnclosingQuote != '\0')
                st = cEnclosingQuote + st + cEnclosingQuote;

            return st;
        }

        /// <summary>
        /// Masks the masking chars in a safe manner, keeping $N and $R and otherwise masking $$ instead of $
        /// </summary>
        /// <param name="st">The string to mask</param>
        private static void SafeReplaceMaskChars(ref string st, bool bMaskLineBreaksToo)
        {
            Debug.Assert(st != null);
            StringBuilder sb = new StringBuilder(st.Length);

            // first rebuild all masking $ -characters that are not part of a $N or $R
            int iLastMaskingCharIndex = -1;
            while (true)
            {
                // The search starts just after the previous $. The initial -1 starts it at index
                // 0.
                int iMaskingCharIndex = st.IndexOf(MaskingChar, iLastMaskingCharIndex + 1);
                if (iMaskingCharIndex >= 0)
                {
                    sb.Append(st.Substring(iLastMaskingCharIndex + 1, iMaskingCharIndex - iLastMaskingCharIndex - 1));

                    // A trailing $ is always doubled, and so is every $ when line breaks are to be
                    // masked. Otherwise a $ before n, N, r or R stays single, so "$N" stays "$N".
                    if (iMaskingCharIndex == st.Length - 1 || bMaskLineBreaksToo ||
                        (st[iMaskingCharIndex + 1] != 'n'
                        && st[iMaskingCharIndex + 1] != 'N'
                        && st[iMaskingCharIndex + 1] != 'r'
                        && st[iMaskingCharIndex + 1] != 'R'
                        ))
                    {
                        // no special kind -> mask as is
                        sb.Append(MaskingChar);
                        sb.Append(MaskingChar);
                    }
                    else
                    {
                        // we interpret a masking char in the folowing chars as newline, so we only replace once.
                        sb.Append(MaskingChar);
                    }
                }
                else
                {
                    // Appends the tail after the last $, or the whole string when there is none.
                    sb.Append(st.Substring(iLastMaskingCharIndex + 1));
                    break;
                }
                iLastMaskingCharIndex = iMaskingCharIndex;
            }
            st = sb.ToString();
        }

        /// <summary>
        /// unmasks $T to &#x09;
        /// unmasks $P to &#x0c;
        /// unmasks $" and $' to the quotes
        /// unmasks $$ to $
        /// </summary>
        /// <param name="st"></param>
        public static string UnmaskString(string st)
        {
            if (String.IsNullOrEmpty(st))
                return st;

            // $N and $R are not in the table and stay as written.
            // The string is read from left to right, so the second $ of a $$ never starts a $T, $P, $" or $'.
            StringBuilder sb = new StringBuilder(st.Length);
            for (int i = 0; i < st.Length; i++)
            {
                string stUnmasked = null;
                if (st[i] == MaskingChar[0] && i + 1 < st.Length)
                {
                    string stNext = st[i + 1].ToString();
                    if (stNext == MaskingChar)
                        stUnmasked = MaskingChar;
                    foreach (KeyValuePair<string, string> p in s_dictMaskedStrings)
                        if (p.Value == stNext)
                            stUnmasked = p.Key;
                }
                if (stUnmasked != null)
                {
                    sb.Append(stUnmasked);
                    i++;
                }
                else
                    sb.Append(st[i]);
            }
            st = sb.ToString();

            return st;
        }

        static Dictionary<string, string> s_dictMaskedStrings = new Dictionary<string, string>();
    }

}
