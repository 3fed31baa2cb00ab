/*
 * Keeps generated visualization XML, per-visualization variable and expression lists, and the
 * style used per visualization manager in a SQLite database file placed next to the primary
 * project. The constructor opens that file and builds the tables plus one version row only when
 * the file did not exist yet. CheckVersion compares that row with VERSION, and InvalidateAll drops
 * and recreates every table. The IsUpToDate overloads pair with the Insert and Update methods:
 * NotFound means no row exists for the key, so only an insert fits, while UpdateRequired means a
 * row exists for an update to overwrite.
 */
using System;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.SQLite3;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
		/// <summary>
		/// Cache for the XML documents of visualizations and their variable lists, and for the style used
		/// per visualization manager. The data is kept in a database file beside the primary project.
		/// </summary>
		internal sealed class WebVisuXmlCache : IDisposable
		{
			/// <summary>
			/// Schema number written by CreateTables; CheckVersion reports UpdateRequired for any
			/// file holding a different number, such as 2.
			/// </summary>
			private const
			long
				VERSION = 3;

			/// <summary>
			/// The key includes the manager guid, so one visualization can hold a separate cached
			/// XML per visualization manager; timestamp stores the object timestamp the XML was
			/// built from.
			/// </summary>
			private const
			string SQL_CREATE_TABLE_VISU = "CREATE TABLE visualization (projectid VARCHAR NOT NULL, visualobjectguid VARCHAR NOT NULL, visumgrguid VARCHAR NOT NULL, xmlfile BLOB, timestamp BIGINT, PRIMARY KEY (projectid, visualobjectguid, visumgrguid));";

			/// <summary>
			/// The key has no manager guid, so there is one variable list row per visualization;
			/// dataid holds the Guid text that the second IsUpToDate compares.
			/// </summary>
			private const
			string SQL_CREATE_TABLE_VARLIST = "CREATE TABLE varlist (projectid VARCHAR NOT NULL, visualobjectguid VARCHAR NOT NULL, xmlfile BLOB, dataid VARCHAR,  variables BLOB, expressions BLOB, PRIMARY KEY (projectid, visualobjectguid));";

			private const
			string SQL_CREATE_TABLE_VERSION = "CREATE TABLE version (id BIGINT NOT NULL);";

			/// <summary>
			/// No primary key here; WriteOrUpdateUsedStyle checks for an existing row first so that
			/// repeated writes keep one row per manager.
			/// </summary>
			private const
			string SQL_CREATE_TABLE_STYLE = "CREATE TABLE visustyle (visumgrguid VARCHAR NOT NULL, styledisplayname VARCHAR);";

			private const
			string SQL_DROP_TABLE_VISU_OLD = "DROP TABLE IF EXISTS visualisierung;";

			private const
			string SQL_DROP_TABLE_VISU = "DROP TABLE IF EXISTS visualization;";

			private const
			string SQL_DROP_TABLE_VARLIST = "DROP TABLE varlist;";

			private const
			string SQL_DROP_TABLE_VERSION = "DROP TABLE version;";

			private const
			string SQL_DROP_TABLE_STYLE = "DROP TABLE IF EXISTS visustyle;";

			/// <summary>
			/// Key values go into the text as quoted literals, so they must already be escaped or
			/// be Guid strings.
			/// </summary>
			private const
			string SQL_SELECT_VISU = "SELECT xmlfile, timestamp FROM visualization WHERE projectid = '{0}' AND visualobjectguid = '{1}' AND visumgrguid = '{2}'";

			/// <summary>
			/// {0} to {2} are quoted key literals and {3} is the timestamp as a bare number; the
			/// single ? is the XML blob, bound at index 1.
			/// </summary>
			private const
			string SQL_INSERT_VISU = "INSERT INTO visualization VALUES ('{0}', '{1}', '{2}', ?, {3});";

			private const
			string SQL_UPDATE_VISU = "UPDATE visualization SET xmlfile = ?, timestamp = {3} WHERE projectid = '{0}' AND visualobjectguid = '{1}' AND visumgrguid = '{2}';";

			private const
			string SQL_DELETE_VISU_BY_VISUMGR = "DELETE FROM visualization WHERE visumgrguid = '{0}'";

			private const
			string SQL_SELECT_VARLIST = "SELECT xmlfile, dataid, variables, expressions FROM varlist WHERE projectid = '{0}' AND visualobjectguid = '{1}'";

			/// <summary>
			/// The three ? placeholders follow the column order xmlfile, variables, expressions and
			/// are bound as parameters 1, 2 and 3.
			/// </summary>
			private const
			string SQL_INSERT_VARLIST = "INSERT INTO varlist VALUES ('{0}', '{1}', ?, '{2}', ?, ?);";

			private const
			string SQL_UPDATE_VARLIST = "UPDATE varlist SET xmlfile = ?, dataid = '{2}', variables = ?, expressions = ? WHERE projectid = '{0}' AND visualobjectguid = '{1}';";

			private const
			string SQL_SELECT_VERSION = "SELECT id FROM version";

			private const
			string SQL_INSERT_VERSION = "INSERT INTO version VALUES ({0})";

			private const
			string SQL_UPDATE_VERSION = "UPDATE version SET id = {0};";

			private const
			string SQL_SELECT_STYLEBYAPPGUID = "SELECT styledisplayname FROM visustyle WHERE visumgrguid = '{0}'";

			private const
			string SQL_INSERT_STYLE = "INSERT INTO visustyle VALUES('{0}', '{1}');";

			private const
			string SQL_UPDATE_STYLE = "UPDATE visustyle SET styledisplayname = '{0}' WHERE visumgrguid = '{1}';";

			// Connection to the XML cache database file
			private SQLiteConnection _conn;

			/// <summary>
			/// Constructs a cache object for the primary project.
			/// </summary>
			internal WebVisuXmlCache()
			{
				// We want the cache to be per-project and independent of the project handle.
				string[] projectPathPieces = SystemInstances.Engine.Projects.PrimaryProject.Path.Split('\\');

				// Only the file name part is changed, e.g. a path ending in Plant.project becomes
				// Plant.webvisu.dbf in the same folder; a library path is handled by the next
				// line.
				projectPathPieces[projectPathPieces.Length - 1] = projectPathPieces[projectPathPieces.Length - 1].Replace(".project", ".webvisu.dbf");
				projectPathPieces[projectPathPieces.Length - 1] = projectPathPieces[projectPathPieces.Length - 1].Replace(".library", ".webvisu.dbf");

				string dbPath = String.Join("\\", projectPathPieces);

				// Evaluated before the connection is constructed; the flag is true when no file
				// exists yet at dbPath, and only then are tables created.
				bool bAlreadyInitialized = File.Exists(dbPath) == false;
				this._conn = new SQLiteConnection(dbPath);

				if (bAlreadyInitialized)
				{
					this.CreateTables();
				}
			}

			/// <summary>
			/// Creates the required database tables.
			/// </summary>
			private void CreateTables()
			{
				// table to store the visualisations per visualization manager
				this._conn.ExecuteBatch(SQL_CREATE_TABLE_VISU);

				// table to store the variable lists per visualisation
				this._conn.ExecuteBatch(SQL_CREATE_TABLE_VARLIST);

				// table to store the number for the version of the cache database in the .dbf file
				this._conn.ExecuteBatch(SQL_CREATE_TABLE_VERSION);

				// table to store the styles per visualization manager
				this._conn.ExecuteBatch(SQL_CREATE_TABLE_STYLE);

				// fill table version
				string stSql = String.Format(SQL_INSERT_VERSION, VERSION);
				// Writes the single version row that CheckVersion reads later.
				ISQLitePreparedStatement statement = this._conn.PrepareStatement(stSql);
				statement.Execute();
			}

			/// <summary>
			/// Drops the database tables.
			/// </summary>
			private void DropTables()
			{
				// Also removes a table named visualisierung if one is present in the file.
				this._conn.ExecuteBatch(SQL_DROP_TABLE_VISU_OLD);
				this._conn.ExecuteBatch(SQL_DROP_TABLE_VISU);
				this._conn.ExecuteBatch(SQL_DROP_TABLE_VARLIST);
				this._conn.ExecuteBatch(SQL_DROP_TABLE_VERSION);
				this._conn.ExecuteBatch(SQL_DROP_TABLE_STYLE);
			}

			/// <summary>
			/// Invalidates all entries in the cache.
			/// </summary>
			internal void InvalidateAll()
			{
				// Dropping first is needed because the CREATE TABLE statements have no IF NOT
				// EXISTS; afterwards all tables are empty and version holds VERSION again.
				this.DropTables();
				this.CreateTables();
			}

			/// <summary>
			/// Invalidates all visualizations associated with the given visualization manager.
			/// </summary>
			/// <param name="gdVisuMgr">Guid of visualization manager.</param>
			internal void InvalidateVisuMgr( Guid gdVisuMgr)
			{
				// Deletes only cached XML rows for this manager; variable lists and the stored
				// style row stay.
				string stSql = String.Format( SQL_DELETE_VISU_BY_VISUMGR, Guid2String( gdVisuMgr));
				this._conn.ExecuteBatch( stSql);
			}

			private void GetSqlKeyFieldValuesForVisuTable(
				VisuRegistrationObject visuToExport,
				Guid gdVisuMgr,
				out string stLibraryId,
				out string stVisuMgrGuid,
				out string stVisuObjectGuid
				)
			{
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(visuToExport.ProjectHandle);

				// Objects of a non-library project are keyed with an empty projectid, so the
				// primary project shares this one empty value.
				stLibraryId = String.Empty;
				if (project.Library)
				{
					// The project id is escaped because it is placed inside a quoted SQL literal.
					stLibraryId = WebVisuXmlCache.EscapeSqlString(project.Id);
				}
				stVisuMgrGuid = WebVisuXmlCache.Guid2String(gdVisuMgr);
				stVisuObjectGuid = WebVisuXmlCache.Guid2String(visuToExport.ObjectGuid);
			}

			private void GetSqlKeyFieldValuesForVarsTable(
				VisuRegistrationObject visuToExport,
				out string stLibraryId,
				out string stVisuObjectGuid
				)
			{
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(visuToExport.ProjectHandle);

				stLibraryId = String.Empty;
				if (project.Library)
				{
					stLibraryId = WebVisuXmlCache.EscapeSqlString(project.Id);
				}

				stVisuObjectGuid = WebVisuXmlCache.Guid2String(visuToExport.ObjectGuid);
			}

			/// <summary>
			/// Queries the cache to retrieve the current status of the XML document of a visualization.
			/// The entry is up to date if its time stamp equals the time stamp of the visualization object.
			/// </summary>
			internal UpToDateResult IsUpToDate(
				VisuRegistrationObject visuToExport,
				Guid gdVisuMgr,
				out byte[] xmlFile,
				out long lTimestamp )
			{
				UpToDateResult upToDateResult = UpToDateResult.NotFound;
				xmlFile = null;

				// The object's current timestamp is read even when no row exists, so lTimestamp is
				// always set and can be passed on to InsertVisualization or UpdateVisualization.
				IMetaObject3 metaObjectVisu = (IMetaObject3) SystemInstances.ObjectMgr.GetObjectToRead( visuToExport.ProjectHandle, visuToExport.ObjectGuid );
				lTimestamp = metaObjectVisu.TimeStamp;

				string stLibraryId;
				string stVisuObjectGuid;
				string stVisuMgrGuid;
				this.GetSqlKeyFieldValuesForVisuTable(
					visuToExport,
					gdVisuMgr,
					out stLibraryId,
					out stVisuMgrGuid,
					out stVisuObjectGuid );

				string stSql = String.Format(
					SQL_SELECT_VISU,
					stLibraryId,
					stVisuObjectGuid,
					stVisuMgrGuid);

				using (ISQLiteResultSet resultSet = this._conn.ExecuteSql(stSql))
				{
					// The primary key allows at most one row, and each branch breaks, so only the
					// first row decides.
					foreach ( SQLiteResultRow row in resultSet )
					{
						// Example: stored 100 and current 105 give UpdateRequired; equal values
						// give UpToDate with the cached XML.
						long lTimeStamp = row.GetLongValue( 1 );

						if ( lTimestamp == lTimeStamp )
						{
							upToDateResult = UpToDateResult.UpToDate;
							xmlFile = row.GetBlobValue( 0 );
							break;
						}
						else
						{
							// xmlFile stays null here, so the caller gets no stale XML.
							upToDateResult = UpToDateResult.UpdateRequired;
							break;	
						}
					}
				}

				// Still NotFound when the query returned no rows.
				return upToDateResult;
			}

			internal UpToDateResult IsUpToDate(
				VisuRegistrationObject visuToExport,
				Guid guidDataId,
				out byte[] xmlFile,
				out string stVarList,
				out string stExpressionList)
			{
				UpToDateResult upToDateResult = UpToDateResult.NotFound;

				xmlFile = null;
				stVarList = null;
				stExpressionList = null;

				// Guid.ToString() gives the same hyphenated format that InsertVarList and
				// UpdateVarList store, so equal Guids compare equal as strings.
				string stDataId = guidDataId.ToString();

				string stLibraryId;
				string stVisuObjectGuid;
				this.GetSqlKeyFieldValuesForVarsTable(
					visuToExport,
					out stLibraryId,
					out stVisuObjectGuid );

				string stSql = String.Format(
					SQL_SELECT_VARLIST,
					stLibraryId,
					stVisuObjectGuid);

				using (ISQLiteResultSet resultSet = this._conn.ExecuteSql(stSql))
				{
					foreach ( SQLiteResultRow row in resultSet )
					{
						string stStoredDataId = row.GetValue( 1 );

						// A matching data id returns only the cached XML; stVarList and
						// stExpressionList stay null.
						if ( stStoredDataId.Equals( stDataId ) )
						{
							upToDateResult = UpToDateResult.UpToDate;
							xmlFile = row.GetBlobValue( 0 );

							break;
						}
						else
						{
							// On a mismatch the stored lists are decoded from UTF-8 and returned,
							// but xmlFile stays null.
							upToDateResult = UpToDateResult.UpdateRequired;

							byte[] barVarList = row.GetBlobValue( 2 );
							stVarList = Encoding.UTF8.GetString( barVarList );

							byte[] barExpressionList = row.GetBlobValue( 3 );
							stExpressionList = Encoding.UTF8.GetString( barExpressionList );

							break;
						}
					}
				}

				return upToDateResult;
			}

			internal void InsertVisualization(
				VisuRegistrationObject visuToExport,
				Guid gdVisuMgr,
				byte[] xmlFile,
				long lTimestamp)
			{
				string stLibraryId;
				string stVisuMgrGuid;
				string stVisuObjectGuid;
				this.GetSqlKeyFieldValuesForVisuTable(
					visuToExport,
					gdVisuMgr,
					out stLibraryId,
					out stVisuMgrGuid,
					out stVisuObjectGuid);
                
				string stSql = String.Format(
					SQL_INSERT_VISU,
					stLibraryId,
					stVisuObjectGuid,
					stVisuMgrGuid,
					lTimestamp);

				ISQLitePreparedStatement statement = this._conn.PrepareStatement(stSql);

				// Parameter indexes start at 1; the no-op destructor is passed as the callback for
				// the bound buffer.
				statement.BindBlob(1, xmlFile, new Destructor(MyDestructor));

				statement.Execute();
			}

			internal void UpdateVisualization(
				VisuRegistrationObject visuToExport,
				Guid gdVisuMgr,
				byte[] xmlFile,
				long lTimestamp )
			{
				string stLibraryId;
				string stVisuMgrGuid;
				string stVisuObjectGuid;
				this.GetSqlKeyFieldValuesForVisuTable(
					visuToExport,
					gdVisuMgr,
					out stLibraryId,
					out stVisuMgrGuid,
					out stVisuObjectGuid);

				string stSql = String.Format(
					SQL_UPDATE_VISU,
					stLibraryId,
					stVisuObjectGuid,
					stVisuMgrGuid,
					lTimestamp);

				ISQLitePreparedStatement statement = this._conn.PrepareStatement(stSql);

				// If no row matches the key, the UPDATE changes nothing and no error is reported
				// by this method.
				statement.BindBlob(1, xmlFile, new Destructor(MyDestructor));

				statement.Execute();
			}

			internal void InsertVarList(
				VisuRegistrationObject visuToExport,
				byte[] xmlFile,
				Guid guidDataId,
				string stVarList,
				string stExpressionList)
			{
				string stLibraryId;
				string stVisuObjectGuid;
				this.GetSqlKeyFieldValuesForVarsTable(
					visuToExport,
					out stLibraryId,
					out stVisuObjectGuid);

				// stVarList and stExpressionList must not be null, or ToCharArray throws; an empty
				// string stores an empty blob.
				byte[] barVarList = Encoding.UTF8.GetBytes( stVarList.ToCharArray() );
				byte[] barExpressionList = Encoding.UTF8.GetBytes( stExpressionList.ToCharArray() );

				string stSql = String.Format(
					SQL_INSERT_VARLIST,
					stLibraryId,
					stVisuObjectGuid,
					guidDataId.ToString());

				ISQLitePreparedStatement statement = this._conn.PrepareStatement(stSql);

				// Bind order must match the ? order in SQL_INSERT_VARLIST: XML, then variables,
				// then expressions.
				statement.BindBlob(1, xmlFile, new Destructor(MyDestructor));
				statement.BindBlob(2, barVarList, new Destructor(MyDestructor));
				statement.BindBlob(3, barExpressionList, new Destructor(MyDestructor));

				statement.Execute();
			}

			internal void UpdateVarList(
				VisuRegistrationObject visuToExport,
				byte[] xmlFile,
				Guid guidDataId,
				string stVarList,
				string stExpressionList )
			{
				string stLibraryId;
				string stVisuObjectGuid;
				this.GetSqlKeyFieldValuesForVarsTable(
					visuToExport,
					out stLibraryId,
					out stVisuObjectGuid);

				byte[] barVarList = Encoding.UTF8.GetBytes( stVarList.ToCharArray() );
				byte[] barExpressionList = Encoding.UTF8.GetBytes( stExpressionList.ToCharArray() );

				string stSql = String.Format(
					SQL_UPDATE_VARLIST,
					stLibraryId,
					stVisuObjectGuid,
					guidDataId.ToString());

				ISQLitePreparedStatement statement = this._conn.PrepareStatement(stSql);

				statement.BindBlob(1, xmlFile, new Destructor(MyDestructor));
				statement.BindBlob(2, barVarList, new Destructor(MyDestructor));
				statement.BindBlob(3, barExpressionList, new Destructor(MyDestructor));

				statement.Execute();
			}

			internal UpToDateResult CheckVersion()
			{
				// Only the first version row is inspected.
				using (ISQLiteResultSet resultSet = this._conn.ExecuteSql(SQL_SELECT_VERSION))
				{
					foreach ( SQLiteResultRow row in resultSet )
					{
						long nReadVersion = row.GetLongValue( 0 );
						if ( WebVisuXmlCache.VERSION != nReadVersion )
						{
							break;
						}
						else
						{
							// Returns UpToDate only when that row equals VERSION.
							return UpToDateResult.UpToDate;
						}
					}
				}

				// Reached on a mismatch or when the table has no rows; this method never returns
				// NotFound.
				return UpToDateResult.UpdateRequired;
			}

			internal UpToDateResult CheckStyle( Guid gdVisuMgr, string stCurrentStyle )
			{
				// Defaults to UpdateRequired, so a manager with no stored style counts as needing
				// an update.
				UpToDateResult result = UpToDateResult.UpdateRequired;

				string stSql = SelectQueryForStyleByVisuMgr( gdVisuMgr );

				using ( ISQLiteResultSet resultSet = this._conn.ExecuteSql( stSql ) )
				{
					foreach ( SQLiteResultRow row in resultSet )
					{
						string stCachedStyle = row.GetValue( 0 );
						// The doubled quotes written by WriteOrUpdateUsedStyle are undone when
						// SQLite parses the literal, so the stored text compares directly with the
						// unescaped current style.
						if ( stCachedStyle != stCurrentStyle )
						{
							break;
						}
						else
						{
							result = UpToDateResult.UpToDate;
							break;
						}
					}
				}

				return result;
			}

			internal void WriteOrUpdateUsedStyle( Guid gdVisuMgr, string stStyle )
			{
				string stSql;
				// Choosing UPDATE or INSERT by a prior lookup keeps a single row per manager,
				// since visustyle has no key to reject duplicates.
				if ( this.ContainsStyleByVisuMgr( gdVisuMgr ) )
				{
					// Argument order differs from the insert: in SQL_UPDATE_STYLE the style is {0}
					// and the guid is {1}.
					stSql = String.Format(
						SQL_UPDATE_STYLE,
						EscapeSqlString( stStyle ),
						Guid2String( gdVisuMgr ) );
				}
				else
				{
					stSql = String.Format(
						SQL_INSERT_STYLE,
						Guid2String( gdVisuMgr ),
						EscapeSqlString( stStyle ) );
				}

				ISQLitePreparedStatement stmt = this._conn.PrepareStatement( stSql );
				stmt.Execute();
			}

			private bool ContainsStyleByVisuMgr( Guid gdVisuMgr )
			{
				string stQuery = SelectQueryForStyleByVisuMgr( gdVisuMgr );

				using ( ISQLiteResultSet resultSet = this._conn.ExecuteSql( stQuery ) )
				{
					// Any row for the manager counts, regardless of its style value.
					return resultSet.HasRows;
				}
			}

			private string SelectQueryForStyleByVisuMgr( Guid gdVisuMgr )
			{
				return String.Format(
						SQL_SELECT_STYLEBYAPPGUID,
						Guid2String( gdVisuMgr ) );
			}

			private static string Guid2String(Guid gd)
			{
				// The "D" format gives 32 lowercase hex digits in hyphenated groups without
				// braces; every guid key uses this format, so lookups must too.
				return gd.ToString("D");
			}

			/// <summary>
			/// Doubles single quotes so that the value can be placed inside a quoted SQL literal.
			/// </summary>
			private static string EscapeSqlString(string st)
			{
				// A null argument passes null on to String.Format, which inserts an empty string
				// into the SQL text.
				if (st == null)
					return null;
				// Example: it's becomes it''s, which SQLite reads back as it's inside a quoted
				// literal.
				return st.Replace("'", "''");
			}

			/// <summary>
			/// In unmanaged memory, we don't need a destructor.
			/// </summary>
			private void MyDestructor()
			{
			}

			#region IDisposable Members

			/// <summary>
			/// Closes the connection opened in the constructor; the cache must not be used after
			/// this call.
			/// </summary>
			public void Dispose()
			{
				if (this._conn != null)
					this._conn.Close();
			}

			#endregion
		}
}
