// Part of the stand-in for the platform: its SQLite3 wrapper, the rows that a statement returned.
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.SQLite3
{
    public interface ISQLiteResultSet : IEnumerable<SQLiteResultRow>, IDisposable
    {
        bool HasRows { get; }
    }

    internal class SQLiteResultSet : ISQLiteResultSet
    {
        internal readonly List<SQLiteResultRow> Rows = new List<SQLiteResultRow>();

        public bool HasRows
        {
            get { return Rows.Count > 0; }
        }

        public IEnumerator<SQLiteResultRow> GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Rows.Clear();
        }
    }
}
