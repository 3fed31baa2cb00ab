using System;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DataSourceObject;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	internal sealed class ExpressionEvaluatorGenerator : OriginalDataSourceTypeGenerator
	{
		private const String METHOD_IS_TRUE = "IsTrue";

		private AlarmGroupObject _alarmGroupObject = null;
		private AlarmEnumGenerator _alarmEnumGenerator = null;

		private String _stMethodIsTrueImplementation = null;

		internal ExpressionEvaluatorGenerator(AlarmGroupObject alarmGroupObject, AlarmEnumGenerator alarmEnumGenerator)
		{
			_alarmGroupObject = alarmGroupObject;
			_alarmEnumGenerator = alarmEnumGenerator;
		}

		internal bool ContainsCode
		{
			get 
			{
				return !String.IsNullOrEmpty(MethodIsTrueImplementation);
			}
		}

		internal String ExpressionEvaluatorFbName
		{
			get
			{
				// Example: a group named Motor yields __Alm_Motor_ExpressionEvaluator.
				return "__Alm_" + _alarmGroupObject.MetaObject.Name + "_ExpressionEvaluator";
			}
		}

		private String ExpressionEvaluatorFbDeclaration
		{
			get
			{
				return "{implicit on}\r\n" +
					OriginalDataSourceTypeAttribute + "\r\n" +
					_alarmGroupObject.MessageGuidPragma + "FUNCTION_BLOCK " + ExpressionEvaluatorFbName + " " +
						"IMPLEMENTS AlarmManager.IExpressionEvaluator\r\n" +
					"{implicit off}\r\n";
			}
		}

		private String ExpressionEvaluatorFbImplementation
		{
			get
			{
				return _alarmGroupObject.MessageGuidPragma + ";\n";
			}
		}

		private String MethodIsTrueDeclaration
		{
			get
			{
				// eCurrState lets a branch switch to the hysteresis expression while the alarm is
				// active.
				return _alarmGroupObject.MessageGuidPragma + "METHOD " + METHOD_IS_TRUE + " : BOOL\r\n" +
					"VAR_INPUT\r\n" +
					"\tuiID\t: AlarmManager.ALARM_ID;\r\n" +
					"\teCurrState : AlarmState;\r\n" +
				"END_VAR\r\n";
			}
		}

		private String MethodIsTrueImplementation
		{
			get
			{
				// Because of the cache, alarms edited after the first read are not reflected by
				// this instance.
				if (_stMethodIsTrueImplementation == null)
				{
					StringBuilder stExpressionEvaluationCode = new StringBuilder();
					IEditorPositionCalculator editorPositionCalculator = new EditorPositionCalculator();

					IAlarm[] alarms = _alarmGroupObject.Alarms;
					if (alarms != null) 
					{
						String stEnumPart = _alarmEnumGenerator.EnumName;

						// The CASE frame is emitted whenever Alarms is non-null, even if no alarm
						// gets a branch. So ContainsCode is true and a block is generated for any
						// non-null alarm list; only a null list leaves the cache empty.
						stExpressionEvaluationCode.AppendLine("CASE uiID OF");

						for (int i = 0; i < alarms.Length; ++i)
						{
							EditorPosition ePositionOffset = EditorPosition.None;
							IObservationType observationType = alarms[i].ObservationType;
							IExpressionObservation expressionObservation = observationType as IExpressionObservation;
							if (observationType != null)
							{
								// Each supported observation type maps to its own offset position.
								// Any other type leaves None, and that alarm gets no branch.
								switch (observationType.Type)
								{
									case ObservationType.BitOff:
										ePositionOffset = EditorPosition.LCMContributionOffsetBitOff;
										break;

									case ObservationType.BitOn:
										ePositionOffset = EditorPosition.LCMContributionOffsetBitOn;
										break;

									case ObservationType.Out:
										ePositionOffset = EditorPosition.LCMContributionOffsetOut;
										break;

									case ObservationType.OutOfRange:
										ePositionOffset = EditorPosition.LCMContributionOffsetOutOfRange;
										break;

									case ObservationType.Expression:
										ePositionOffset = EditorPosition.LCMContributionOffsetExpression;
										break;
								}
							}

							// Both conditions must hold: a supported type, and an observation that
							// can contribute an expression. Otherwise the alarm is skipped without
							// any error text.
							if (ePositionOffset != EditorPosition.None && expressionObservation != null) 
							{
								IHysteresisSupportingObservation hysteresisSupportingObservation = expressionObservation as IHysteresisSupportingObservation;
								stExpressionEvaluationCode.AppendLine(Utils.GetErrorPositionPragma(alarms[i], AlarmProperty.ID));
								stExpressionEvaluationCode.AppendLine(stEnumPart + "." + _alarmEnumGenerator.GetEnumMemberName(alarms[i].ID) + " : ");

								// Row and column identify the alarm's expression cell: the row is
								// the hash of the alarm ID, and the column is the index of the
								// Expression property. A column index above 31 would make
								// CalculateEditorPosition throw.
								byte byCol = (byte)Utils.AlarmColumnLookup.GetColumnIndex(AlarmProperty.Expression);
								EditorPosition eLineOffset = editorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.None, alarms[i].ID.GetHashCode(), byCol);

								String stError = null;
								String stExpression = null;
								String stHysteresis = null;
								try 
								{
									stExpression = expressionObservation.GetLanguageModelContribution(_alarmGroupObject.MessageGuidPragma, eLineOffset);
									if (hysteresisSupportingObservation != null)
									{
										stHysteresis = hysteresisSupportingObservation.GetHysteresisConsideringExpression(_alarmGroupObject.MessageGuidPragma, eLineOffset);
									}
								}
								catch (IncompleteConfigurationException e)
								{
									// The error position ORs the observation-type offset with the
									// cell position. When the exception carries its own position,
									// that position replaces the type offset. Exception types
									// other than IncompleteConfigurationException are not caught
									// and propagate out of the getter.
									Int64 eErrorPos = (Int64)ePositionOffset | (Int64)eLineOffset;
									if (EditorPosition.None != e.EditorPosition)
									{
										eErrorPos = (Int64)e.EditorPosition | (Int64)eLineOffset;
									}
									stError = Utils.GetErrorPositionPragma((EditorPosition)eErrorPos) +
										Utils.GetPrecompileErrorPragma(Strings.IncompleteAlarmConfiguration_Error);
								}

								if (stError == null)
								{
									// Example: with expression x > 10 and hysteresis x > 8, the
									// branch sets IsTrue := x > 8 while eCurrState is Active and
									// IsTrue := x > 10 otherwise. Without hysteresis, only the
									// plain assignment is written.
									if (!String.IsNullOrEmpty(stHysteresis))
									{
										stExpressionEvaluationCode.AppendLine("IF eCurrState = AlarmManager.AlarmState.Active THEN");
										stExpressionEvaluationCode.AppendLine("\t" + METHOD_IS_TRUE + " := " + stHysteresis + ";");
										stExpressionEvaluationCode.AppendLine("ELSE");
									}

									stExpressionEvaluationCode.AppendLine(
										"\t" + METHOD_IS_TRUE + " := " + stExpression + ";");

									if (!String.IsNullOrEmpty(stHysteresis))
									{
										stExpressionEvaluationCode.AppendLine("END_IF");
									}
								}
								else
								{
									stExpressionEvaluationCode.AppendLine(stError);
								}
							}
						}
						
						stExpressionEvaluationCode.AppendLine("END_CASE;");
					}
					
					_stMethodIsTrueImplementation = stExpressionEvaluationCode.ToString();
				}

				return _stMethodIsTrueImplementation;
			}
		}

		internal String GenerateCode(List<List<String>> codeTables)
		{
			// Empty only when the group's alarm list is null.
			if (String.IsNullOrEmpty(MethodIsTrueImplementation))
			{
				return String.Empty;
			}

			StringWriter sw = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				sw = new StringWriter();
				xmlWriter = new XmlTextWriter(sw);

				xmlWriter.WriteStartElement("pou");
				xmlWriter.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.ExpressionEvaluatorGuid.ToString());
				xmlWriter.WriteAttributeString("name", ExpressionEvaluatorFbName);

				xmlWriter.WriteStartElement("interface");
				// Unlike the declaration text written raw below, DataSourceHiddenItemAttribute
				// goes through WriteString and is XML-escaped.
				xmlWriter.WriteString(DataSourceHiddenItemAttribute);
				xmlWriter.WriteRaw(ExpressionEvaluatorFbDeclaration);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("body");
				xmlWriter.WriteRaw(ExpressionEvaluatorFbImplementation);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("method");
				// A single method GUID is used here, with no compiler-flag choice as in the
				// deactivator.
				xmlWriter.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.MethodIsTrueGuid.ToString());
				xmlWriter.WriteAttributeString("pou-id", _alarmGroupObject.LanguageModelData.ExpressionEvaluatorGuid.ToString());
				xmlWriter.WriteAttributeString("name", METHOD_IS_TRUE);

				xmlWriter.WriteStartElement("interface");
				xmlWriter.WriteRaw(MethodIsTrueDeclaration);
				xmlWriter.WriteEndElement();

				Utils.AddMethodImplementation(MethodIsTrueImplementation, xmlWriter, codeTables);

				xmlWriter.WriteEndElement();
			}
			finally
			{
				// Closing flushes the XML writer into sw, whose text stays readable after Close
				// for the ToString below.
				if (xmlWriter != null)
				{
					xmlWriter.Close();
				}
		
				if (sw != null)
				{
					sw.Close();
				}
			}
			
			return sw.ToString();
		}
	}
}
