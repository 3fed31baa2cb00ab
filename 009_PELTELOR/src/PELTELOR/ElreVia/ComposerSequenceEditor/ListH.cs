/*
 * Copies sequences into lists and renders them as bracketed, comma-separated text, which the
 * parser helpers use to list the accepted names in their error messages.
 */
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    internal static class ListH
    {
        /// <summary>
        /// Creates a list.
        /// </summary>
        public static List<T> Create<T>(IEnumerable<T> e)
        {
            return new List<T>(e);
        }
                        
        /// <summary>
        /// Converts a list to a string.
        /// </summary>
        public static string ToStr<T>(IEnumerable<T> ts)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("[ ");
            bool bFirst = true;
            // For the elements 1 and 2 this produces "[ 1, 2 ]", and an empty sequence produces "[
            // ]" with two spaces.
            foreach (T t in ts)
            {
                if (bFirst)
                    bFirst = false;
                else
                    sb.Append(", ");

                // Each element's ToString is called directly, so a null element throws
                // NullReferenceException.
                sb.Append(t.ToString());
            }
            sb.Append(" ]");

            return sb.ToString();
        }
    }
}
