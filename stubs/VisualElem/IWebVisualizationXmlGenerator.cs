// Part of the stand-in for the platform: the visual elements' interface of the web visualization's
// XML generator (implemented by part 073), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IWebVisualizationXmlGenerator
    {
    }

    public interface IWebVisualizationXmlGenerator2 : IWebVisualizationXmlGenerator
    {
    }
}
