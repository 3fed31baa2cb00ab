/*
 * Another area observation with no members beyond IAreaObservation.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IOutOfAreaObservation : IAreaObservation
	{
	}
}
