/*
 * A database file alarm storage that can create a new one.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IDatabaseFileAlarmStorageTemplateObject : IDatabaseFileAlarmStorageObject
	{
		IDatabaseFileAlarmStorageObject CreateAlarmStorage();
	}
}
