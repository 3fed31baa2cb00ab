/*
 * Models the right power rail of a ladder diagram, built from XML or from explicit values and
 * written back as a rightPowerRail element. It holds only an optional input connection point and
 * no output point. It is always terminal. Contact.IsTerminal skips connections held by this type
 * when deciding whether a contact feeds another object.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// rightPowerRail
    /// </summary>
    internal class RightPowerRail : CommonObjectBase
    {
        private ConnectionPointIn _connectionPointIn;

        internal RightPowerRail(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(
                    element["connectionPointIn"], reporter);
            }
        }

        internal RightPowerRail(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ConnectionPointIn connectionPointIn
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {

            _connectionPointIn = connectionPointIn;
        }

        internal RightPowerRail(Position position, AddData addData, string stDocumentation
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
            // Terminal whatever language is passed in.
            return true;
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            if (_connectionPointIn != null)
            {
                return _connectionPointIn.GetInputConnections();
            }

            // Null means this rail has no input connection point.
            return null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            // Passing this lets overload resolution choose the factory method that takes a
            // RightPowerRail.
            return factory.CreateImplementationPart(this);
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get
            {
                return _connectionPointIn;
            }
        }

        #region Serialisation
        
        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <rightPowerRail>
        ///     <connectionPointIn/>?
        ///     <addData/>?
        /// </rightPowerRail></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("rightPowerRail");
            // Attribute writing must stay ahead of the child elements below, because XmlWriter
            // throws on attributes after element content.
            DumpAttributes(writer, false);
            DumpPosition(writer);

            // This type has no output point, so only the optional connectionPointIn is written
            // before addData.
            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }

            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
