/*
 * Represents a PLCopen XML simultaneousDivergence or selectionDivergence element: one optional
 * input point, any number of output points, and a name kept only for the simultaneous form. The
 * XML constructor parses the children and the name attribute. It reports an error when a
 * simultaneous element has no name, but still builds the object. The value constructor stores what
 * it is given. Dump writes the same shape back, and the name attribute appears only when the form
 * is simultaneous and the name is non-empty.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;

    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Utilities;

    internal class Divergence : SFCObjectBase
        {
            /// <summary>
            /// Only the first connectionPointIn child is kept. The field is null when there is
            /// none.
            /// </summary>
            ConnectionPointIn _connectionPointIn;

            /// <summary>
            /// Output points in document order, or null when there are none.
            /// </summary>
            IList<ConnectionPointOut> _connectionPointOuts;

            bool m_bParallel;

            /// <summary>
            /// Empty unless the XML constructor found a name on a simultaneous element, or a caller
            /// passed one to the value constructor.
            /// </summary>
            string m_stName;

            internal Divergence(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics, bool bParallel)
                : base(element, reporter, bRequiresGeometrics)
            {
                m_bParallel = bParallel;

                if (element["connectionPointIn"] != null)
                {
                    _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
                }

                foreach(XmlNode child in element)
                {
                    if (child.NodeType == XmlNodeType.Element && child.Name == "connectionPointOut")
                    {
                        // Outputs here are built with the first flag set to true, whereas
                        // Convergence and Transition pass false.
                        ConnectionPointOut connectionPointOut = new ConnectionPointOut((XmlElement)child, reporter, true, false);
                        if (_connectionPointOuts == null)
                        {
                            _connectionPointOuts = new LList<ConnectionPointOut>();
                        }
                        _connectionPointOuts.Add(connectionPointOut);
                    }
                }

                // Starts empty, so Name never returns null on the XML path.
                m_stName = string.Empty;
                if(element.HasAttribute("name"))
                {
                    // A name on a selection divergence is skipped, so Dump will not write it back.
                    if (bParallel)
                    {
                        m_stName = element.GetAttribute("name");
                    }
                }
                else if(bParallel)
                {
                    reporter.ReportError(Properties.Resources.ImportError_Name_SimultaneousDivergenceMissing);
                }
            }

            /// <summary>
            /// Builds the object from values. stName is stored even when bParallel is false, but
            /// Dump writes it only for the simultaneous form. The base gets 0 where other objects
            /// pass an execution order.
            /// </summary>
            internal Divergence(Position position,
                                AddData addData,
                                string stDocumentation,
                                ulong nLocalId,
                                decimal nHeight,
                                decimal nWidth,
                                string stName,
                                string stGlobalId,
                                bool bParallel,
                                ConnectionPointIn connectionPointIn,
                                IList<ConnectionPointOut> connectionPointOuts)
                : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, 0)
            {
                m_bParallel = bParallel;
                _connectionPointIn = connectionPointIn;
                _connectionPointOuts = connectionPointOuts;
                m_stName = stName;
            }

            internal string Name
            {
                get { return m_stName; }
            }

            internal override IEnumerable<Connection> GetInputConnections()
            {
                // Returns null, not an empty sequence, when there is no input point, so callers
                // must check for null.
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

            internal override void Dump(XmlWriter writer)
            {
                if(writer == null)
                {
                    throw new ArgumentNullException("writer");
                }

                if (m_bParallel)
                {
                    writer.WriteStartElement("simultaneousDivergence");
                    // Null or empty names are left out, so an imported simultaneous divergence
                    // that had no name is written back without one.
                    if (!string.IsNullOrEmpty(m_stName))
                    {
                        writer.WriteAttributeString("name", m_stName);
                    }
                }
                else
                {
                    writer.WriteStartElement("selectionDivergence");
                }

                // Must follow the name attribute and come before any child element, since
                // XmlWriter accepts attributes only before content.
                DumpAttributes(writer, false);

                DumpPosition(writer);
                
                if (_connectionPointIn != null)
                {
                    _connectionPointIn.Dump(writer);
                }
                
                // Outputs are written in list order, which is the document order they were read
                // in.
                if (_connectionPointOuts != null)
                {
                    foreach (ConnectionPointOut connectionPointOut in _connectionPointOuts)
                    {
                        connectionPointOut.Dump(writer);
                    }
                }
                
                DumpAddData(writer);
                
                DumpDocumentation(writer);
                
                writer.WriteEndElement();
            }

            internal bool Simultaneous
            {
                get { return m_bParallel; }
            }
        }
}
