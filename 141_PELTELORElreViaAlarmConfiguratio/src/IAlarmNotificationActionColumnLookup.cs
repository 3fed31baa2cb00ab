/*
 * Column lookup for the notification action table: Initialize receives the count of alarm state
 * transitions, and the other methods map columns and indexes.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotificationActionColumnLookup
	{
		void Initialize(int iCountAlarmStateTransitions);
		int GetColumnIndex(AlarmNotificationActionProperty prop);
		AlarmNotificationActionProperty GetProperty(int iColumnIndex);
	}
}
