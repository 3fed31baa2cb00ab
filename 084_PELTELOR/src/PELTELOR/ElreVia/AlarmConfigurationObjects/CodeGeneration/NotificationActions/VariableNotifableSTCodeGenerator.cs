/*
 * Produces Structured Text that assigns an RValue expression to an LValue variable when the
 * notification fires. If either side is empty, only position-tagged precompile errors are
 * returned. Otherwise the generated code checks the LValue's type at compile time. For STRING or
 * WSTRING, the RValue is stored in tempVar1 and both sides are wrapped in CharBufferString objects
 * for the library's placeholder replacement. For any other type, the LValue is assigned directly,
 * with the tokens STATE and ALARM rewritten to calls on itfAlarm. tempVar1 and the two buffers
 * come from MethodExecuteLocalVariables.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions
{
	internal sealed class VariableNotifableSTCodeGenerator : AbstractNotifableSTCodeGenerator
	{
		VariableNotifiable _variableNotifiable;


		internal VariableNotifableSTCodeGenerator(VariableNotifiable variableNotifiable, IAlarmNotificationAction alarmNotificationAction,
			int iIndex, string stMessageGuidPragma, string stUniqueID, string stAlarmClassName)
			: base(alarmNotificationAction, variableNotifiable, iIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName)
		{
			_variableNotifiable = variableNotifiable;
		}


		protected override string MethodExecuteImplementationAction
		{
			get
			{
				// Two separate positions let errors and code point either at the LValue cell or at
				// the RValue cell.
				string errorPosition1 = GetErrorPositionPragma(AlarmNotificationActionProperty.Executable, EditorPosition.AlarmNotificationActionLValue);
				string errorPosition2 = GetErrorPositionPragma(AlarmNotificationActionProperty.Executable, EditorPosition.AlarmNotificationActionRValue);
				StringBuilder sbGenerated = new StringBuilder();
				// collect errors
				if (string.IsNullOrEmpty(_variableNotifiable.LValue))
				{
					// Both sides are checked independently, so a configuration missing both values
					// reports two errors. Any error leaves sbGenerated non-empty, and that skips
					// code generation below.
					sbGenerated.Append("{0}\t{1}\r\n{2}\r\n".InvariantFormat(_stMessageGuidPragma, errorPosition1, Utils.GetPrecompileErrorPragma(Strings.IncompleteConfiguration_Error)));
				}
				if (string.IsNullOrEmpty(_variableNotifiable.RValue))
				{
					sbGenerated.Append("{0}\t{1}\r\n{2}\r\n".InvariantFormat(_stMessageGuidPragma, errorPosition2, Utils.GetPrecompileErrorPragma(Strings.IncompleteConfiguration_Error)));
				}
				// valid configuration
				if (sbGenerated.Length == 0)
				{
					// to get 'is compatible to' notifications, the compiler 
					// must see at least one 'hasType' expression test
					if (CompilerVersions.GE_V35)
					{
						sbGenerated.Append("IF FALSE THEN\r\n\t\t\t\t\ttempVar1 := {0};\r\n\t\t\t\tEND_IF".InvariantFormat (_variableNotifiable.LValue));
					}
					// The raw RValue is kept for the string branch, which copies it into tempVar1
					// without token replacement.
					string stRValue = _variableNotifiable.RValue;

                    // Only this copy receives the STATE and ALARM replacements, and only the
                    // non-string branch uses it.
                    string stRValue1 = stRValue;
                    // variant values are not supported for STATE and ALARM
                    stRValue1 = AbstractNotifableSTCodeGenerator.s_tokenBasedReplacer.ReplaceTokenInString(stRValue1, "STATE", "itfAlarm.GetState()");
                    // For example, an RValue of "ALARM" becomes "(itfAlarm.GetState() =
                    // AlarmManager.AlarmState.Active)".
                    string stReplaceString = @"(itfAlarm.GetState() = {0}AlarmState.Active)".InvariantFormat("AlarmManager.");
                    stRValue1 = AbstractNotifableSTCodeGenerator.s_tokenBasedReplacer.ReplaceTokenInString(stRValue1, "ALARM", stReplaceString);

					string stAlarmPlaceholders = @"{0}ReplaceAlarmPlaceholders2(cbsRValue, cbsLValue, itfAlarm);"
						.InvariantFormat("AlarmManager.");
					if (CompilerVersions.GE_V35_3_40)
						stAlarmPlaceholders = "{{IF defined(variable:AlarmVersionConstants._ALARMMANAGER_VERSION_LARGEROREQUAL_3_5_3_40_)}}\r\n                                {0}ReplaceAlarmPlaceholders2Fallback(cbsRValue, cbsLValue, itfAlarm);\r\n                            {{ELSE}}\r\n                                {0}ReplaceAlarmPlaceholders2(cbsRValue, cbsLValue, itfAlarm);\r\n                            {{END_IF}}".InvariantFormat("AlarmManager.");
					sbGenerated.Append(string.Format("{0}\t{1}\r\n\t\t\t\tIF __TYPEOF({2}) = __SYSTEM.TYPE_CLASS.TYPE_STRING OR __TYPEOF({2}) = __SYSTEM.TYPE_CLASS.TYPE_WSTRING THEN\r\n\t\t\t\t\t{0}\t{3}\r\n\t\t\t\t\ttempVar1 := {4};\r\n\t\t\t\t\tcbsRValue.Initialize(ADR(tempVar1), __TYPEOF(tempVar1));\r\n\t\t\t\t\t{0}\t{1}\r\n\t\t\t\t\tcbsLValue.Init(ADR({2}), SIZEOF({2}), __TYPEOF({2}));\r\n\t\t\t\t\t{6}\r\n\t\t\t\tELSE\r\n\t\t\t\t{0}\t{1}{2} :=\r\n\t\t\t\t{0}\t{3}{5};\r\n\t\t\t\tEND_IF", _stMessageGuidPragma, errorPosition1, _variableNotifiable.LValue, errorPosition2, stRValue, stRValue1, stAlarmPlaceholders));
				}
				// The result holds either only error lines or only generated code, never both.
				return sbGenerated.ToString();
			}

		}


		protected override string NotifiableType
		{
			get { return "VariableNotifiable"; }
		}

		protected override string MethodExecuteLocalVariables
		{
			get
			{
				// tempVar1 is shared by the IF FALSE probe and the string branch. Both buffers
				// start empty with type TYPE_NONE, and the string branch initializes them at run
				// time.
				string localVar = "\r\n\tcbsLValue : {0}CharBufferString(0, __SYSTEM.TYPE_CLASS.TYPE_NONE);\r\n\tcbsRValue : {0}CharBufferString(0, __SYSTEM.TYPE_CLASS.TYPE_NONE); \r\n\ttempVar1 : __LAZY;".InvariantFormat ("AlarmManager.Stu.");

				return localVar;
			}
		}
	}
}
