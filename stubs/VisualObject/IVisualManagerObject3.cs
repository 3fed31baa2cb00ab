// Part of the stand-in for the platform: the interface IVisualManagerObject3 of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualManagerObject3 : IVisualManagerObject2
    {
    }
}
