// Part of the stand-in for the platform: the interface ICodegenerationTypesMap of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface ICodegenerationTypesMap
    {
        /// <summary>The namespace prefix ("NS.") of the type in the generated code; empty where it needs none.</summary>
        string GetNamespacePrefix(string stType);
    }
}
