/*
 * Static helpers that convert between XML and the enum or string values used by the graphical
 * objects. The readers take an element and a reporter. They return a default when the attribute is
 * missing, and when the value is unknown they report an error and return that same default. The
 * writers write nothing for the default modifier, so the readers map an omitted attribute back to
 * that default. Formatted text is read from the first child element and written inside an xhtml
 * wrapper.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using System;
    using System.Xml;
    using PELTELOR.ElreVia.Utilities;

    static class GraphicalXmlHelper
    {
        /// <summary>
        /// Returns the inner text of the first child element, which for text written by
        /// WritePPXFormattedText is the xhtml wrapper. Text nodes directly under the element are
        /// skipped. An element with no child element gives an empty string.
        /// </summary>
        internal static string ReadPPXFormattedText(XmlElement element)
        {
            if(element == null)
            {
                throw new ArgumentNullException("element");
            }

            foreach(XmlNode child in element.ChildNodes)
            {
                if(child is XmlElement)
                {
                    return ((XmlElement)child).InnerText;
                }
            }

            return string.Empty;
        }

        internal static void WritePPXFormattedText(XmlWriter writer, string stElementName, string stText)
        {
            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Writes a named element that holds an xhtml element; the xhtml element declares the
            // XHTML namespace as default and contains the text. WriteString escapes markup
            // characters, so text such as a<b is stored as a&lt;b.
            writer.WriteStartElement(stElementName);
            writer.WriteStartElement("xhtml");
            writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
            writer.WriteString(stText);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        internal static EdgeModifier ReadPPXEdgeModifierType(XmlElement element, string stAttribute, IPLCopenXMLImportReporter reporter)
        {
            if(element == null)
            {
                throw new ArgumentNullException("element");
            }
            if(reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // A missing attribute gives None without any report.
            if(element.HasAttribute(stAttribute))
            {
                // Matching is case-sensitive. For example, "Rising" falls to the default branch,
                // which reports an error naming the attribute and the element and returns None.
                switch(element.GetAttribute(stAttribute))
                {
                    case "none":
                        return EdgeModifier.None;

                    case "falling":
                        return EdgeModifier.Falling;

                    case "rising":
                        return EdgeModifier.Rising;

                    default:
                        reporter.ReportError(string.Format(Properties.Resources.ImportError_PPXEdgeModifierMalformed, stAttribute, element.Name));
                        return EdgeModifier.None;
                }
            }

            return EdgeModifier.None;
        }

        internal static StorageModifier ReadPPXStorageModifierType(XmlElement element, string stAttribute, IPLCopenXMLImportReporter reporter)
        {
            if(element == null)
            {
                throw new ArgumentNullException("element");
            }
            if(reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // Same rules as the edge reader: a missing attribute gives None silently, and an
            // unknown value such as "SET" reports an error and gives None.
            if(element.HasAttribute(stAttribute))
            {
                switch(element.GetAttribute(stAttribute))
                {
                    case "none":
                        return StorageModifier.None;

                    case "set":
                        return StorageModifier.Set;

                    case "reset":
                        return StorageModifier.Reset;

                    default:
                        reporter.ReportError(string.Format(Properties.Resources.ImportError_PPXStorageModifierMalformed, stAttribute, element.Name));
                        return StorageModifier.None;
                } 
            }

            return StorageModifier.None;
        }

        internal static Guid ReadSFCAttribute(XmlElement element, IPLCopenXMLImportReporter reporter, out string stValue)
        {
            // Both outputs start empty, so a missing guid attribute leaves Guid.Empty and an empty
            // string after the error is reported.
            Guid guidAttribute = Guid.Empty;
            stValue = string.Empty;

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            if (element.HasAttribute("guid"))
            {
                string stGuid = element.GetAttribute("guid");
                // If the Guid constructor cannot parse the string, it throws a FormatException
                // here. The exception is not caught or reported.
                guidAttribute = new Guid(stGuid);
                // InnerText joins the text of all descendant nodes, so any nested markup is
                // flattened into one string.
                stValue = element.InnerText;
            }
            else
            {
                reporter.ReportError(Properties.Resources.ImportError_Guid_SFCAttributeMissing);
            }

            return guidAttribute;
        }

        internal static Qualifier ReadActionQualifier(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if(element == null)
            {
                throw new ArgumentNullException("element");
            }
            if(reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // Twelve qualifier codes are recognised, all case-sensitive. A missing attribute gives
            // N. An unknown code reports an error, without naming the attribute, and also gives N,
            // so the two cases look the same in the result.
            if(element.HasAttribute("qualifier"))
            {
                switch(element.GetAttribute("qualifier"))
                {
                    case "P1":
                        return Qualifier.P1;

                    case "N":
                        return Qualifier.N;

                    case "P0":
                        return Qualifier.P0;
                        
                    case "R":
                        return Qualifier.R;

                    case "S":
                        return Qualifier.S;

                    case "L":
                        return Qualifier.L;
                        
                    case "D":
                        return Qualifier.D;
                        
                    case "P":
                        return Qualifier.P;
                        
                    case "DS":
                        return Qualifier.DS;
                        
                    case "DL":
                        return Qualifier.DL;
                        
                    case "SD":
                        return Qualifier.SD;
                        
                    case "SL":
                        return Qualifier.SL;
                        
                    default:
                        reporter.ReportError(Properties.Resources.ImportError_Action_QualifierMalformed);
                        return Qualifier.N;
                }
            }

            return Qualifier.N;
        }

        internal static void WritePPXEdgeModifierType(XmlWriter writer, string stAttribute, EdgeModifier edge)
        {
            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Values other than Falling and Rising write no attribute, which
            // ReadPPXEdgeModifierType maps back to None.
            switch(edge)
            {
                case EdgeModifier.Falling:
                    writer.WriteAttributeString(stAttribute, "falling");
                    break;

                case EdgeModifier.Rising:
                    writer.WriteAttributeString(stAttribute, "rising");
                    break;
            }
        }
        internal static void WritePPXStorageModifierType(XmlWriter writer, string stAttribute, StorageModifier storage)
        {
            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Values other than Reset and Set write no attribute, which ReadPPXStorageModifierType
            // maps back to None.
            switch(storage)
            {
                case StorageModifier.Reset:
                    writer.WriteAttributeString(stAttribute, "reset");
                    break;

                case StorageModifier.Set:
                    writer.WriteAttributeString(stAttribute, "set");
                    break;
            }
        }
    }
}
