/*
 * TrendStorageUpdater holds SQLite helpers for trend storage files. They open a connection with
 * full synchronization, create the data table, copy rows into it from TblTrendDataCopy, write the
 * file version and refresh TblRootPages from sqlite_master. TrendElement wraps a visual element
 * and its visual object. It reads the trace settings from the packet held in the element's "Trace"
 * member and falls back to fixed defaults when there is no packet. BufferSize is only stored here
 * and is set and read by callers.
 */
using System;
using System.Data.SQLite;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
    #region TrendStorageUpdater

    internal static class TrendStorageUpdater
    {
        /// <summary>
        /// This is the value that CreateTblVersion writes into TblVersion.
        /// </summary>
        internal const int TREND_STORAGE_FILE_VERSION = 2;

        internal static void ExecuteCommand(SQLiteConnection con, string stCommand)
        {
            using (var command = con.CreateCommand())
            {
                command.CommandText = stCommand;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns an already opened connection; the caller owns it and is expected to release it
        /// with CloseConnection.
        /// </summary>
        internal static SQLiteConnection OpenConnection(string stFileName)
        {
            var con = new SQLiteConnection();
            con.ConnectionString
                = new SQLiteConnectionStringBuilder
                      {
                          DataSource = stFileName,
                          SyncMode = SynchronizationModes.Full
                      }
                    .ConnectionString;
            con.Open();
            return con;
        }

        /// <summary>
        /// Always returns null, so a caller can write con = CloseConnection(con) to clear its
        /// reference; a null argument is simply passed back.
        /// </summary>
        internal static SQLiteConnection CloseConnection(SQLiteConnection con)
        {
            if (null != con)
            {
                con.Close();
                con.Dispose();
                con = null;
            }
            return con;
        }

        /// <summary>
        /// With iCountColumns = 3 the command is "CREATE TABLE TblTrendData (TS INTEGER , Val1
        /// INTEGER, Val2 INTEGER, Val3 INTEGER)"; with 0 only TS is created.
        /// </summary>
        internal static void CreateTblTrendData(SQLiteConnection con, int iCountColumns)
        {
            var builder = new StringBuilder();
            builder.Append("CREATE TABLE TblTrendData (TS INTEGER ");
            for (var i = 0; i < iCountColumns; i++)
            {
                builder.AppendFormat(", Val{0} INTEGER", i + 1);
            }
            builder.Append(")");
            ExecuteCommand(con, builder.ToString());
            // The unique index makes any second row with the same TS value fail to insert.
            ExecuteCommand(con, "CREATE UNIQUE INDEX IdxTSAsc ON TblTrendData (TS ASC)");
        }

        /// <summary>
        /// Builds the column list "TS, Val1, ..., ValN" and uses it on both sides of the copy, so
        /// TblTrendDataCopy must have those same columns and TblTrendData must already exist.
        /// </summary>
        internal static void InsertIntoTblTrendData(SQLiteConnection con, int iCountColumns)
        {
            var builder = new StringBuilder();
            builder.Append("TS");
            for (int i = 0; i < iCountColumns; i++)
            {
                builder.AppendFormat(", Val{0}", i + 1);
            }
            var columns = builder.ToString();
            ExecuteCommand(con, string.Format("INSERT INTO TblTrendData ({0}) SELECT {0} FROM TblTrendDataCopy", columns));
        }

        internal static void CreateTblVersion(SQLiteConnection con)
        {
            ExecuteCommand(con, "CREATE TABLE TblVersion (Version INTEGER)");
            ExecuteCommand(con, string.Format("INSERT INTO TblVersion VALUES ({0})", TREND_STORAGE_FILE_VERSION));
        }

        internal static void UpdateTblRootPages(SQLiteConnection con)
        {
            // All rows are replaced, so afterwards TblRootPages mirrors the current sqlite_master;
            // the table must already exist with these four columns.
            ExecuteCommand(con, "DELETE FROM TblRootPages");
            ExecuteCommand(con, "INSERT INTO TblRootPages (type, name, tbl_name, rootpage) SELECT type, name, tbl_name, rootpage FROM sqlite_master");
        }
    }
    #endregion

    #region TrendElement

    internal sealed class TrendElement
    {
        private IVisualElem _visualElem;
        private IVisualObject _visualObject;
        private uint _uiBufferSize;

        internal TrendElement(IVisualElem visualElem, IVisualObject visualObject)
        {
            _visualElem = visualElem;
            _visualObject = visualObject;
        }

        #region IVisualElemMember Packet

        ///<summary>
        /// gets the Packet of TrendElement.Trace
        ///</summary>
        private ITraceMgrPacket Packet
        {
            get
            {
                // Returns null when the member is missing or has no value.
                var traceMember = _visualElem.GetVisualElemMember("Trace");
                ITraceMgrPacketContainer packetContainer = null;
                if (null != traceMember && traceMember.Value != null)
                {
                    packetContainer = traceMember.Value as ITraceMgrPacketContainer;
                    return packetContainer.Packet;
                }
                return null;
            }
        }
        #endregion

        #region Key

        internal string Key
        {
            get
            {
                // The "N" format gives 32 hex digits without hyphens, so the key takes the form
                // "<project handle>_<object id>_<element id>" and differs for each element of each
                // object in each project.
                return string.Format("{0}_{1}_{2}",
                    _visualObject.MetaObject.ProjectHandle,
                    _visualObject.MetaObject.ObjectGuid.ToString("N"),
                    _visualElem.Identification.ToString("N"));
            }
        }
        #endregion

        #region TraceRecordingTask

        ///<summary>
        ///gets the trace recording task name
        ///</summary>
        internal string TraceRecordingTask
        {
            get
            {
                ITraceMgrPacket packet = Packet;
                if (null != packet)
                {
                    return packet.TaskName;
                }
                return null;
            }
        }
        #endregion

        #region EveryNCycles

        ///<summary>
        /// gets the number of cycles between two measurements
        ///</summary>
        internal uint MeasureEveryNthCycle
        {
            get
            {
                ITraceMgrPacket packet = Packet;
                if (null != packet)
                {
                    return packet.EveryNCycles;
                }
                // Without a packet, a measurement is taken on every cycle.
                return 1;
            }
        }
        #endregion

        #region AdditionalRuntimeBufferMilliseconds

        internal uint AdditionalRuntimeBufferMilliseconds
        {
            get
            {
                // Only packets that also implement ITraceMgrPacket2 carry this setting; older
                // packets and a missing packet fall back to 1000.
                var packet = Packet as ITraceMgrPacket2;
                if (null != packet)
                {
                    return packet.AdditionalRuntimeBufferForNMilliseconds;
                }
                return 1000;
            }
        }
        #endregion

        #region BufferSize

        internal uint BufferSize
        {
            get { return _uiBufferSize; }
            set { _uiBufferSize = value; }
        }
        #endregion
        #region TrendStorageFileName
        internal string TrendStorageFileName
        {
            get
            {
                ITraceMgrPacket packet = Packet;
                if (null != packet)
                {
                    // For a packet named "Trend1" the result is "Trend1.sqlite".
                    return
                        string.Format("{0}.sqlite", packet.PacketName);
                }
                return string.Empty;
            }
        }
        #endregion
        #region TrendStorageMetaDataFileName
        internal string TrendStorageMetaDataFileName
        {
            get
            {
                string fileName = TrendStorageFileName;
                // When there is no packet the metadata name is empty as well; otherwise
                // "Trend1.sqlite" becomes "Trend1.sqlite.metadata".
                if (string.IsNullOrEmpty(fileName))
                {
                    return string.Empty;
                }
                return string.Format("{0}.metadata", fileName);
            }
        }
        #endregion
        #region MaxCountVariables

        internal int MaxCountVariables
        {
            get
            {
                // The default of 10 applies when the storage member or its value is missing.
                var c = 10;

                var iecVariablesMember = _visualElem.GetVisualElemMember("m_StorageConfiguration.m_uiMaxNumberOfVariables");
                if (null != iecVariablesMember && null != iecVariablesMember.Value)
                {
                    // The value is converted to a 16-bit integer, so anything outside
                    // -32768..32767 throws an OverflowException instead of being stored.
                    c = Convert.ToInt16(iecVariablesMember.Value);
                }
                return c;
            }
        }
        #endregion
    }
    #endregion
}
