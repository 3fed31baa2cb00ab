// Part of the stand-in for the platform: the interface ITypeNode3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNode3 : ITypeNode2
    {
        string DisplayTextId { get; }

        bool IsLocalizable { get; }

        string LibraryId { get; }

        ITypeNode Parent { get; set; }

        void UpdateCRCIdNumberWithPrefix(string stPrefix);
    }
}
