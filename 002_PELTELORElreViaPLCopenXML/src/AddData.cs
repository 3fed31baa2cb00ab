using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Collection of technical element
    /// </summary>
    internal class AddData
    {
        /// <summary>
        /// Documents are keyed by the entry name. The handleUnknown mode is stored in a separate
        /// map under the same name, and a name may have no mode at all.
        /// </summary>
        private IDictionary<string, XmlDocument> _data = new LDictionary<string, XmlDocument>();
        private IDictionary<string, HandleUnknown> _handleUnknown = new LDictionary<string, HandleUnknown>();

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AddData"/> class.
        /// </summary>
        internal AddData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddData"/> class with given data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <remarks>Handle unknown entrys will be set automatically on export.</remarks>
        /// <exception cref="ArgumentNullException">data</exception>
        internal AddData(IDictionary<string, XmlDocument> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The caller's dictionary is kept, not copied, so later changes to it show here. Every
            // entry has no mode, which GetAll reports as Implementation.
            _data = data;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddData"/> class from xml.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="reporter"></param>
        /// <exception cref="ArgumentNullException">element</exception>
        internal AddData(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            /// Parsing of an addData element after <addData>
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                // Only element children named data are taken. Text, comments and other elements
                // are skipped.
                if (xmlNode.NodeType == XmlNodeType.Element && // e.g. comment element is ignored
                    xmlNode.Name == "data")
                {
                    XmlDocument value = new XmlDocument();
                    // With no resolver, loading the fragment never fetches external DTDs or
                    // entities.
                    value.XmlResolver = null;
                    // LoadXml needs the content of data to be a single well-formed root element.
                    // Anything else throws XmlException, which is not caught here.
                    value.LoadXml(xmlNode.InnerXml); 
                    
                    string sName = string.Empty;
                    if (((XmlElement)xmlNode).HasAttribute("name"))
                    {
                        sName = ((XmlElement)xmlNode).GetAttribute("name");
                        // If the same name appears twice, the later entry replaces the earlier
                        // one.
                        _data[sName] = value;
                    }
                    else
                    {
                        reporter.ReportError(Resources.ImportError_Data_NameMissing);
                    }

                    if (((XmlElement)xmlNode).HasAttribute("handleUnknown"))
                    {
                        string stHandleUnknown = ((XmlElement)xmlNode).GetAttribute("handleUnknown");

                        // Any value other than "preserve" or "discard" maps to Implementation.
                        if (stHandleUnknown == "preserve")
                        {
                            _handleUnknown[sName] = HandleUnknown.Preserve;
                        }
                        else if (stHandleUnknown == "discard")
                        {
                            _handleUnknown[sName] = HandleUnknown.Discard;
                        }
                        else
                        {
                            _handleUnknown[sName] = HandleUnknown.Implementation;
                        }
                    }
                    else
                    {
                        reporter.ReportError(Resources.ImportError_Data_HandleUnknownMissing);
                    }
                }
            }
        }
        #endregion

        #region Data

        /// <summary>
        /// Gets or sets the XmlDocument with the specified name.
        /// </summary>
        /// <value></value>
        /// <returns>An XmlDocument element or null setting the data to null will
        /// remove that entry.</returns>
        internal XmlDocument this[string stName]
        {
            get
            {
                XmlDocument data;
                // An unknown name returns null rather than throwing.
                _data.TryGetValue(stName, out data);

                return data;
            }
            set
            {
                if (value == null)
                {
                    // Setting null removes only the document. Any stored handleUnknown mode for
                    // the name remains.
                    _data.Remove(stName);
                }
                else
                {
                    _data[stName] = value;
                }
            }
        }

        /// <summary>
        /// Adds a new entry to this addData.
        /// </summary>
        /// <param name="stName">Name of the entry.</param>
        /// <param name="handleUnknown">The handle unknown type.</param>
        /// <param name="data">XmlDocument with xml data.</param>
        /// <exception cref="ArgumentNullException">Either stName or data is null.</exception>
        internal void AddNewData(string stName, HandleUnknown handleUnknown, XmlDocument data)
        {
            if (stName == null)
            {
                throw new ArgumentNullException("stName");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            _data[stName] = data;
            _handleUnknown[stName] = handleUnknown;
        }

        /// <summary>
        /// Gets a collection with all entrys of this AddData.
        /// </summary>
        internal IData[] GetAll()
        {
            LList<IData> ret = new LList<IData>();
            foreach (KeyValuePair<string, XmlDocument> data in _data)
            {
                // Entries without a recorded mode are reported as Implementation.
                HandleUnknown handleUnknown = HandleUnknown.Implementation;
                if (_handleUnknown.ContainsKey(data.Key))
                {
                    handleUnknown = _handleUnknown[data.Key];
                }
                Data d = new Data(data.Key, handleUnknown, data.Value);
                ret.Add(d);
            }

            return ret.ToArray();
        }
        #endregion

        #region Serialisation

        /// <summary>
        /// Dumps this instance to a XmlWriter.
        /// </summary>
        /// <param name="writer">The XmlWriter.</param>
        /// <exception cref="ArgumentNullException">writer</exception>
        internal void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // An empty collection writes nothing, so no empty addData element appears.
            if (_data != null && _data.Count > 0)
            {
                writer.WriteStartElement("addData");
                foreach (KeyValuePair<string, XmlDocument> data in _data)
                {
                    writer.WriteStartElement("data");
                    writer.WriteAttributeString("name", data.Key);
                    // The stored mode is written; entries without a recorded mode are written as "implementation".
                    HandleUnknown handleUnknown = HandleUnknown.Implementation;
                    if (_handleUnknown.ContainsKey(data.Key))
                    {
                        handleUnknown = _handleUnknown[data.Key];
                    }
                    writer.WriteAttributeString(
                            "handleUnknown", handleUnknown == HandleUnknown.Preserve ? "preserve"
                                : handleUnknown == HandleUnknown.Discard ? "discard" : "implementation");
                    // The stored document's content becomes the child of the data element.
                    data.Value.WriteTo(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
