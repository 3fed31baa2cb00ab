// Part of the stand-in for the platform: the interface ITypeNodeExpressionGenerator of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITypeNodeExpressionGenerator
    {
        /// <summary>The access path of the node (the prefix, then the names from the outermost node on).</summary>
        string Expression { get; }

        ITypeNode Node { set; }

        string Prefix { get; set; }

        /// <summary>The type whose node the path starts below (empty: from the root).</summary>
        string GenerateUpToTypeName { get; set; }
    }
}
