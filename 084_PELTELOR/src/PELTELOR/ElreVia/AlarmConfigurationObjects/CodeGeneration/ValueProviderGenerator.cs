/*
 * Builds a hidden function block named "__Alm_<group name>_ValueProvider" that implements
 * AlarmManager.IValueProvider with one method, GetValue. GetValue switches first on which
 * configured expression is requested (the observed expression, latch variable 1 or latch variable
 * 2) and then on the alarm ID. It evaluates the expression into a tempVar, copies at most
 * iBufferSize bytes into the caller's buffer and returns the expression's type class, or TYPE_NONE
 * when no case matches. The declaration and the implementation hand out tempVar indices in the
 * same three passes, in the same order, so each case writes to a declared variable. GenerateCode
 * writes the block and its method as XML, and the method body is cached after the first build.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	internal sealed class ValueProviderGenerator : OriginalDataSourceTypeGenerator
	{
		private const string METHOD_GET_VALUE = "GetValue";

		/// <summary>
		/// These are the types a latch variable may have. A latch value of any other type gets a
		/// compile error in place of its type result.
		/// </summary>
		private static readonly string[] LATCHVAR_TYPES = new string[]
		{
			"LREAL", "REAL",
			"LINT", "DINT", "INT", "SINT",
			"ULINT", "UDINT", "UINT", "USINT",
			"TIME", "LWORD", "DWORD", "WORD", "BYTE", "BOOL",
			"DATE_AND_TIME", "DATE", "TIME_OF_DAY",
		};
		private static readonly string LATCHVAR_TYPE_PRAGMA;
		static ValueProviderGenerator()
		{
			StringBuilder sbBuilder = new StringBuilder();
			sbBuilder.Append("{{IF ");
			for (int i = 0; i < LATCHVAR_TYPES.Length; i++)
			{
				if (0 < i)
					sbBuilder.Append(" OR ");
				sbBuilder.Append("(hastype (variable: {0}, ").Append(LATCHVAR_TYPES[i]).Append("))");
			}
			sbBuilder.Append("}}");
			LATCHVAR_TYPE_PRAGMA = sbBuilder.ToString();
		}


		AlarmGroupObject _alarmGroupObject;
		AlarmEnumGenerator _alarmEnumGenerator;


		/// <summary>
		/// The field is null until MethodGetValueImplementation first builds the method body, and
		/// it is reused afterwards.
		/// </summary>
		string _stMethodGetValueImplementation;


		internal ValueProviderGenerator(AlarmGroupObject alarmGroupObject, AlarmEnumGenerator alarmEnumGenerator)
		{
			_alarmGroupObject = alarmGroupObject;
			_alarmEnumGenerator = alarmEnumGenerator;
		}


		internal bool ContainsCode
		{
			// Reading this property builds and caches the method body if that has not happened
			// yet.
			get { return !string.IsNullOrEmpty(MethodGetValueImplementation); }
		}


		internal string ValueProviderFbName
		{
			// For example, a group named Main yields "__Alm_Main_ValueProvider".
			get { return "{0}{1}_ValueProvider".InvariantFormat ("__Alm_", _alarmGroupObject.MetaObject.Name); }
		}


		private string ValueProviderFbDeclaration
		{
			get
			{
				return "{{implicit on}}\r\n{0}\r\n{2}FUNCTION_BLOCK {3} IMPLEMENTS {1}IValueProvider\r\n{{implicit off}}\r\n"
					.InvariantFormat (OriginalDataSourceTypeAttribute, "AlarmManager.", _alarmGroupObject.MessageGuidPragma, ValueProviderFbName);
			}
		}


		private string ValueProviderFbImplementation
		{
			get { return "{0};\n".InvariantFormat (_alarmGroupObject.MessageGuidPragma); }
		}


		private string MethodGetValueDeclaration
		{
			get
			{
				string stTempVars = string.Empty;
				// The three passes must mirror AppendObservedExpressions, AppendLatchVariable1 and
				// AppendLatchVariable2. For example, alarm A (expression observation, latch 1 set)
				// and alarm B (expression observation, latch 2 set) give tempVar0 = A's
				// expression, tempVar1 = B's expression, tempVar2 = A's latch 1 and tempVar3 = B's
				// latch 2.
				IAlarm[] alarms = _alarmGroupObject.Alarms;
				if (alarms != null)
				{
					StringBuilder sbTempVars = new StringBuilder();
					int iTempVarIndex = 0;
					// first: variables for all observed expressions
					for (int i = 0; i < alarms.Length; i++)
					{
						if (alarms[i].ObservationType is IExpressionObservation)
						{
							sbTempVars.AppendLine("\ttempVar{0} : __LAZY;".InvariantFormat (iTempVarIndex));
							iTempVarIndex++;
						}
					}
					// second: variables for all latch variable 1
					for (int i = 0; i < alarms.Length; i++)
					{
						if (!string.IsNullOrEmpty(alarms[i].LatchVariable1))
						{
							sbTempVars.AppendLine("\ttempVar{0} : __LAZY;".InvariantFormat (iTempVarIndex));
							iTempVarIndex++;
						}
					}
					// third: variables for all latch variable 2
					for (int i = 0; i < alarms.Length; i++)
					{
						if (!string.IsNullOrEmpty(alarms[i].LatchVariable2))
						{
							sbTempVars.AppendLine("\ttempVar{0} : __LAZY;".InvariantFormat (iTempVarIndex));
							iTempVarIndex++;
						}
					}
					stTempVars = sbTempVars.ToString();
				}

				return "{0}METHOD {1} : __SYSTEM.TYPE_CLASS\r\nVAR_INPUT\r\n\tuiID\t: {2}{4};\r\n\teWhichValue : {2}ConfigurableExpression;\r\n\tpbyBuffer\t: POINTER TO BYTE;\r\n\tiBufferSize\t: INT;\r\nEND_VAR\r\nVAR\r\n\tiSize : INT;\r\n\t{3}\r\nEND_VAR\r\n"
					.InvariantFormat (_alarmGroupObject.MessageGuidPragma, METHOD_GET_VALUE, "AlarmManager.", 
                   stTempVars, "ALARM_ID");
			}
		}


		private string MethodGetValueImplementation
		{
			get
			{
				if (_stMethodGetValueImplementation == null)
				{
					StringBuilder sbGenerated = new StringBuilder();
					IEditorPositionCalculator editorPositionCalculator = new EditorPositionCalculator();
					IAlarm[] alarms = _alarmGroupObject.Alarms;
					// otherwise variable used below will not be initialized
					int iTempVarIndex = 0;


					// TYPE_NONE is the result whenever eWhichValue or uiID matches no generated
					// case.
					sbGenerated.AppendLine(@"{0} := __SYSTEM.TYPE_CLASS.TYPE_NONE;".InvariantFormat (METHOD_GET_VALUE));
					sbGenerated.AppendLine("CASE eWhichValue OF");
					// The order of these three calls fixes the tempVar numbering, and it must
					// match the passes in MethodGetValueDeclaration.
					AppendObservedExpressions(alarms, editorPositionCalculator, ref iTempVarIndex, sbGenerated);
					AppendLatchVariable1(alarms, editorPositionCalculator, ref iTempVarIndex, sbGenerated);
					AppendLatchVariable2(alarms, editorPositionCalculator, ref iTempVarIndex, sbGenerated);
					sbGenerated.AppendLine(@"END_CASE");


					_stMethodGetValueImplementation = sbGenerated.ToString();
				}
				return _stMethodGetValueImplementation;
			}

		}


		/// <summary>
		/// Only alarms with an expression observation, one of the six listed observation types and
		/// a non-empty expression get a case. Any other alarm keeps EditorPosition.None and is
		/// skipped. When alarms is null, no branch is emitted at all.
		/// </summary>
		private void AppendObservedExpressions(IAlarm[] alarms, IEditorPositionCalculator editorPositionCalculator, ref int iTempVarIndex,
			StringBuilder sb)
		{
			if (alarms != null)
			{
				sb.AppendLine(@"{0}ConfigurableExpression.ObservedExpression:".InvariantFormat ("AlarmManager."));
				string stAlarmEnumName = _alarmEnumGenerator.EnumName;
				sb.AppendLine("CASE uiID OF");
				for (int i = 0; i < alarms.Length; i++)
				{
					EditorPosition editorPosition = EditorPosition.None;
					IExpressionObservation expressionObservation = alarms[i].ObservationType as IExpressionObservation;
					if (expressionObservation != null)
					{
						switch (expressionObservation.Type)
						{
							case ObservationType.Boolean:
								editorPosition = EditorPosition.AlarmGroupValueProviderBooleanExpression;
								break;
							case ObservationType.Integer:
								editorPosition = EditorPosition.AlarmGroupValueProviderIntegerExpression;
								break;
							case ObservationType.Float:
								editorPosition = EditorPosition.AlarmGroupValueProviderFloatExpression;
								break;
							case ObservationType.String:
								editorPosition = EditorPosition.AlarmGroupValueProviderStringExpression;
								break;
							case ObservationType.Time:
								editorPosition = EditorPosition.AlarmGroupValueProviderTimeExpression;
								break;
							case ObservationType.DateTime:
								editorPosition = EditorPosition.AlarmGroupValueProviderDateTimeExpression;
								break;
						}
						if (EditorPosition.None != editorPosition && !string.IsNullOrEmpty(expressionObservation.Expression))
						{
							AppendAssignments(alarms[i], expressionObservation.Expression, stAlarmEnumName, AlarmProperty.ObservationTypeValue,
								editorPositionCalculator, editorPosition, ref iTempVarIndex, sb, null);
						}
					}
				}
				sb.AppendLine("END_CASE;");
			}
		}


		private void AppendLatchVariable1(IAlarm[] alarms, IEditorPositionCalculator editorPositionCalculator, ref int iTempVarIndex,
			StringBuilder sb)
		{
			if (alarms != null)
			{
				sb.AppendLine(@"{0}ConfigurableExpression.LatchVar1:".InvariantFormat ("AlarmManager."));
				string stAlarmEnumName = _alarmEnumGenerator.EnumName;
				sb.AppendLine("CASE uiID OF");
				for (int i = 0; i < alarms.Length; i++)
				{
					if (!string.IsNullOrEmpty(alarms[i].LatchVariable1))
					{
						AppendAssignments(alarms[i], alarms[i].LatchVariable1, stAlarmEnumName, AlarmProperty.LatchVariable1Name,
							editorPositionCalculator, EditorPosition.None, ref iTempVarIndex, sb, LATCHVAR_TYPE_PRAGMA);
					}
				}
				sb.AppendLine("END_CASE;");
			}
		}


		private void AppendLatchVariable2(IAlarm[] alarms, IEditorPositionCalculator editorPositionCalculator, ref int iTempVarIndex,
			StringBuilder sb)
		{
			if (alarms != null)
			{
				sb.AppendLine(@"{0}ConfigurableExpression.LatchVar2:".InvariantFormat ("AlarmManager."));
				string stAlarmEnumName = _alarmEnumGenerator.EnumName;
				sb.AppendLine("CASE uiID OF");
				for (int i = 0; i < alarms.Length; i++)
				{
					if (!string.IsNullOrEmpty(alarms[i].LatchVariable2))
					{
						AppendAssignments(alarms[i], alarms[i].LatchVariable2, stAlarmEnumName, AlarmProperty.LatchVariable2Name,
							editorPositionCalculator, EditorPosition.None, ref iTempVarIndex, sb, LATCHVAR_TYPE_PRAGMA);
					}
				}
				sb.AppendLine("END_CASE;");
			}
		}


		private void AppendAssignments(IAlarm alarm, string stExpression, string stEnumName, AlarmProperty column, IEditorPositionCalculator editorPositionCalculator,
			EditorPosition editorPosition, ref int iTempVarIndex, StringBuilder sb, string stTypePragma)
		{
			// The case label is tagged with the position of the alarm's ID cell.
			sb.AppendLine(Utils.GetErrorPositionPragma(alarm, AlarmProperty.ID));
			sb.AppendLine("{0}.{1} : ".InvariantFormat (stEnumName, _alarmEnumGenerator.GetEnumMemberName(alarm.ID)));
			int iCol = Utils.AlarmColumnLookup.GetColumnIndex(column);
			EditorPosition pragmaError = editorPositionCalculator.CalculateEditorPosition(
				EmbeddedSubelement.AlarmEditorConfiguredExpressions, alarm.ID.GetHashCode(), unchecked((byte)iCol));
			// The cell position is combined with the observation-kind position by bitwise OR. For
			// latch variables the OR with None leaves the cell position unchanged.
			EditorPosition currentEditorPosition = editorPosition | pragmaError;

			string errorPos = Utils.GetErrorPositionPragma(currentEditorPosition);
			// output the line
			sb.AppendLine(errorPos);

			// For tempVar2 and expression x, this emits "tempVar2 := x;", then "iSize :=
			// MIN(iBufferSize, SIZEOF(x));" and then the copy. A 4-byte buffer and an 8-byte LREAL
			// therefore copy only 4 bytes.
			string stTempVar = "tempVar{0}".InvariantFormat (iTempVarIndex);
			sb.AppendLine("	{0} := {1};".InvariantFormat (stTempVar, stExpression));
			sb.AppendLine(errorPos);
			sb.AppendLine("	iSize := MIN(iBufferSize, SIZEOF({0}));".InvariantFormat (stExpression));
			sb.AppendLine("\t{0}SysMem.SysMemCpy(pbyBuffer, ADR(tempVar{1}), INT_TO_UDINT(iSize));".InvariantFormat ("AlarmManager.",
				iTempVarIndex));
			if (!string.IsNullOrEmpty(stTypePragma))
			{
				// The type check is opened after the copy, so only the GetValue type assignment
				// and the {ELSE} error depend on it.
				sb.AppendLine(string.Format(stTypePragma, stTempVar));
			}
			sb.AppendLine(errorPos);
			sb.AppendLine("	GetValue := __TYPEOF({0});".InvariantFormat (stExpression));
			// The index advances only here, so each emitted case uses the next declared tempVar.
			iTempVarIndex++;

			// else-branch of TYPEOF
			if (!string.IsNullOrEmpty(stTypePragma))
			{
				// The {ELSE} branch reports the latch expression by name when its type is not one
				// of LATCHVAR_TYPES.
				sb.AppendLine(@"{ELSE}");
				sb.Append(_alarmGroupObject.MessageGuidPragma);
				sb.AppendLine(errorPos);
				sb.AppendLine(Utils.GetCompileErrorPragma(string.Format(Strings.InvalidLatchVarType_Error, stExpression)));
				sb.AppendLine(@"{END_IF}");
			}
		}



		/// <summary>
		/// Returns an empty string when there is no method body. Otherwise it returns a pou element
		/// for the block and a sibling method element linked to it through pou-id.
		/// </summary>
		internal string GenerateCode(List<List<string>> codeTables)
		{
			// empty string if no valueprovider is needed
			if (string.IsNullOrEmpty(MethodGetValueImplementation)) { return string.Empty; }

			StringWriter strWriter = null;
			XmlTextWriter xmlWriter = null;
			try
			{
				strWriter = new StringWriter();
				xmlWriter = new XmlTextWriter(strWriter);
				xmlWriter.WriteStartElement("pou");
				xmlWriter.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.ValueProviderGuid.ToString());
				xmlWriter.WriteAttributeString("name", ValueProviderFbName);
				xmlWriter.WriteStartElement("interface");
				// WriteString escapes the hidden-item attribute text, while WriteRaw inserts the
				// declaration verbatim.
				xmlWriter.WriteString(DataSourceHiddenItemAttribute);
				xmlWriter.WriteRaw(ValueProviderFbDeclaration);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("body");
				xmlWriter.WriteRaw(ValueProviderFbImplementation);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();// pou

				xmlWriter.WriteStartElement("method");
				xmlWriter.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.MethodGetValueGuid.ToString());
				xmlWriter.WriteAttributeString("pou-id", _alarmGroupObject.LanguageModelData.ValueProviderGuid.ToString());
				xmlWriter.WriteAttributeString("name", METHOD_GET_VALUE);
				xmlWriter.WriteStartElement("interface");
				xmlWriter.WriteRaw(MethodGetValueDeclaration);
				xmlWriter.WriteEndElement();
				// Depending on codeTables, the body is written inline or as a reference to a new
				// string table entry.
				Utils.AddMethodImplementation(MethodGetValueImplementation, xmlWriter, codeTables);
				xmlWriter.WriteEndElement();// method
			}
			finally
			{
				if (xmlWriter != null)
				{
					xmlWriter.Close();
				}
				if (strWriter != null)
				{
					strWriter.Close();
				}
			}
			// The StringWriter still returns the accumulated text after Close.
			return strWriter.ToString();
		}


	}
}
