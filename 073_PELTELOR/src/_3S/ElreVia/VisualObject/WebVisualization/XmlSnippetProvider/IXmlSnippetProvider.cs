namespace PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider
{
    using System.Xml;

    /// <summary>
    /// Represents the interface for an interface that is able to cover xmlnodes and
    /// generates a xml snippet containing all xmlnodes he contains.
    /// </summary>
    internal interface IXmlSnippetProvider
    {
        /// <summary>
        /// Adds the specified Xml snippet.
        /// </summary>
        /// <param name="xmlSnippet">The XML snippet.</param>
        void Add(PELTELOR.ElreVia.VisualElem.IXmlSnippet xmlSnippet);

        /// <summary>
        /// Appends the XML snippet.
        /// </summary>
        /// <param name="xmlwriter">The xmlwriter.</param>
        void AppendXmlSnippet(XmlTextWriter xmlwriter);

        /// <summary>
        /// Appends the XML attributes.
        /// </summary>
        /// <param name="xmlwriter">The xmlwriter.</param>
        void AppendXmlAttributes(XmlTextWriter xmlwriter);
    }
}
