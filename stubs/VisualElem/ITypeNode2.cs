// Part of the stand-in for the platform: the interface ITypeNode2 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNode2 : ITypeNode
    {
        /// <summary>Computes the node's CRC id anew from its complete path.</summary>
        void UpdateCRCIdNumber();
    }
}
