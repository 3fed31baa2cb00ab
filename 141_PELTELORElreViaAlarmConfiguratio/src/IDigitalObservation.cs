/*
 * A single comparison observation that adds no further members.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IDigitalObservation : ISingleComparisonObservation
	{
	}
}
