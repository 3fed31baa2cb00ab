/*
 * Represents a PLCopen XML transition: input and output points, a condition and a priority. The
 * XML constructor reads the condition by keeping a connectionPointIn and only warning about
 * reference or inline forms. It parses priority as an unsigned 64-bit number. Dump writes the
 * element back with the condition point wrapped in a condition element and the priority only when
 * it is non-zero. GetConditionConnections exposes that condition point.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using PELTELOR.ElreVia;

    internal class Transition : SFCObjectBase
        {
            ConnectionPointIn _connectionPointIn;

            ConnectionPointOut _connectionPointOut;

            ConnectionPointIn _conditionConnectionPointIn;

            /// <summary>
            /// Zero means no priority attribute is written. The value stays zero when the attribute
            /// is missing or malformed.
            /// </summary>
            ulong _ulPriority = 0;

            internal Transition(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
                : base(element, reporter, bRequiresGeometrics)
            {
                if (element["connectionPointIn"] != null)
                {
                    _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
                }

                if (element["connectionPointOut"] != null)
                {
                    _connectionPointOut = new ConnectionPointOut(element["connectionPointOut"], reporter, false, false);
                }

                // Only the first condition child element is examined.
                if(element["condition"] != null)
                {
                    XmlElement conditionElement = element["condition"];
                    foreach(XmlNode childNode in conditionElement.ChildNodes)
                    {
                        if(childNode.NodeType == XmlNodeType.Element)
                        {
                            // If several connectionPointIn children appear, each one replaces the
                            // previous, so the last one wins.
                            switch(childNode.Name)
                            {
                                case "connectionPointIn":
                                    _conditionConnectionPointIn = new ConnectionPointIn((XmlElement)childNode, reporter);
                                    break;

                                // Reference and inline conditions are not stored, so Dump does not
                                // write them back and the transition is left without a condition
                                // point.
                                case "reference":
                                    reporter.ReportWarning(Properties.Resources.ImportWarning_Reference_ConditionIgnored);
                                    break;

                                case "inline":
                                    reporter.ReportWarning(Properties.Resources.ImportWarning_Inline_ConditionIgnored);
                                    break;

                                // Any other element child is reported as an error, but parsing
                                // continues with the remaining children.
                                default:
                                    reporter.ReportError(Properties.Resources.ImportError_ConditionMalformed);
                                    break;
                            }
                        }
                    }
                }

                if(element.HasAttribute("priority"))
                {
                    try
                    {
                        // XmlConvert.ToUInt64 rejects values such as -1, non-digit text and
                        // numbers above 18446744073709551615. The catch turns any such failure
                        // into a reported error and leaves the priority at 0.
                        _ulPriority = XmlConvert.ToUInt64(element.GetAttribute("priority"));
                    }
                    catch
                    {
                        reporter.ReportError(Properties.Resources.ImportError_Transition_PriorityMalformed);
                    }
                }
            }

            /// <summary>
            /// Builds the object from values. The output point stays null and the priority stays 0,
            /// so Dump writes neither.
            /// </summary>
            internal Transition(
                Position position,
                AddData addData,
                string stDocumentation,
                ulong nLocalId,
                decimal nHeight,
                decimal nWidth,
                string stGlobalId,
                ConnectionPointIn connectionPointIn,
                ConnectionPointIn conditionConnectionPointIn,
                ulong nExecutionOrder)
                : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
            {
                _connectionPointIn = connectionPointIn;
                _conditionConnectionPointIn = conditionConnectionPointIn;
            }

            internal override IEnumerable<Connection> GetInputConnections()
            {
                if (_connectionPointIn != null)
                {
                    return _connectionPointIn.GetInputConnections();
                }

                return null;
            }

            /// <summary>
            /// The condition input point, or null when none was read or passed.
            /// </summary>
            internal ConnectionPointIn GetConditionConnections
            {
                get { return _conditionConnectionPointIn; }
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

                writer.WriteStartElement("transition");

                DumpAttributes(writer, false);

                // An explicit priority of 0 read from XML is not written out; reading the result
                // back gives the same 0.
                if (_ulPriority != 0)
                {
                    writer.WriteAttributeString("priority", XmlConvert.ToString(_ulPriority));
                }

                DumpPosition(writer);
                
                if (_connectionPointIn != null)
                {
                    _connectionPointIn.Dump(writer);
                }
                
                if (_connectionPointOut != null)
                {
                    _connectionPointOut.Dump(writer);
                }
                
                // Wrapped in a condition element so that the XML constructor finds it again under
                // element["condition"].
                if (_conditionConnectionPointIn != null)
                {
                    writer.WriteStartElement("condition");
                    _conditionConnectionPointIn.Dump(writer);
                    writer.WriteEndElement();
                }
                
                DumpAddData(writer);
                
                DumpDocumentation(writer);
                
                writer.WriteEndElement();
            }
        }
}
