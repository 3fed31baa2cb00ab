/*
 * Queues the XML for an absolute address into the collecting provider: an IAbsoluteAddressInfo
 * element with Size, Area, Offset and BitOffset attributes. The address info stored by Initialize
 * must implement IAbsoluteAddressInfo, or the cast throws InvalidCastException.
 */
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
	internal sealed class AbsoluteAddressInfoXmlSnippetProvider : AbstractAddressInfoXmlSnippetProvider
	{
		public override bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters)
		{
			IAbsoluteAddressInfo absoluteAddressInfo = (IAbsoluteAddressInfo)this._addressInfo;
			collectingInstance.Add(new StartElementSnippet("IAbsoluteAddressInfo"));
			collectingInstance.Add(new AttributeStringSnippet("Size", XmlConvert.ToString(absoluteAddressInfo.Size)));
			collectingInstance.Add(new AttributeStringSnippet("Area", XmlConvert.ToString(absoluteAddressInfo.Area)));
			collectingInstance.Add(new AttributeStringSnippet("Offset", XmlConvert.ToString(absoluteAddressInfo.Offset)));
			collectingInstance.Add(new AttributeStringSnippet("BitOffset", XmlConvert.ToString(absoluteAddressInfo.BitOffset)));
			collectingInstance.Add(new EndElementSnippet());
			// Always false here. Array and compound providers return their base's result, so an
			// absolute base makes the whole chain report false.
			return false;
		}
	}
}
