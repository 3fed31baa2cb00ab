using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// The attributes of an FBD implementation that the export writes in a vendor element:
    /// &lt;fbdattributes&gt;&lt;attribute name="..." value="..."/&gt;...&lt;/fbdattributes&gt;, as the
    /// import reads them back.
    /// </summary>
    internal class FBDImplementationAttributes
    {
        private readonly XmlDocument _document = new XmlDocument();

        internal FBDImplementationAttributes()
        {
            _document.AppendChild(_document.CreateElement("fbdattributes"));
        }

        internal XmlDocument Document
        {
            get { return _document; }
        }

        internal void AddFBDAttribute(string stName, string stValue)
        {
            XmlElement attribute = _document.CreateElement("attribute");
            attribute.SetAttribute("name", stName);
            attribute.SetAttribute("value", stValue);
            _document.DocumentElement.AppendChild(attribute);
        }
    }
}
