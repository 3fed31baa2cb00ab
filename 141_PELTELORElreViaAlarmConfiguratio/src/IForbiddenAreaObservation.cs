/*
 * An area observation that adds no members of its own.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IForbiddenAreaObservation : IAreaObservation
	{
	}
}
