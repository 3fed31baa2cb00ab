/*
 * Represents a PLCopen XML simultaneousConvergence or selectionConvergence element: any number of
 * input points and at most one output point. The XML constructor reads the element once, and the
 * value constructor stores points that are already built. Either way, the flag chosen at
 * construction decides which element name Dump writes, and Simultaneous exposes that flag.
 * GetInputConnections joins the connections of every input point, and CreateImplementationPart
 * passes the object to the factory overload that matches its type.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;

    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Utilities;

    internal class Convergence : SFCObjectBase
        {
            /// <summary>
            /// Input points in document order. This stays null, not empty, when there are none, so
            /// every reader checks for null.
            /// </summary>
            IList<ConnectionPointIn> _connectionPointIns;

            /// <summary>
            /// Single output point. It is null when the XML has no connectionPointOut child or the
            /// caller passed null.
            /// </summary>
            ConnectionPointOut _connectionPointOut;

            /// <summary>
            /// True for the simultaneous form and false for the selection form. It is set once, in
            /// either constructor.
            /// </summary>
            bool m_bParallel;

            internal Convergence(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics, bool bParallel)
                : base(element, reporter, bRequiresGeometrics)
            {
                m_bParallel = bParallel;

                // The indexer returns the first child element with that name, so any further
                // connectionPointOut children are ignored.
                if (element["connectionPointOut"] != null)
                {
                    _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
                }

                // The NodeType test skips text, whitespace and comment nodes.
                foreach(XmlNode child in element)
                {
                    if (child.NodeType == XmlNodeType.Element && child.Name == "connectionPointIn")
                    {
                        ConnectionPointIn connectionPointIn = new ConnectionPointIn((XmlElement)child, reporter);
                        // The list is created only when the first input is found, so an element
                        // without inputs leaves the field null.
                        if (_connectionPointIns == null)
                        {
                            _connectionPointIns = new LList<ConnectionPointIn>();
                        }
                        _connectionPointIns.Add(connectionPointIn);
                    }
                }
            }

            /// <summary>
            /// Builds the object from values. The base receives 0 in the slot where JumpStep and
            /// Transition pass their execution order. The list reference is stored as given, so
            /// later changes to it show up in GetInputConnections and Dump.
            /// </summary>
            internal Convergence(Position position,
                                AddData addData,
                                string stDocumentation,
                                ulong nLocalId,
                                decimal nHeight,
                                decimal nWidth,
                                string stGlobalId,
                                bool bParallel,
                                IList<ConnectionPointIn> connectionPointIns,
                                ConnectionPointOut connectionPointOut)
                : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, 0)
            {
                m_bParallel = bParallel;
                _connectionPointIns = connectionPointIns;
                _connectionPointOut = connectionPointOut;
            }

            internal override IEnumerable<Connection> GetInputConnections()
            {
                // Returns an empty list rather than null when there are no inputs, unlike the
                // other classes here, which return null. Example: inputs that yield 2 connections,
                // then null, then 1 give 3 connections in that order.
                LList<Connection> Connections = new LList<Connection>();

                if(_connectionPointIns != null)
                {
                    foreach (ConnectionPointIn ConnectionPointIn in _connectionPointIns)
                    {
                        IEnumerable<Connection> connections = ConnectionPointIn.GetInputConnections();

                        // An input point may yield null. That result is skipped rather than added.
                        if(connections != null)
                        {
                            Connections.AddRange(connections);
                        }
                    }
                }
                
                
                return Connections;
            }

            /// <summary>
            /// The call resolves to the factory overload that takes a Convergence, and that
            /// overload builds the result.
            /// </summary>
            internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
            {
                return factory.CreateImplementationPart(this);
            }

            internal override void Dump(XmlWriter writer)
            {
                if(writer == null)
                {
                    throw new ArgumentNullException("writer");
                }

                // Only the element name depends on the flag. The content written after it is the
                // same for both forms.
                if (m_bParallel)
                {
                    writer.WriteStartElement("simultaneousConvergence");
                }
                else
                {
                    writer.WriteStartElement("selectionConvergence");
                }

                // XmlWriter accepts attributes only before child content, so this call must stay
                // ahead of everything written below it.
                DumpAttributes(writer, false);

                DumpPosition(writer);
                
                // Inputs are written before the output. The constructor finds each child by name,
                // so this order does not matter when this class reads them back.
                if (_connectionPointIns != null)
                {
                    foreach (ConnectionPointIn connectionPointIn in _connectionPointIns)
                    {
                        connectionPointIn.Dump(writer);
                    }
                }
                
                if (_connectionPointOut != null)
                {
                    _connectionPointOut.Dump(writer);
                }
                
                DumpAddData(writer);
                
                DumpDocumentation(writer);
                
                writer.WriteEndElement();
            }

            /// <summary>
            /// Returns the constructor flag; true means the simultaneous form.
            /// </summary>
            internal bool Simultaneous
            {
                get { return m_bParallel; }
            }
        }
}
