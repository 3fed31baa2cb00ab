// Part of the stand-in for the platform: the interface IInputActionHasDeclaration3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputActionHasDeclaration3 : IInputActionHasDeclaration2
    {
        IVariableToDeclare[] GetVariablesToDeclare(int nProjectHandle, System.Guid gdOwningObject, IVisualElem optionalElem);
    }
}
