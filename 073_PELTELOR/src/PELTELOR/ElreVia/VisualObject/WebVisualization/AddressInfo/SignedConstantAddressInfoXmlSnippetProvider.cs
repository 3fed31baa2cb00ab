/*
 * Writes a signed constant as a leaf ISignedConstantAddressInfo element with a Size attribute and
 * a Value child. It holds no nested address, so nothing is serialized recursively and no function
 * call can be reported.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
    /*
     * <!ELEMENT ISignedConstantAddressInfo (Value) >
     * <!ATTLIST ISignedConstantAddressInfo 
     *  Size CDATA #REQUIRED
     * >
     */
    internal sealed class SignedConstantAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
    {
        // --- Methods -------------------------------------------------------------

        public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
        {
            ISignedConstantAddressInfo iCAI = (ISignedConstantAddressInfo)_addressInfo;
            collectingInstance.Add(new StartElementSnippet("ISignedConstantAddressInfo"));
            collectingInstance.Add(new AttributeStringSnippet("Size", System.Xml.XmlConvert.ToString(iCAI.Size)));
            // XmlConvert.ToString formats the number independently of the current culture, so the
            // text does not depend on regional settings.
            collectingInstance.Add(new ElementStringSnippet("Value", System.Xml.XmlConvert.ToString(iCAI.Value)));
            collectingInstance.Add(new EndElementSnippet());

            return false; // never contains a function call
        }
    }
}
