namespace PELTELOR.ElreVia.ProfinetIO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;

    using PELTELOR.ElreVia.ProfinetIO.Config;

    /// <summary>
    /// Converts a list of compile errors to a given language-model xml snippet. This xml snippet will be
    /// compiled in ElreVia during a build process of the current application.
    /// </summary>
    class CompileErrorXML
    {
        /// <summary>
        /// Written as the pou's id attribute in every result.
        /// </summary>
        public static Guid ProfiNetErrorGuid = new Guid("{0781C22F-017D-4ee9-9CDC-1176690D7728}");

        public static string CreateLanguageModel(Guid applicationGuid, List<CompileError> compileErrors)
        {
            StringWriter stringWriter = new StringWriter();

            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.WriteStartElement("language-model");
            xmlWriter.WriteAttributeString("application-id", System.Xml.XmlConvert.ToString(applicationGuid));

            // create a pou with all compile errors
            xmlWriter.WriteStartElement("pou");
            xmlWriter.WriteAttributeString("id", System.Xml.XmlConvert.ToString(ProfiNetErrorGuid));

            string pouname = "ASi_Errors";
            xmlWriter.WriteAttributeString("name", pouname);

            
            // Doubled braces escape string.Format, so the output has single braces; {0} becomes
            // the pou name, giving "PROGRAM ASi_Errors".
            string interfaceTemplate = "\r\n{{attribute 'signature_flag' := '1073741824'}}" +
                                        "\r\n{{implicit}}" + 
                                        "\r\nPROGRAM {0}" +
                                        "\r\nVAR" +
                                        "\r\nEND_VAR\r\n";
            string bodyTemplate = "\r\n{0}\r\n";

            string errorInterface = string.Format(interfaceTemplate, pouname);

            // aggregate all compile errors
            StringBuilder sbBody = new StringBuilder();
            // With an empty list, the body holds only two line breaks.
            foreach (CompileError compileError in compileErrors)
            {
                string error;
                error = string.Format("{{messageguid '{0}'}}\n", compileError.objectGuid);
                error += "{error '"+compileError.errorMessage.Replace("'", "\"")+"' show_compile}\n\r";

                sbBody.Append(error);
            }
            string aggregatedErrors = sbBody.ToString();

            string errorBody = string.Format(bodyTemplate, aggregatedErrors);

            // WriteElementString escapes characters such as < and & in the text.
            xmlWriter.WriteElementString("interface", errorInterface);
            xmlWriter.WriteElementString("body", errorBody);

            // The first call closes pou, the second closes language-model.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            // Closing flushes the writer, so the StringWriter holds the complete XML before
            // ToString.
            xmlWriter.Close();

            string output = stringWriter.ToString();

            return output;

        }      
    }
}
