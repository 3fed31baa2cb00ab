// Part of the stand-in for the platform: the interface IVisualElemList3 of the visualization (part 073 names it, and 022, 064, 137; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElemList3 : IVisualElemList2
    {
        IBackgroundSettings Background { get; }
    }
}
