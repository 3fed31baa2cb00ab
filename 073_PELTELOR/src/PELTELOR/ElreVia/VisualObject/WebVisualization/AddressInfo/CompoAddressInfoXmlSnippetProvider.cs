/*
 * Serializes a compound address as an ICompoAddressInfo element. It holds a Size attribute, a Base
 * child with the base address's snippets, collected recursively through the factory, and an Offset
 * child element. The base provider's result is returned unchanged, so nested compound and array
 * accesses pass up whatever the innermost base returns.
 */
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
	internal sealed class CompoAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
	{
		public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
		{
			ICompoAddressInfo compoAddressInfo = (ICompoAddressInfo)this._addressInfo;
			collectingInstance.Add(new StartElementSnippet("ICompoAddressInfo"));
			collectingInstance.Add(new AttributeStringSnippet("Size", XmlConvert.ToString(compoAddressInfo.Size)));
			collectingInstance.Add(new StartElementSnippet("Base"));
			IAddressInfoXmlSnippetProvider addressInfoXmlSnippetProvider = AddressInfoXmlSnippetProviderFactory.Instance.GetAddressInfoXmlSnippetProvider(compoAddressInfo.Base);
			bool result = addressInfoXmlSnippetProvider.CollectXmlSnippet(collectingInstance, baseAddressInfo, visualizationParameters);
			collectingInstance.Add(new EndElementSnippet());
			// Offset follows the closed Base child, so it has to be an element; an attribute can
			// no longer be added here.
			collectingInstance.Add(new ElementStringSnippet("Offset", XmlConvert.ToString(compoAddressInfo.Offset)));
			collectingInstance.Add(new EndElementSnippet());
			return result;
		}
	}
}
