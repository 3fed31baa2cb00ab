/*
 * Holds the data every graphical object of a PLCopen body shares, filled in one of two ways:
 * parsed from an XmlElement on import, where each attribute and child element is optional and an
 * absent one leaves zero or null, or passed in directly by an exporter. Three abstract layers sit
 * on top: CommonObjectBase without an execution order, FBDObjectBase with one, and SFCObjectBase,
 * which inherits the FBD layer. Subclasses write themselves in Dump using the protected Dump
 * helpers, and hand themselves to the factory overload of their own kind through
 * CreateImplementationPart. IsTerminal asks an IGraphicalLanguage for all its objects and looks
 * for connections that point back at this object's local id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// A graphical object of a PLCopen body (FBD, LD, SFC, CFC): local id, size, global id,
    /// position, add data and documentation, read from its element or given by the exporter.
    /// </summary>
    internal abstract class GraphicalObjectBase
    {
        private Position _position;
        private AddData _addData;
        private string _stDocumentation;
        /// <summary>
        /// The id that other objects' connections point at through RefLocalId. It stays 0 when the
        /// element has no localId attribute.
        /// </summary>
        private ulong _nLocalId;
        private decimal _nHeight;
        private decimal _nWidth;
        private string _stGlobalId;

        /// <summary>
        /// bRequiresGeometrics only decides whether a missing position is reported. The constructor
        /// itself carries on either way, leaving _position null, and DumpPosition later writes
        /// Position.Empty in its place.
        /// </summary>
        protected GraphicalObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }
            if (element.HasAttribute("localId"))
            {
                // XmlConvert.ToUInt64 throws on text that is not an unsigned 64-bit number, such
                // as "-1" or "abc", so one bad localId ends the whole construction.
                _nLocalId = XmlConvert.ToUInt64(element.GetAttribute("localId"));
            }
            if (element.HasAttribute("height"))
            {
                // XmlConvert parses with XML number rules whatever the current culture, so "12.5"
                // always reads as twelve and a half. An absent size stays 0, which DumpAttributes
                // treats as unset.
                _nHeight = XmlConvert.ToDecimal(element.GetAttribute("height"));
            }
            if (element.HasAttribute("width"))
            {
                _nWidth = XmlConvert.ToDecimal(element.GetAttribute("width"));
            }
            if (element.HasAttribute("globalId"))
            {
                _stGlobalId = element.GetAttribute("globalId");
            }
            // The indexer returns the first child element with that name, or null; any later
            // position elements are ignored.
            if (element["position"] != null)
            {
                _position = new Position(element["position"], reporter);
            }
            else if (bRequiresGeometrics)
            {
                // Only the element's name is put into the message, so the report shows which kind
                // of object has no position.
                reporter.ReportError(string.Format(Resources.ImportError_XMissing, element.Name));
            }
            if (element["addData"] != null)
            {
                _addData = new AddData(element["addData"], reporter);
            }
            if (element["documentation"] != null)
            {
                // Documentation is read as formatted text, and DumpDocumentation writes it back
                // through the matching helper.
                _stDocumentation = GraphicalXmlHelper.ReadPPXFormattedText(element["documentation"]);
            }
        }

        /// <summary>
        /// The exporter's constructor stores every value as given, with no checks; a null position
        /// or null add data is allowed and handled when writing.
        /// </summary>
        protected GraphicalObjectBase(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId)
        {
            _position = position;
            _addData = addData;
            _stDocumentation = stDocumentation;
            _nLocalId = nLocalId;
            _nHeight = nHeight;
            _nWidth = nWidth;
            _stGlobalId = stGlobalId;
        }

        internal Position Position
        {
            get { return _position; }
        }

        internal AddData AddData
        {
            get { return _addData; }
            // Can be replaced after construction; DumpAddData writes whatever is set when it runs.
            set { _addData = value; }
        }

        internal string Documentation
        {
            get { return _stDocumentation; }
        }

        internal ulong LocalId
        {
            get { return _nLocalId; }
            // Connections hold the id as a plain number, so assigning a new LocalId does not
            // update connections that still point at the old one.
            set { _nLocalId = value; }
        }

        internal decimal Height
        {
            get { return _nHeight; }
        }

        internal decimal Width
        {
            get { return _nWidth; }
        }

        internal string GlobalId
        {
            get { return _stGlobalId; }
        }

        /// <summary>
        /// An object ends a chain when no other object of the language takes input from it.
        /// </summary>
        internal virtual bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // Scans every input connection of every object for each call, so the cost grows with
            // objects times connections. Example: a coil whose connection has RefLocalId 5 makes
            // the object with id 5 non-terminal.
            foreach (GraphicalObjectBase graphicalObject in graphicalLanguage.GetAllObjects())
            {
                IEnumerable<Connection> inputConnections = graphicalObject.GetInputConnections();
                // A null result, the base default, means the object has no inputs and is skipped.
                if (inputConnections != null)
                {
                    foreach (Connection inputConnection in inputConnections)
                    {
                        if (inputConnection.RefLocalId == _nLocalId)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>The connections into this object; null where it has no input.</summary>
        internal virtual IEnumerable<Connection> GetInputConnections()
        {
            // Returns null rather than an empty sequence, so every caller must check for null.
            return null;
        }

        /// <summary>
        /// Each concrete class passes itself to the factory, so the overload for its own type is
        /// the one that runs.
        /// </summary>
        internal abstract T CreateImplementationPart<T>(IImplementationPartFactory<T> factory);

        internal abstract void Dump(XmlWriter writer);

        /// <summary>
        /// Writes localId, the size and globalId. The size is written when it is set, or always
        /// with bWriteSize.
        /// </summary>
        protected virtual void DumpAttributes(XmlWriter writer, bool bWriteSize)
        {
            // localId is written even when it is 0.
            writer.WriteAttributeString("localId", XmlConvert.ToString(_nLocalId));
            // Example: height 0 and width 20 writes both attributes; height and width both 0 with
            // bWriteSize false writes neither.
            if (bWriteSize || _nHeight != 0m || _nWidth != 0m)
            {
                writer.WriteAttributeString("height", XmlConvert.ToString(_nHeight));
                writer.WriteAttributeString("width", XmlConvert.ToString(_nWidth));
            }
            // Only null leaves the attribute out; an empty string is written as an empty globalId.
            if (_stGlobalId != null)
            {
                writer.WriteAttributeString("globalId", _stGlobalId);
            }
        }

        /// <summary>
        /// Substituting Position.Empty means every object always gets a position element, even one
        /// built without a position.
        /// </summary>
        protected void DumpPosition(XmlWriter writer)
        {
            (_position != null ? _position : Position.Empty).Dump(writer, "position");
        }

        protected void DumpAddData(XmlWriter writer)
        {
            if (_addData != null)
            {
                _addData.Dump(writer);
            }
        }

        protected void DumpDocumentation(XmlWriter writer)
        {
            // Null or empty documentation writes no documentation element at all.
            if (!string.IsNullOrEmpty(_stDocumentation))
            {
                GraphicalXmlHelper.WritePPXFormattedText(writer, "documentation", _stDocumentation);
            }
        }
    }

    /// <summary>The LD objects (power rails, contacts, coils) and comments: no execution order.</summary>
    internal abstract class CommonObjectBase : GraphicalObjectBase
    {
        protected CommonObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
        }

        protected CommonObjectBase(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
        }
    }

    /// <summary>The FBD objects (blocks, variables, labels, jumps, returns): with an execution order.</summary>
    internal abstract class FBDObjectBase : GraphicalObjectBase
    {
        /// <summary>
        /// 0 means unset: it is the value when the attribute is absent, and DumpAttributes leaves
        /// it out.
        /// </summary>
        private ulong _nExecutionOrderId;

        protected FBDObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
            if (element.HasAttribute("executionOrderId"))
            {
                _nExecutionOrderId = XmlConvert.ToUInt64(element.GetAttribute("executionOrderId"));
            }
        }

        protected FBDObjectBase(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _nExecutionOrderId = nExecutionOrder;
        }

        internal ulong ExecutionOrderId
        {
            get { return _nExecutionOrderId; }
            set { _nExecutionOrderId = value; }
        }

        /// <summary>
        /// A read-only view of the same field that ExecutionOrderId reads and writes.
        /// </summary>
        internal ulong ExecutionOrder
        {
            get { return _nExecutionOrderId; }
        }

        protected override void DumpAttributes(XmlWriter writer, bool bWriteSize)
        {
            base.DumpAttributes(writer, bWriteSize);
            // Because 0 is skipped, an element read with executionOrderId="0" is written back
            // without that attribute.
            if (_nExecutionOrderId != 0)
            {
                writer.WriteAttributeString("executionOrderId", XmlConvert.ToString(_nExecutionOrderId));
            }
        }
    }

    /// <summary>The SFC objects (steps, transitions, branches, jumps, macro steps).</summary>
    internal abstract class SFCObjectBase : FBDObjectBase
    {
        /// <summary>
        /// Inherits FBDObjectBase, so SFC objects also read and write executionOrderId.
        /// </summary>
        protected SFCObjectBase(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
            : base(element, reporter, bRequiresGeometrics)
        {
        }

        protected SFCObjectBase(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId, ulong nExecutionOrder)
            : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
        }
    }

    /// <summary>A body of graphical objects, asked by the objects while networks are built.</summary>
    internal interface IGraphicalLanguage
    {
        /// <summary>
        /// The sequence that IsTerminal scans for connections into an object.
        /// </summary>
        IEnumerable<GraphicalObjectBase> GetAllObjects();
    }

    /// <summary>
    /// Edge detection of a contact or variable; ExportVisitor and GOBHelper map Rising and Falling
    /// to the Rtrig and Ftrig flags.
    /// </summary>
    internal enum EdgeModifier
    {
        None,
        Rising,
        Falling
    }

    /// <summary>
    /// Maps to the Set flag and, where the flags support it, to IFlags2.Reset.
    /// </summary>
    internal enum StorageModifier
    {
        None,
        Set,
        Reset
    }

    /// <summary>The action qualifiers of IEC 61131-3.</summary>
    internal enum Qualifier
    {
        P1, N, P0, R, S, L, D, P, DS, DL, SD, SL
    }
}
