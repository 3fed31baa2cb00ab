namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
    using System;
    using System.Xml;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents an interface that is able to cover adress information an generates an Xml snippet containing all
    /// address informations it contains.
    /// </summary>
    internal interface IAddressInfoXmlSnippetProvider
    {
        /// <summary>
        /// Initializes the specified address info.
        /// </summary>
        /// <param name="addressInfo">The address info.</param>
        void Initialize(IAddressInfo addressInfo);

        /// <summary>
        /// Adds the specified Xml snippet.
        /// </summary>
        /// <param name="xmlSnippet">The XML snippet.</param>
        void Add(IXmlSnippet xmlSnippet);

        /// <summary>
        /// Collects the XML snippet.
        /// </summary>
        /// <param name="collectingInstance">The collecting instance.</param>
        /// <param name="baseAddressInfo">The base address info.</param>
        /// <param name="visualizationParameters">The visualization parameters.</param>
        /// <returns><c>true</c> if <c>IAddressInfoXmlSnippetProvider</c> contains AddressInfo else <c>false</c></returns>
        Boolean CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo,
                                                                      VisualizationParameters visualizationParameters);

        /// <summary>
        /// Appends the XML snippet.
        /// </summary>
        /// <param name="xmlwriter">The xmlwriter.</param>
        void AppendXmlSnippet(XmlTextWriter xmlwriter);
    }
}
