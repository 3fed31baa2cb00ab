/*
 * Serializes an array access address as nested XML. The element carries Size, then holds: a Base
 * child with the base address's snippets; an Indexes child with one nested snippet per index; a
 * Bounds child with one IArrayBounds per dimension; and a BaseSize element. Sub-addresses go
 * through the factory and write into the same collecting instance, so the whole tree ends up as
 * one flat snippet list in document order. The base's result is returned; results from the index
 * providers are discarded.
 */
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
	internal sealed class ArrayAccessAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
	{
		public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
		{
			// The stored address info must implement IArrayAccessAddressInfo2, not just the
			// IArrayAccessAddressInfo it was mapped by, or this cast throws.
			IArrayAccessAddressInfo2 arrayAccessAddressInfo = (IArrayAccessAddressInfo2)this._addressInfo;
			collectingInstance.Add(new StartElementSnippet("IArrayAccessAddressInfo"));
			collectingInstance.Add(new AttributeStringSnippet("Size", XmlConvert.ToString(arrayAccessAddressInfo.Size)));
			collectingInstance.Add(new StartElementSnippet("Base"));
			IAddressInfoXmlSnippetProvider addressInfoXmlSnippetProvider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(arrayAccessAddressInfo.Base);
			bool result = addressInfoXmlSnippetProvider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
			collectingInstance.Add(new EndElementSnippet());
			collectingInstance.Add(new StartElementSnippet("Indexes"));
			for (int i = 0; i < arrayAccessAddressInfo.Indexes.Length; i++)
			{
				// Each index's snippets go directly inside Indexes with no wrapper per index, so a
				// reader tells indexes apart by their own root elements.
				addressInfoXmlSnippetProvider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(arrayAccessAddressInfo.Indexes[i]);
				addressInfoXmlSnippetProvider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
			}
			collectingInstance.Add(new EndElementSnippet());
			collectingInstance.Add(new StartElementSnippet("Bounds"));
			for (int j = 0; j < arrayAccessAddressInfo.Bounds.Length; j++)
			{
				collectingInstance.Add(new StartElementSnippet("IArrayBounds"));
				collectingInstance.Add(new AttributeStringSnippet("LowerBound", XmlConvert.ToString(arrayAccessAddressInfo.Bounds[j].LowerBound)));
				collectingInstance.Add(new AttributeStringSnippet("UpperBound", XmlConvert.ToString(arrayAccessAddressInfo.Bounds[j].UpperBound)));
				collectingInstance.Add(new EndElementSnippet());
			}
			collectingInstance.Add(new EndElementSnippet());
			if (arrayAccessAddressInfo is IArrayAccessAddressInfo2)
			{
				IArrayAccessAddressInfo2 arrayAccessAddressInfo2 = (IArrayAccessAddressInfo2)arrayAccessAddressInfo;
				// By this point child elements have already been written, so BaseSize goes in as a
				// child element rather than an attribute.
				collectingInstance.Add(new ElementStringSnippet("BaseSize", XmlConvert.ToString(arrayAccessAddressInfo2.BaseSize)));
			}
			collectingInstance.Add(new EndElementSnippet());
			return result;
		}
	}
}
