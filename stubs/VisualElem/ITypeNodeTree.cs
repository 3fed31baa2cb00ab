// Part of the stand-in for the platform: the visual elements' interface of the tree of type nodes behind an element's properties
// (implemented by part 064), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNodeTree
    {
        void Accept(ITypeNodeVisitor vis);

        void MergeWithLanguageModel(PELTELOR.ElreVia.Core.LanguageModel.ISignature newRootSign);

        string Name { get; }

        /// <summary>The top nodes of the tree (the data server, part 005, reads them).</summary>
        ITypeNode[] TypeNodes { get; }
    }
}
