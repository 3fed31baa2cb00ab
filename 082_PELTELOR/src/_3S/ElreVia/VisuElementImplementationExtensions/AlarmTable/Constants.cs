namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable
{
	/// <summary>
	/// Enumeration of alarm monitoring variable
	/// </summary>
	internal enum AlarmMonitoringVariable
	{
		/// <summary>
		/// Undefined alarm monitoring variable
		/// </summary>
		Undefined = 0,

		/// <summary>
		/// Timestamp of last alarm
		/// </summary>
		TimestampLast,

		/// <summary>
		/// Timestamp alarm activation
		/// </summary>
		TimestampActive,

		/// <summary>
		/// Timestamp alarm deactivation
		/// </summary>
		TimestampInactive,

		/// <summary>
		/// Timestamp alarm acknowledge
		/// </summary>
		TimestampAcknowledge,

		/// <summary>
		/// Flag: Alarm to acknowledge
		/// </summary>
		ToAcknowledge,

		/// <summary>
		/// Current value of trigger variable
		/// </summary>
		TriggerValue,

		/// <summary>
		/// Current value of 1. latch variable
		/// </summary>
		LatchVar1Value,

		/// <summary>
		/// Current value of 2. latch variable
		/// </summary>
		LatchVar2Value,
	}

	/// <summary>
	/// Enumeration of alarm states
	/// </summary>
	internal enum AlarmState : short
	{
		/// <summary>
		/// Normal alarm state (alarm not active)
		/// </summary>
		Normal,

		/// <summary>
		/// Pending alarm state (not relevant for Visu application)
		/// </summary>
		Pending,

		/// <summary>
		/// Active alarm state
		/// </summary>
		Active = 2,

		/// <summary>
		/// Waiting for acknowledge state
		/// </summary>
		WaitingForAcknowledge,

		/// <summary>
		/// Active alarm state and already acknowledged
		/// </summary>
		ActiveAcknowledged
	}
}
