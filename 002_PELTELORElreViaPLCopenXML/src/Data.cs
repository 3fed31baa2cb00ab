/*
 * Holds one named block of additional data: its name, how unknown content is to be handled, and
 * its inner XML as a document of its own. It is built either from values directly or from an XML
 * element, where missing attributes are reported but do not stop construction.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class Data : IData
    {
        private string _stName;
        private HandleUnknown _handleUnknown;
        private XmlDocument _content;

        public Data(string stName, HandleUnknown handleUnknown, XmlDocument content)
        {
            _stName = stName;
            _handleUnknown = handleUnknown;
            _content = content;
        }

        public Data(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            // Without a name attribute the name stays null, and the error is only reported when a
            // reporter is given.
            if (element.HasAttribute("name"))
            {
                _stName = element.GetAttribute("name");
            }
            else if (reporter != null)
            {
                reporter.ReportError(Resources.ImportError_Data_NameMissing);
            }
            if (element.HasAttribute("handleUnknown"))
            {
                HandleUnknown handleUnknown;
                // Parsing ignores case; a value that names no HandleUnknown member keeps the
                // enum's default without any report.
                if (Enum.TryParse(element.GetAttribute("handleUnknown"), true, out handleUnknown))
                {
                    _handleUnknown = handleUnknown;
                }
            }
            else if (reporter != null)
            {
                reporter.ReportError(Resources.ImportError_Data_HandleUnknownMissing);
            }

            XmlDocument xmlContent = new XmlDocument();
            if (!string.IsNullOrEmpty(element.InnerXml))
            {
                // LoadXml needs a single root element, so inner content made of several sibling
                // elements or bare text raises an XmlException.
                xmlContent.LoadXml(element.InnerXml);
            }
            _content = xmlContent;
        }

        #region IData Members

        public string Name
        {
            get { return _stName; }
        }

        public HandleUnknown HandleUnknown
        {
            get { return _handleUnknown; }
        }

        public XmlDocument Content
        {
            get { return _content; }
        }

        #endregion
    }
}
