/*
 * An alarm storage that is also a database file runtime storage.
 */
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IDatabaseFileAlarmStorageObject : IAlarmStorageObject, RuntimeStorage.IDatabaseFileRuntimeStorage
	{
	}
}
