using System;
using System.Diagnostics;
using System.Xml;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Holds a 2D coordinate for PLCopenXML. Also used for relative position.
    /// </summary>
    internal class Position
    {
        private decimal _nX;
        private decimal _nY;

        /// <summary>
        /// Position has no setters, so this single shared instance can be used as the origin
        /// anywhere.
        /// </summary>
        internal static readonly Position Empty = new Position(0, 0);

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class from XML element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="reporter"></param>
        /// <exception cref="System.ArgumentNullException">element</exception>
        internal Position(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (reporter == null)
            {
                throw new ArgumentNullException("reporter");
            }

            // Each coordinate is handled separately. A missing or malformed value is reported and
            // leaves that coordinate at 0, without stopping the other one from being read.
            if (element.HasAttribute("x"))
            {
                try
                {
                    // XmlConvert parses the invariant xsd:decimal form regardless of the current
                    // culture.
                    _nX = XmlConvert.ToDecimal(element.GetAttribute("x"));
                }
                catch
                {
                    reporter.ReportError(string.Format(Resources.ImportError_XMalformed, element.Name));
                }
            }
            else
            {
                reporter.ReportError(string.Format(Resources.ImportError_XMissing, element.Name));
            }

            if (element.HasAttribute("y"))
            {
                try
                {
                    _nY = XmlConvert.ToDecimal(element.GetAttribute("y"));
                }
                catch
                {
                    reporter.ReportError(string.Format(Resources.ImportError_YMalformed, element.Name));
                }
            }
            else
            {
                reporter.ReportError(string.Format(Resources.ImportError_YMissing, element.Name));
            }
        }

        internal Position(decimal nX, decimal nY)
        {
            _nX = nX;
            _nY = nY;
        }
        
        #endregion

        #region Dump

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="stElementName">The element name.</param>
        internal void Dump(XmlWriter writer, string stElementName)
        {
            Debug.Assert(writer != null);

            writer.WriteStartElement(stElementName);
            // XmlConvert writes invariant text, so 12.5 is written as "12.5" even where the locale
            // uses a comma.
            writer.WriteAttributeString("x", XmlConvert.ToString(_nX));
            writer.WriteAttributeString("y", XmlConvert.ToString(_nY));
            writer.WriteEndElement();
        }
        
        #endregion

        #region Public

        /// <summary>
        /// Gets the X position.
        /// </summary>
        /// <value>The X position.</value>
        public decimal X
        {
            get
            {
                return _nX;
            }
        }

        /// <summary>
        /// Gets the Y position.
        /// </summary>
        /// <value>The Y position.</value>
        public decimal Y
        {
            get
            {
                return _nY;
            }
        }

        #endregion
    }
}
