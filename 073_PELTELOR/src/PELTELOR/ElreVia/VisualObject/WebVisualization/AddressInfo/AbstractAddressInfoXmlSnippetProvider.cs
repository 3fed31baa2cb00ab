/*
 * Base for providers that turn one address info into XML snippets. Initialize stores the address
 * info and starts an empty snippet list. A subclass's CollectXmlSnippet pushes snippets through a
 * collecting instance's Add. AppendXmlSnippet later replays them to a writer in the order they
 * were added. The list is created only in Initialize, so Initialize must run before Add or
 * AppendXmlSnippet.
 */
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Xml;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.AddressInfo
{
	internal abstract class AbstractAddressInfoXmlSnippetProvider : IAddressInfoXmlSnippetProvider
	{
		protected IAddressInfo _addressInfo;
		private List<IXmlSnippet> _xmlSnippets;

        abstract public bool CollectXmlSnippet(IAddressInfoXmlSnippetProvider collectingInstance, IAddressInfo2 baseAddressInfo, VisualizationParameters visualizationParameters);

		public void Initialize(IAddressInfo addressInfo)
		{
			this._addressInfo = addressInfo;
			// Calling Initialize again replaces the list and drops any snippets already added.
			this._xmlSnippets = new List<IXmlSnippet>();
		}

		public void Add(IXmlSnippet xmlSnippet)
		{
			this._xmlSnippets.Add(xmlSnippet);
		}

		public void AppendXmlSnippet(XmlTextWriter xmlwriter)
		{
			using (List<IXmlSnippet>.Enumerator enumerator = this._xmlSnippets.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IXmlSnippet current = enumerator.Current;
					current.AppendXmlSnippet(xmlwriter);
				}
			}
		}
	}
}
