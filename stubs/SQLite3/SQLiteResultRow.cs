// Part of the stand-in for the platform: its SQLite3 wrapper, one row of a result, its values as text.
namespace PELTELOR.ElreVia.SQLite3
{
    public class SQLiteResultRow
    {
        private readonly string[] _values;
        private readonly object[] _raw;

        internal SQLiteResultRow(string[] values)
            : this(values, values)
        {
        }

        internal SQLiteResultRow(string[] values, object[] raw)
        {
            _values = values;
            _raw = raw;
        }

        /// <summary>The column's value as bytes (a text value as its UTF-8 bytes; null for NULL).</summary>
        public byte[] GetBlobValue(int nColumn)
        {
            object value = _raw[nColumn];
            if (value == null || value is byte[])
                return (byte[])value;
            return System.Text.Encoding.UTF8.GetBytes(_values[nColumn]);
        }

        /// <summary>The column's value as a 64-bit integer (0 for NULL).</summary>
        public long GetLongValue(int nColumn)
        {
            object value = _raw[nColumn];
            return value == null ? 0L : System.Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public string GetValue(int nColumn)
        {
            return _values[nColumn];
        }
    }
}
