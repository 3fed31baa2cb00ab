namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Xml
{
    using System;
    using System.Xml;
    using PELTELOR.ElreVia.VisualElem;
    
    /// <summary>
    /// Represents an Xml node with a string as value.
    /// </summary>
    internal sealed class ElementStringSnippet : IXmlSnippet
    {
        #region Fields
        /// <summary>
        /// Both fields are set only by the constructor.
        /// </summary>
        String _stElement;
        String _stValue;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementStringSnippet"/> class.
        /// </summary>
        /// <param name="stElement">The element.</param>
        /// <param name="stValue">The value.</param>
        internal ElementStringSnippet(String stElement, String stValue)
        {
            _stElement = stElement;
            _stValue = stValue;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        internal String Value
        {
            // Exposes only the text; the element name stays private.
            get
            {
                return _stValue;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends the xml snippet to an XmlTextWriter.
        /// </summary>
        /// <param name="xmlwriter">An instance of the XmlTextWriter. The snippet will be appended here.</param>
        public void AppendXmlSnippet(XmlTextWriter xmlwriter)
        {
            // Writes a complete element with its own end tag, so it needs no EndElementSnippet. It
            // also closes the parent's start tag, so attribute snippets for the parent must be
            // appended before this one.
            xmlwriter.WriteElementString(_stElement, _stValue);
        }
        #endregion
    }
}
