// Part of the stand-in for the platform: the platform's string builder (the work of a StringBuilder under
// its own name).
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>
    /// Wraps one StringBuilder and passes each call on to it; every editing method returns this
    /// instance so that calls can be chained, and both AppendLine overloads append
    /// Environment.NewLine.
    /// </summary>
    public class LStringBuilder
    {
        private readonly StringBuilder _sb;

        public LStringBuilder()
        {
            _sb = new StringBuilder();
        }

        public LStringBuilder(int capacity)
        {
            _sb = new StringBuilder(capacity);
        }

        public LStringBuilder(string value)
        {
            _sb = new StringBuilder(value);
        }

        public int Length
        {
            get { return _sb.Length; }
            set { _sb.Length = value; }
        }

        public char this[int index]
        {
            get { return _sb[index]; }
            set { _sb[index] = value; }
        }

        public LStringBuilder Remove(int startIndex, int length)
        {
            _sb.Remove(startIndex, length);
            return this;
        }

        public LStringBuilder Append(string value)
        {
            _sb.Append(value);
            return this;
        }

        public LStringBuilder Append(char value, int repeatCount)
        {
            _sb.Append(value, repeatCount);
            return this;
        }

        public LStringBuilder AppendLine()
        {
            return Append(System.Environment.NewLine);
        }

        public LStringBuilder AppendLine(string value)
        {
            return Append(value).Append(System.Environment.NewLine);
        }

        public LStringBuilder Append(char value)
        {
            _sb.Append(value);
            return this;
        }

        public LStringBuilder Append(object value)
        {
            _sb.Append(value);
            return this;
        }

        public LStringBuilder AppendFormat(string format, params object[] args)
        {
            _sb.AppendFormat(format, args);
            return this;
        }

        public LStringBuilder Insert(int index, string value)
        {
            _sb.Insert(index, value);
            return this;
        }

        public override string ToString()
        {
            return _sb.ToString();
        }
    }
}
