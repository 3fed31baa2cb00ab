// Part of the stand-in for the platform: the interface IStructuredTypeNode of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IStructuredTypeNode : ITypeNode
    {
        ITypeNodeAttributes Attributes { get; }

        long CRCIdNumber { get; }

        int ChildCount { get; }

        ITypeNode GetChild(int iPos);

        string Name { get; set; }

        bool IsAnimationFb { get; }
    }
}
