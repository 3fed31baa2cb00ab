// Part of the stand-in for the platform: the interface ITypeNodeVisitor of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNodeVisitor
    {
        void visit(IBasicTypeNode node);
        void visit(IPointerTypeNode node);
        void visit(IArrayTypeNode node);
        void visit(IStructuredTypeNode node);
        void visit(IDynamicArrayNode node);
        void visit(IVisualizationNode node);
    }
}
