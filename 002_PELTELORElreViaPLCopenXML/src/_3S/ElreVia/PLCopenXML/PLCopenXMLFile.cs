/*
 * Parses a PLCopen XML stream into a file header, a content header, a flat list of import objects
 * and optional additional data blocks. The constructor first validates the whole stream against an
 * embedded XSD in a streaming pass. It then rewinds the stream and loads it into an XmlDocument
 * for the actual reading. Each required section is checked in turn, and a missing one raises an
 * XmlSchemaException with a localized message. The results go into fields that no member assigns
 * after construction; the properties and GetDataElement only hand them out.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLFile : IPLCopenXMLFile2
    {
        /// <summary>
        /// Maps each addData data name to its raw inner XML text and is filled while the
        /// constructor walks addData. When a name appears twice, the later element's text replaces
        /// the earlier one here, while AddData still keeps both entries.
        /// </summary>
        private readonly LDictionary<string, string> _data = new LDictionary<string, string>();
        private PLCopenXMLFileHeader _fileHeader;
        private PLCopenXMLContentHeader _contentHeader;
        /// <summary>
        /// Holds import objects grouped by kind in this order: data types, POUs, configurations,
        /// then the kinds located through GetPPXDataElements.
        /// </summary>
        private IPLCopenXMLImportObject[] _objects;
        /// <summary>
        /// Stays null when the document has no addData element, so callers of AddData must handle
        /// null as well as an empty array.
        /// </summary>
        private IData[] _addData;

        internal PLCopenXMLFile(Stream stream)
        {
            // The validation pass consumes the stream, so the start position is saved for
            // rewinding. Setting Position requires a seekable stream, so a non-seekable one fails
            // in the finally block.
            long nOldPos = stream.Position;
            try
            {
                // The schema comes from an embedded manifest resource, so validation does not
                // depend on any file on disk.
                using (XmlTextReader schemaReader = new XmlTextReader(Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("PELTELOR.ElreVia.PLCopenXML.Schemas.tc6_xml_v20.xsd")))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    settings.Schemas.Add("http://www.plcopen.org/xml/tc6_0200", schemaReader);
                    // Only errors that carry an exception abort the pass; warnings are ignored.
                    // Throwing inside the handler propagates out of reader.Read(), so the
                    // constructor fails before any content is parsed.
                    settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
                    {
                        if (e.Exception != null && e.Severity == XmlSeverityType.Error)
                        {
                            throw e.Exception;
                        }
                    };

                    // With XmlResolver set to null, no external resources referenced by the
                    // document are resolved during validation.
                    XmlReader reader = XmlReader.Create(new XmlTextReader(stream) { XmlResolver = null }, settings);
                    // Reading every node to the end is what triggers validation of the whole
                    // document; the reader's content itself is not used.
                    while (reader.Read())
                    {
                    }
                }
            }
            finally
            {
                // The rewind runs even when validation throws, so the caller's stream is returned
                // to its original position in both cases.
                stream.Position = nOldPos;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // Loads from the rewound position, so the document is built from the same bytes that
            // were just validated.
            document.Load(stream);
            // The indexer yields the first child element with that name, or null. Every section
            // check below turns such a null into an XmlSchemaException.
            XmlElement fileHeaderElement = document.DocumentElement["fileHeader"];
            if (fileHeaderElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_FileHeaderMissing);
            }
            _fileHeader = new PLCopenXMLFileHeader(fileHeaderElement);

            XmlElement contentHeaderElement = document.DocumentElement["contentHeader"];
            if (contentHeaderElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_ContentHeaderMissing);
            }
            _contentHeader = new PLCopenXMLContentHeader(contentHeaderElement);

            XmlElement typesElement = document.DocumentElement["types"];
            if (typesElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_TypesMissing);
            }

            // Both dataTypes and pous must be present under types, even if they are empty.
            XmlElement dataTypesElement = typesElement["dataTypes"];
            if (dataTypesElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_DataTypesMissing);
            }
            XmlElement pousElement = typesElement["pous"];
            if (pousElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_PousMissing);
            }

            XmlElement instancesElement = document.DocumentElement["instances"];
            if (instancesElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_InstancesMissing);
            }
            XmlElement configurationsElement = instancesElement["configurations"];
            if (configurationsElement == null)
            {
                throw new XmlSchemaException(Resources.ImportError_ConfigurationsMissing);
            }
            LList<IPLCopenXMLImportObject> importObjcts = new LList<IPLCopenXMLImportObject>();
            // Comments, whitespace and elements with any other name are skipped; only dataType
            // elements become import objects.
            foreach (XmlNode node in dataTypesElement.ChildNodes)
            {
                if (node is XmlElement && node.Name == "dataType")
                {
                    importObjcts.Add(new DataTypePLCopenXMLImportObject(null, (XmlElement) node));
                }
            }
            foreach (XmlNode node in pousElement.ChildNodes)
            {
                if (node is XmlElement && node.Name == "pou")
                {
                    importObjcts.Add(new POUPLCopenXMLImportObject(null, (XmlElement) node));
                }
            }
            // Counts only configuration elements, so three configurations get indexes 0, 1 and 2,
            // whatever other nodes lie between them.
            int nConfigurationIndex = 0;
            foreach (XmlNode node in configurationsElement.ChildNodes)
            {
                if (node is XmlElement && node.Name == "configuration")
                {
                    importObjcts.Add(new ConfigurationPLCopenXMLImportObject(null, nConfigurationIndex++,
                                                                             (XmlElement) node));
                }
            }
            // Each element yielded for a key becomes one import object of the matching kind. These
            // objects are appended after the configurations, in the order the keys are queried.
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/globalvars"))
            {
                importObjcts.Add(new GlobalVarsPLCopenXMLImportObject(null, element));
            }
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/interface"))
            {
                importObjcts.Add(new InterfacePLCopenXMLImportObject(null, element));
            }
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/application"))
            {
                importObjcts.Add(new ResourcePLCopenXMLImportObject(null, element));
            }
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/union"))
            {
                importObjcts.Add(new UnionPLCopenXMLImportObject(null, element));
            }
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/libraries"))
            {
                importObjcts.Add(new LibrariesPLCopenXMLImportObject(null, element));
            }
            foreach (XmlElement element in AbstractPLCopenXMLImportObject.GetPPXDataElements(
                    document.DocumentElement, "/customobject"))
            {
                importObjcts.Add(new CustomerSpecificPLCopenXMLImportObject(null, element));
            }

            // addData is optional. Without it, _addData stays null and _data stays empty.
            XmlElement addDataElement = document.DocumentElement["addData"];
            if (addDataElement != null)
            {
                LList<IData> ppAddData = new LList<IData>();
                foreach (XmlNode node in addDataElement.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "data")
                    {
                        // The raw inner XML is kept as a string for GetDataElement and is also
                        // parsed below into a separate document for the Data object.
                        string stValue = node.InnerXml;
                        string stName = string.Empty;
                        // A data element without a name aborts the whole construction, and no
                        // partial result is kept.
                        if (((XmlElement)node).HasAttribute("name"))
                        {
                            stName = ((XmlElement)node).GetAttribute("name");
                            _data[stName] = stValue;
                        }
                        else
                        {
                            throw new XmlSchemaException(Resources.ImportError_Data_NameMissing);
                        }
                        HandleUnknown handleUnknown;
                        if (((XmlElement)node).HasAttribute("handleUnknown"))
                        {
                            string stHandle = ((XmlElement) node).GetAttribute("handleUnknown");
                            // Values other than the three known words fall back to Preserve
                            // instead of failing; only a missing attribute is treated as an error.
                            switch (stHandle)
                            {
                                case "preserve":
                                    handleUnknown = HandleUnknown.Preserve;
                                    break;
                                case "discard":
                                    handleUnknown = HandleUnknown.Discard;                                       
                                    break;
                                case "implementation":
                                    handleUnknown = HandleUnknown.Implementation;
                                    break;
                                default:
                                    handleUnknown = HandleUnknown.Preserve;
                                    break;
                            }
                        }
                        else
                        {
                            throw new XmlSchemaException(Resources.ImportError_Data_HandleUnknownMissing);
                        }
                        
                        // A fresh resolver-less document holds the payload. LoadXml needs the
                        // inner XML to form exactly one root element, so text-only or
                        // multi-element content throws and the constructor fails.
                        var dataElement = new XmlDocument();
                        dataElement.XmlResolver = null;
                        dataElement.LoadXml(((XmlElement) node).InnerXml);
                        ppAddData.Add(new Data(stName, handleUnknown, dataElement));
                    }
                }
                _addData = ppAddData.ToArray();
             }
            // Objects returns this same array instance on every call.
            _objects = importObjcts == null ? null : importObjcts.ToArray();
        }

        public IPLCopenXMLFileHeader FileHeader
        {
            get { return _fileHeader; }
        }

        public IPLCopenXMLContentHeader ContentHeader
        {
            get { return _contentHeader; }
        }

        public IPLCopenXMLImportObject[] Objects
        {
            get { return _objects; }
        }

        public IData[] AddData
        {
            get { return _addData; }
        }

        /// <summary>
        /// Looks up the exact data name in _data. An entry exists only if the addData section held
        /// a data element with that name, and its value is that element's inner XML.
        /// </summary>
        public string GetDataElement(string stName)
        {
            string stDataValue;
            _data.TryGetValue(stName, out stDataValue);
            return stDataValue;
        }
    }

    internal class PLCopenXMLFileHeader : IPLCopenXMLFileHeader
    {
        private string _stCompanyName;
        private string _stCompanyURL;
        private string _stProductName;
        private string _stProductVersion;
        private string _stProductRelease;
        private DateTime _creationDateTime;
        private string _stContentDescription;

        /// <summary>
        /// All four required attributes are checked before any is read, so each missing one gets
        /// its own message. The optional companyURL, productRelease and contentDescription become
        /// null when absent, which keeps a missing attribute distinct from an empty one.
        /// </summary>
        internal PLCopenXMLFileHeader(XmlElement element)
        {
            System.Diagnostics.Debug.Assert(element != null);
            if(!element.HasAttribute("companyName"))
            {
                throw new XmlSchemaException(Resources.ImportError_CompanyNameMissing);
            }
            if (!element.HasAttribute("productName"))
            {
                throw new XmlSchemaException(Resources.ImportError_ProductNameMissing);
            }
            if (!element.HasAttribute("productVersion"))
            {
                throw new XmlSchemaException(Resources.ImportError_ProductVersionMissing);
            }
            if (!element.HasAttribute("creationDateTime"))
            {
                throw new XmlSchemaException(Resources.ImportError_CreationDateTimeMissing);
            }
            _stCompanyName = element.GetAttribute("companyName");
            _stCompanyURL = element.HasAttribute("companyURL") ? element.GetAttribute("companyURL") : null;
            _stProductName = element.GetAttribute("productName");
            _stProductVersion = element.GetAttribute("productVersion");
            _stProductRelease = element.HasAttribute("productRelease") ? element.GetAttribute("productRelease") : null;
            try
            {
                // Any parse failure, whatever its exception type, is rethrown as an
                // XmlSchemaException with the original exception as its inner exception. Callers
                // therefore only need to catch one type from this constructor.
                _creationDateTime = XmlConvert.ToDateTime(element.GetAttribute("creationDateTime"),
                                                          XmlDateTimeSerializationMode.Unspecified);
            }
            catch (Exception ex)
            {
                throw new XmlSchemaException(Resources.ImportError_CreationDateTimeMalformed, ex);
            }
            _stContentDescription = element.HasAttribute("contentDescription")
                                        ? element.GetAttribute("contentDescription")
                                        : null;
        }

        public string CompanyName
        {
            get { return _stCompanyName; }
        }

        public string CompanyURL
        {
            get { return _stCompanyURL; }
        }

        public string ProductName
        {
            get { return _stProductName; }
        }

        public string ProductVersion
        {
            get { return _stProductVersion; }
        }

        public string ProductRelease
        {
            get { return _stProductRelease; }
        }

        public DateTime CreationDateTime
        {
            get { return _creationDateTime; }
        }

        public string ContentDescription
        {
            get { return _stContentDescription; }
        }
    }
}
