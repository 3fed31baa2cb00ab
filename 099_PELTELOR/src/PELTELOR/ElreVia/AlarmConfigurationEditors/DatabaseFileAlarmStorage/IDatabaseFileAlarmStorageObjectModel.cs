/*
 * Gives the editor the database file alarm storage object it modifies.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
    internal interface IDatabaseFileAlarmStorageObjectModel
    {
        IDatabaseFileAlarmStorageObject DatabaseFileAlarmStorageObjectToModify { get; }
    }
}
