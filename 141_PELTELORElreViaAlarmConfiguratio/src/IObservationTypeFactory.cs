/*
 * Lists the supported observation type instances.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IObservationTypeFactory
	{
		IObservationType[] SupportedInstances { get; }
	}
}
