using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>The alarm storage that an alarm group names is in no alarm configuration.</summary>
	public sealed class AlarmStorageNotFoundException : Exception
	{
		public AlarmStorageNotFoundException(string stAlarmStorageName)
			: base(stAlarmStorageName)
		{
			AlarmStorageName = stAlarmStorageName;
		}

		public string AlarmStorageName { get; private set; }
	}
}
