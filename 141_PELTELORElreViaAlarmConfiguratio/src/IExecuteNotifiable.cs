/*
 * A notifiable that names an executable and an array of parameter strings.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IExecuteNotifiable : IAlarmNotifiable2
	{
		string Executable { get; set; }
		string[] Parameters { get; set; }
	}
}
