/*
 * Accumulates compile errors as text lines made of a position directive and an error directive,
 * one line per AddError call, and returns the collected text through ErrorText.
 */
using System.Text;
using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Hilfsklasse zum Sammeln von Fehlern.
    /// </summary>
    internal class ErrorCollector
    {
        private StringBuilder _sb = new StringBuilder();

        public void AddError(long lPosition, string stErrorMessage)
        {
            if (stErrorMessage == null)
            {
                throw new ArgumentNullException("stErrorMessage");
            }
            // Example: AddError(12, "can't") appends {p 12}{error 'can t' show_compile}; the
            // doubled braces produce literal braces, and apostrophes become spaces so the message
            // cannot end the quoted string early.
            _sb.AppendLine(string.Format(
                "{{p {0}}}{{error '{1}' show_compile}}",
                lPosition, stErrorMessage.Replace('\'', ' ')));
        }

        public string ErrorText
        {
            get
            {
                return _sb.ToString();
            }
        }
    }
}
