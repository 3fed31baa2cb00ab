// Part of the stand-in for the platform: its SQLite3 wrapper, one row of a result, its values as text.
namespace PELTELOR.ElreVia.SQLite3
{
    public class SQLiteResultRow
    {
        private readonly string[] _values;

        internal SQLiteResultRow(string[] values)
        {
            _values = values;
        }

        public string GetValue(int nColumn)
        {
            return _values[nColumn];
        }
    }
}
