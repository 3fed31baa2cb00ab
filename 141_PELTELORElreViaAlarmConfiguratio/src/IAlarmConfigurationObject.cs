/*
 * An object of the alarm configuration that exposes a namespace Guid.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmConfigurationObject : IObject
	{
		Guid Namespace { get; }
	}
}
