/*
 * A notifiable holding a left value string and a right value string.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IVariableNotifiable : IAlarmNotifiable2
	{
		string LValue { get; set; }
		string RValue { get; set; }
	}
}
