/*
 * A single comparison observation with hysteresis support, adding no members.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IUpperLimitObservation : IHysteresisSupportingObservation, ISingleComparisonObservation
	{
	}
}
