/*
 * Collects generated code line by line in a StringBuilder. Every append formats its arguments with
 * String.Format and ends with a line break, and AppendAssign also puts Prefix in front when one is
 * set. Result and ToString both return everything written so far.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Trace
{
    using System;
    using System.Text;

    /// <summary>
    /// Represents a code writer.
    /// </summary>
    public class CodeWriter
    {
        private String _stPrefix;
        private StringBuilder _sb = new StringBuilder();

        internal CodeWriter()
        {
        }

        internal String Result
        {
            get
            {
                return _sb.ToString();
            }
        }

        internal String Prefix
        {
            get
            {
                return _stPrefix;
            }
            set
            {
                _stPrefix = value;
            }
        }

        internal void AppendWithoutPrefix(String stFormat, params Object[] args)
        {
            _sb.AppendLine(String.Format(stFormat, args));
        }

        internal void AppendAssign(String stFormat, params Object[] args)
        {
            // A null Prefix means the line is written without any prefix.
            if (_stPrefix != null)
            {
                _sb.Append(_stPrefix);
            }
            _sb.AppendLine(String.Format(stFormat, args));
        }

        /// <summary>
        /// Returns the current result.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return Result;
        }
    }
}
