/*
 * An alarm class whose CreateAlarmClass returns a new alarm class object.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmClassTemplateObject : IAlarmClassObject
	{
		IAlarmClassObject CreateAlarmClass();
	}
}
