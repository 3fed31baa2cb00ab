// Part of the stand-in for the platform: the interface IVariableToDeclare of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVariableToDeclare
    {
        int Count { get; set; }

        string[] VariableNames { get; set; }

        IArrayDeclaration ArrayDeclaration { get; set; }
        string[] InitialValues { get; }
        string Type { get; }
    }
}
