// Part of the stand-in for the platform: the interface IComplexInput2 of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IComplexInput2 : IComplexInput
    {
        IVisualElemMember GetVisualElemMember(long id);
    }
}
