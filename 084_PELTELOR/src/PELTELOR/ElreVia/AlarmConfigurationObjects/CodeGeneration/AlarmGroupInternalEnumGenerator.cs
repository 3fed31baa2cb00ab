using System.Collections.Generic;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	/// <summary>
	/// Generiert IEC-Quellcode für die Aufzählung der internen IDs der Alarmgruppen
	/// </summary>
	internal sealed class AlarmGroupInternalEnumGenerator : AbstractEnumGenerator
	{
		private AlarmConfigurationObject _alarmConfigurationObject = null;
		/// <summary>
		/// May be null, in which case the enum gets only the placeholder member ID_NoAlarmGroups.
		/// </summary>
		private AlarmGroupObject[] _alarmGroups = null;

		internal AlarmGroupInternalEnumGenerator(AlarmConfigurationObject alarmConfigurationObject, AlarmGroupObject[] alarmGroups, string stPrefix)
			: base(alarmConfigurationObject, stPrefix)
		{
			_alarmConfigurationObject = alarmConfigurationObject;
			_alarmGroups = alarmGroups;
		}
				
		internal string EnumName
		{
			get
			{
				string stName = "Alm_AlarmConfiguration_Alarmgroup_InternalIDs";
				if (CodegenerationForDataSource)
				{
					// Inserts the inherited FullyQualifiedApplicationName; for example, App gives
					// Alm_App_AlarmConfiguration_Alarmgroup_InternalIDs.
					stName = string.Format("Alm_{0}_AlarmConfiguration_Alarmgroup_InternalIDs", FullyQualifiedApplicationName);
				}
				return stName;
			}
		}

		/// <summary>
		/// Ermittelt den internen Aufzählungswert für eine Alarmgroup
		/// </summary>
		internal string GetEnumMemberName(IAlarmGroupObject alarmGroup)
		{
			//there's no internal id ("Nummer" auf dlg)!
			return string.Format("ID_{0}", alarmGroup.MetaObject.Name);
		}

		/// <summary>
		/// erzeugt einen Aufzählungstyp mit Custom Attribut
		/// </summary>
		private string EnumDeclaration
		{
			get
			{
				StringBuilder sbEnumDecl = new StringBuilder();
                if (CodegenerationForDataSource)
                {
                    sbEnumDecl.AppendLine("{implicit on}");
                }
                // The header order is MessageGuidPragma, qualified_only, the identifying
                // attribute, then TYPE name: and the opening parenthesis; the GUID is the TypeGuid
                // of AlarmGroupInternalEnumInputAssistantItemProvider.
                sbEnumDecl.AppendLine(string.Format("{0}{{attribute 'qualified_only'}}\r\n{2}\r\nTYPE {1}:\r\n(", _alarmConfigurationObject.MessageGuidPragma, EnumName, GetEnumIdentifyingAttribute("0D8627CB-D7F3-46D3-B633-AB5D4B0C47E6")));
				bool bHasMembers = false;
				if (_alarmGroups != null)
				{
					// Records the internal IDs already emitted, so each value appears once and the
					// first group with that ID keeps it.
					Dictionary<uint, object> currentIDs = new Dictionary<uint, object>();
					for (int i = 0; i < _alarmGroups.Length; i++)
					{
                        // Every entry is used as an AlarmGroupObject with no type check; only a
                        // repeated InternalID is skipped.
                        if (!currentIDs.ContainsKey(_alarmGroups[i].InternalID))
						{
                            currentIDs.Add(_alarmGroups[i].InternalID, null);
							// The comma depends on the index, which works because entry 0 always
							// passes the empty-set check; for example, IDs 5, 5, 7 for groups A,
							// B, C give ID_A := 5 and ,ID_C := 7.
							if (0 < i)
								sbEnumDecl.Append(",");
                            sbEnumDecl.AppendLine(string.Format("{0} := {1}", GetEnumMemberName(_alarmGroups[i]), _alarmGroups[i].InternalID));
							bHasMembers = true;
						}
					}
				}
				if (!bHasMembers)
				{
					// Keeps the parentheses from being empty when the array is null or empty.
					sbEnumDecl.AppendLine("ID_NoAlarmGroups");
				}
				// UDINT is the base type, which matches the uint InternalID values.
				sbEnumDecl.AppendLine("\r\n) UDINT;\r\nEND_TYPE");
                if (CodegenerationForDataSource)
                {
                    sbEnumDecl.AppendLine("{implicit off}");
                }
                return sbEnumDecl.ToString();
			}
		}

		internal string GenerateCode(List<List<string>> codeTables)
		{
			StringWriter sw = null;
			XmlTextWriter xmlWriter = null;
			try
			{
				sw = new StringWriter();
				xmlWriter = new XmlTextWriter(sw);
				// Produces <data-type id name><interface>declaration</interface></data-type>.
				xmlWriter.WriteStartElement("data-type");
                xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.AlarmgroupInternalIDEnumGuid.ToString());
				xmlWriter.WriteAttributeString("name", EnumName);
				xmlWriter.WriteStartElement("interface");
				xmlWriter.WriteRaw(EnumDeclaration);
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}
			finally
			{
				if (xmlWriter != null)
					xmlWriter.Close();
				if (sw != null)
					sw.Close();
			}
			return sw.ToString();
		}
	}
}
