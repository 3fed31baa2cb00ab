using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Utilities;
using System.Text;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions
{
	internal sealed class CallNotifableSTCodeGenerator : AbstractNotifableSTCodeGenerator
	{
		CallNotifiable _callNotifiable;


		/// <summary>
		/// The notifiable is handed to the base class and is also kept here with its concrete type,
		/// so the code below can read its call-specific properties.
		/// </summary>
		internal CallNotifableSTCodeGenerator (CallNotifiable callNotifiable, IAlarmNotificationAction alarmNotificationAction,
			int iIndex, string stMessageGuidPragma, string stUniqueID, string stAlarmClassName)
			: base (alarmNotificationAction, callNotifiable, iIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName)
		{
			_callNotifiable = callNotifiable;
		}


		/// <summary>
		/// <param name="iRow">0-based row index</param>
		/// </summary>
		private string GetErrorPositionPragma(int iRow)
		{
			// The position always targets the Value column of the additional parameter table. If
			// the column index were negative, the unchecked byte cast would wrap it, so -1 becomes
			// 255.
			int iCol = Utils.AdditionalParameterStructureColumnLookup.GetColumnIndex(AdditionalParameterStructureProperty.Value);
			// we start counting with 0
			EditorPosition editorPosition = Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AdditionalParameters, iRow, unchecked((byte)iCol));
			// The action's index _iIndex is combined with the row and column position by bitwise
			// OR, so a single EditorPosition value identifies both this action and the table cell.
			return Utils.GetErrorPositionPragma((EditorPosition)((long)_iIndex | (long)editorPosition));
		}


		protected override string MethodExecuteImplementationAction
		{
			get
			{
				StringBuilder sbGenerated = new StringBuilder();
				sbGenerated.AppendLine("{implicit on}");
				string stErrPositionPragma = null;
				string stErrMsgPragma = null;
				if (string.IsNullOrEmpty(_callNotifiable.FunctionblockInstance))
				{
					// precompile errors are not allowed to be shown in source code
					if (CompilerVersions.GE_V35_3)
						stErrMsgPragma = Utils.GetCompileErrorPragma(Strings.IncompleteConfiguration_Error);
					else
						stErrMsgPragma = Utils.GetPrecompileErrorPragma(Strings.IncompleteConfiguration_Error);
				}
				else
				{
					string stAdditionalParameter = null;
					// With no structure type configured, the library's NULL constant is passed in
					// place of a parameter address.
					if (string.IsNullOrEmpty(_callNotifiable.AdditionalParameterStructure))
						stAdditionalParameter = @"{0}AlarmConstants.NULL".InvariantFormat ("AlarmManager.");
					else
					{
						stAdditionalParameter = "ADR(additionalParameters)";
						if (_callNotifiable.StructureComponents != null && 0 < _callNotifiable.StructureComponents.Length)
						{
							for (int i = 0; i < _callNotifiable.StructureComponents.Length; i++)
							{
								stErrPositionPragma = GetErrorPositionPragma(i);
								// This reset ensures a row that produces nothing emits nothing.
								// Otherwise the previous row's line would be repeated.
								stErrMsgPragma = null;
								if (string.IsNullOrEmpty(_callNotifiable.StructureComponents[i].RValue))
								{
									// An empty row that is not mandatory is skipped silently. An
									// empty mandatory row yields a precompile error.
									if (_callNotifiable.StructureComponents[i].Mandatory)
										stErrMsgPragma = Utils.GetPrecompileErrorPragma(Strings.MandatoryComponentEmpty_Error);
								}
								else
								{
									// Despite its name, the variable holds the assignment line
									// here. For example, components [P1 mandatory and empty, P2 =
									// "x"] produce an error at row 0 and "additionalParameters.P2
									// := x;" at row 1.
									stErrMsgPragma = @"additionalParameters.{0} := {1};".InvariantFormat (_callNotifiable.StructureComponents[i].LValue, 
										_callNotifiable.StructureComponents[i].RValue);
								}

								if (stErrMsgPragma != null)
									sbGenerated.AppendFormat ("{0}\t{1}\r\n{2}\r\n", _stMessageGuidPragma, stErrPositionPragma, stErrMsgPragma);
							}
						}
					}
					// The call is built after the loop, so all the parameter assignments come
					// before it in the generated body.
					stErrMsgPragma = @"{0}.Execute(eCurrTransition, itfAlarm, {1});".InvariantFormat(_callNotifiable.FunctionblockInstance, stAdditionalParameter);
				}
				// Both the call and the incomplete-configuration error are positioned at the
				// function block instance cell.
				stErrPositionPragma = GetErrorPositionPragma(AlarmNotificationActionProperty.Executable, EditorPosition.AlarmNotificationActionFunctionBlockInstance);
				sbGenerated.AppendFormat ("{0}\t{1}\r\n{2}\r\n", _stMessageGuidPragma, stErrPositionPragma, stErrMsgPragma);
				sbGenerated.AppendLine ("{implicit off}");
				return sbGenerated.ToString();
			}

		}


		protected override string NotifiableType
		{
			get { return "CallNotifiable"; }
		}


		protected override string FunctionBlockLocalVariables
		{
			get
			{
				// The local is declared under the same condition that makes the call pass
				// ADR(additionalParameters).
				if (!string.IsNullOrEmpty(_callNotifiable.AdditionalParameterStructure))
				{
					string stErrPositionPragma = GetErrorPositionPragma(AlarmNotificationActionProperty.Executable, EditorPosition.AlarmNotificationActionFunctionBlockInstance);
					return "{0}\t{1}\r\nadditionalParameters : {2};\r\n".InvariantFormat (_stMessageGuidPragma, stErrPositionPragma, _callNotifiable.AdditionalParameterStructure);
				}
				return string.Empty;
			}

		}

	}
}
