// Part of the stand-in for the platform: the interface IVisualElemMemberList of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElemMemberList : System.Collections.IEnumerable
    {
        IVisualElemMember GetVisualElemMember(int nIndex);
        void Remove(IVisualElemMember visualElemMember);
        int Count { get; }
        IVisualElemMember this[int nIndex] { get; }
    }
}
