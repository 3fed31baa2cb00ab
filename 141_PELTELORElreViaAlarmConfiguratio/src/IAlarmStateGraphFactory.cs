/*
 * Builds the alarm state graph for an acknowledge method.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmStateGraphFactory
	{
		IAlarmStateGraph CreateInstance(AcknowledgeMethod acknowledgeMethod);
	}
}
