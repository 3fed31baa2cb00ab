/*
 * Models a ladder-diagram contact, built from a parsed contact element or from explicit values,
 * and writes it back as a contact element. The XML constructor reads negated, the optional
 * connection points, the variable text and the storage and edge modifiers. A missing variable is
 * reported without stopping. IsTerminal scans every object of the given language for an input
 * connection that refers to this contact. Variable falls back to the first input connection's
 * formal parameter when no name is stored. Dump writes attributes, position, connection points,
 * variable, addData and documentation in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// contact
    /// </summary>
    internal class Contact : CommonObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private ConnectionPointOut _connectionPointOut;
        private bool _negated;
        private StorageModifier _storage;
        private EdgeModifier _edge;
        private string _stVariable;

        internal Contact(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            // An absent attribute leaves false. A value other than true, false, 1 or 0 makes
            // XmlConvert throw FormatException out of the constructor instead of being reported.
            if (element.HasAttribute("negated"))
            {
                _negated = XmlConvert.ToBoolean(
                    element.GetAttribute("negated"));
            }

            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(
                    element["connectionPointIn"], reporter);
            }

            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(
                    element["connectionPointOut"], reporter, false, false);
            }

            // A missing variable element is reported and the name stays null; Dump then writes an
            // empty variable element.
            if (element["variable" ] != null)
            {
                _stVariable = element["variable" ].InnerText;
            }
            else
            {
                reporter.ReportError(Resources.ImportError_LD_ContactlVariable_Missing);
            }

            _storage = GraphicalXmlHelper.ReadPPXStorageModifierType(element, "storage", reporter);

            _edge = GraphicalXmlHelper.ReadPPXEdgeModifierType(element, "edge", reporter);
        }

        /// <summary>
        /// No connectionPointOut is taken here, so a contact built this way dumps
        /// ConnectionPointOut.Empty; the input point and variable may be null.
        /// </summary>
        internal Contact(
                Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ConnectionPointIn connectionPointIn, bool bNegated
                , string stVariable, EdgeModifier edge, StorageModifier storage
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {

            _connectionPointIn = connectionPointIn;
            _negated = bNegated;
            _edge = edge;
            _storage = storage;
            _stVariable = stVariable;
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // The scan below dereferences the language, so a caller must pass one.
            Debug.Assert(graphicalLanguage != null);

            // The contact is not terminal as soon as any object other than a right power rail has
            // an input connection whose RefLocalId equals this LocalId. E.g. for contact 5, a coil
            // with a connection to 5 gives false, while a contact wired only to the right rail
            // gives true. Every object's connections are visited.
            foreach (GraphicalObjectBase graphicalObject in graphicalLanguage.GetAllObjects())
            {
                IEnumerable<Connection> inputConnections = graphicalObject.GetInputConnections();
                if (inputConnections != null)
                {
                    foreach (Connection inputConnection in inputConnections)
                    {
                        if (inputConnection.RefLocalId == this.LocalId && !(graphicalObject is RightPowerRail))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            if (_connectionPointIn != null)
            {
                return _connectionPointIn.GetInputConnections();
            }

            return null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get
            {
                return _connectionPointIn;
            }
            // Replaces the input point after construction; GetInputConnections, Variable and Dump
            // all read the new value.
            set
            {
                _connectionPointIn = value;
            }
        }

        internal bool Negated
        {
            get
            {
                return _negated;
            }
        }

        internal StorageModifier Storage
        {
            get
            {
                return _storage;
            }
        }

        internal EdgeModifier Edge
        {
            get
            {
                return _edge;
            }
        }

        internal string Variable
        {
            get
            {
                // With no stored name, the first input connection supplies it; e.g. a null name
                // and connections [c1] return c1.FormalParameter. When neither exists, the stored
                // null or empty string comes back.
                if (string.IsNullOrEmpty(_stVariable))
                {
                    IEnumerable<Connection> inConnections = GetInputConnections();
                    if (inConnections != null && inConnections.Any())
                    {
                        return inConnections.First().FormalParameter;
                    }
                }

                return _stVariable;
            }
        }
        

        internal static readonly ConnectionPointOut Empty = new ConnectionPointOut(new Position(0, 0), 
            string.Empty, null, string.Empty, null, false);

        #region Serialisation

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <contact negated="boolean" storage="modifierType" edge="modifierType">
        ///     <connectionPointIn/>?
        ///     <connectionPointOut/>?
        ///     <variable>string</variable>
        ///     <addData/>?
        /// </contact></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("contact");
            DumpAttributes(writer, false);
            // Lowering turns the True or False from Boolean.ToString into true or false. All
            // attributes here must come before the child elements below, since XmlWriter rejects
            // attributes after element content.
            writer.WriteAttributeString("negated", _negated.ToString(CultureInfo.InvariantCulture).ToLower());
            // Storage and edge are both written as their enum member names in lower case.
            writer.WriteAttributeString("storage", _storage.ToString().ToLower());
            writer.WriteAttributeString("edge", _edge.ToString().ToLower());
            DumpPosition(writer);

            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            if (_connectionPointOut != null)
            {
                _connectionPointOut.Dump(writer);
            }
            else
            {
                // When no output point is held, the shared ConnectionPointOut.Empty at position
                // 0,0 is written, so the element is always present.
                ConnectionPointOut.Empty.Dump(writer);
            }

            // Writes the stored name, not the Variable property, so the connection fallback does
            // not reach the export.
            writer.WriteElementString("variable", _stVariable != null ? _stVariable : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
