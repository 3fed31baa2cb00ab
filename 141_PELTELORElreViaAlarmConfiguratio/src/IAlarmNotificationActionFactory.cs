/*
 * Creates notification actions for an acknowledge method, either new or based on a template
 * action.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotificationActionFactory
	{
		IAlarmNotificationAction CreateInstance(AcknowledgeMethod acknowledgeMethod);
		IAlarmNotificationAction CreateInstance(AcknowledgeMethod acknowledgeMethod, IAlarmNotificationAction template);
	}
}
