/*
 * Enumerates the observation kinds as seven distinct values 0 to 6, each marked as released, plus
 * many alias names that reuse those numbers and three further values 7 to 9.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[TypeGuid("{0B3D20BB-FB9F-4227-A983-449FA42FECF0}")]
	[StorageVersion("3.4.3.0")]
	public enum ObservationType
	{
		[ReleasedEnumMember]
		Digital = 0,
		[ReleasedEnumMember]
		UpperLimit = 1,
		[ReleasedEnumMember]
		LowerLimit = 2,
		[ReleasedEnumMember]
		OutOfArea = 3,
		[ReleasedEnumMember]
		ForbiddenArea = 4,
		[ReleasedEnumMember]
		Change = 5,
		[ReleasedEnumMember]
		Event = 6,
		// Other names under which the alarm objects, their code generators and editors name the types.
		DigitalObservation = Digital,
		BitOn = Digital,
		Boolean = Digital,
		Range = Digital,
		OutOfRange = UpperLimit,
		Float = UpperLimit,
		ChangeUp = UpperLimit,
		BitOff = LowerLimit,
		Integer = LowerLimit,
		ChangeDn = LowerLimit,
		OutOfAreaObservation = OutOfArea,
		AllowedArea = OutOfArea,
		Out = OutOfArea,
		String = OutOfArea,
		Deadband = OutOfArea,
		ForbiddenAreaObservation = ForbiddenArea,
		Expression = ForbiddenArea,
		Time = ForbiddenArea,
		ChangeUpOrDn = ForbiddenArea,
		ChangeObservation = Change,
		Difference = Change,
		ChangeValue = Change,
		DateTime = Change,
		EventObservation = Event,
		// Types that no observation object has.
		Undefined = 7,
		ACK_EVTTIME = 8,
		MES_RECOVERYTIME = 9,
	}
}
