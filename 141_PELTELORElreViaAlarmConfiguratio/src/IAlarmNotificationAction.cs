/*
 * One notification action of an alarm class: the notifiable it executes and its state graph. It
 * keeps a set of transitions marked as relevant, changed by add, remove and query, a deactivation
 * text, and Replace for one column's text.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotificationAction
	{
		IAlarmNotifiable Executable { get; set; }
		IAlarmStateGraph StateGraph { get; }
		void AddRelevantTransition(AlarmStateTransition alarmStateTransition);
		void RemoveRelevantTransition(AlarmStateTransition alarmStateTransition);
		bool IsRelevantTransition(AlarmStateTransition alarmStateTransition);
		string Deactivation { get; set; }
		IMessage Replace(AlarmNotificationActionProperty prop, EditorPosition position, short nPositionOffset, int nLength, string stReplacement);
	}
}
