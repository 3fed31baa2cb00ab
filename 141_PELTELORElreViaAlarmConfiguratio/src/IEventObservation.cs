/*
 * An observation type that exposes a read-only alarm condition string.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IEventObservation : IObservationType
	{
		string AlarmCondition { get; }
	}
}
