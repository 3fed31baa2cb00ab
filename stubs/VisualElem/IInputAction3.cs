// Part of the stand-in for the platform: the interface IInputAction3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
using System.Collections.Generic;
using System.Xml;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputAction3 : IInputAction2
    {
        ICollection<string> AppendConfigurationXmlSnippet(IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter);
    }
}
