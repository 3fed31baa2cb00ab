using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	/// <summary>
	/// NAMESPACE and STRING_UITLS_NAMESPACE end in a dot so callers append a name directly. For
	/// example, "AlarmManager." + "Alarm_Prg" gives "AlarmManager.Alarm_Prg", the program call that
	/// EventListener adds as the alarm manager task.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// Used in <see cref="AlarmManagerCodeGenerator"/>
		/// </summary>
		internal const string NAMESPACE = "AlarmManager.";

		/// <summary>
		/// Used to generate codes for <see cref="AlarmManagerStringUtilsCodeGenerator"/>
		/// </summary>
		internal const string STRING_UITLS_NAMESPACE = "AlarmManager.Stu.";

		/// <summary>
		/// Identifier for variables which are used in <see cref="IAlarmXConfigurationCodeGenerator.CreateGenericVariableDeclarationTable(CodeGenerationHost)"/>
		/// </summary>
		internal const string GEN_IDENTIFIER_PREFIX = "__Alm_";

		/// <summary>
		/// Identifier for enumerations used in <see cref="AlarmXConfigurationCodeGenerator.CreateGenericVariableDeclarationTable(CodeGenerationHost)"/>
		/// </summary>
		internal const string GEN_ENUM_PREFIX = "Alm_";

		/// <summary>
		/// The name of the run time type, used in <see cref="AlarmManagerX.QueryAlarm(CodeGenerationHost, String)"/>
		/// </summary>
		internal const string ALARM_ID_TYPE = "ALARM_ID";

		/// <summary>
		/// Placeholder used in <see cref="AlarmManagerX.QueryAlarm(CodeGenerationHost, String)"/>
		/// </summary>
		internal const string PLACEHOLDER_ALARM = "ALARM";

		/// <summary>
		/// Placeholder used in <see cref="AlarmManagerX.QueryAlarm(CodeGenerationHost, String)"/>
		/// </summary>
		internal const string PLACEHOLDER_STATE = "STATE";

		/// <summary>
		/// The storage version of the language model data of the alarm configuration objects.
		/// </summary>
		internal const string ALARMCONFIGURATION_OBJECTS_V_3_4_3_0 = "3.4.3.0";
	}
}
