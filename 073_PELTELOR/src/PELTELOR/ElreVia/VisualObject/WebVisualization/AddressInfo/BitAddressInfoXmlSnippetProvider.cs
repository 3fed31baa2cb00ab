/*
 * Serializes a bit-access address into XML snippets and returns whether any nested part is a
 * function call. If the bit address sits directly on the variable passed as baseAddressInfo, its
 * bit offset is read as an index into VisualizationParameters, and a placeholder element is
 * written instead of the address itself. Otherwise a generic IBitAddressInfo element is written,
 * and its base is serialized recursively through the provider factory. The same baseAddressInfo
 * and parameters are passed down the whole tree.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
    internal sealed class BitAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
    {
        // --- Methods -------------------------------------------------------------

        public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
        {
            Boolean bIsFunctionCall = false;
            Boolean bAlreadySet = false;
            IBitAddressInfo iBAI = (IBitAddressInfo)_addressInfo;

            if (null != baseAddressInfo)
            {
                if (baseAddressInfo is IAbsoluteAddressInfo && iBAI.Base is IAddressInfo2)
                {
                    IAddressInfo2 iAI2 = (IAddressInfo2)iBAI.Base;

                    // Both IDs must match, and only then is the bit offset taken as a parameter
                    // index. With parameters A, B, C, an offset of 1 names B; with two
                    // placeholders added after them, offsets 3 and 4 name those placeholders.
                    if (baseAddressInfo.SignatureID == iAI2.SignatureID &&
                        baseAddressInfo.VariableID == iAI2.VariableID)
                    {
                        Operator oVariableType = Operator.Invalid;

                        String stVarName = visualizationParameters.GetParameterName(iBAI.BitOffset, out oVariableType);

                        IVisualInterfaceVariable varIntfVariable = null;
                        // An element-handled placeholder gets its name wrapped in double
                        // underscores, the same form ContainsParameter hands out, and carries its
                        // declared type. An ordinary parameter carries the visualization name
                        // instead.
                        if (visualizationParameters.IsAdditionalElementPlaceholder(stVarName, out varIntfVariable))
                        {
                            collectingInstance.Add(new StartElementSnippet("IElementHandledPlaceholderAddressInfo"));
                            collectingInstance.Add(new AttributeStringSnippet("Name", String.Format("__{0}__", stVarName)));
                            collectingInstance.Add(new AttributeStringSnippet("Type", varIntfVariable.Type));
                        }
                        else
                        {
                            collectingInstance.Add(new StartElementSnippet("IPlaceholderAddressInfo"));

                            collectingInstance.Add(new AttributeStringSnippet("Name", stVarName));
                            collectingInstance.Add(new AttributeStringSnippet("Visualization", visualizationParameters.VisualizationName));

                            // Only an ordinary parameter whose variable type is FunctionCall sets
                            // the result; a placeholder leaves it false.
                            bIsFunctionCall = Operator.FunctionCall == oVariableType;
                        }

                        collectingInstance.Add(new EndElementSnippet());

                        // Set so that the generic element below is skipped; for a placeholder, the
                        // base address is never written.
                        bAlreadySet = true;
                    }
                }
            }

            if (false == bAlreadySet)
            {
                collectingInstance.Add(new StartElementSnippet("IBitAddressInfo"));
                collectingInstance.Add(new AttributeStringSnippet("Size", System.Xml.XmlConvert.ToString(iBAI.Size)));

                // write base
                collectingInstance.Add(new StartElementSnippet("Base"));
                IAddressInfoXmlSnippetProvider provider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(iBAI.Base);
                // The nested provider writes the base between the Base start and end snippets, so
                // this call must stay between them.
                bIsFunctionCall |= provider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
                collectingInstance.Add(new EndElementSnippet());

                collectingInstance.Add(new ElementStringSnippet("BitOffset", System.Xml.XmlConvert.ToString(iBAI.BitOffset)));

                collectingInstance.Add(new EndElementSnippet());
            }

            return bIsFunctionCall;
        }
    }
}
