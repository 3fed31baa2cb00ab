namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.AlarmStorage
{
	/// <summary>
	/// Constants for the alarm table service
	/// </summary>
	internal static class AlarmManagerServiceConstants
	{
		/// <summary>
		/// Command GetCount()
		/// </summary>
		internal const int COMMAND_GET_COUNT = 0x81;

		/// <summary>
		/// Command GetAlarms()
		/// </summary>
		internal const int COMMAND_GET_ALARMS = 0x82;

		/// <summary>
		/// Tag "Application name" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_APPLICATION_NAME = 1;

		/// <summary>
		/// Tag "Alarm groups" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_ALARM_GROUPS = 2;

		/// <summary>
		/// Tag "Alarm classes" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_ALARM_CLASSES = 3;

		/// <summary>
		/// Tag "priority" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_PRIORITY = 4;

		/// <summary>
		/// Tag "Row specification" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_ROW_SPECIFICATION = 5;

		/// <summary>
		/// Tag "Row id" for requesting services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_ROW_ID = 6;

		/// <summary>
		/// Tag "GetCount()" for receiving services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_GET_COUNT_REPLY = 1;

		/// <summary>
		/// Tag "GetAlarms()" for receiving services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_GET_ALARMS_REPLY = 0x82;

		/// <summary>
		/// Tag "Error" for receiving services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_GET_ALARMS_ERROR = 1;

		/// <summary>
		/// Tag "Alarm rows" for receiving services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_GET_ALARMS_ROWS = 2;

		/// <summary>
		/// Tag "Row id" for receiving services in <see cref="IAlarmManagerServiceClient"/> implementation.
		/// </summary>
		internal const int TAG_GET_ALARMS_ROW_ID = 3;
	}
}
