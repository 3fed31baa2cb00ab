/*
 * An expression observation that adds no members of its own.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IChangeObservation : IExpressionObservation2
	{
	}
}
