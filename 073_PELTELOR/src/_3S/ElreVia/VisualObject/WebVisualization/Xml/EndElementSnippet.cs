namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Xml
{
    using System.Xml;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents an EndElement for an Xml snippet.
    /// </summary>
    internal sealed class EndElementSnippet : IXmlSnippet
    {
        #region Methods
        /// <summary>
        /// Appends the xml snippet to an XmlTextWriter.
        /// </summary>
        /// <param name="xmlwriter">An instance of the XmlTextWriter. The snippet will be appended here.</param>
        public void AppendXmlSnippet(XmlTextWriter xmlwriter)
        {
            // Closes the innermost element that is still open. Each StartElementSnippet needs
            // exactly one of these later in the sequence; an unmatched one makes the writer throw
            // InvalidOperationException.
            xmlwriter.WriteEndElement();
        }
        #endregion
    }
}
