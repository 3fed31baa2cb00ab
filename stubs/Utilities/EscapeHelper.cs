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
    }
}
