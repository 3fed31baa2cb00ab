/*
 * Reads and writes the output point of a graphical object: its relative position, an optional
 * expression, addData, globalId and, when the caller asks for it, formalParameter.
 * ConnectionPointOutAction reuses all reading and writing and changes only the element name
 * through the virtual ElementName. It always asks for formalParameter and does not report a
 * missing relPosition. Dump writes optional parts only when they are non-empty.
 */
using System;
using System.Xml;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Class to implement types:
    /// connectionPointOut (an output of a graphical object, optionally with an expression)
    /// </summary>
    internal class ConnectionPointOut
    {
        private Position _relPosition;
        private string _stExpression;
        private AddData _addData;
        private string _stGlobalId;
        private string _stFormalParameter;

        /// <summary>
        /// A shared instance with position 0,0 and empty strings. Its fields have no setters, so
        /// its Dump writes only
        /// &lt;connectionPointOut&gt;&lt;relPosition/&gt;&lt;/connectionPointOut&gt;, because empty
        /// globalId and expression are skipped.
        /// </summary>
        internal static readonly ConnectionPointOut Empty = new ConnectionPointOut(new Position(0, 0),
            string.Empty, null, string.Empty, null, false);

        /// <summary>
        /// With bReadFormalParameter the formalParameter attribute (power rails, divergences) is
        /// read; with bRequiresGeometrics a missing relPosition is reported.
        /// </summary>
        internal ConnectionPointOut(XmlElement element, IPLCopenXMLImportReporter reporter, bool bReadFormalParameter, bool bRequiresGeometrics)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // A missing relPosition leaves the position null and is reported only when
            // bRequiresGeometrics is set; reading then goes on.
            if (element["relPosition"] != null)
            {
                _relPosition = new Position(element["relPosition"], reporter);
            }
            else if (bRequiresGeometrics)
            {
                // reporter is used only on this path, so it must not be null when geometry is
                // required and may be missing.
                reporter.ReportError(string.Format(Properties.Resources.ImportError_XMissing, element.Name));
            }
            if (element["expression"] != null)
            {
                // InnerText joins the text of all descendants of the expression element into one
                // string.
                _stExpression = element["expression"].InnerText;
            }
            if (element["addData"] != null)
            {
                _addData = new AddData(element["addData"], reporter);
            }
            if (element.HasAttribute("globalId"))
            {
                _stGlobalId = element.GetAttribute("globalId");
            }
            // The attribute is ignored unless requested; box variables, connectors and
            // continuations pass false.
            if (bReadFormalParameter && element.HasAttribute("formalParameter"))
            {
                _stFormalParameter = element.GetAttribute("formalParameter");
            }
        }

        internal ConnectionPointOut(Position relPosition, string stExpression, AddData addData, string stGlobalId, string stFormalParameter, bool bRequiresGeometrics)
        {
            _relPosition = relPosition;
            _stExpression = stExpression;
            _addData = addData;
            _stGlobalId = stGlobalId;
            _stFormalParameter = stFormalParameter;
        }

        internal Position RelPosition
        {
            get { return _relPosition; }
        }

        internal string Expression
        {
            get { return _stExpression; }
        }

        internal string FormalParameter
        {
            get { return _stFormalParameter; }
        }

        internal AddData AddData
        {
            get { return _addData; }
        }

        /// <summary>
        /// Dump takes the tag from here, so a subclass changes only the element name and keeps the
        /// content.
        /// </summary>
        protected virtual string ElementName
        {
            get { return "connectionPointOut"; }
        }

        /// <example><connectionPointOut globalId="" formalParameter=""><relPosition/>?<expression/>?<addData/>?</connectionPointOut></example>
        internal void Dump(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement(ElementName);
            // Empty and null values are both left out. An element read without globalId or
            // formalParameter therefore gets no such attribute on writing.
            if (!string.IsNullOrEmpty(_stGlobalId))
            {
                writer.WriteAttributeString("globalId", _stGlobalId);
            }
            if (!string.IsNullOrEmpty(_stFormalParameter))
            {
                writer.WriteAttributeString("formalParameter", _stFormalParameter);
            }
            // A point read without relPosition, or built with null, writes no relPosition child.
            if (_relPosition != null)
            {
                _relPosition.Dump(writer, "relPosition");
            }
            // An empty expression is skipped, so the expression child appears only with text.
            if (!string.IsNullOrEmpty(_stExpression))
            {
                writer.WriteElementString("expression", _stExpression);
            }
            if (_addData != null)
            {
                _addData.Dump(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Class to implement types:
    /// connectionPointOutAction (the action output of a step)
    /// </summary>
    internal class ConnectionPointOutAction : ConnectionPointOut
    {
        /// <summary>
        /// Passes true, false: formalParameter is read, and a missing relPosition is not reported.
        /// </summary>
        internal ConnectionPointOutAction(XmlElement element, IPLCopenXMLImportReporter reporter)
            : base(element, reporter, true, false)
        {
        }

        internal ConnectionPointOutAction(Position relPosition, string stExpression, AddData addData, string stGlobalId, string stFormalParameter)
            : base(relPosition, stExpression, addData, stGlobalId, stFormalParameter, false)
        {
        }

        protected override string ElementName
        {
            get { return "connectionPointOutAction"; }
        }
    }
}
