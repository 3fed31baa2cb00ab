/*
 * Represents an input connection point of a graphical object. Its feed is either a list of
 * connections or a single expression text, never both. The XML constructor reads relPosition, then
 * scans the child elements: whichever of connection or expression comes first decides the kind
 * kept, and the other kind or a second expression is reported. IConnectionsOrExpression lets
 * callers get input connections and dump without knowing the kind. Connections returns its list,
 * while Expression returns null. Dump writes globalId, relPosition, the feed and addData in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Common face of the two feed kinds. GetInputConnections yields null for an expression, so
    /// callers must test for null.
    /// </summary>
    internal interface IConnectionsOrExpression
    {
        /// <summary>
        /// Gets the input connections.
        /// </summary>
        /// <returns></returns>
        IList<Connection> GetInputConnections();

        void Dump(XmlWriter writer);
    }


    /// <summary>
    /// Type to implement type connectionPointIn
    /// </summary>
    internal class ConnectionPointIn
    {
        /// <summary>
        /// Null when the element had no relPosition; Dump then leaves it out.
        /// </summary>
        private Position _relPosition;
        /// <summary>
        /// Null when neither connection nor expression children were present, in which case
        /// GetInputConnections returns null.
        /// </summary>
        private IConnectionsOrExpression _connectionsOrExpression;
        private AddData _addData;
        private string _stGlobalId;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPointIn"/> class.
        /// </summary>
        /// <param name="element">The XmlElement.</param>
        /// <param name="reporter"></param>
        /// <exception cref="ArgumentNullException">element</exception>
        internal ConnectionPointIn(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            /// "relPosition" in "connectionPointIn"
            if (element["relPosition"] != null)
            {
                _relPosition = new Position(element["relPosition"], reporter);
            }

            // Both start null. A non-null connections list means a connection came first, and a
            // non-null exp means an expression came first; that is how the loop keeps only one
            // kind.
            LList<Connection> connections = null;
            string exp = null;
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    // Other child names, such as relPosition and addData, fall through the switch
                    // and are read separately.
                    switch (xmlNode.Name)
                    {
                        case "connection":
                            // A connection is accepted only while no expression has been seen;
                            // e.g. an expression followed by a connection keeps the expression and
                            // reports the connection.
                            if (exp == null)
                            {
                                Connection connection = new Connection((XmlElement)xmlNode, reporter);
                                if (connections == null)
                                    connections = new LList<Connection>();
                                connections.Add(connection);
                            }
                            else
                            {
                                reporter.ReportError(Resources.ImportError_ConnectionPointIn_ConnectionUnexpected);
                            }
                            break;
                        case "expression":
                            // A first expression is kept only if no connection came before it;
                            // connection then expression reports ExpressionUnexpected2. A second
                            // expression after a kept one is reported as ExpressionUnexpected1 and
                            // dropped.
                            if (exp == null)
                            {
                                if (connections == null)
                                    exp = xmlNode.InnerText;
                                else
                                    reporter.ReportError(Resources.ImportError_ConnectionPointIn_ExpressionUnexpected2);
                            }
                            else
                            {
                                reporter.ReportError(Resources.ImportError_ConnectionPointIn_ExpressionUnexpected1);
                            }
                            break;
                    }
                }
            }
            // At most one of the two is non-null after the loop, so the order of these tests does
            // not change the result.
            if (connections != null)
                _connectionsOrExpression = new Connections(connections);
            else if (exp != null)
                _connectionsOrExpression = new Expression(exp);

            /// "addData" in "connectionPointIn"
            if (element["addData"] != null)
            {
                // The indexer returns only the first addData child; any later ones are ignored.
                _addData = new AddData(element["addData"], reporter);
            }

            /// "globalId" in "connectionPointIn"
            if (element.HasAttribute("globalId"))
            {
                _stGlobalId = element.GetAttribute("globalId");
            }
        }

        /// <summary>
        /// Stores the parts unchecked; any of them may be null, and Dump skips null parts.
        /// </summary>
        internal ConnectionPointIn(Position relPosition, IConnectionsOrExpression connectionsOrExpression, AddData addData, string stGlobalId)
        {
            _relPosition = relPosition;
            _connectionsOrExpression = connectionsOrExpression;
            _addData = addData;
            _stGlobalId = stGlobalId;
        }
        #endregion

        /// <summary>
        /// Delegates to the feed and returns null when there is no feed or the feed is an
        /// expression.
        /// </summary>
        internal IEnumerable<Connection> GetInputConnections()
        {
            if (_connectionsOrExpression != null)
                return _connectionsOrExpression.GetInputConnections();
            else
                return null;
        }

        internal IConnectionsOrExpression ConnectionsOrExpression
        {
            get
            {
                return _connectionsOrExpression;
            }
        }

        internal Position RelPosition
        {
            get
            {
                return _relPosition;
            }
        }

        #region Dump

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

            // The globalId attribute has to follow the start tag directly, before relPosition or
            // any other child element, because XmlWriter throws on an attribute written after
            // element content.
            writer.WriteStartElement("connectionPointIn");

            // stGlobalId
            if (_stGlobalId != null)
                writer.WriteAttributeString("globalId", _stGlobalId);

            // relPosition
            if (_relPosition != null)
            {
                _relPosition.Dump(writer, "relPosition");
            }

            // connections / expression
            if (_connectionsOrExpression != null)
            {
                _connectionsOrExpression.Dump(writer);
            }

            // addData
            if (_addData != null)
            {
                _addData.Dump(writer);
            }

            writer.WriteEndElement();
        }
        #endregion
    }

    /// <summary>
    /// A feed made of connection elements. The list passed in is stored and returned as the same
    /// object, without a copy.
    /// </summary>
    class Connections : IConnectionsOrExpression
    {
        private IList<Connection> _connections;

        internal Connections(IList<Connection> connections)
        {
            if (connections == null)
            {
                throw new ArgumentNullException("connections");
            }
            _connections = connections;
        }
        #region IConnectionsOrExpression Members

        public IList<Connection> GetInputConnections()
        {
            return _connections;
        }

        /// <summary>
        /// Writes each connection as a direct sibling inside connectionPointIn, with no wrapping
        /// element.
        /// </summary>
        public void Dump(XmlWriter writer)
        {
            if (_connections != null)
            {
                foreach (Connection connection in _connections)
                    connection.Dump(writer);
            }
        }

        #endregion
    }

    /// <summary>
    /// A feed given as expression text; it carries no connections.
    /// </summary>
    class Expression : IConnectionsOrExpression
    {
        private string _stExpression;

        internal Expression(string stExpression)
        {
            if (stExpression == null)
            {
                throw new ArgumentNullException("stExpression");
            }
            _stExpression = stExpression;
        }
        #region IConnectionsOrExpression Members

        /// <summary>
        /// Returns null rather than an empty list, so callers treat an expression the same as
        /// having no connections.
        /// </summary>
        public IList<Connection> GetInputConnections()
        {
            return null;
        }
        internal string ExpressionText { get { return _stExpression; } }

        public void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The constructor rejects null, so an expression element is always written, possibly
            // with empty text.
            if (_stExpression != null)
                writer.WriteElementString("expression", _stExpression);
        }
        #endregion
    }
}
