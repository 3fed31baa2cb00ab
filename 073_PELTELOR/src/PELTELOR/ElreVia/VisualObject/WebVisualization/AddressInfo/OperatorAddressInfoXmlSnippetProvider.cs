/*
 * Serializes an operator expression into an IOperatorAddressInfo element. It holds a Size
 * attribute, an Operator element with the enum name, and an Operands element. Each operand is
 * serialized there, in array order, by the provider the factory returns for it. The result is true
 * if any operand reports a function call.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
    /*
     * <!ELEMENT IOperatorAddressInfo (Operator, Operands) >
     * <!ATTLIST IOperatorAddressInfo 
     *  Size CDATA #REQUIRED
     * >
     * <!ELEMENT Operands (#PCDATA) >
     */
    internal sealed class OperatorAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
    {
        // --- Methods -------------------------------------------------------------

        public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
        {
            Boolean bFunctionCallFound = false;
            IOperatorAddressInfo iOAI = (IOperatorAddressInfo)_addressInfo;

            collectingInstance.Add(new StartElementSnippet("IOperatorAddressInfo"));
            collectingInstance.Add(new AttributeStringSnippet("Size", System.Xml.XmlConvert.ToString(iOAI.Size)));
            collectingInstance.Add(new ElementStringSnippet("Operator", iOAI.Operator.ToString()));
            collectingInstance.Add(new StartElementSnippet("Operands"));
            // write children
            for (int i = 0; i < iOAI.Operands.Length; i++)
            {
                IAddressInfoXmlSnippetProvider provider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(iOAI.Operands[i]);
                // The |= operator does not short-circuit, so every operand is still written after
                // one reports a function call. With zero operands, Operands stays empty and the
                // result is false.
                bFunctionCallFound |= provider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
            }
            // The first end snippet closes Operands and the second closes IOperatorAddressInfo.
            collectingInstance.Add(new EndElementSnippet());
            collectingInstance.Add(new EndElementSnippet());

            return bFunctionCallFound;
        }
    }
}
