namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Xml
{
    using System;
    using System.Xml;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents an StartElement in an xml snippet.
    /// </summary>
    internal sealed class StartElementSnippet : IXmlSnippet
    {
        #region Fields
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        String _stTag;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StartElementSnippet"/> class.
        /// </summary>
        /// <param name="stTag">The Tag.</param>
        internal StartElementSnippet(String stTag)
        {
            _stTag = stTag;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        internal String Tag
        {
            // Read-only view of the tag written by AppendXmlSnippet.
            get
            {
                return _stTag;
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
            // Leaves the element open: attribute snippets may follow directly, and a later
            // EndElementSnippet must close it.
            xmlwriter.WriteStartElement(_stTag);
        }
        #endregion
    }
}
