/*
 * Models the graphical objects that are not blocks: free comments, error elements, connectors,
 * continuations and labels. Each is read from its XML element or, for most of them, built from
 * values, and each is written back by its own Dump. Reading of the common attributes and the dump
 * helpers come from the base classes. Each Dump writes the element, then its own and the base
 * attributes, then position, its own children, addData and documentation, in that order.
 * CreateImplementationPart hands this to the factory, so the overload for the concrete class is
 * chosen at compile time. Comment, error and label return false from IsTerminal, and connector
 * exposes the connections of its input point.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// comment (a network comment, or a free comment of a CFC chart)
    /// </summary>
    internal class Comment : CommonObjectBase
    {
        private string _stContent;

        internal Comment(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // A missing content child gives an empty string, so Content is not null for a comment
            // read from XML.
            _stContent = element["content"] != null ? GraphicalXmlHelper.ReadPPXFormattedText(element["content"]) : string.Empty;
        }

        /// <summary>
        /// Builds a comment from values; a null stContent is written as empty text by Dump.
        /// </summary>
        internal Comment(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, string stContent)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _stContent = stContent;
        }

        internal string Content
        {
            get { return _stContent; }
        }

        /// <summary>A comment takes part in no chain.</summary>
        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            return false;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            // this has the static type Comment here, so the factory overload for Comment is the
            // one called.
            return factory.CreateImplementationPart(this);
        }

        /// <example><comment localId="" height="" width=""><position/><content/><addData/>?</comment></example>
        internal override void Dump(XmlWriter writer)
        {
            // The null check comes before any writing, so no partial element is started.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("comment");
            DumpAttributes(writer, true);
            DumpPosition(writer);
            // Null content is written as empty, so the content child is always present, as the
            // example requires.
            GraphicalXmlHelper.WritePPXFormattedText(writer, "content", _stContent != null ? _stContent : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// error (an element the editor could not read; imported as ignored)
    /// </summary>
    internal class Error : CommonObjectBase
    {
        private string _stContent;

        /// <summary>
        /// Error has only this XML constructor; it is built only from an element that was read.
        /// </summary>
        internal Error(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // As for comment, a missing content child gives an empty string.
            _stContent = element["content"] != null ? GraphicalXmlHelper.ReadPPXFormattedText(element["content"]) : string.Empty;
        }

        internal string Content
        {
            get { return _stContent; }
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // Like a comment, an error element takes part in no chain.
            return false;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            // Resolves to the factory overload for Error.
            return factory.CreateImplementationPart(this);
        }

        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("error");
            DumpAttributes(writer, true);
            DumpPosition(writer);
            // The content child is always written, with null written as empty text.
            GraphicalXmlHelper.WritePPXFormattedText(writer, "content", _stContent != null ? _stContent : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// connector (the named end of a connection continued elsewhere)
    /// </summary>
    internal class Connector : CommonObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private string _stName;

        /// <summary>
        /// Reads the connector name and its optional input point; the connector has no output
        /// point.
        /// </summary>
        internal Connector(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // A missing name attribute gives an empty string.
            _stName = element.GetAttribute("name");
            // Without a connectionPointIn child the connector has no input point, and
            // GetInputConnections returns null.
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
        }

        /// <summary>
        /// Builds a connector from values; a null connectionPointIn means no input point is
        /// written.
        /// </summary>
        internal Connector(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ConnectionPointIn connectionPointIn, string stName)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _connectionPointIn = connectionPointIn;
            _stName = stName;
        }

        internal string Name
        {
            get { return _stName; }
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get { return _connectionPointIn; }
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            // Returns null, not an empty sequence, when there is no input point, so callers must
            // check for null.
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
            writer.WriteStartElement("connector");
            // The name is written before the base attributes, and a null name becomes name="".
            writer.WriteAttributeString("name", _stName != null ? _stName : string.Empty);
            DumpAttributes(writer, false);
            DumpPosition(writer);
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// continuation (the named start of a connection that a connector ends)
    /// </summary>
    internal class Continuation : CommonObjectBase
    {
        private ConnectionPointOut _connectionPointOut;
        private string _stName;

        /// <summary>
        /// Continuation has only this XML constructor. It holds an output point, the counterpart of
        /// the connector's input point.
        /// </summary>
        internal Continuation(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // A missing name attribute gives an empty string.
            _stName = element.GetAttribute("name");
            if (element["connectionPointOut"] != null)
            {
                // With false, false the point's formalParameter attribute is not read and a
                // missing relPosition is not reported.
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
        }

        internal string Name
        {
            get { return _stName; }
        }

        internal ConnectionPointOut ConnectionPointOut
        {
            get { return _connectionPointOut; }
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
            writer.WriteStartElement("continuation");
            // A null name is written as name="", so the attribute is always present.
            writer.WriteAttributeString("name", _stName != null ? _stName : string.Empty);
            DumpAttributes(writer, false);
            DumpPosition(writer);
            if (_connectionPointOut != null)
            {
                _connectionPointOut.Dump(writer);
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// label (the target of jumps; in FBD and LD the label of a network)
    /// </summary>
    internal class Label : FBDObjectBase
    {
        private string _stLabel;

        /// <summary>
        /// Label reads its execution order through FBDObjectBase, unlike the other objects here,
        /// which use CommonObjectBase.
        /// </summary>
        internal Label(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // A missing label attribute gives an empty string.
            _stLabel = element.GetAttribute("label");
        }

        internal Label(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder, string stLabel)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _stLabel = stLabel;
        }

        internal string Name
        {
            get { return _stLabel; }
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // A label takes part in no chain for any language.
            return false;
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
            writer.WriteStartElement("label");
            // Unlike connector and continuation, the base attributes come before the object's own
            // label attribute.
            DumpAttributes(writer, false);
            // A null label is written as label="", so the attribute is always present.
            writer.WriteAttributeString("label", _stLabel != null ? _stLabel : string.Empty);
            DumpPosition(writer);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }
}
