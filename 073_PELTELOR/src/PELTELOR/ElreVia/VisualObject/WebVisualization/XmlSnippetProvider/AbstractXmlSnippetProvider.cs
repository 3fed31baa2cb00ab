/*
 * Collects XML snippets through Add and replays them in insertion order in AppendXmlSnippet;
 * subclasses supply AppendXmlAttributes. The list exists from construction, so Add needs no setup
 * first.
 */
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.VisualElem;
namespace PELTELOR.ElreVia.VisualObject.WebVisualization.XmlSnippetProvider
{
	internal abstract class AbstractXmlSnippetProvider : IXmlSnippetProvider
	{
		private List<IXmlSnippet> _xmlSnippets = new List<IXmlSnippet>();

		public void Add(IXmlSnippet xmlSnippet)
		{
			this._xmlSnippets.Add(xmlSnippet);
		}

		public abstract void AppendXmlAttributes(XmlTextWriter xmlwriter);

		public void AppendXmlSnippet(XmlTextWriter xmlwriter)
		{
			foreach (IXmlSnippet current in this._xmlSnippets)
			{
				current.AppendXmlSnippet(xmlwriter);
			}
		}
	}
}
