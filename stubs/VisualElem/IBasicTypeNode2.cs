// Part of the stand-in for the platform: the interface IBasicTypeNode2 of the visualization (part 073 names it, and 022; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IBasicTypeNode2 : IBasicTypeNode
    {
        bool HasFlag(BasicTypeNodeFlags flag);

        BasicTypeNodeFlags Flags { get; }
    }
}
