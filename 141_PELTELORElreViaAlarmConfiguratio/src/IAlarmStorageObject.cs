/*
 * An alarm storage object of the project, with a namespace Guid.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IAlarmStorageObject : IObject
	{
		Guid Namespace { get; }
	}
}
