/*
 * Gives an alarm's states and transitions as two arrays.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmStateGraph
	{
		AlarmState[] States { get; }
		AlarmStateTransition[] Transitions { get; }
	}
}
