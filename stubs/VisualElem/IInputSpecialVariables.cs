// Part of the stand-in for the platform: the names of the special variables of the generated input code
// (IInputSpecialVariables; 073 implements it, 064 reads it), as far as the parts use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputSpecialVariables
    {
        string ElementNumberVariable { get; }

        string OwningElementVariable { get; }

        string ParentVisuVariable { get; }

        string ClientDataVariable { get; }
    }
}
