using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmGroupObject3 : IAlarmGroupObject
	{
		uint InternalID { get; }
	}
}
