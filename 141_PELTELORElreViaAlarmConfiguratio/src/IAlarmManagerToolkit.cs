/*
 * Resolves a configuration value against an application stub into the chosen alarm groups or alarm
 * classes, with a flag for all selected, each method returning a string besides, and names the
 * array generated for a group.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmManagerToolkit
	{
		string DetermineAlarmGroups(string stConfigurationValue, IMetaObjectStub mosAppl, out IAlarmGroupObject[] alarmGroups, out bool bAllSelected);
		string DetermineAlarmClasses(string stConfigurationValue, IMetaObjectStub mosAppl, out IAlarmClassObject[] alarmClasses, out bool bAllSelected);
		string GetGeneratedArrayName(IAlarmGroupObject alarmGroup);
	}
}
