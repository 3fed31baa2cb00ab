namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Token
{
    using System;
    using System.Collections.Generic;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents a interface a parsed expression with all its tokens. 
    /// </summary>
    internal interface IExpressionToken
    {
        /// <summary>
        /// Gets the XML snippets of the token.
        /// </summary>
        /// <value>The XML snippets.</value>
        ICollection<IXmlSnippet> XmlSnippets { get; }

        /// <summary>
        /// Gets the token text.
        /// </summary>
        /// <value>The token text.</value>
        String TokenText { get; }

        /// <summary>
        /// Gets the token text respecting arrays that only can be visualized regarding each element of the array.
        /// </summary>
        /// <value>The token text.</value>
        String TokenTextForAddressInfo { get; }
    }
}
