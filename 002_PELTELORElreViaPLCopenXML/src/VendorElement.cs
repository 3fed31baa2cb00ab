/*
 * Models a vendor-specific block of a graphical network, with its alternative text and three lists
 * of box variables (inputs, in-outs, outputs), either read from PLCopen XML or built from values.
 * The lists are parsed by AbstractBoxVariable.ReadList with one factory per list. The input and
 * in-out lists feed GetInputConnections, which collects the connections leading into the block.
 * Dump writes the element back and leaves out any list that is empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// vendorElement (network titles, attributes and the vendor's own elements, told apart by the
    /// element type in the add data)
    /// </summary>
    internal class VendorElement : FBDObjectBase
    {
        private string _stAlternativeText;
        private IList<BoxInputVariable> _inputVariables;
        private IList<BoxInOutVariable> _inOutVariables;
        private IList<BoxOutputVariable> _outputVariables;

        internal VendorElement(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // The alternative text goes through the formatted-text reader; an absent element gives
            // an empty string.
            _stAlternativeText = element["alternativeText"] != null
                ? GraphicalXmlHelper.ReadPPXFormattedText(element["alternativeText"]) : string.Empty;
            // Each lambda captures the reporter, so every variable that ReadList builds reports to
            // the same place as the block.
            _inputVariables = AbstractBoxVariable.ReadList(element["inputVariables"], e => new BoxInputVariable(e, reporter));
            _inOutVariables = AbstractBoxVariable.ReadList(element["inOutVariables"], e => new BoxInOutVariable(e, reporter));
            _outputVariables = AbstractBoxVariable.ReadList(element["outputVariables"], e => new BoxOutputVariable(e, reporter));
        }

        /// <summary>
        /// This constructor takes no documentation; null goes to the base in its place.
        /// </summary>
        internal VendorElement(Position position, AddData addData, string stAlternativeText
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder
                , IList<BoxInputVariable> inputVariables, IList<BoxInOutVariable> inOutVariables, IList<BoxOutputVariable> outputVariables)
            : base(position, addData, null, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _stAlternativeText = stAlternativeText;
            // Null lists become empty ones, so Count in Dump and the loops in GetInputConnections
            // run without null tests.
            _inputVariables = inputVariables != null ? inputVariables : new LList<BoxInputVariable>();
            _inOutVariables = inOutVariables != null ? inOutVariables : new LList<BoxInOutVariable>();
            _outputVariables = outputVariables != null ? outputVariables : new LList<BoxOutputVariable>();
        }

        internal string AlternativeText
        {
            get { return _stAlternativeText; }
        }

        internal IList<BoxInputVariable> InputVariables
        {
            get { return _inputVariables; }
        }

        internal IList<BoxInOutVariable> InOutVariables
        {
            get { return _inOutVariables; }
        }

        internal IList<BoxOutputVariable> OutputVariables
        {
            get { return _outputVariables; }
        }

        /// <summary>
        /// Gathers the connections of input and in-out variables, skipping any without a connection
        /// point or whose connections are null; output variables never count as inputs. Example:
        /// inputs with 2 connections and an unconnected one, plus an in-out with 1, give 3
        /// connections, input ones first. The result is empty rather than null, unlike in
        /// OutVariable.
        /// </summary>
        internal override IEnumerable<Connection> GetInputConnections()
        {
            LList<Connection> connections = new LList<Connection>();
            foreach (BoxInputVariable variable in _inputVariables)
            {
                if (variable.ConnectionPointIn != null && variable.ConnectionPointIn.GetInputConnections() != null)
                {
                    connections.AddRange(variable.ConnectionPointIn.GetInputConnections());
                }
            }
            foreach (BoxInOutVariable variable in _inOutVariables)
            {
                if (variable.ConnectionPointIn != null && variable.ConnectionPointIn.GetInputConnections() != null)
                {
                    connections.AddRange(variable.ConnectionPointIn.GetInputConnections());
                }
            }
            return connections;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        /// <example><vendorElement localId=""><position/><alternativeText/><inputVariables/>?<inOutVariables/>?<outputVariables/>?<addData/></vendorElement></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("vendorElement");
            DumpAttributes(writer, false);
            DumpPosition(writer);
            // Alternative text is always written, as empty formatted text when null.
            GraphicalXmlHelper.WritePPXFormattedText(writer, "alternativeText", _stAlternativeText != null ? _stAlternativeText : string.Empty);
            // Empty lists are left out rather than written as empty elements, so re-importing this
            // output finds no element for them.
            if (_inputVariables.Count > 0)
            {
                AbstractBoxVariable.DumpList(writer, "inputVariables", _inputVariables);
            }
            if (_inOutVariables.Count > 0)
            {
                AbstractBoxVariable.DumpList(writer, "inOutVariables", _inOutVariables);
            }
            if (_outputVariables.Count > 0)
            {
                AbstractBoxVariable.DumpList(writer, "outputVariables", _outputVariables);
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }
}
