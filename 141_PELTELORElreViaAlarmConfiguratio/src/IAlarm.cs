/*
 * Describes one alarm of an alarm group: its internal and string IDs, its observation type, its
 * class looked up per project handle, its text settings, and a Replace method that edits one
 * property's text at an editor position and returns an IMessage.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarm
	{
		uint InternalID { get; set; }
		string ID { get; set; }
		IObservationType ObservationType { get; set; }
		IAlarmClassObject GetAlarmClass(int iProjectHandle);
		void SetAlarmClass(IAlarmClassObject value);
		string Deactivation { get; set; }
		string MinPendingTime { get; set; }
		string LatchVariable1 { get; set; }
		string LatchVariable2 { get; set; }
		string HigherPrioAlarm { get; set; }
		IMessage Replace(AlarmProperty prop, long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement, IMetaObject moAlarmGroup);
	}
}
