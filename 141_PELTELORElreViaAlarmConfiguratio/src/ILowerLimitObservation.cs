/*
 * A single comparison observation that also supports hysteresis, with no members of its own.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface ILowerLimitObservation : IHysteresisSupportingObservation, ISingleComparisonObservation
	{
	}
}
