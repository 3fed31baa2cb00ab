/*
 * Holds a call box of a graphical body, with its type name, optional instance name and three lists
 * of box variables. An import builds it from a block element and reports through the reporter,
 * while the other constructor builds it from values. Dump writes it back as a block element,
 * GetInputConnections gathers what feeds its inputs and in-outs, and CreateImplementationPart
 * hands it to a factory.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// block (a call of a function, function block, program, method, action or operator)
    /// </summary>
    internal class Block : FBDObjectBase
    {
        private IList<BoxInputVariable> _inputVariables;
        private IList<BoxInOutVariable> _inOutVariables;
        private IList<BoxOutputVariable> _outputVariables;
        private string _stTypeName;
        private string _stInstanceName;

        internal Block(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // GetAttribute gives an empty string when the attribute is absent, so TypeName is
            // never null after an import.
            _stTypeName = element.GetAttribute("typeName");
            // The instance name stays null when the attribute is absent, which keeps that case
            // apart from an empty attribute.
            if (element.HasAttribute("instanceName"))
            {
                _stInstanceName = element.GetAttribute("instanceName");
            }
            // element["inputVariables"] gives the first child element of that name, or null where
            // there is none.
            _inputVariables = AbstractBoxVariable.ReadList(element["inputVariables"], e => new BoxInputVariable(e, reporter));
            _inOutVariables = AbstractBoxVariable.ReadList(element["inOutVariables"], e => new BoxInOutVariable(e, reporter));
            _outputVariables = AbstractBoxVariable.ReadList(element["outputVariables"], e => new BoxOutputVariable(e, reporter));
        }

        internal Block(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder
                , IList<BoxInputVariable> inputVariables, IList<BoxInOutVariable> inOutVariables, IList<BoxOutputVariable> outputVariables
                , string stTypeName, string stInstanceName)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            // Lists given as null become empty lists, so the getters, GetInputConnections and Dump
            // do not get null from this constructor.
            _inputVariables = inputVariables != null ? inputVariables : new LList<BoxInputVariable>();
            _inOutVariables = inOutVariables != null ? inOutVariables : new LList<BoxInOutVariable>();
            _outputVariables = outputVariables != null ? outputVariables : new LList<BoxOutputVariable>();
            _stTypeName = stTypeName;
            _stInstanceName = stInstanceName;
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

        internal string TypeName
        {
            get { return _stTypeName; }
        }

        internal string InstanceName
        {
            get { return _stInstanceName; }
        }

        /// <summary>The call type that the FBD export writes in the add data; null when absent.</summary>
        internal string FBDCallType
        {
            get { return GetAddDataText("http://www.3s-software.com/plcopenxml/fbdcalltype"); }
        }

        internal string FBDInputParamTypes
        {
            get { return GetAddDataText("http://www.3s-software.com/plcopenxml/inputparamtypes"); }
        }

        internal string FBDOutputParamTypes
        {
            get { return GetAddDataText("http://www.3s-software.com/plcopenxml/outputparamtypes"); }
        }

        /// <summary>The call type that the CFC export writes in the add data; null when absent.</summary>
        internal string CFCCallType
        {
            get { return GetAddDataText(PLCopenXMLNames.NameCFCCallType); }
        }

        private string GetAddDataText(string stName)
        {
            // A block without add data, or without an entry of that name, yields null rather than
            // throwing.
            XmlDocument data = AddData == null ? null : AddData[stName];
            // Only the text of the entry's root element is returned; its markup is dropped.
            return data != null && data.DocumentElement != null ? data.DocumentElement.InnerText : null;
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            LList<Connection> connections = new LList<Connection>();
            // Output variables are skipped, so only connections that arrive at the box are
            // collected. Inputs come before in-outs, each in list order.
            foreach (BoxInputVariable variable in _inputVariables)
            {
                // A variable with no connection point, or whose connection point returns null,
                // adds nothing.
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
            // The factory's overload for Block is picked here, so each node type reaches its own
            // factory method without a type switch.
            return factory.CreateImplementationPart(this);
        }

        /// <example><block localId="" typeName="" instanceName="" executionOrderId=""><position/><inputVariables/><inOutVariables/><outputVariables/><addData/>?<documentation/>?</block></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // XmlWriter needs all attributes before the first child element, so the attributes are
            // written before DumpPosition.
            writer.WriteStartElement("block");
            DumpAttributes(writer, false);
            // The type name is always written, as "" when it is null.
            writer.WriteAttributeString("typeName", _stTypeName != null ? _stTypeName : string.Empty);
            // An empty instance name is left out, so an import that read instanceName="" writes no
            // such attribute again.
            if (!string.IsNullOrEmpty(_stInstanceName))
            {
                writer.WriteAttributeString("instanceName", _stInstanceName);
            }
            // The children follow in the order of the example above: position, the three variable
            // lists, then add data and documentation.
            DumpPosition(writer);
            AbstractBoxVariable.DumpList(writer, "inputVariables", _inputVariables);
            AbstractBoxVariable.DumpList(writer, "inOutVariables", _inOutVariables);
            AbstractBoxVariable.DumpList(writer, "outputVariables", _outputVariables);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }
}
