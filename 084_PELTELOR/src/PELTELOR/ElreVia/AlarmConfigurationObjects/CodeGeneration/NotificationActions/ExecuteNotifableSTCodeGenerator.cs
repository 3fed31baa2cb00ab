using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions
{
	internal sealed class ExecuteNotifableSTCodeGenerator : AbstractNotifableSTCodeGenerator
	{
		ExecuteNotifiable _executeNotifiable;

		internal ExecuteNotifableSTCodeGenerator(ExecuteNotifiable executeNotifiable, IAlarmNotificationAction alarmNotificationAction,
			int iIndex, string stMessageGuidPragma, string stUniqueID, string stAlarmClassName)
			: base(alarmNotificationAction, executeNotifiable, iIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName)
		{
			_executeNotifiable = executeNotifiable;
		}

		protected override string MethodExecuteLocalVariables
		{
			// These declare the result code handed to SysProcessExecuteCommand and the command
			// string. stCmd is declared as STRING(255).
			get { return "result : {0}SysTypes.RTS_IEC_RESULT;\r\nstCmd : STRING(255);".InvariantFormat ("AlarmManager."); }
		}

		protected override string MethodExecuteImplementationAction
		{
			get
			{
				string stErrMsgPragma = null;
				if (string.IsNullOrEmpty(_executeNotifiable.Executable))
				{
					// precompile errors are not allowed to be shown in source code
					if (CompilerVersions.GE_V35_3)
						stErrMsgPragma = Utils.GetCompileErrorPragma(Strings.IncompleteConfiguration_Error);
					else
						stErrMsgPragma = Utils.GetPrecompileErrorPragma(Strings.IncompleteConfiguration_Error);
				}
				else
				{
                    StringBuilder sb = new StringBuilder();
                    // The branch is chosen at compile time of the generated code. If the function
                    // is missing, the {ELSE} part raises a compile error.
                    sb.AppendLine("{IF defined(pou:AlarmManager.SysProcess.SysProcessExecuteCommand)}");
					sb.Append("stCmd := '");
					sb.Append(EscapeSTString(_executeNotifiable.Executable));
					// For example, executable "run" with parameters ["a", "b'c"] produces stCmd :=
					// 'run a b$'c';.
					if (_executeNotifiable.Parameters != null)
					{
						for (int i = 0; i < _executeNotifiable.Parameters.Length; i++)
						{
							sb.Append(" ").Append(EscapeSTString(_executeNotifiable.Parameters[i]));
						}
					}
					sb.AppendLine("';");
                    sb.AppendLine(@"{0}SysProcess.SysProcessExecuteCommand(stCmd, ADR(result));".InvariantFormat ("AlarmManager."));
                    sb.AppendLine(@"{ELSE}");
                    sb.AppendLine(Utils.GetCompileErrorPragma(Strings.ExecuteNotSupported_Error));
                    sb.AppendLine(@"{END_IF}");
					stErrMsgPragma = sb.ToString();
				}
				// The command and any error are reported at the Executable cell of the
				// notification action.
				string stErrPositionPragma = GetErrorPositionPragma(AlarmNotificationActionProperty.Executable, EditorPosition.AlarmNotificationActionExecutable);
				return string.Format("{0}\t{1}\r\n{2}\r\n", _stMessageGuidPragma, stErrPositionPragma, stErrMsgPragma);
			}

		}


		protected override string NotifiableType
		{
			get { return "ExecuteNotifiable"; }
		}

		private static string EscapeSTString(string st)
		{
			// The dollar sign is doubled first, so the $' escapes added next are not doubled
			// again. For example, "it's $5" becomes "it$'s $$5". A null string is returned
			// unchanged.
			return st == null ? st : st.Replace("$", "$$").Replace("'", "$'");
		}
	}
}
