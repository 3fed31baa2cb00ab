// Part of the stand-in for the platform: the interface IInputActionHasDeclaration2 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputActionHasDeclaration2
    {
        IVariableToDeclare[] GetVariablesToDeclare(IVisualElem elem);
    }
}
