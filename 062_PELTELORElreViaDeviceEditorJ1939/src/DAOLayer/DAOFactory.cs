/*
 * Provides SQLite-backed data access for parameter groups and signals, chosen through a factory
 * keyed by an integer constant. Each DAO keeps its own lazily opened connection and builds its SQL
 * commands on first use. Later calls reuse those commands and only reset parameter values. Query
 * methods map rows by column position into ParameterGroup or Signal objects and swallow
 * exceptions, returning an empty or partial list or null. The PG DAO holds a signal DAO to fill a
 * group's signal list, and Close tears down commands, the nested DAO and the connection.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.Common;

namespace PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer
{
	public abstract class DAOFactory
	{
		/// <summary>
		/// The only identifier getDAOFactory recognises.
		/// </summary>
		public const int SQLITE = 1;

		public abstract IPGDAO GetPgDAO();

		public abstract ISignalDAO GetSignalDAO();

		/// <summary>
		/// Any other identifier yields null. The path is not checked here, only when a DAO first
		/// opens its connection.
		/// </summary>
		public static DAOFactory getDAOFactory(int whichFactory, string sDatabasePath)
		{
			switch (whichFactory)
			{
				case SQLITE:
					return new SQLiteDAOFactory(sDatabasePath);
				default:
					return null;
			}
		}
	}

	class SQLiteDAOFactory : DAOFactory
	{
		/// <summary>Path of the database file.</summary>
		private string _sDatabasePath = string.Empty;

		public SQLiteDAOFactory(string sDatabasePath)
		{
			_sDatabasePath = sDatabasePath;
		}

		/// <summary>
		/// Returns an open connection or null. Any exception, such as a missing file rejected by
		/// FailIfMissing, is swallowed rather than propagated.
		/// </summary>
		public static DbConnection CreateConnection(string sDatabasePath)
		{
			try
			{
				SQLiteConnection conn = new SQLiteConnection();
				SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
				connstr.DataSource = sDatabasePath;
				connstr.Pooling = true;	// using SQLiteConnectionPool for multiple reads without locks
				connstr.FailIfMissing = true;	// avoids creating new database files		
				conn.ConnectionString = connstr.ConnectionString;
				conn.Open();
				if (conn.State == ConnectionState.Open)
					return conn;
				else
					return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Each call creates a separate DAO with its own connection and command cache.
		/// </summary>
		public override IPGDAO GetPgDAO()
		{
			return new PG_DAO_SQLite(_sDatabasePath);
		}

		/// <summary>
		/// Returns a fresh, independent DAO on every call, like GetPgDAO.
		/// </summary>
		public override ISignalDAO GetSignalDAO()
		{
			return new Signal_DAO_SQLite(_sDatabasePath);
		}
	}

	/// <summary>
	/// Reads parameter groups and delegates signal loading to its own Signal_DAO_SQLite on the same
	/// database path.
	/// </summary>
	class PG_DAO_SQLite : IPGDAO
	{
		private string _sDatabasePath;
		/// <summary>
		/// Null until the first query, and set back to null by Close. If opening fails, it stays
		/// null, so the next query tries to open again.
		/// </summary>
		private SQLiteConnection _conn;
		private SQLiteCommand _getAllPGsStm;
        private SQLiteCommand _getPGByIDStm;
		private SQLiteCommand _FindByTextStm;
		private SQLiteCommand _getAllPGsConditionStm;
		private Signal_DAO_SQLite _SigDAO;
		/// <summary>
		/// Set only by Close and never reset, even though later queries still work.
		/// </summary>
		private bool _bIsClosed;

		#region Constructors...
		/// <summary>
		/// Opens nothing; the connection is created on the first query.
		/// </summary>
		public PG_DAO_SQLite(string sDatabasePath)
		{
			_sDatabasePath = sDatabasePath;
			_SigDAO = new Signal_DAO_SQLite(sDatabasePath);
		}
		#endregion

		/// <summary> Gets or sets the database connection. </summary>
		private SQLiteConnection DBConnection
		{
			get
			{
                // Lazy open: CreateConnection's null result is stored as is, so a failed open is
                // retried on the next access.
                if (_conn == null)
					_conn = (SQLiteConnection)(SQLiteDAOFactory.CreateConnection(_sDatabasePath));
				return _conn;
			}
			set
			{
				// Closes the current connection before replacing it. Close relies on this by
				// assigning null.
				if (_conn != null && _conn.State != ConnectionState.Closed)
					_conn.Close();
				_conn = value;
			}
		}

		/// <summary> 
		/// Returns all PGs from the database.
		/// </summary>
		public List<ParameterGroup> GetAllPGs()
		{
			List<ParameterGroup> list = new List<ParameterGroup>();
			SQLiteDataReader reader = null;

			try
			{
				// The command is rebuilt when missing, which is the case after Close nulls it.
				// Otherwise the cached command and its connection are reused.
				if (_getAllPGsStm == null || _getAllPGsStm.Connection == null)
				{
					_getAllPGsStm = new SQLiteCommand(this.DBConnection);
					_getAllPGsStm.CommandText = "SELECT * FROM PG";
				}

				// An exception during reading leaves the rows read so far in the list. A row
				// CreatePG cannot map is added as null.
				reader = _getAllPGsStm.ExecuteReader();
				while (reader.Read())
				{
					list.Add(CreatePG(reader));
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return list;
		}

        /// <summary>
        /// Returns all PGs within the specified range.
        /// </summary>
        public List<ParameterGroup> GetAllPGsByRange(uint uiPGNMin, uint uiPGNMax)
        {
			List<ParameterGroup> list = new List<ParameterGroup>();
			SQLiteDataReader reader = null;

			try
			{
				if (_getAllPGsConditionStm == null || _getAllPGsConditionStm.Connection == null)
				{
					_getAllPGsConditionStm = new SQLiteCommand(this.DBConnection);
					// Both bounds are inclusive. For example, 0xFE00 to 0xFEFF returns groups with
					// PGN 65024 through 65279.
					_getAllPGsConditionStm.CommandText = "SELECT * FROM PG WHERE PGN >= (?) AND PGN <= (?)";
					_getAllPGsConditionStm.Parameters.Add(new SQLiteParameter());
					_getAllPGsConditionStm.Parameters.Add(new SQLiteParameter());
				}
				// Values are set on every call because the command and its parameters are reused
				// between calls.
				_getAllPGsConditionStm.Parameters[0].Value = uiPGNMin.ToString();
				_getAllPGsConditionStm.Parameters[1].Value = uiPGNMax.ToString();

				reader = _getAllPGsConditionStm.ExecuteReader();
				while (reader.Read())
				{
					list.Add(CreatePG(reader));
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return list;
		}        
        
		public ParameterGroup FindPGByPGN(uint PGN)
		{
			SQLiteDataReader reader = null;
			try
			{
				if (_getPGByIDStm == null || _getPGByIDStm.Connection == null)
				{
					_getPGByIDStm = new SQLiteCommand(this.DBConnection);
					_getPGByIDStm.CommandText = "SELECT * FROM PG WHERE PGN = (?)";
					_getPGByIDStm.Parameters.Add(new SQLiteParameter());
				}
				// The parameter is reassigned on each call because the command is cached.
				_getPGByIDStm.Parameters[0].Value = PGN.ToString();

				reader = _getPGByIDStm.ExecuteReader();
				// Only the first matching row is used. No match, or any error, gives null.
				if (reader.Read())
					return CreatePG(reader);
				else
					// not found
					return null;
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return null;
		}

		/// <summary>
		/// Loads signals for each group in turn, all through the same signal DAO.
		/// </summary>
		public void LoadSignalRelations(List<ParameterGroup> list)
		{
			foreach (ParameterGroup PG in list)
			{
				LoadSignalRelations(PG);
			}
		}

		public void LoadSignalRelations(ParameterGroup PG)
		{
			// Close nulls the signal DAO, so it is recreated here to allow use after Close.
			if (_SigDAO == null)
				_SigDAO = new Signal_DAO_SQLite(_sDatabasePath);
			// FindSignalsByPGN returns a list even on failure, so SignalList is non-null
			// afterwards, though possibly empty.
			PG.SignalList = _SigDAO.FindSignalsByPGN(PG.uiPGN);
		}

		public List<ParameterGroup> FindByText(string stSearchText)
		{
			List<ParameterGroup> list = new List<ParameterGroup>();
			SQLiteDataReader reader = null;
			try
			{
				if (_FindByTextStm == null || _FindByTextStm.Connection == null)
				{
					_FindByTextStm = new SQLiteCommand(this.DBConnection);
					// The join through PG_Signal means a group without linked signals never
					// matches. DISTINCT removes the duplicates produced when several of a group's
					// signals match. The five columns are in the order CreatePG reads them.
					_FindByTextStm.CommandText = "SELECT DISTINCT pg.pgn, pg.name, pg.description, pg.length, pg.priority FROM PG, PG_Signal, Signal ";
                    _FindByTextStm.CommandText += "where pg.pgn = pg_signal.pgn and pg_signal.spn = signal.spn and ";
					_FindByTextStm.CommandText += "(pg.pgn LIKE (?) OR pg.name LIKE (?) or pg.Description LIKE (?) or signal.spn LIKE (?) or signal.name LIKE (?))";
                    for (int i = 0; i < 5; i++)
                    {
                        _FindByTextStm.Parameters.Add(new SQLiteParameter());
                    }
				}
				// The same text fills all five placeholders, and no wildcards are added. A search
				// matches whole values unless the caller includes % itself, as in "EEC%".
				for (int i = 0; i < 5; i++)
				{
					_FindByTextStm.Parameters[i].Value = stSearchText;
				}

				reader = _FindByTextStm.ExecuteReader();
				while (reader.Read())
				{
					list.Add(CreatePG(reader));
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return list;
		}

		public void Close()
		{
			// Sets the flag before releasing resources. A later query rebuilds its command and
			// reopens the connection regardless of the flag.
			_bIsClosed = true;
			if (_getAllPGsStm != null)
			{
				_getAllPGsStm.Dispose();
				_getAllPGsStm = null;
			}
			if (_getPGByIDStm != null)
			{
				_getPGByIDStm.Dispose();
				_getPGByIDStm = null;
			}
			if (_FindByTextStm != null)
			{
				_FindByTextStm.Dispose();
				_FindByTextStm = null;
			}
			if (_getAllPGsConditionStm != null)
			{
				_getAllPGsConditionStm.Dispose();
				_getAllPGsConditionStm = null;
			}
			if (_SigDAO != null)
			{
				_SigDAO.Close();
				_SigDAO = null;
			}
			// Goes through the DBConnection setter, which closes the open connection before
			// clearing it.
			DBConnection = null;
		}

		#region Aux Methods...

		public bool IsClosed()
		{
			return _bIsClosed;
		}

		/// <summary>
		/// Reads columns 0 to 4 by position. Any read failure, such as a NULL in a text column,
		/// returns null instead of throwing.
		/// </summary>
		private ParameterGroup CreatePG(SQLiteDataReader reader)
		{
			try
			{
				ParameterGroup PG = new ParameterGroup();
				// The integer PGN is cast to uint without a range check.
				PG.uiPGN = (uint)reader.GetInt32(0);
				PG.sName = reader.GetString(1);
				PG.sDescription = reader.GetString(2);
				PG.usLength = (ushort)reader.GetInt32(3);
				PG.byPriority = reader.GetByte(4);
				return PG;
			}
			catch
			{
				return null;
			}
		}
		#endregion
	}

	/// <summary>
	/// Follows the same lazy connection, cached command and swallowed error pattern as
	/// PG_DAO_SQLite.
	/// </summary>
	class Signal_DAO_SQLite : ISignalDAO
	{
		private bool _bIsClosed;
		private string _sDatabasePath;
		private SQLiteConnection _conn;
		private SQLiteCommand _getAllSignalsStm;
		private SQLiteCommand _getSignalByIDStm;
		private SQLiteCommand _getSignalsByPGStm;
		private SQLiteCommand _getSPNsByPGStm;
		private SQLiteCommand _FindByTextStm;

		#region Constructors...
		public Signal_DAO_SQLite(string sDatabasePath)
		{
			_sDatabasePath = sDatabasePath;
		}
		#endregion

		/// <summary> Gets or sets the database connection. </summary>
		private SQLiteConnection DBConnection
		{
			get
			{
                // Opens on first use and keeps a failed open retryable by leaving the field null.
                if (_conn == null)
					_conn = (SQLiteConnection)(SQLiteDAOFactory.CreateConnection(_sDatabasePath));
				return _conn;
			}
			set
			{
				// Closes the connection before replacing it. Close passes null here.
				if (_conn != null && _conn.State != ConnectionState.Closed)
					_conn.Close();
				_conn = value;
			}
		}

		/// <summary> 
		/// Returns all signals from the database.
		/// </summary>
		public List<Signal> GetAllSignals()
		{
			List<Signal> list = new List<Signal>();
			SQLiteDataReader reader = null;
			try
			{
				// Rebuilt only when missing, which is the case after Close nulls it.
				if (_getAllSignalsStm == null || _getAllSignalsStm.Connection == null)
				{
					_getAllSignalsStm = new SQLiteCommand(this.DBConnection);
					_getAllSignalsStm.CommandText = "SELECT * FROM Signal";
				}

				reader = _getAllSignalsStm.ExecuteReader();
				while (reader.Read())
				{
					// Relies on the Signal table's column order matching CreateSignal's positional
					// reads. A row that fails mapping is added as null.
					list.Add(CreateSignal(reader));
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			return list;
		}

		public Signal FindSignalBySPN(uint SPN)
		{
			SQLiteDataReader reader = null;
			try
			{
				if (_getSignalByIDStm == null || _getSignalByIDStm.Connection == null)
				{
					_getSignalByIDStm = new SQLiteCommand(this.DBConnection);
					_getSignalByIDStm.CommandText = "SELECT * FROM Signal WHERE SPN = (?)";
					_getSignalByIDStm.Parameters.Add(new SQLiteParameter());
				}
				// Reassigned on each call because the command is reused.
				_getSignalByIDStm.Parameters[0].Value = SPN.ToString();

				reader = _getSignalByIDStm.ExecuteReader();
				// Returns the first match, or null when nothing matches or an error occurs.
				if (reader.Read())
					return CreateSignal(reader);
				else
					// not found
					return null;
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return null;
		}

		public List<Signal> FindSignalsByPGN(uint PGN)
		{
			List<Signal> list = new List<Signal>();
			SQLiteDataReader reader = null;
			try
			{
				if (_getSignalsByPGStm == null || _getSignalsByPGStm.Connection == null)
				{
					_getSignalsByPGStm = new SQLiteCommand(this.DBConnection);
					_getSignalsByPGStm.CommandText = "SELECT Signal.SPN, Signal.Name, Signal.Description, Signal.Unit, ";
					_getSignalsByPGStm.CommandText += "Signal.BigEndian, Signal.BitLength, Signal.DataType, Signal.Min, Signal.Max, Signal.Scaling, ";
					// Lists the first eleven columns in CreateSignal's order and appends BitPos as
					// column 11. Results are sorted by bit position within the group.
					_getSignalsByPGStm.CommandText += "Signal.Offset, PG_Signal.BitPos FROM Signal, PG_Signal WHERE PGN = (?) AND Signal.SPN = PG_Signal.SPN ORDER BY PG_Signal.BitPos";
					_getSignalsByPGStm.Parameters.Add(new SQLiteParameter());
				}
				_getSignalsByPGStm.Parameters[0].Value = PGN.ToString();

				reader = _getSignalsByPGStm.ExecuteReader();
				while (reader.Read())
				{
                    Signal signal = CreateSignal(reader);
                    // Unlike the other list methods, rows that fail mapping are skipped rather
                    // than added as null.
                    if (null != signal)
					{
						signal.Link = new Signal.PGLink();
						// Records where the signal sits in the queried group and which group that
						// is.
						signal.Link.usBitPos = (ushort)reader.GetInt16(11);
						signal.Link.uiPGN = PGN;

						list.Add(signal);
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return list;
		}

		public List<Signal> FindByText(string stSearchText)
		{
			List<Signal> list = new List<Signal>();
			SQLiteDataReader reader = null;
			try
			{
				if (_FindByTextStm == null || _FindByTextStm.Connection == null)
				{
					_FindByTextStm = new SQLiteCommand(this.DBConnection);
					_FindByTextStm.CommandText = "SELECT * FROM Signal WHERE (spn LIKE (?) or name LIKE (?))";
					for (int i = 0; i < 2; i++)
					{
						_FindByTextStm.Parameters.Add(new SQLiteParameter());
					}
				}
				// One search text fills both placeholders, matched with LIKE against SPN and name
				// without added wildcards.
				for (int i = 0; i < 2; i++)
				{
					_FindByTextStm.Parameters[i].Value = stSearchText;
				}

				reader = _FindByTextStm.ExecuteReader();
				while (reader.Read())
				{
					list.Add(CreateSignal(reader));
				}
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return list;
		}

		public void Close()
		{
			// Marks the DAO closed. Later queries still rebuild their commands and reopen the
			// connection.
			_bIsClosed = true;
			if (_getAllSignalsStm != null)
			{
				_getAllSignalsStm.Dispose();
				_getAllSignalsStm = null;
			}
			if (_getSignalByIDStm != null)
			{
				_getSignalByIDStm.Dispose();
				_getSignalByIDStm = null;
			}
			if (_getSignalsByPGStm != null)
			{
				_getSignalsByPGStm.Dispose();
				_getSignalsByPGStm = null;
			}
			if (_getSPNsByPGStm != null)
			{
				_getSPNsByPGStm.Dispose();
				_getSPNsByPGStm = null;
			}
			if (_FindByTextStm != null)
			{
				_FindByTextStm.Dispose();
				_FindByTextStm = null;
			}
			// The setter closes the open connection before clearing it.
			DBConnection = null;
		}

		#region Aux Methods...
		public bool IsClosed()
		{
			return _bIsClosed;
		}

		/// <summary>
		/// Reads columns 0 to 10 by position, so both SELECT * and the explicit column list in
		/// FindSignalsByPGN must keep this order. Any failure returns null.
		/// </summary>
		private Signal CreateSignal(SQLiteDataReader reader)
		{
			try
			{
				Signal signal = new Signal();
				signal.uiSPN = (uint)reader.GetInt32(0);
				signal.sName = reader.GetString(1);
				signal.sDescription = reader.GetString(2);
				signal.sUnit = reader.GetString(3);
				signal.bBigEndian = reader.GetBoolean(4);
				signal.usBitSize = (ushort)reader.GetInt16(5);
				// The stored byte is cast straight to the enum without checking that it names a
				// defined value.
				signal.eDatatype = (J1939Datatype)reader.GetByte(6);
				signal.dMin = reader.GetDouble(7);
				signal.dMax = reader.GetDouble(8);
				signal.dScaling = reader.GetDouble(9);
				signal.dOffset = reader.GetDouble(10);
				return signal;
			}
			catch
			{
				return null;
			}
		}
		#endregion
	}
}
