/*
 * Models the left power rail of a ladder diagram, built from XML or from explicit values and
 * written back as a leftPowerRail element. The XML constructor reads only the connectionPointOut,
 * so an imported rail has no input point. One value constructor takes both points and the other
 * takes only the input point. The rail is never terminal. Dump always writes an output point,
 * falling back to ConnectionPointOut.Empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// leftPowerRail
    /// </summary>
    internal class LeftPowerRail : CommonObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private ConnectionPointOut _connectionPointOut;

        internal LeftPowerRail(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointOut"] != null)
            {
                // Unlike the coil and contact, which pass false for both flags, the first flag is
                // passed as true here.
                _connectionPointOut = new ConnectionPointOut(
                    element["connectionPointOut"], reporter, true, false);
            }
        }

        internal LeftPowerRail(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth
                , string stGlobalId, ulong nExecutionOrder
                , ConnectionPointIn connectionPointIn, ConnectionPointOut connectionPointOut
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {

            _connectionPointIn = connectionPointIn;
            _connectionPointOut = connectionPointOut;
        }

        /// <summary>
        /// This overload leaves the output point null, so Dump writes ConnectionPointOut.Empty for
        /// such a rail.
        /// </summary>
        internal LeftPowerRail(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth
                , string stGlobalId, ulong nExecutionOrder
                , ConnectionPointIn connectionPointIn
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _connectionPointIn = connectionPointIn;
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // Always false, whatever language is given.
            return false;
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
        }

        internal static readonly ConnectionPointOut Empty = new ConnectionPointOut(
            new Position(0, 0), string.Empty, null, string.Empty, "none", false);

        #region Serialisation
        
        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <leftPowerRail>
        ///     <connectionPointIn/>?
        ///     <connectionPointOut/>?
        ///     <addData/>?
        /// </leftPowerRail></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("leftPowerRail");
            // Attribute writing has to stay ahead of the child elements below, because XmlWriter
            // refuses attributes after element content.
            DumpAttributes(writer, false);
            DumpPosition(writer);

            // Present only for rails made by a value constructor, since XML import never reads a
            // connectionPointIn for this type.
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
                // 0,0 is written, so the element always appears.
                ConnectionPointOut.Empty.Dump(writer);
            }
            
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
