// Part of the stand-in for the platform: finds the bounds of the word (identifier) around an offset
// of a text line.
using System;

namespace PELTELOR.ElreVia.Utilities
{
    public static class TextUtilities
    {
        /// <summary>Letters, digits and '_' make words, and the extra characters where given.</summary>
        private static bool IsWordChar(char c, char[] extraWordChars)
        {
            return char.IsLetterOrDigit(c) || c == '_' || (extraWordChars != null && Array.IndexOf(extraWordChars, c) >= 0);
        }

        /// <summary>The offset where the word that ends at or runs over nOffset starts.</summary>
        public static int FindWordStart(string stText, int nOffset)
        {
            return FindWordStart(stText, nOffset, null);
        }

        public static int FindWordStart(string stText, int nOffset, char[] extraWordChars)
        {
            int i = Math.Max(0, Math.Min(nOffset, stText.Length));
            while (i > 0 && IsWordChar(stText[i - 1], extraWordChars))
                i--;
            return i;
        }

        /// <summary>The offset just past the word that runs on from nOffset.</summary>
        public static int FindWordEnd(string stText, int nOffset)
        {
            return FindWordEnd(stText, nOffset, null);
        }

        public static int FindWordEnd(string stText, int nOffset, char[] extraWordChars)
        {
            int i = Math.Max(0, Math.Min(nOffset, stText.Length));
            while (i < stText.Length && IsWordChar(stText[i], extraWordChars))
                i++;
            return i;
        }

        /// <summary>The number of whitespace characters at the start of the text.</summary>
        public static int GetLeadingWhitespace(string stText)
        {
            int i = 0;
            while (i < stText.Length && char.IsWhiteSpace(stText[i]))
                i++;
            return i;
        }

        /// <summary>The number of whitespace characters at the end of the text (0 for an all-blank text, whose
        /// whitespace GetLeadingWhitespace counts).</summary>
        public static int GetTrailingWhitespace(string stText)
        {
            int i = stText.Length;
            while (i > 0 && char.IsWhiteSpace(stText[i - 1]))
                i--;
            return i == 0 ? 0 : stText.Length - i;
        }
    }
}
