/*
 * Reads and writes one PLCopen connection element, the link from an input to the object whose
 * localId is refLocalId. The optional formalParameter names which output of that object is meant,
 * positions hold the route points, and globalId and addData are optional. The XML constructor
 * fills only the parts present in the element. Dump always writes refLocalId and writes the other
 * parts only when they are set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// connection (the link of an input to the output of the object refLocalId)
    /// </summary>
    internal class Connection
    {
        private IList<Position> _positions;
        private AddData _addData;
        private string _stGlobalId;
        /// <summary>
        /// Stays 0 when refLocalId is missing, which cannot be told apart from a reference to
        /// localId 0.
        /// </summary>
        private ulong _nRefLocalId;
        private string _stFormalParameter;

        internal Connection(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            // A null element is rejected before anything is read.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (element.HasAttribute("refLocalId"))
            {
                // XmlConvert.ToUInt64 throws for text that is not a number or that lies outside
                // the ulong range, including negative values.
                _nRefLocalId = XmlConvert.ToUInt64(element.GetAttribute("refLocalId"));
            }
            if (element.HasAttribute("formalParameter"))
            {
                _stFormalParameter = element.GetAttribute("formalParameter");
            }
            if (element.HasAttribute("globalId"))
            {
                _stGlobalId = element.GetAttribute("globalId");
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "position")
                {
                    // The list is created only on the first position child, so Positions stays
                    // null rather than empty when there are none.
                    if (_positions == null)
                    {
                        _positions = new LList<Position>();
                    }
                    // Route points keep their document order, which Dump writes back unchanged.
                    _positions.Add(new Position((XmlElement)node, reporter));
                }
            }
            if (element["addData"] != null)
            {
                _addData = new AddData(element["addData"], reporter);
            }
        }

        /// <summary>
        /// The positions list is stored as given, so later changes the caller makes to it show in
        /// Positions and in Dump.
        /// </summary>
        internal Connection(IList<Position> positions, AddData addData, string stGlobalId, ulong nRefLocalId, string stFormalParameter)
        {
            _positions = positions;
            _addData = addData;
            _stGlobalId = stGlobalId;
            _nRefLocalId = nRefLocalId;
            _stFormalParameter = stFormalParameter;
        }

        internal ulong RefLocalId
        {
            get { return _nRefLocalId; }
            set { _nRefLocalId = value; }
        }

        internal string FormalParameter
        {
            get { return _stFormalParameter; }
            set { _stFormalParameter = value; }
        }

        internal AddData AddData
        {
            get { return _addData; }
        }

        internal IList<Position> Positions
        {
            get { return _positions; }
        }

        /// <example><connection refLocalId="ulong" formalParameter="string"><position/>*<addData/>?</connection></example>
        internal void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("connection");
            // globalId is skipped only when null; an empty string is still written, unlike
            // formalParameter below.
            if (_stGlobalId != null)
            {
                writer.WriteAttributeString("globalId", _stGlobalId);
            }
            // refLocalId is always written, so a connection read without it is written back with
            // refLocalId="0".
            writer.WriteAttributeString("refLocalId", XmlConvert.ToString(_nRefLocalId));
            // A null or empty formal parameter is left out.
            if (!string.IsNullOrEmpty(_stFormalParameter))
            {
                writer.WriteAttributeString("formalParameter", _stFormalParameter);
            }
            if (_positions != null)
            {
                foreach (Position position in _positions)
                {
                    position.Dump(writer, "position");
                }
            }
            if (_addData != null)
            {
                _addData.Dump(writer);
            }
            writer.WriteEndElement();
        }
    }
}
