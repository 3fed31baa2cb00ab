/*
 * Models a return object with an optional input connection point, built from XML or from explicit
 * values and written back as a return element. It is always terminal and passes its input
 * connections through from the connection point. Negated and Intermediate are computed on each
 * read from entries in the inherited addData rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// return
    /// </summary>
    internal class Return : FBDObjectBase
    {
        private ConnectionPointIn _connectionPointIn;

        internal Return(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            // The input point is optional; without it, GetInputConnections returns null and Dump
            // writes no connectionPointIn.
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(
                    element["connectionPointIn"], reporter);
            }
        }

        internal Return(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ulong nExecutionOrder, ConnectionPointIn connectionPointIn
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointIn = connectionPointIn;
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // A return is terminal regardless of the language given.
            return true;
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
            // Passing this lets compile-time overload resolution choose the factory method that
            // takes a Return.
            return factory.CreateImplementationPart(this);
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get
            {
                return _connectionPointIn;
            }
        }

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <return>
        ///     <connectionPointIn/>?
        ///     <addData/>?
        /// </return></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("return");
            // Attribute writing has to come before the child elements below, since XmlWriter does
            // not allow attributes after element content.
            DumpAttributes(writer, false);
            DumpPosition(writer);

            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }

            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Return||Negatiom AddData-type (optional)
        /// </summary>
        internal bool Negated
        {
            get
            {
                // Gives false with no addData or no entry. Otherwise the text is lowered and
                // trimmed and must equal true, so "True " gives true but "1" gives false.
                XmlDocument data = AddData == null ? null : AddData["http://www.3s-software.com/plcopenxml/return_negation"];
                return data != null && data.DocumentElement.InnerText.ToLowerInvariant().Trim() == "true";
            }
        }

        /// <summary>
        /// LDIntermediate AddData-type (optional)
        /// </summary>
        internal bool Intermediate
        {
            get
            {
                bool ret = false;
                XmlDocument data = AddData == null ? null : AddData["http://www.3s-software.com/plcopenxml/ldintermediate"];
                if (data != null)
                {
                    try
                    {
                        // XmlConvert accepts only true, false, 1 and 0. Other text, or any other
                        // exception in this block, is swallowed and leaves false.
                        ret = XmlConvert.ToBoolean(data.DocumentElement.InnerText);
                    }
                    catch
                    {
                    }
                }
                return ret;
            }
        }
   }
}
