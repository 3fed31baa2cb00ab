/*
 * Lists the supported notifiable instances as an array.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmNotifiableFactory
	{
		IAlarmNotifiable[] SupportedInstances { get; }
	}
}
