/*
 * Serializes a dereference access into an IDeRefAccessInfo element that follows the DTD above. The
 * element gets a Size attribute and a Base element holding the recursively serialized base
 * address. An Offset element is added only when the object also implements IDeRefAccessInfo2.
 * Whether a function call was found comes from the base alone.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
    /*
     * DerefAccess
     * Base.xxx
     * POINTER_OFFSET only available in IDeRefAccessInfo2
     * <!ELEMENT IDeRefAccessInfo (Base, Offset?) >
     * <!ATTLIST IDeRefAccessInfo 
     *  Size CDATA #REQUIRED
     * >
     * <!ELEMENT Base (#PCDATA) >
     */

    internal sealed class DeRefAccessInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
    {
        // --- Methods -------------------------------------------------------------

        public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
        {
            Boolean bFunctionCallFound = false;
            IDeRefAccessInfo iDRAI = (IDeRefAccessInfo)_addressInfo;

            collectingInstance.Add(new StartElementSnippet("IDeRefAccessInfo"));
            collectingInstance.Add(new AttributeStringSnippet("Size", System.Xml.XmlConvert.ToString(iDRAI.Size)));
            collectingInstance.Add(new StartElementSnippet("Base"));
            // The provider the factory returns for iDRAI.Base writes its snippets inside the Base
            // element opened just above.
            IAddressInfoXmlSnippetProvider provider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(iDRAI.Base);
            bFunctionCallFound = provider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
            collectingInstance.Add(new EndElementSnippet());

            // is POINTER_OFFSET available?
            if (iDRAI is IDeRefAccessInfo2)
            {
                IDeRefAccessInfo2 iDRAI2 = (IDeRefAccessInfo2)iDRAI;
                collectingInstance.Add(new ElementStringSnippet("Offset", System.Xml.XmlConvert.ToString(iDRAI2.Offset)));
            }
            // Closes IDeRefAccessInfo; Base was already closed above.
            collectingInstance.Add(new EndElementSnippet());

            return bFunctionCallFound;
        }
    }
}
