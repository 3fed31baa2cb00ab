/*
 * Models the three variable blocks of a graphical network as they are read from or written to
 * PLCopen XML: an operand that is read, one that is written, and one that is both read and
 * written. Each class is built from an XmlElement, with import problems going to the reporter;
 * InVariable and OutVariable can also be built from values already in hand. The common parts
 * (position, local id, size, global id, execution order, add data, documentation) go through
 * FBDObjectBase. After construction the state is read through getters. CreateImplementationPart
 * hands the object to the factory overload for its own type, and Dump writes it back with its
 * child elements in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// inVariable (an operand read by the network)
    /// </summary>
    internal class InVariable : FBDObjectBase
    {
        /// <summary>
        /// Null when the element had no connectionPointOut child; Dump then writes
        /// ConnectionPointOut.Empty in its place.
        /// </summary>
        private ConnectionPointOut _connectionPointOut;
        private string _stExpression;
        private bool _bNegated;
        private EdgeModifier _edge;
        private StorageModifier _storage;

        internal InVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
            // An absent expression element gives an empty string, so Expression is not null after
            // import. The value constructor may still pass null, which Dump writes as an empty
            // element.
            _stExpression = element["expression"] != null ? element["expression"].InnerText : string.Empty;
            if (element.HasAttribute("negated"))
            {
                // XmlConvert accepts only the XML boolean forms (true, false, 1, 0) and throws
                // FormatException on any other text, such as "yes". A missing attribute leaves the
                // flag false.
                _bNegated = XmlConvert.ToBoolean(element.GetAttribute("negated"));
            }
            _edge = GraphicalXmlHelper.ReadPPXEdgeModifierType(element, "edge", reporter);
            _storage = GraphicalXmlHelper.ReadPPXStorageModifierType(element, "storage", reporter);
        }

        internal InVariable(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder
                , ConnectionPointOut connectionPointOut, string stExpression, bool bNegated, EdgeModifier edge, StorageModifier storage)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointOut = connectionPointOut;
            _stExpression = stExpression;
            _bNegated = bNegated;
            _edge = edge;
            _storage = storage;
        }

        internal ConnectionPointOut ConnectionPointOut
        {
            get { return _connectionPointOut; }
        }

        internal string Expression
        {
            get { return _stExpression; }
        }

        internal bool Negated
        {
            get { return _bNegated; }
        }

        internal EdgeModifier Edge
        {
            get { return _edge; }
        }

        internal StorageModifier Storage
        {
            get { return _storage; }
        }

        /// <summary>
        /// Double dispatch: overload resolution picks the factory method taking InVariable, so each
        /// block type gets its own product without type tests.
        /// </summary>
        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        /// <example><inVariable localId="" negated="" edge="" storage=""><position/><connectionPointOut/><expression/><addData/>?</inVariable></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("inVariable");
            DumpAttributes(writer, false);
            // Only true is written. False is left out, which reads back as false because the
            // importer keeps the default when the attribute is missing.
            if (_bNegated)
            {
                writer.WriteAttributeString("negated", "true");
            }
            GraphicalXmlHelper.WritePPXEdgeModifierType(writer, "edge", _edge);
            GraphicalXmlHelper.WritePPXStorageModifierType(writer, "storage", _storage);
            // Children follow the order of the example above: position, connection point,
            // expression, addData, documentation. A missing connection point is written as
            // ConnectionPointOut.Empty so that the element is always present, unlike OutVariable,
            // which leaves out a missing connectionPointIn.
            DumpPosition(writer);
            (_connectionPointOut != null ? _connectionPointOut : ConnectionPointOut.Empty).Dump(writer);
            writer.WriteElementString("expression", _stExpression != null ? _stExpression : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// outVariable (an operand written by the network)
    /// </summary>
    internal class OutVariable : FBDObjectBase
    {
        /// <summary>
        /// Null when the element had no connectionPointIn child; GetInputConnections then gives
        /// null and Dump leaves the element out.
        /// </summary>
        private ConnectionPointIn _connectionPointIn;
        private string _stExpression;
        private bool _bNegated;
        private EdgeModifier _edge;
        private StorageModifier _storage;

        internal OutVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            _stExpression = element["expression"] != null ? element["expression"].InnerText : string.Empty;
            if (element.HasAttribute("negated"))
            {
                _bNegated = XmlConvert.ToBoolean(element.GetAttribute("negated"));
            }
            _edge = GraphicalXmlHelper.ReadPPXEdgeModifierType(element, "edge", reporter);
            _storage = GraphicalXmlHelper.ReadPPXStorageModifierType(element, "storage", reporter);
        }

        internal OutVariable(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder
                , ConnectionPointIn connectionPointIn, string stExpression, bool bNegated, EdgeModifier edge, StorageModifier storage)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointIn = connectionPointIn;
            _stExpression = stExpression;
            _bNegated = bNegated;
            _edge = edge;
            _storage = storage;
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get { return _connectionPointIn; }
            // This is the only settable property of the three classes, so the input connection of
            // an output variable can be replaced after construction.
            set { _connectionPointIn = value; }
        }

        internal string Expression
        {
            get { return _stExpression; }
        }

        internal bool Negated
        {
            get { return _bNegated; }
        }

        internal EdgeModifier Edge
        {
            get { return _edge; }
        }

        internal StorageModifier Storage
        {
            get { return _storage; }
        }

        /// <summary>An output variable ends its network.</summary>
        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // Holds for every graphical language, since the parameter is not consulted.
            return true;
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            // Gives null rather than an empty sequence when there is no connection point, so
            // callers must test for null before enumerating.
            return _connectionPointIn != null ? _connectionPointIn.GetInputConnections() : null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        /// <example><outVariable localId="" negated="" edge="" storage=""><position/><connectionPointIn/><expression/><addData/>?</outVariable></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("outVariable");
            DumpAttributes(writer, false);
            if (_bNegated)
            {
                writer.WriteAttributeString("negated", "true");
            }
            GraphicalXmlHelper.WritePPXEdgeModifierType(writer, "edge", _edge);
            GraphicalXmlHelper.WritePPXStorageModifierType(writer, "storage", _storage);
            DumpPosition(writer);
            // A missing connection point is left out of the output rather than written empty.
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            writer.WriteElementString("expression", _stExpression != null ? _stExpression : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// inOutVariable (an operand read and written by the network)
    /// </summary>
    internal class InOutVariable : FBDObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private ConnectionPointOut _connectionPointOut;
        private string _stExpression;

        /// <summary>
        /// Only an XML constructor exists. The block carries no negation, edge or storage, so Dump
        /// writes none of these attributes.
        /// </summary>
        internal InOutVariable(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
            _stExpression = element["expression"] != null ? element["expression"].InnerText : string.Empty;
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get { return _connectionPointIn; }
        }

        internal ConnectionPointOut ConnectionPointOut
        {
            get { return _connectionPointOut; }
        }

        internal string Expression
        {
            get { return _stExpression; }
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            // As in OutVariable, this is null without an input connection point; the output side
            // plays no part in the inputs.
            return _connectionPointIn != null ? _connectionPointIn.GetInputConnections() : null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("inOutVariable");
            DumpAttributes(writer, false);
            DumpPosition(writer);
            // Each connection point is written only when present, in the order in, then out,
            // before the expression.
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            if (_connectionPointOut != null)
            {
                _connectionPointOut.Dump(writer);
            }
            writer.WriteElementString("expression", _stExpression != null ? _stExpression : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }
}
