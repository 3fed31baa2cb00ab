/*
 * Holds the J1939 manager's database choice: the selected database file name, the database files
 * on offer and whether the selector may be edited. LoadData takes the name from the connector's
 * database-name parameter. SaveData writes the name back and then refreshes the enabled flag from
 * that parameter's access right. Both methods swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    class ManagerConfigModel : PELTELOR.ElreVia.DeviceEditor.Util.AbstractViewModel
    {
        /// <summary>
        /// An empty string means no database is selected; LoadData sets it when the stored file is
        /// absent.
        /// </summary>
        private string _sDatabaseName = String.Empty;
        private bool _bDatabaseNameCtrlEnabled = true;

        public string DatabaseName
        {
            get { return _sDatabaseName; }
            set
            { if (_sDatabaseName != value) { _sDatabaseName = value; NotifyPropertyChanged("DatabaseName"); } }
        }
        /// <summary>
        /// Each read rescans the database folder and builds a new list. Keys are file names with
        /// the .db extension, values are the same names without it. DatabaseEditorPage shows Value
        /// in its combo box and stores Key into DatabaseName.
        /// </summary>
        public List<KeyValuePair<string, string /*database name*/>> DatabaseList
        {
            get
            {
                List<KeyValuePair<string, string>> databaseList = new List<KeyValuePair<string, string>>();
                String databaseFolder = J1939Helper.GetDatabaseFolder();
                // A missing folder yields an empty list rather than an exception.
                if (Directory.Exists(databaseFolder))
                {
                    String[] databaseFiles = Directory.GetFiles(databaseFolder, "*.db");
                    foreach (String file in databaseFiles)
                    {
                        databaseList.Add(new KeyValuePair<string, string>(Path.GetFileName(file), Path.GetFileNameWithoutExtension(file)));
                    }
                }
                return databaseList;
            }
        }

        public bool bDatabaseNameCtrlEnabled
        {
            get { return _bDatabaseNameCtrlEnabled; }
            set
            { if (_bDatabaseNameCtrlEnabled != value) { _bDatabaseNameCtrlEnabled = value; EnableEvents = false; NotifyPropertyChanged("bDatabaseNameCtrlEnabled"); EnableEvents = true; } }
        }

        public override void LoadData(PELTELOR.ElreVia.DeviceObject.IConnector con)
        {
            try
            {
                // If the parameter is missing, DatabaseName keeps its current value.
                if (con != null && con.HostParameterSet != null &&
                    con.HostParameterSet.Contains(J1939Constants.MANAGER_DATABASE_NAME))
                {
                    String sParameterDatabaseName = ((PELTELOR.ElreVia.DeviceObject.IDataElement)con.HostParameterSet.GetParameter(J1939Constants.MANAGER_DATABASE_NAME)).Value;
                    // Example: a stored "Trucks.db" is kept only if that file exists in the
                    // database folder; otherwise the selection is cleared.
                    if (File.Exists(Path.Combine(J1939Helper.GetDatabaseFolder(), sParameterDatabaseName)))
                    {
                        DatabaseName = sParameterDatabaseName;
                    }
                    else
                    {
                        DatabaseName = String.Empty;
                    }
                }
            }
            catch
            {
            }
        }

        public override void SaveData(PELTELOR.ElreVia.DeviceObject.IConnector con)
        {
            try
            {
                if (con != null && con.HostParameterSet != null &&
                con.HostParameterSet.Contains(J1939Constants.MANAGER_DATABASE_NAME))
                {
                    PELTELOR.ElreVia.DeviceObject.IParameter paramDatabaseName = con.HostParameterSet.GetParameter(J1939Constants.MANAGER_DATABASE_NAME);
                    ((PELTELOR.ElreVia.DeviceObject.IDataElement)paramDatabaseName).Value = DatabaseName;
                    PELTELOR.ElreVia.DeviceObject.AccessRight access = paramDatabaseName.GetAccessRight(false);
                    // The enabled flag is updated here, after saving, from the 2 bit of the access
                    // right; LoadData never sets it.
                    bDatabaseNameCtrlEnabled = (((int)access & 2) != 0);
                }
            }
            catch
            {
            }
        }
    }
}
