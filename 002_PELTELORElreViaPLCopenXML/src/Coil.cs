/*
 * Models a ladder-diagram coil, built either from a parsed coil element or from explicit values,
 * and writes it back as a coil element. The XML constructor reads the optional connection points,
 * the variable text and the storage and negated attributes. A missing variable is reported, and
 * the object is still built. Input connections come only from the connectionPointIn. Variable
 * falls back to the first connection's formal parameter when no name is stored. Dump writes the
 * attributes, position, connection points, variable, addData and documentation in that order, and
 * uses ConnectionPointOut.Empty when no output point is held.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// coil
    /// </summary>
    internal class Coil : CommonObjectBase
    {
        /// <summary>
        /// Null when the source element had no connectionPointIn or null was passed in;
        /// GetInputConnections and Dump test for that.
        /// </summary>
        private readonly ConnectionPointIn _connectionPointIn;
        /// <summary>
        /// Stays null when the variable element is missing; Dump then writes an empty variable
        /// element.
        /// </summary>
        private string _stVariable;
        private readonly ConnectionPointOut _connectionPointOut;
        private readonly bool _negated;
        private readonly StorageModifier _storage;

        internal Coil(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(
                    element["connectionPointIn"], reporter);
            }

            if (element["connectionPointOut"] != null)
            {
                _connectionPointOut = new ConnectionPointOut(
                    element["connectionPointOut"], reporter, false, false);
            }

            // The indexer finds the first child element named variable. A missing one is reported
            // rather than thrown, so the import can go on.
            if (element["variable" ] != null)
            {
                _stVariable = element["variable" ].InnerText;
            }
            else
            {
                reporter.ReportError(Resources.ImportError_LD_CoilVariable_Missing);
            }

            _storage = GraphicalXmlHelper.ReadPPXStorageModifierType(element, "storage", reporter);

            // XmlConvert.ToBoolean accepts only "true", "false", "1" and "0". Any other value
            // throws FormatException instead of being reported. An absent attribute gives false,
            // because it is checked for before parsing.
            _negated = element.HasAttribute("negated") && XmlConvert.ToBoolean(element.GetAttribute("negated"));
        }

        /// <summary>
        /// Takes the parts as given without null checks; null connection points and a null variable
        /// are handled in Dump the same way as for an imported coil.
        /// </summary>
        internal Coil(Position position, AddData addData, string stDocumentation,
            ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId,
            ConnectionPointIn connectionPointIn, ConnectionPointOut connectionPointOut,
            string stVariable, StorageModifier storageModifier, bool negated)
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId)
        {
            _connectionPointIn = connectionPointIn;
            _connectionPointOut = connectionPointOut;
            _stVariable = stVariable;
            _storage = storageModifier;
            _negated = negated;
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // A coil counts as terminal whatever language is passed in, unlike Contact, which
            // searches the language for objects it feeds.
            return true;
        }

        internal override IEnumerable<Connection> GetInputConnections()
        {
            if (_connectionPointIn != null)
            {
                return _connectionPointIn.GetInputConnections();
            }

            // Null, not an empty sequence, means no input; Variable tests for it before using the
            // result.
            return null;
        }

        internal override T CreateImplementationPart<T>(IImplementationPartFactory<T> factory)
        {
            // Passing this lets compile-time overload resolution choose the factory method that
            // takes a Coil.
            return factory.CreateImplementationPart(this);
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get
            {
                return _connectionPointIn;
            }
        }
        internal bool Negated
        {
            get
            {
                return _negated;
            }
        }

        internal StorageModifier Storage
        {
            get
            {
                return _storage;
            }
        }

        internal string Variable
        {
            get
            {
                // With no stored name, the first input connection supplies it; e.g. an empty
                // stored name and connections [c1, c2] return c1.FormalParameter, and no
                // connections return the empty name as stored.
                if (string.IsNullOrEmpty(_stVariable))
                {
                    IEnumerable<Connection> inConnections = GetInputConnections();
                    if (inConnections != null && inConnections.Any())
                    {
                        return inConnections.First().FormalParameter;
                    }
                }

                return _stVariable;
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
                // A missing addData or a missing ldintermediate entry leaves the result false.
                XmlDocument data = AddData == null ? null : AddData["http://www.3s-software.com/plcopenxml/ldintermediate"];
                if (data != null)
                {
                    // XmlConvert.ToBoolean accepts only true, false, 1 and 0. Other text, or any
                    // other exception in this block, is swallowed and the result stays false.
                    try
                    {
                        ret = XmlConvert.ToBoolean(data.DocumentElement.InnerText);
                    }
                    catch
                    {
                    }
                }
                return ret;
            }
        }


        internal static readonly ConnectionPointOut Empty = new ConnectionPointOut(new Position(0, 0), 
            string.Empty, null, string.Empty, null, false);

        #region Serialisation

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <coil negated="boolean" storage="modifierType">
        ///     <connectionPointIn/>?
        ///     <connectionPointOut/>?
        ///     <variable>string</variable>
        ///     <addData/>?
        /// </coil></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("coil");
            DumpAttributes(writer, false);
            // Boolean.ToString gives True or False, so lowering turns it into the true or false
            // that XML expects. These attributes must precede the child elements below, because
            // XmlWriter does not allow attributes after element content.
            writer.WriteAttributeString("negated", _negated.ToString(CultureInfo.InvariantCulture).ToLower());
            // The storage enum member name is written lowercased.
            writer.WriteAttributeString("storage", _storage.ToString().ToLower());
            DumpPosition(writer);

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
                // A coil always gets a connectionPointOut element; when none is held, the shared
                // ConnectionPointOut.Empty at position 0,0 is written.
                ConnectionPointOut.Empty.Dump(writer);
            }

            // Writes the stored name, not the Variable property, so the connection fallback never
            // reaches the export.
            writer.WriteElementString("variable", _stVariable != null ? _stVariable : string.Empty);
            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
