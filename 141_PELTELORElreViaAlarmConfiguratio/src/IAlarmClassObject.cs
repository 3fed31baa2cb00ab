/*
 * Describes an alarm class object: its namespace, priority, acknowledge method and archiving
 * flags, and an ordered list of notification actions that is changed by add, remove, remove at
 * index and insert at index, plus display options kept for each alarm state.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmClassObject : IObject
	{
		Guid Namespace { get; }
		byte Priority { get; set; }
		AcknowledgeMethod AcknowledgeMethod { get; set; }
		bool AcknowledgeSeparately { get; set; }
		bool Archiving { get; set; }
		IAlarmNotificationAction[] NotificationActions { get; }
		void AddNotificationAction(IAlarmNotificationAction alarmNotificationAction);
		void RemoveNotificationAction(IAlarmNotificationAction alarmNotificationAction);
		void RemoveNotificationActionAt(int iIndex);
		void InsertNotificationActionAt(IAlarmNotificationAction alarmNotificationAction, int iIndex);
		IDisplayOptions GetDisplayOptions(AlarmState alarmState);
		void SetDisplayOptions(AlarmState alarmState, IDisplayOptions displayOptions);
		void RemoveDisplayOptions(AlarmState alarmState);
	}
}
