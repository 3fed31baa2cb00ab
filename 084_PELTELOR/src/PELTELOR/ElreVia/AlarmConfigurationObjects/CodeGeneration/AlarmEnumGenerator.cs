using System.Collections.Generic;
using System.Text;
using System.Xml;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Handles code generation of alarm ID enumeration.
    /// Each alarm of an alarm group have a specific ID that is defined by the element <see cref="AlarmProperty.ID"/> of class <see cref="AlarmProperty"/>.
    /// So each instance of <see cref="AlarmEnumGenerator"/> can contain different IDs as each <see cref="AlarmGroupObject"/> object
    /// may contain different alarm IDs that are not unique through the whole application.
    /// </summary>
    internal sealed class AlarmEnumGenerator : AbstractEnumGenerator
    {
        private AlarmGroupObject _alarmGroupObject;

        /// <summary>Constructor.</summary>
        /// <param name="alarmGroupObject">The alarm group object to generate code for.</param>
        /// <param name="stPrefix">The prefix to add to generation of the datasource type.</param>
        internal AlarmEnumGenerator(AlarmGroupObject alarmGroupObject, string stPrefix)
            : base(alarmGroupObject, stPrefix)
        {
            _alarmGroupObject = alarmGroupObject;

        }
        
        /// <summary>
        /// The generated enum name.
        /// </summary>
        internal string EnumName
        {
            get
            {
                IMetaObject metaObject = _alarmGroupObject.MetaObject;
                // Example: a group Pumps gives Alm_Pumps_Alarm_IDs. From 3.5.1, when generating
                // for a data source, the application name is inserted between Alm_ and the group
                // name.
                string stEnumName = string.Format("{0}{1}_Alarm_IDs", "Alm_", metaObject.Name);

                if (CompilerVersions.GE_V35_1 && CodegenerationForDataSource) {
	                stEnumName = string.Format("{0}{1}_{2}_Alarm_IDs"
	                                                   , "Alm_"
	                                                   , FullyQualifiedApplicationName
	                                                   , metaObject.Name);
	
	            }
                return stEnumName;
            }
        }

        /// <summary>
        /// The name of an enum member that is generated from <see cref="AlarmProperty.ID"/> property.
        /// </summary>
        /// <param name="stAlarmID">The ID of the alarm.</param>
        /// <returns>Enum member name.</returns>
        internal string GetEnumMemberName(string stAlarmID)
        {
            // Example: ID Overheat gives ID_Overheat. Duplicate IDs give duplicate members;
            // nothing here rejects them.
            return string.Format("ID_{0}", stAlarmID);
        }

        /// <summary>
        /// Creates the declaration code of the generated ID enum.
        /// </summary>
        private string EnumDeclaration
        {
            get
            {
                StringBuilder enumDeclarationCode = new StringBuilder();

                if (CompilerVersions.GE_V35_1 && CodegenerationForDataSource) {
                	enumDeclarationCode.AppendLine("{implicit on}"); //Explicit on does not work as this is internal
                }
                // ENUM needed for ST, index starts at 0
                enumDeclarationCode.AppendLine(string.Format("{0}{{attribute 'qualified_only'}}\r\n"
                                                               + "{2}\r\n"
                                                               + "TYPE {1}:\r\n("
                                                               , _alarmGroupObject.MessageGuidPragma // pragma-guid
                                                               , EnumName //Enum name
                                                               , GetEnumIdentifyingAttribute("43FE0B64-671E-4699-A719-A163A9383E89")
                                                               ));

               
                IAlarm[] alarms = _alarmGroupObject.Alarms;
                if (alarms != null)
                {
                    for (int i = 0; i < alarms.Length; i++)
                    {
                        // The comma goes before every member except the first, so there is no
                        // trailing comma. With no alarms the member list is empty.
                        if (0 < i)
                        {
                            enumDeclarationCode.Append(",");
                        }
                        enumDeclarationCode.AppendLine(Utils.GetErrorPositionPragma(alarms[i], AlarmProperty.ID));
                        enumDeclarationCode.AppendLine(GetEnumMemberName(alarms[i].ID));
                    }
                }
                // Members get no explicit values, so each value depends on position. Reordering
                // the alarms changes the values of all members after the moved one.
                enumDeclarationCode.AppendLine("\r\n) UINT;\r\nEND_TYPE");

                // This closes the implicit block opened under the same condition above.
                if (CompilerVersions.GE_V35_1 && CodegenerationForDataSource) {
                	enumDeclarationCode.AppendLine("{implicit off}");
                }
                return enumDeclarationCode.ToString();
            }
        }

        /// <summary>
        /// See <see cref="AbstractEnumGenerator.GenerateCode"/>.
        /// </summary>
        internal string GenerateCode(List<List<string>> codeTables)
        {           
            System.IO.StringWriter sw = null;
            XmlTextWriter tw = null;

            try
            {
                sw = new System.IO.StringWriter();
                tw = new XmlTextWriter(sw);
                tw.WriteStartElement("data-type");
                tw.WriteAttributeString("id", _alarmGroupObject.LanguageModelData.AlarmIDEnumGuid.ToString());
                tw.WriteAttributeString("name", EnumName);
                tw.WriteStartElement("interface");
                tw.WriteRaw(EnumDeclaration);
                tw.WriteEndElement();
                tw.WriteEndElement();
            }
            finally
            {
                if (tw != null)
                    tw.Close();

                if (sw != null)
                    sw.Close();
            }

            return sw.ToString();
        }
    }
}
