// Part of the stand-in for the platform: the interface IVisualElementInputInformation2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElementInputInformation2 : IVisualElementInputInformation
    {
        IVisualElementInputMethod[] ImplementedMethods { get; }
    }
}
