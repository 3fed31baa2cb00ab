// Part of the stand-in for the platform: the interface ISQLitePreparedStatement of the visualization (part 073 names it; no part
// defines it), as far as it is used.
using System.Data.SQLite;

namespace PELTELOR.ElreVia.SQLite3
{
    /// <summary>Called when the wrapper no longer needs the bytes bound to a statement.</summary>
    public delegate void Destructor();

    public interface ISQLitePreparedStatement
    {
        /// <summary>Binds bytes to the ?-marker at nIndex (from 1 on).</summary>
        void BindBlob(int nIndex, byte[] data, Destructor destructor);

        /// <summary>Runs the statement (and then releases it).</summary>
        void Execute();
    }

    internal class SQLitePreparedStatement : ISQLitePreparedStatement
    {
        private readonly SQLiteCommand _cmd;
        private readonly System.Collections.Generic.SortedDictionary<int, byte[]> _blobs = new System.Collections.Generic.SortedDictionary<int, byte[]>();
        private Destructor _destructors;

        internal SQLitePreparedStatement(SQLiteCommand cmd)
        {
            _cmd = cmd;
        }

        public void BindBlob(int nIndex, byte[] data, Destructor destructor)
        {
            _blobs[nIndex] = data;
            _destructors += destructor;
        }

        public void Execute()
        {
            try
            {
                // Positional markers: the parameters are added in the order of their indexes.
                foreach (byte[] data in _blobs.Values)
                    _cmd.Parameters.Add(new SQLiteParameter(System.Data.DbType.Binary) { Value = data });
                _cmd.ExecuteNonQuery();
            }
            finally
            {
                _cmd.Dispose();
                if (_destructors != null)
                    _destructors();
            }
        }
    }
}
