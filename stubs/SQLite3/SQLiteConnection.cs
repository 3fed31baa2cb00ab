// Part of the stand-in for the platform: its SQLite3 wrapper, a connection to a database file. It
// hands the work on to System.Data.SQLite (NuGet Stub.System.Data.SQLite.Core.NetStandard 1.0.119,
// the provider that System.Data.SQLite.Core brings; its native SQLite.Interop is copied to bin/).
using System;
using System.Data.SQLite;

namespace PELTELOR.ElreVia.SQLite3
{
    public class SQLiteConnection : IDisposable
    {
        private System.Data.SQLite.SQLiteConnection _conn;

        /// <summary>Opens the database file, which is created if it does not exist.</summary>
        public SQLiteConnection(string stDatabaseFile)
        {
            _conn = new System.Data.SQLite.SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = stDatabaseFile }.ConnectionString);
            _conn.Open();
        }

        /// <summary>Runs a script of several statements.</summary>
        public void ExecuteBatch(string stScript)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(stScript, _conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>Runs one statement; its rows, read at once, as text (null for NULL).</summary>
        public ISQLiteResultSet ExecuteSql(string stSql)
        {
            SQLiteResultSet rs = new SQLiteResultSet();
            using (SQLiteCommand cmd = new SQLiteCommand(stSql, _conn))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string[] values = new string[reader.FieldCount];
                    object[] raw = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        raw[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        values[i] = raw[i] == null ? null : Convert.ToString(raw[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    rs.Rows.Add(new SQLiteResultRow(values, raw));
                }
            }
            return rs;
        }

        /// <summary>A statement whose ? markers are bound (from 1 on) before it is executed.</summary>
        public ISQLitePreparedStatement PrepareStatement(string stSql)
        {
            return new SQLitePreparedStatement(new SQLiteCommand(stSql, _conn));
        }

        public void Close()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
