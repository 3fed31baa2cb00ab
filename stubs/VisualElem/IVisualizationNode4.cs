// Part of the stand-in for the platform: the interface IVisualizationNode4 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualizationNode4 : IVisualizationNode3
    {
        IVisualizationNode2 GetDuplicateWithRecentChildren();
        /// <summary>The copy with the newest children, completed in the project and application.</summary>
        IVisualizationNode4 GetDuplicateWithRecentChildren(int nProjectHandleContext, System.Guid gdAppContext);
        void UpdateChildren(IVisualizationNode2 accordingNewNode, IVisualElem owningElem);
    }
}
