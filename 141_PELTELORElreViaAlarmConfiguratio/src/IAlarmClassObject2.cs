/*
 * Adds a read-only unsigned internal ID to the alarm class interface.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmClassObject2 : IAlarmClassObject
	{
		uint InternalID { get; }
	}
}
