namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Xml
{
    using System;
    using System.Xml;
    using PELTELOR.ElreVia.VisualElem;
    
    /// <summary>
    /// Represents an xml attribute with a string value.
    /// </summary>
    internal sealed class AttributeStringSnippet : IXmlSnippet
    {
        #region Fields
        /// <summary>
        /// Set only by the constructor and never changed afterwards, so every append writes the
        /// same name and value pair.
        /// </summary>
        string _stAttributeName;
        string _stAttributeValue;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeStringSnippet"/> class.
        /// </summary>
        /// <param name="stAttributeName">Name of the attribute.</param>
        /// <param name="stAttributeValue">The value of the attribute.</param>
        internal AttributeStringSnippet(String stAttributeName, String  stAttributeValue)
        {
            _stAttributeName = stAttributeName;
            _stAttributeValue = stAttributeValue;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends the xml snippet to an XmlTextWriter.
        /// </summary>
        /// <param name="xmlwriter">An instance of the XmlTextWriter. The snippet will be appended here.</param>
        public void AppendXmlSnippet(XmlTextWriter xmlwriter)
        {
            // Valid only while a start tag is still open, after a StartElementSnippet and before
            // any child content. Otherwise the writer throws InvalidOperationException. The writer
            // escapes the value.
            xmlwriter.WriteAttributeString(_stAttributeName, _stAttributeValue);
        }
        #endregion
    }
}
