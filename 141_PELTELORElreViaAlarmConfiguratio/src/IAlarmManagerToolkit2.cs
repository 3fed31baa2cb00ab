/*
 * Adds an array name lookup that also takes a generated GVL name, and hands out three generated
 * array substrings: a prefix and suffixes for alarms and events.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmManagerToolkit2 : IAlarmManagerToolkit
	{
		string GetGeneratedArrayName(IAlarmGroupObject alarmGroup, string stGeneratedAlarmGVL);
		void GetGeneratedArraySubstrings(out string stArrayPrefix, out string stArraySuffixAlarms, out string stArraySuffixEvents);
	}
}
