/*
 * Models a jump object that carries a target label and an optional input connection point. It is
 * built from XML or from explicit values and written back as a jump element. A missing label
 * attribute is reported, and construction continues with a null label. Negated and Intermediate
 * are not stored fields: each read looks up an entry in the inherited addData and parses its text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// jump
    /// </summary>
    internal class Jump : FBDObjectBase
    {
        private ConnectionPointIn _connectionPointIn;
        private string _stLabel;

        internal Jump(XmlElement element, IPLCopenXMLImportReporter reporter
                , bool bRequiresGeometrics)
            :
        base(element, reporter, bRequiresGeometrics)
        {
            if (element["connectionPointIn"] != null)
            {
                _connectionPointIn = new ConnectionPointIn(
                    element["connectionPointIn"], reporter);
            }

            // A missing label is reported, not thrown. The label then stays null, and Dump writes
            // an empty label attribute.
            if (element.HasAttribute("label"))
            {
                _stLabel = element.GetAttribute("label");
            }
            else
            {
                reporter.ReportError(Resources.ImportError_Jump_LabelMissing);
            }
        }

        internal Jump(Position position, AddData addData, string stDocumentation
                , ulong nLocalId, decimal nHeight, decimal nWidth, string stGlobalId
                , ulong nExecutionOrder, ConnectionPointIn connectionPointIn, string stLabel
            )
            :
        base(position, addData, stDocumentation, nLocalId, nHeight, nWidth, stGlobalId, nExecutionOrder)
        {
            _connectionPointIn = connectionPointIn;
            _stLabel = stLabel;
        }

        internal override bool IsTerminal(IGraphicalLanguage graphicalLanguage)
        {
            // A jump is terminal whatever language is passed in.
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
            // takes a Jump.
            return factory.CreateImplementationPart(this);
        }

        internal ConnectionPointIn ConnectionPointIn
        {
            get
            {
                return _connectionPointIn;
            }
        }

        internal string Label
        {
            get
            {
                return _stLabel;
            }
        }

        #region Serialisation

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <example>Dump example:
        /// <jump label="string">
        ///     <connectionPointIn/>?
        ///     <addData/>?
        /// </jump></example>
        /// <exception cref="System.ArgumentNullException">writer</exception>
        internal override void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement("jump");
            DumpAttributes(writer, false);
            // The label attribute must be written before the connectionPointIn child below,
            // because XmlWriter does not accept attributes after element content.
            writer.WriteAttributeString("label", _stLabel != null ? _stLabel : string.Empty);
            DumpPosition(writer);

            if (_connectionPointIn != null)
            {
                _connectionPointIn.Dump(writer);
            }

            DumpAddData(writer);
            DumpDocumentation(writer);
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Jump||Negatiom AddData-type (optional)
        /// </summary> 
        internal bool Negated
        {
            get
            {
                // Gives false with no addData or no entry. Otherwise the text is lowered and
                // trimmed before the comparison, so " TRUE " gives true but "1" gives false,
                // unlike Intermediate, which accepts 1.
                XmlDocument data = AddData == null ? null : AddData["http://www.3s-software.com/plcopenxml/jump_negation"];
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
                        // Only true, false, 1 and 0 parse. Other text, or any other exception in
                        // this block, is swallowed and leaves false.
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
