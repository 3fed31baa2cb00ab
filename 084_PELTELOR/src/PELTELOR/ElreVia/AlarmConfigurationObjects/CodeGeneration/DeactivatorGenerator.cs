/*
 * Builds the deactivator function block for one alarm group. This is a POU implementing
 * AlarmManager.IDeactivator plus its IsDeactivated method, which returns the deactivation
 * expression of the alarm whose ID is passed in. MethodIsDeactivatedImplementation builds the CASE
 * statement once and caches it. ContainsCode and GenerateCode both read that cache, so a group
 * whose alarms have no deactivation text produces no code. Case labels refer to members of the
 * enum named by the AlarmEnumGenerator.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	internal sealed class DeactivatorGenerator
	{
		private const String METHOD_IS_DEACTIVATED = "IsDeactivated";

		private AlarmGroupObject _alarmGroupObject = null;
		private AlarmEnumGenerator _alarmEnumGenerator = null;

		private String _stMethodIsDeactivatedImplementation = null;

		internal DeactivatorGenerator(AlarmGroupObject alarmGroupObject, AlarmEnumGenerator alarmEnumGenerator)
		{
			_alarmGroupObject = alarmGroupObject;
			_alarmEnumGenerator = alarmEnumGenerator;
		}

		internal bool ContainsCode
		{
			get 
			{
				return !String.IsNullOrEmpty(MethodIsDeactivatedImplementation);
			}
		}

		/// <summary>
		/// Example: a group named Motor yields __Alm_Motor_Deactivator. The name is rebuilt from
		/// the group's current name on every read.
		/// </summary>
		internal String DeactivatorFbName
		{
			get
			{
				return "__Alm_" + _alarmGroupObject.MetaObject.Name + "_Deactivator";
			}
		}

		private String DeactivatorFbDeclaration
		{
			get
			{
				return "{implicit on}\r\n" +
					_alarmGroupObject.MessageGuidPragma + "FUNCTION_BLOCK " + DeactivatorFbName + " " +
						"IMPLEMENTS AlarmManager.IDeactivator\r\n" +
					"{implicit off}\r\n";
			}
		}

		private String DeactivatorFbImplementation
		{
			get
			{
				return _alarmGroupObject.MessageGuidPragma + ";\n";
			}
		}

		private String MethodIsDeactivatedDeclaration
		{
			get
			{
				return _alarmGroupObject.MessageGuidPragma + "METHOD " + METHOD_IS_DEACTIVATED + " : BOOL\r\n" +
					"VAR_INPUT\r\n" +
					"\tuiID\t: AlarmManager.ALARM_ID;\r\n" +
					"END_VAR\r\n";
			}
		}

		private String MethodIsDeactivatedImplementation
		{
			get
			{
				// Null means the cache is not built yet. An empty result is cached as an empty
				// string, so the alarms are scanned at most once per instance.
				if (_stMethodIsDeactivatedImplementation == null)
				{
					StringBuilder stDeactivationCode = new StringBuilder();

					IAlarm[] alarms = _alarmGroupObject.Alarms;
					if (alarms != null) 
					{
						String stEnumPart = _alarmEnumGenerator.EnumName;
													
						for (int i = 0; i < alarms.Length; ++i)
						{
							// Alarms with empty deactivation text get no case branch, so their IDs
							// fall through the CASE with no assignment.
							if (!String.IsNullOrEmpty(alarms[i].Deactivation)) 
							{
								stDeactivationCode.AppendLine(Utils.GetErrorPositionPragma(alarms[i], AlarmProperty.ID));
								stDeactivationCode.AppendLine(stEnumPart + "." + _alarmEnumGenerator.GetEnumMemberName(alarms[i].ID) + " : ");
								stDeactivationCode.AppendLine(Utils.GetErrorPositionPragma(alarms[i], AlarmProperty.Deactivation));
								stDeactivationCode.AppendFormat(
									"\t" + METHOD_IS_DEACTIVATED + " := {0};\n",
									alarms[i].Deactivation);
							}
						}
					}

					_stMethodIsDeactivatedImplementation = stDeactivationCode.ToString();
					// The CASE wrapper is added only when at least one branch exists, so the cache
					// stays empty for a group with no deactivations.
					if (!String.IsNullOrEmpty(_stMethodIsDeactivatedImplementation))
					{
						_stMethodIsDeactivatedImplementation = "CASE uiID OF\r\n" +
							_stMethodIsDeactivatedImplementation + "\r\nEND_CASE;";
					}
				}

				return _stMethodIsDeactivatedImplementation;
			}
		}

		internal String GenerateCode(List<List<String>> codeTables)
		{

			// No XML is produced at all when there is nothing to deactivate.
			if (String.IsNullOrEmpty(MethodIsDeactivatedImplementation))
			{
				return String.Empty;
			}

			StringWriter sw = null;
			XmlTextWriter xmlWriter = null;

			try
			{
				sw = new StringWriter();
				xmlWriter = new XmlTextWriter(sw);

				// The output is an XML fragment of two sibling elements, pou and method. The
				// method's pou-id repeats the pou's id to attach the method to the block.
				// Declarations are written raw, without XML escaping.
				xmlWriter.WriteStartElement("pou");
				xmlWriter.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.DeactivatorGuid.ToString());
				xmlWriter.WriteAttributeString("name", DeactivatorFbName);

				xmlWriter.WriteStartElement("interface");
				xmlWriter.WriteRaw(DeactivatorFbDeclaration);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteStartElement("body");
				xmlWriter.WriteRaw(DeactivatorFbImplementation);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("method");
				Guid guidMethod = Guid.Empty;
				// The method GUID is chosen by the CompilerVersions.GE_V35_1 flag from two GUIDs
				// kept in the group's language model data.
				if (CompilerVersions.GE_V35_1)
				{
					guidMethod = _alarmGroupObject.LanguageModelData.DeactivatorMethodIsDeactivatedGuid_GE_3_5_1_0;
				}
				else
				{
					guidMethod = _alarmGroupObject.LanguageModelData.DeactivatorMethodIsDeactivatedGuid_LT_3_5_1_0;
				}
				xmlWriter.WriteAttributeString("id", guidMethod.ToString());
				xmlWriter.WriteAttributeString("pou-id", _alarmGroupObject.LanguageModelData.DeactivatorGuid.ToString());
				xmlWriter.WriteAttributeString("name", METHOD_IS_DEACTIVATED);

				xmlWriter.WriteStartElement("interface");
				xmlWriter.WriteRaw(MethodIsDeactivatedDeclaration);
				xmlWriter.WriteEndElement();

				// Called while the method element is still open, and receives the caller's
				// codeTables.
				Utils.AddMethodImplementation(MethodIsDeactivatedImplementation, xmlWriter, codeTables);

				xmlWriter.WriteEndElement();
			}
			finally
			{
				// Closing flushes the XML writer into sw. Its text stays readable after Close, so
				// the ToString below returns the full fragment.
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
