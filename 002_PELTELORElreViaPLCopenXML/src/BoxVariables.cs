/*
 * Reads and writes the formal parameters of a box as PLCopen XML variable elements, either parsed
 * from an XmlElement or built from given values. The abstract base holds what every parameter
 * shares (name, negation, edge, storage, hidden flag, addData) and writes it in Dump. Dump reaches
 * the connection points through the virtual ConnectionPointIn and ConnectionPointOut properties,
 * which the base returns as null. Each subclass overrides only the points it holds: input, in-out
 * or output. ReadList turns the variable children of a list element into objects through a
 * caller-supplied create delegate, and DumpList writes such a list back inside a named element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// A formal parameter of a block or vendor element (inputVariables, inOutVariables,
    /// outputVariables/variable): name, negation, edge and storage modifiers, hidden flag.
    /// </summary>
    internal abstract class AbstractBoxVariable
    {
        /// <summary>
        /// Stays null when the element has no addData child, and Dump then writes none.
        /// </summary>
        private AddData _addData;
        private string _stFormalParameter;
        private bool _bNegated;
        private EdgeModifier _edge;
        private StorageModifier _storage;
        private bool _bHidden;

        /// <summary>
        /// Parses one variable element. Missing negated or hidden attributes leave the flags at
        /// their false defaults, and edge and storage are delegated to the helper with the same
        /// reporter.
        /// </summary>
        protected AbstractBoxVariable(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            // GetAttribute returns an empty string for a missing attribute, so FormalParameter is
            // not null after this constructor.
            _stFormalParameter = element.GetAttribute("formalParameter");
            if (element.HasAttribute("negated"))
            {
                // XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws FormatException
                // for any other text.
                _bNegated = XmlConvert.ToBoolean(element.GetAttribute("negated"));
            }
            if (element.HasAttribute("hidden"))
            {
                _bHidden = XmlConvert.ToBoolean(element.GetAttribute("hidden"));
            }
            _edge = GraphicalXmlHelper.ReadPPXEdgeModifierType(element, "edge", reporter);
            _storage = GraphicalXmlHelper.ReadPPXStorageModifierType(element, "storage", reporter);
            // The indexer returns the first child element named addData, or null when there is
            // none.
            if (element["addData"] != null)
            {
                _addData = new AddData(element["addData"], reporter);
            }
        }

        /// <summary>
        /// Takes the values as given without checks; a null stFormalParameter is later written by
        /// Dump as an empty attribute.
        /// </summary>
        protected AbstractBoxVariable(AddData addData, string stFormalParameter, bool bNegated, EdgeModifier edge, StorageModifier storage, bool bHidden)
        {
            _addData = addData;
            _stFormalParameter = stFormalParameter;
            _bNegated = bNegated;
            _edge = edge;
            _storage = storage;
            _bHidden = bHidden;
        }

        internal string FormalParameter
        {
            get { return _stFormalParameter; }
            set { _stFormalParameter = value; }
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

        internal bool Hidden
        {
            get { return _bHidden; }
        }

        internal AddData AddData
        {
            get { return _addData; }
        }

        /// <summary>
        /// The base has no connection points, so Dump skips both; subclasses override the ones they
        /// hold.
        /// </summary>
        internal virtual ConnectionPointIn ConnectionPointIn
        {
            get { return null; }
        }

        internal virtual ConnectionPointOut ConnectionPointOut
        {
            get { return null; }
        }

        /// <example><variable formalParameter="" negated="" edge="" storage="" hidden=""><connectionPointIn/>?<connectionPointOut/>?<addData/>?</variable></example>
        internal void Dump(XmlWriter writer)
        {
            writer.WriteStartElement("variable");
            // formalParameter is always written, even when empty, so a null name becomes
            // formalParameter="".
            writer.WriteAttributeString("formalParameter", _stFormalParameter != null ? _stFormalParameter : string.Empty);
            // negated and hidden are written only when true; when read back, the missing attribute
            // gives false again.
            if (_bNegated)
            {
                writer.WriteAttributeString("negated", "true");
            }
            GraphicalXmlHelper.WritePPXEdgeModifierType(writer, "edge", _edge);
            GraphicalXmlHelper.WritePPXStorageModifierType(writer, "storage", _storage);
            if (_bHidden)
            {
                writer.WriteAttributeString("hidden", "true");
            }
            // Children are written in the order in, out, addData, which matches the example above.
            if (ConnectionPointIn != null)
            {
                ConnectionPointIn.Dump(writer);
            }
            if (ConnectionPointOut != null)
            {
                ConnectionPointOut.Dump(writer);
            }
            if (_addData != null)
            {
                _addData.Dump(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads the variable children of a list element (inputVariables, ...).</summary>
        internal static IList<T> ReadList<T>(XmlElement listElement, Func<XmlElement, T> create)
        {
            // A null listElement yields an empty list, not null. Only direct children named
            // variable are passed to create, in document order, and all other nodes are skipped.
            LList<T> list = new LList<T>();
            if (listElement != null)
            {
                foreach (XmlNode node in listElement.ChildNodes)
                {
                    if (node is XmlElement && node.Name == "variable")
                    {
                        list.Add(create((XmlElement)node));
                    }
                }
            }
            return list;
        }

        /// <summary>Writes a list element; an empty or null list is written empty.</summary>
        internal static void DumpList<T>(XmlWriter writer, string stElementName, IList<T> list) where T : AbstractBoxVariable
        {
            // The wrapper element is always written, so a null or empty list gives an empty
            // element such as <inputVariables/>.
            writer.WriteStartElement(stElementName);
            if (list != null)
            {
                foreach (T variable in list)
                {
                    variable.Dump(writer);
                }
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A parameter with only an input point; the output point stays the base null.
    /// </summary>
    internal class BoxInputVariable : AbstractBoxVariable
    {
        private ConnectionPointIn _connectionPointIn;

        internal BoxInputVariable(XmlElement element, IPLCopenXMLImportReporter reporter)
            : base(element, reporter)
        {
            if (element["connectionPointIn"] != null)
            {
                // Without a connectionPointIn child the point stays null, and Dump writes none.
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
        }

        internal BoxInputVariable(AddData addData, string stFormalParameter, bool bNegated, EdgeModifier edge, StorageModifier storage, bool bHidden, ConnectionPointIn connectionPointIn)
            : base(addData, stFormalParameter, bNegated, edge, storage, bHidden)
        {
            _connectionPointIn = connectionPointIn;
        }

        internal override ConnectionPointIn ConnectionPointIn
        {
            get { return _connectionPointIn; }
        }

        /// <summary>
        /// Replaces the input point after construction; passing null removes it from the Dump
        /// output.
        /// </summary>
        internal void SetConnectionPointIn(ConnectionPointIn connectionPointIn)
        {
            _connectionPointIn = connectionPointIn;
        }
    }

    /// <summary>
    /// A parameter with both an input and an output point, each read only when its child element
    /// exists.
    /// </summary>
    internal class BoxInOutVariable : AbstractBoxVariable
    {
        private ConnectionPointIn _connectionPointIn;
        private ConnectionPointOut _connectionPointOut;

        internal BoxInOutVariable(XmlElement element, IPLCopenXMLImportReporter reporter)
            : base(element, reporter)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            if (element["connectionPointOut"] != null)
            {
                // With false, false the point's formalParameter attribute is not read and a
                // missing relPosition is not reported.
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
        }

        internal BoxInOutVariable(AddData addData, string stFormalParameter, bool bNegated, EdgeModifier edge, StorageModifier storage, bool bHidden, ConnectionPointIn connectionPointIn, ConnectionPointOut connectionPointOut)
            : base(addData, stFormalParameter, bNegated, edge, storage, bHidden)
        {
            _connectionPointIn = connectionPointIn;
            _connectionPointOut = connectionPointOut;
        }

        internal override ConnectionPointIn ConnectionPointIn
        {
            get { return _connectionPointIn; }
        }

        internal override ConnectionPointOut ConnectionPointOut
        {
            get { return _connectionPointOut; }
        }
    }

    /// <summary>
    /// A parameter with only an output point; the input point stays the base null.
    /// </summary>
    internal class BoxOutputVariable : AbstractBoxVariable
    {
        private ConnectionPointOut _connectionPointOut;

        internal BoxOutputVariable(XmlElement element, IPLCopenXMLImportReporter reporter)
            : base(element, reporter)
        {
            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
        }

        internal BoxOutputVariable(AddData addData, string stFormalParameter, bool bNegated, EdgeModifier edge, StorageModifier storage, bool bHidden, ConnectionPointOut connectionPointOut)
            : base(addData, stFormalParameter, bNegated, edge, storage, bHidden)
        {
            _connectionPointOut = connectionPointOut;
        }

        internal override ConnectionPointOut ConnectionPointOut
        {
            get { return _connectionPointOut; }
        }
    }
}
