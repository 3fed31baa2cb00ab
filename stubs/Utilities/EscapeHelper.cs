// Part of the stand-in for the platform: makes a text usable as a part of a file name
// (PELTELOR.ElreVia.Utilities.EscapeHelper).
using System.IO;
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
    public static class EscapeHelper
    {
        /// <summary>Writes '%' and each character that a file name can't hold as '%' and its two hex digits.</summary>
        public static string EscapePathChars(string stText)
        {
            if (stText == null)
                return null;
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(stText.Length);
            foreach (char c in stText)
            {
                if (c == '%' || c == '\\' || c == '/' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || System.Array.IndexOf(invalid, c) >= 0)
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Writes '%' and each of the given characters as '%' and its two hex digits.</summary>
        public static string Escape(string stText, params char[] chars)
        {
            if (stText == null)
                return null;
            StringBuilder sb = new StringBuilder(stText.Length);
            foreach (char c in stText)
            {
                if (c == '%' || System.Array.IndexOf(chars, c) >= 0)
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Reads each '%' with two hex digits back as its character.</summary>
        public static string Unescape(string stText)
        {
            if (stText == null)
                return null;
            StringBuilder sb = new StringBuilder(stText.Length);
            for (int i = 0; i < stText.Length; i++)
            {
                int n;
                if (stText[i] == '%' && i + 2 < stText.Length && int.TryParse(stText.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out n))
                {
                    sb.Append((char)n);
                    i += 2;
                }
                else
                    sb.Append(stText[i]);
            }
            return sb.ToString();
        }
    }
}
