/*
 * Reads the SFC elements step, macroStep, actionBlock and the actions inside an action block from
 * PLCopen XML elements, or builds them from values, and writes them back as XML. Each class has an
 * XML constructor, in which a missing optional child leaves its field null, and a value
 * constructor; the base classes handle the shared attributes. GetInputConnections returns the
 * incoming links of an object's input point, and CreateImplementationPart hands the object to the
 * factory overload for its own type. Dump writes the start tag, then attributes, position,
 * connection points, addData and documentation, then the end tag. Actions are written only through
 * their block's Dump, which calls DumpInActionBlock for each one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// step
    /// </summary>
    internal class Step : SFCObjectBase
    {
        /// <summary>
        /// Null when the element had no connectionPointIn child, and GetInputConnections then
        /// returns null.
        /// </summary>
        private ConnectionPointIn _connectionPointIn;
        private ConnectionPointOut _connectionPointOut;
        /// <summary>
        /// Read from its own connectionPointOutAction child and written after the ordinary output
        /// point.
        /// </summary>
        private ConnectionPointOutAction _connectionPointOutAction;
        private string _stName;
        /// <summary>
        /// Stays false when the initialStep attribute is absent.
        /// </summary>
        private bool _bInitialStep;

        internal Step(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            // GetAttribute returns an empty string for a missing attribute, so a step read from
            // XML never has a null name.
            _stName = element.GetAttribute("name");
            if (element.HasAttribute("initialStep"))
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws a
                // FormatException for other text such as "yes".
                _bInitialStep = XmlConvert.ToBoolean(element.GetAttribute("initialStep"));
            }
            // The indexer returns the first child element with this name, or null, so only the
            // first connectionPointIn is read.
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
            if (element["connectionPointOutAction"] != null)
            {
                _connectionPointOutAction = new ConnectionPointOutAction(element["connectionPointOutAction"], reporter);
            }
        }

        internal Step(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ConnectionPointIn connectionPointIn, ConnectionPointOutAction connectionPointOutAction
                , string stName, bool bInitialStep, ulong nExecutionOrder)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointIn = connectionPointIn;
            _connectionPointOutAction = connectionPointOutAction;
            _stName = stName;
            _bInitialStep = bInitialStep;
        }

        internal string Name
        {
            get { return _stName; }
        }

        internal bool IsInitial
        {
            get { return _bInitialStep; }
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no input point, so callers must
        /// check for null.
        /// </summary>
        internal override IEnumerable<Connection> GetInputConnections()
        {
            return _connectionPointIn != null ? _connectionPointIn.GetInputConnections() : null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            // Overload resolution picks the factory method for Step at compile time, which gives
            // each subclass its own case in the factory.
            return factory.CreateImplementationPart(this);
        }

        /// <example><step localId="" name="" initialStep=""><position/><connectionPointIn/>?<connectionPointOut/>?<connectionPointOutAction/>?<addData/>?</step></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // Every attribute has to be written before DumpPosition adds the first child element,
            // because XmlWriter cannot add attributes once content has been written.
            writer.WriteStartElement("step");
            DumpAttributes(writer, false);
            // A null name is written as name="", which reads back as an empty string rather than
            // null.
            writer.WriteAttributeString("name", _stName != null ? _stName : string.Empty);
            // Always written, even when false; ActionBlock writes negated only when it is true.
            writer.WriteAttributeString("initialStep", _bInitialStep ? "true" : "false");
            DumpPosition(writer);
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            if (_connectionPointOut != null)
            {
                _connectionPointOut.Dump(writer);
            }
            if (_connectionPointOutAction != null)
            {
                _connectionPointOutAction.Dump(writer);
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// macroStep (a step whose body is an SFC of its own)
    /// </summary>
    internal class MacroStep : SFCObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private string _stName;
        /// <summary>
        /// Nested chart parsed from body/SFC; null when either the body element or its SFC child is
        /// missing.
        /// </summary>
        private SFC _body;
        /// <summary>
        /// Set only by the XML constructor, and SegmentMacro needs it to build the segment.
        /// </summary>
        private IPLCopenXMLImportReporter _reporter;

        internal MacroStep(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            _reporter = reporter;
            _stName = element.GetAttribute("name");
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            // The body check comes first, so the SFC lookup is never made on a null element.
            if (element["body"] != null && element["body"]["SFC"] != null)
            {
                _body = new SFC(element["body"]["SFC"], reporter);
            }
        }

        internal MacroStep(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ConnectionPointIn connectionPointIn, string stName, SFC body, ulong nExecutionOrder)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointIn = connectionPointIn;
            _stName = stName;
            _body = body;
        }

        internal string Name
        {
            get { return _stName; }
        }

        /// <summary>The segment built from the macro's body; null without a body.</summary>
        internal ISFCSegment SegmentMacro
        {
            // BuildSegment runs on every read of this property; nothing is cached here.
            get { return _body != null && _reporter != null ? _body.BuildSegment(_reporter) : null; }
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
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
            // Unlike step, no initialStep attribute is written for a macro step.
            writer.WriteStartElement("macroStep");
            DumpAttributes(writer, false);
            writer.WriteAttributeString("name", _stName != null ? _stName : string.Empty);
            DumpPosition(writer);
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            // Wraps the body's own output in a body element, matching the body/SFC path the XML
            // constructor reads.
            if (_body != null)
            {
                writer.WriteStartElement("body");
                _body.Dump(writer);
                writer.WriteEndElement();
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// actionBlock (the action associations of the step it is connected to)
    /// </summary>
    internal class ActionBlock : FBDObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        /// <summary>
        /// Stays false when the negated attribute is absent.
        /// </summary>
        private bool _bNegated;
        /// <summary>
        /// Never null: the XML constructor creates the list and the value constructor replaces a
        /// null argument.
        /// </summary>
        private IList<Action> _actions;

        internal ActionBlock(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            if (element.HasAttribute("negated"))
            {
                _bNegated = XmlConvert.ToBoolean(element.GetAttribute("negated"));
            }
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
            }
            _actions = new LList<Action>();
            // Only direct child elements named action are taken, in document order; text, comments
            // and other elements are skipped, so Actions keeps the file's order.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "action")
                {
                    // Each action is read with the same bRequiresGeometrics flag as its block.
                    _actions.Add(new Action((XmlElement)node, reporter, bRequiresGeometrics));
                }
            }
        }

        internal ActionBlock(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , bool bNegated, ConnectionPointIn connectionPointIn, IList<Action> actions)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, 0)
        {
            _bNegated = bNegated;
            _connectionPointIn = connectionPointIn;
            // A null list becomes an empty one, so Dump's loop and users of Actions need no null
            // check.
            _actions = actions != null ? actions : new LList<Action>();
        }

        internal IList<Action> Actions
        {
            // Returns the stored list itself, so changes made through it show up in the next Dump.
            get { return _actions; }
        }

        internal bool Negated
        {
            get { return _bNegated; }
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            return _connectionPointIn != null ? _connectionPointIn.GetInputConnections() : null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        /// <example><actionBlock localId="" negated=""><position/><connectionPointIn/><action/>*<addData/>?</actionBlock></example>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("actionBlock");
            DumpAttributes(writer, false);
            // An absent attribute reads back as false, so writing it only when true keeps the
            // value through a read and write.
            if (_bNegated)
            {
                writer.WriteAttributeString("negated", "true");
            }
            DumpPosition(writer);
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }
            // Each action writes its own element here, since Action.Dump writes nothing.
            foreach (Action action in _actions)
            {
                action.DumpInActionBlock(writer);
            }
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// actionBlock/action (one action association: qualifier, duration, indicator, the action
    /// referred to). Its element is written inside its action block.
    /// </summary>
    internal class Action : CommonObjectBase
    {
        /// <summary>
        /// Read by GraphicalXmlHelper using the reporter; its ToString text becomes the qualifier
        /// attribute on output.
        /// </summary>
        private Qualifier _qualifier;
        /// <summary>
        /// Duration and indicator are kept as raw text and stay null when their attributes are
        /// absent.
        /// </summary>
        private string _stDuration;
        private string _stIndicator;
        /// <summary>
        /// Null when there is no reference child; an empty string when that child has no name
        /// attribute.
        /// </summary>
        private string _stReference;
        private ConnectionPointOut _connectionPointOut;

        internal Action(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            _qualifier = GraphicalXmlHelper.ReadActionQualifier(element, reporter);
            if (element.HasAttribute("duration"))
            {
                _stDuration = element.GetAttribute("duration");
            }
            if (element.HasAttribute("indicator"))
            {
                _stIndicator = element.GetAttribute("indicator");
            }
            if (element["reference"] != null)
            {
                _stReference = element["reference"].GetAttribute("name");
            }
            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
            }
        }

        internal Action(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , Qualifier qualifier, string stDuration, string stIndicator, string stReference, ConnectionPointOut connectionPointOut)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _qualifier = qualifier;
            _stDuration = stDuration;
            _stIndicator = stIndicator;
            _stReference = stReference;
            _connectionPointOut = connectionPointOut;
        }

        internal Qualifier Qualifier
        {
            get { return _qualifier; }
        }

        internal string Duration
        {
            get { return _stDuration; }
        }

        internal string Indicator
        {
            get { return _stIndicator; }
        }

        internal string Reference
        {
            get { return _stReference; }
        }

        /// <summary>
        /// An action is never treated as a terminal, whatever the graphical language.
        /// </summary>
        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            return false;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            return factory.CreateImplementationPart(this);
        }

        /// <summary>The action is written by its action block, not among the chart's objects.</summary>
        internal override void Dump(XmlWriter writer)
        {
        }

        /// <example><action localId="" qualifier="" duration="" indicator=""><relPosition/><reference name=""/><connectionPointOut/>?<addData/>?</action></example>
        internal void DumpInActionBlock(XmlWriter writer)
        {
            // Opens the action element inside the actionBlock element that ActionBlock.Dump has
            // already started.
            writer.WriteStartElement("action");
            DumpAttributes(writer, false);
            writer.WriteAttributeString("qualifier", _qualifier.ToString());
            // Null and empty text both leave the attribute out, so duration="" read from a file is
            // written back without a duration attribute.
            if (!string.IsNullOrEmpty(_stDuration))
            {
                writer.WriteAttributeString("duration", _stDuration);
            }
            if (!string.IsNullOrEmpty(_stIndicator))
            {
                writer.WriteAttributeString("indicator", _stIndicator);
            }
            (Position != null ? Position : Position.Empty).Dump(writer, "relPosition");
            // The reference element is always written; a null reference becomes name="".
            writer.WriteStartElement("reference");
            writer.WriteAttributeString("name", _stReference != null ? _stReference : string.Empty);
            writer.WriteEndElement();
            if (_connectionPointOut != null)
            {
                _connectionPointOut.Dump(writer);
            }
            // The same order as the other Dump methods: addData, then documentation, then the end
            // tag.
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
    }
}
