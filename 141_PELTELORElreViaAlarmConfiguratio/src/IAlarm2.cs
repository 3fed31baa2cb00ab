/*
 * Extends the alarm interface with no members of its own.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarm2 : IAlarm
	{
	}
}
