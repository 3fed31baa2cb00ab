// Part of the stand-in for the platform: the interface IVisualizationNode3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualizationNode3 : IVisualizationNode2
    {
        /// <summary>Names another visualization for the node (a renamed one), keeping its children.</summary>
        void UpdateReferencedVisualization(string stNewName);
    }
}
