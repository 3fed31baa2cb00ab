// Part of the stand-in for the platform: the interface IVisualElementInputVariable of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElementInputVariable
    {
        bool HasAttribute(string stAttrKey);
        string Name { get; }
        PELTELOR.ElreVia.Core.LanguageModel.Operator VariableType { get; }
    }
}
