using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    internal class ErrorLanguageModel
    {
        public static readonly Guid ProfibusDeviceErrorGuid = new Guid(@"{EB279B2E-88C7-49F5-97B4-DC546FAF4EB9}");

        internal static string Create(Guid applicationGuid, List<CompileError> compileErrors)
        {
            string detail = String.Empty;
            StringBuilder myBuilder = new StringBuilder();
            foreach (CompileError myError in compileErrors)
            {
                myBuilder.AppendFormat("{{messageguid '{0}'}}\n", myError.objectGuid);
                myBuilder.Append("{error '" + myError.errorMessage + "' show_compile}\n\r");
            }
            detail = myBuilder.ToString();

            StringWriter strWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
            xmlWriter.WriteStartElement("language-model");
            xmlWriter.WriteAttributeString("application-id", XmlConvert.ToString(applicationGuid));
            xmlWriter.WriteStartElement("pou");
            xmlWriter.WriteAttributeString("id", XmlConvert.ToString(ProfibusDeviceErrorGuid));
            string name = "Profibus_Errors";
            xmlWriter.WriteAttributeString("name", name);
            // This string also goes through string.Format, so its doubled braces become single
            // ones and {0} takes the program name.
            string interfaceString = "\r\n{{attribute 'signature_flag' := '1073741824'}}\r\n{{implicit}}\r\nPROGRAM {0}\r\nVAR\r\nEND_VAR\r\n";
            string bodyString = "\r\n{0}\r\n";
            string iface = string.Format(interfaceString, name);
            string body = string.Format(bodyString, detail);
            xmlWriter.WriteElementString("interface", iface);
            xmlWriter.WriteElementString("body", body);
            // Closes pou first, then language-model, before the writer is flushed into the string.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
            return strWriter.ToString();
        }
    }
}
