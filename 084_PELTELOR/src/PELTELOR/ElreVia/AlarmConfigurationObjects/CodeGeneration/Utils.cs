using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	internal static class Utils
	{
		/// <summary>The namespace of the runtime's alarm manager library, ending in a dot.</summary>
		internal const string ALARM_MANAGER_NAMESPACE_PREFIX = "AlarmManager.";

		/// <summary>The table of an error position within an alarm's row of the alarm group.</summary>
		internal const EmbeddedSubelement ALARM_ARRAY_ELEMENT = EmbeddedSubelement.AlarmGroupTable;

		/// <summary>The table of an error position within a state's row of the display options.</summary>
		internal const EmbeddedSubelement DISPLAYOPTIONS_ARRAY_ELEMENT = EmbeddedSubelement.DisplayOptions;

		static private IEditorPositionCalculator s_editorPositionCalculator;
		static internal IEditorPositionCalculator EditorPositionCalculator
		{
			get
			{
				// Created on first use and then kept in the static field for later calls.
				if (s_editorPositionCalculator == null)
				{
					s_editorPositionCalculator = new EditorPositionCalculator();
				}
				return s_editorPositionCalculator;
			}
		}


		static private IAlarmColumnLookup s_alarmColumnLookup;
		static internal IAlarmColumnLookup AlarmColumnLookup
		{
			get
			{
				if (s_alarmColumnLookup == null)
				{
					// The component is created by GUID. The cast throws if it does not implement
					// the interface.
					s_alarmColumnLookup = (IAlarmColumnLookup)ComponentManager.Singleton.CreateInstance(Guids.ALARM_COLUMN_LOOKUP);
				}
				return s_alarmColumnLookup;
			}
		}


		static private IAlarmNotificationActionColumnLookup s_alarmNotificationActionColumnLookup;
		static internal IAlarmNotificationActionColumnLookup AlarmNotificationActionColumnLookup
		{
			get
			{
				if (s_alarmNotificationActionColumnLookup == null)
				{
					s_alarmNotificationActionColumnLookup = (IAlarmNotificationActionColumnLookup)ComponentManager.Singleton.CreateInstance(Guids.ALARM_NOTIFICATION_ACTION_COLUMN_LOOKUP);
				}
				return s_alarmNotificationActionColumnLookup;
			}
		}


		static private IDisplayOptionsColumnLookup s_displayOptionsColumnLookup;
		static internal IDisplayOptionsColumnLookup DisplayOptionsColumnLookup
		{
			get
			{
				if (s_displayOptionsColumnLookup == null)
				{
					s_displayOptionsColumnLookup = (IDisplayOptionsColumnLookup)ComponentManager.Singleton.CreateInstance(Guids.DISPLAY_OPTIONS_COLUMN_LOOKUP);
				}
				return s_displayOptionsColumnLookup;
			}
		}


		static private IAdditionalParameterStructureColumnLookup s_additionalParameterStructureColumnLookup;
		static internal IAdditionalParameterStructureColumnLookup AdditionalParameterStructureColumnLookup
		{
			get
			{
				if (s_additionalParameterStructureColumnLookup == null)
				{
					s_additionalParameterStructureColumnLookup = (IAdditionalParameterStructureColumnLookup)ComponentManager.Singleton.CreateInstance(Guids.ADDITIONAL_PARAMETER_STRUCTURE_COLUMN_LOOKUP);
				}
				return s_additionalParameterStructureColumnLookup;
			}
		}


		/// <summary>
		/// The message is inserted between single quotes unchanged and the result ends with a
		/// newline. "Missing" gives "{error 'Missing'}\n".
		/// </summary>
		internal static string GetPrecompileErrorPragma(string stErrMsg)
		{
			return "{{error '{0}'}}\n".InvariantFormat (stErrMsg);
		}


		/// <summary>
		/// Same as the precompile form, but with show_compile added, so the error is raised at
		/// compile time.
		/// </summary>
		internal static string GetCompileErrorPragma(string stErrMsg)
		{
			return "{{error '{0}' show_compile}}\n".InvariantFormat (stErrMsg);
		}


		internal static string GetErrorPositionPragma(EditorPosition editorPosition)
		{
			// The position is written as the decimal value of its long, after leading whitespace,
			// for example "{p 42}".
			return @"	{{p {0}}}".InvariantFormat((long)editorPosition);
		}


		internal static string GetErrorPositionPragma(IAlarm alarm, AlarmProperty column)
		{
			int iCol = AlarmColumnLookup.GetColumnIndex(column);
			// A negative index is clamped to 0. The unchecked byte cast would otherwise turn -1
			// into 255.
			if (0 > iCol) iCol = 0;
			EditorPosition editorPosition = EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.AlarmEditorConfiguredExpressions, alarm.ID.GetHashCode(), unchecked((byte)iCol));
			return GetErrorPositionPragma(editorPosition);
		}


		/// <summary>
		/// Adds the method's ST source either directly into <param name="xmlwriter" /> or to a string table.
		/// The string table index is added as attribute <code>string-table-reference</code> to the <param name="xmlwriter" />'s body element.
		/// If the function is called multiple times, each call will be added as separate table into <param name="codeTables" />.
		/// </summary>
		internal static void AddMethodImplementation(string stImplementation, XmlTextWriter xmlwriter, List<List<string>> codeTables)
		{
			xmlwriter.WriteStartElement("body");
			if (codeTables == null)
			{
				xmlwriter.WriteRaw(stImplementation);
			}
			else
			{
				// The count is read before adding, so the attribute equals the new table's
				// position. With two tables present it is "2".
				xmlwriter.WriteAttributeString("string-table-reference", codeTables.Count.ToString());
				List<string> codeTable = new List<string>();
				codeTable.Add(stImplementation);
				codeTables.Add(codeTable);
			}
			xmlwriter.WriteEndElement();
		}
	}
}
