/*
 * Represents a PLCopen XML jumpStep element: an optional input point and a target name, with no
 * output point. The object is read from XML or built from values and reports itself as terminal.
 * Dump writes it back with targetName placed after the common attributes.
 */
namespace PELTELOR.ElreVia.PLCopenXML
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;

    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Utilities;

    internal class JumpStep : SFCObjectBase
        {
            /// <summary>
            /// Null when the XML had no targetName attribute or the caller passed null.
            /// </summary>
            string _stTarget;

            ConnectionPointIn _connectionPointIn;

            internal JumpStep(XmlElement element, IPLCopenXMLImportReporter reporter, bool bRequiresGeometrics)
                : base(element, reporter, bRequiresGeometrics)
            {
                // Only the first connectionPointIn child is used.
                if (element["connectionPointIn"] != null)
                {
                    _connectionPointIn = new ConnectionPointIn(element["connectionPointIn"], reporter);
                }

                if (element.HasAttribute("targetName"))
                {
                    _stTarget = element.GetAttribute("targetName");
                }
                else
                {
                    // A missing target is reported, but the object is still built, with a null
                    // target.
                    reporter.ReportError(Properties.Resources.ImportError_Jump_TargetNameMissing);
                }
            }

            /// <summary>
            /// Unlike the Convergence and Divergence value constructors, this one forwards the
            /// caller's execution order to the base.
            /// </summary>
            internal JumpStep(string stTarget,
                              Position position,
                              AddData addData,
                              string stDocumentation,
                              ulong nLocalId,
                              decimal nHeight,
                              decimal nWidth,
                              string stGlobalId,
                              ConnectionPointIn connectionPointIn,
                              ulong nExecutionOrder)
                : base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
            {
                _stTarget = stTarget;
                _connectionPointIn = connectionPointIn;
            }

            internal string Target
            {
                get { return _stTarget; }
            }

            /// <summary>
            /// Always true, whatever language is passed; this class also has no output point.
            /// </summary>
            internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
            {
                return true;
            }

            internal override IEnumerable<Connection> GetInputConnections()
            {
                // Returns null when there is no input point.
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

                writer.WriteStartElement("jumpStep");

                DumpAttributes(writer, false);
                
                // Written even when the target is null. It must come after DumpAttributes and
                // before any child element.
                writer.WriteAttributeString("targetName", _stTarget);

                DumpPosition(writer);
                
                if (_connectionPointIn != null)
                {
                    _connectionPointIn.Dump(writer);
                }
                
                DumpAddData(writer);
                
                DumpDocumentation(writer);
                
                writer.WriteEndElement();
            }
        }
}
