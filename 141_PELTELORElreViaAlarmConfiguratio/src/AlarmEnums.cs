using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	/// <summary>The table of an alarm object's editor that an inline EditorPosition lies in.</summary>
	public enum EmbeddedSubelement
	{
		None = 0,
		NoSubelement = None,
		NoEmbeddedSubelement = None,
		/// <summary>The alarm table of an alarm group.</summary>
		AlarmGroupTable = 1,
		Alarm = AlarmGroupTable,
		ALARM = AlarmGroupTable,
		Alarms = AlarmGroupTable,
		AlarmEditorConfiguredExpressions = AlarmGroupTable,
		/// <summary>The notification actions of an alarm class.</summary>
		NotificationActions = 2,
		NotificationActionList = NotificationActions,
		NOTIFICATION_ACTIONS = NotificationActions,
		AlarmNotificationActions = NotificationActions,
		ALARM_NOTIFICATION = NotificationActions,
		/// <summary>The display options of an alarm class.</summary>
		DisplayOptions = 3,
		DISPLAY_OPTIONS = DisplayOptions,
		/// <summary>The additional parameter structure of an alarm class.</summary>
		AdditionalParameterStructure = 4,
		AdditonalParameterStructure = AdditionalParameterStructure,
		ADDITIONAL_PARAMETER = AdditionalParameterStructure,
		ActionAdditionalParameterStruct = AdditionalParameterStructure,
		Parameter = AdditionalParameterStructure,
		ParameterTable = AdditionalParameterStructure,
		/// <summary>The parameters of a call notifiable.</summary>
		AdditionalParameters = 5,
		/// <summary>The details of a notifiable.</summary>
		UseItemEditor = 6,
		Monitoring = 7,
	}

	/// <summary>The states of an alarm (the names of the runtime's AlarmManager.AlarmState).</summary>
	[TypeGuid("{8C110454-1C9B-4EE1-8FCD-B2B004078685}")]
	[StorageVersion("3.4.3.0")]
	public enum AlarmState
	{
		Undefined = -1,
		Normal = 0,
		Active = 1,
		ActiveAcknowledged = 2,
		WaitingForConfirmation = 3,
		NORMAL = Normal,
		INACTIVE = Normal,
		CONFIRMED = Normal,
		ACTIVE = Active,
		Unacknowledged = Active,
		ACKNOWLEDGED = ActiveAcknowledged,
		INACTIVEACKNOWLEDGED = WaitingForConfirmation,
		Locked = WaitingForConfirmation,
	}

	/// <summary>The transitions between alarm states (the names of the runtime's AlarmManager.AlarmStateTransition,
	/// written into the generated code: no aliases).</summary>
	[TypeGuid("{13DDDC32-332A-44EF-8D2A-7214F7200106}")]
	[StorageVersion("3.4.3.0")]
	public enum AlarmStateTransition
	{
		Activate = 1,
		Deactivate = 2,
		Acknowledge = 3,
		Confirm = 4,
		ManualReset = 5,
	}

	/// <summary>How an alarm of a class is acknowledged (ACK) and reported (REP).</summary>
	[TypeGuid("{2DFAD1C9-C00C-460E-8B09-B396C13E64EB}")]
	[StorageVersion("3.4.3.0")]
	public enum AcknowledgeMethod
	{
		None = 0,
		ACK = 1,
		REP = 2,
		REP_ACK = 3,
		ACK_REP = 4,
		ACK_REP_ACK = 5,
		NONE = None,
		AS_ACKNOWLEDGE_WITHOUT_REPORTING = ACK,
		Standard = ACK,
		FirstToCome = ACK,
		ToAppear = ACK,
		AS_STATE_REPORT = REP,
		Immediate = REP,
		STATE_REPORT_AND_AS_ACKNOWLEDGE = REP_ACK,
		STATE_REPORT_AND_STATE_ACKNOWLEDGE = ACK_REP,
		REP_ACK_REP = ACK_REP,
		STATE_REPORT_AND_SEPARATE_ACKNOWLEDGE = ACK_REP_ACK,
		REP_ACK_ACK = ACK_REP_ACK,
	}

	/// <summary>The columns of an alarm group's alarm table.</summary>
	public enum AlarmProperty
	{
		Invalid = -1,
		ID = 0,
		ObservationType,
		Details,
		Deactivation,
		AlarmClass,
		Message,
		Pending,
		Latch,
		Latch2,
		Parent,
		ObservationDetails = Details,
		ObservationTypeValue = Details,
		Expression = Details,
		Condition = Details,
		DeactivationCondition = Deactivation,
		Class = AlarmClass,
		MinPendingTime = Pending,
		MinPendigTime = Pending,
		MinimumPendingTime = Pending,
		LatchVariable1 = Latch,
		LatchVariable1Name = Latch,
		LatchVariable2 = Latch2,
		LatchVariable2Name = Latch2,
	}

	/// <summary>The columns of an alarm class's notification action table.</summary>
	public enum AlarmNotificationActionProperty
	{
		Undefined = -1,
		Notifiable = 0,
		Details,
		Deactivation,
		Executable = Notifiable,
		ConditionDeactive = Deactivation,
	}

	/// <summary>The columns of an alarm class's display option table.</summary>
	public enum DisplayOptionsProperty
	{
		State = 0,
		Font,
		BackgroundColor,
		Bitmap,
		Transparent,
		TransparentColor,
		BitmapID = Bitmap,
	}

	/// <summary>The columns of an alarm class's additional parameter structure table.</summary>
	public enum AdditionalParameterStructureProperty
	{
		Undefined = -1,
		LValue = 0,
		Type,
		Mandatory,
		RValue,
		Value = RValue,
	}

	/// <summary>The font style of the display options.</summary>
	[Flags]
	[TypeGuid("{D64DC134-F8DC-4828-AFDA-EEE11E1E58A4}")]
	[StorageVersion("3.4.3.0")]
	public enum FontStyleFlags
	{
		None = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		Strikeout = 8,
		FontStyleBold = Bold,
		FontStyleItalic = Italic,
		FontStyleUnderline = Underline,
		FontStyleStrikeout = Strikeout,
	}
}
