// Part of the stand-in for the platform: the interface IVisualObject4 of the visualization (part 073 names it; no part
// defines it), as far as it is used.
using PELTELOR.ElreVia.VisualElem;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObject4 : IVisualObject3
    {
        IHotkeysConfiguration Hotkeys { get; }
    }
}
