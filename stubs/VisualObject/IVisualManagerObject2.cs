// Part of the stand-in for the platform: the interface IVisualManagerObject2 of the visualization (part 073 names it; no part
// defines it), as far as it is used.
using PELTELOR.ElreVia.VisualElem;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualManagerObject2 : IVisualManagerObject
    {
        IHotkeysConfiguration Hotkeys { get; }
    }
}
