// Part of the stand-in for the platform: the interface IVisualObjectWrapper of the visualization (part 073 names it, and 022; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObjectWrapper
    {
        /// <summary>The visualization that the wrapper was initialized with, null where it isn't found.</summary>
        IVisualObject VisualObject { get; }

        void Initialize(int iVisuContainingProjectHandle, System.Guid gdVisualObject, System.Guid gdVisuSearchApplication);

        int GetElementCount(IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2);
    }
}
