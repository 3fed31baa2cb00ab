/*
 * A notifiable whose only member of its own is a message string.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IMessageNotifiable : IAlarmNotifiable
	{
		string Message { get; set; }
	}
}
