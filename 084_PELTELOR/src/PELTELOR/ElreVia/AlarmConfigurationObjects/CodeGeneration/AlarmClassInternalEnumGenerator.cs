using System.Collections.Generic;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
	/// <summary>
	/// Generiert IEC-Quellcode für die Aufzählung der internen IDs der Alarmklassen
	/// </summary>
	internal sealed class AlarmClassInternalEnumGenerator : AbstractEnumGenerator
	{
		private AlarmConfigurationObject _alarmConfigurationObject = null;
		/// <summary>
		/// May be null, in which case the enum gets only the placeholder member ID_NoAlarmClasses.
		/// </summary>
		private IAlarmClassObject[] _alarmClasses = null;

		internal AlarmClassInternalEnumGenerator(AlarmConfigurationObject alarmConfigurationObject, IAlarmClassObject[] alarmClasses, string stPrefix)
            : base(alarmConfigurationObject, stPrefix)
		{
			_alarmConfigurationObject = alarmConfigurationObject;
			_alarmClasses = alarmClasses;
		}

		internal string EnumName
		{
			get
			{
				string stName = "Alm_AlarmConfiguration_Alarmclass_InternalIDs";
				if (CodegenerationForDataSource)
				{
					// Inserts the inherited FullyQualifiedApplicationName; for example, App gives
					// Alm_App_AlarmConfiguration_Alarmclass_InternalIDs.
					stName = string.Format("Alm_{0}_AlarmConfiguration_Alarmclass_InternalIDs", FullyQualifiedApplicationName);
				}
				return stName;
			}
		}

		/// <summary>
		/// Ermittelt den internen Aufzählungswert für eine Alarmklasse
		/// </summary>
		internal string GetEnumMemberName(IAlarmClassObject alarmClass)
		{
			// The member name is ID_ followed by the class object's name; the input assistant
			// provider removes the ID_ prefix again.
			return string.Format("ID_{0}", alarmClass.MetaObject.Name);	//there's no internal id ("Nummer" auf dlg)!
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
				// attribute, then TYPE name: and the opening parenthesis; the GUID passed here is
				// the TypeGuid of AlarmClassInternalEnumInputAssistantItemProvider.
				sbEnumDecl.AppendLine(string.Format("{0}{{attribute 'qualified_only'}}\r\n{2}\r\nTYPE {1}:\r\n(", 
                    _alarmConfigurationObject.MessageGuidPragma, EnumName, GetEnumIdentifyingAttribute("57FD3019-C8EE-47A1-8E78-A63528DEB35F")));
				bool bHasMembers = false;
				if (_alarmClasses != null)
				{
					// Records the internal IDs already emitted, so each value appears once and the
					// first class with that ID keeps it.
					Dictionary<uint, object> currentIDs = new Dictionary<uint, object>();
					for (int i = 0; i < _alarmClasses.Length; i++)
					{
						IAlarmClassObject2 alarmClass2 = _alarmClasses[i] as IAlarmClassObject2;
						// Skips classes that are not IAlarmClassObject2 and repeated IDs; for
						// example, IDs 1, 2, 1 for classes A, B, C give ID_A := 1 and ,ID_B := 2.
						if ((null == alarmClass2) || (currentIDs.ContainsKey(alarmClass2.InternalID)))
							continue;
						currentIDs.Add(alarmClass2.InternalID, null);
						// The comma depends on bHasMembers, not on the index, so a skipped first
						// entry never leaves a leading comma.
						if (bHasMembers)
							sbEnumDecl.Append(",");
						sbEnumDecl.AppendLine(string.Format("{0} := {1}", GetEnumMemberName(_alarmClasses[i]), alarmClass2.InternalID));
						bHasMembers = true;
					}
				}
				if (!bHasMembers)
				{
					// Keeps the parentheses from being empty when no class was emitted.
					sbEnumDecl.AppendLine("ID_NoAlarmClasses");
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
                xmlWriter.WriteAttributeString("id", _alarmConfigurationObject.LanguageModelData.AlarmclassInternalIDEnumGuid.ToString());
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
