/*
 * Describes an alarm group with a namespace and deactivation text; it holds alarms that are added,
 * removed, or found by string or by unsigned ID, and it links a text list and an alarm storage,
 * the storage looked up per project handle.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmGroupObject : IObject
	{
		Guid Namespace { get; }
		string Deactivation { get; set; }
		IAlarm[] Alarms { get; }
		void AddAlarm(IAlarm alarm);
		void RemoveAlarm(IAlarm alarm);
		IAlarm GetAlarm(string stID);
		IAlarm GetAlarm(uint uiID);
		PELTELOR.ElreVia.TextList.ITextListObject TextList { get; }
		void SetTextList(PELTELOR.ElreVia.TextList.ITextListObject textListObject);
		IAlarmStorageObject GetAlarmStorage(int iProjectHandle);
		void SetAlarmStorage(IAlarmStorageObject value);
	}
}
