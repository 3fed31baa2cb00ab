// Part of the stand-in for the platform: the interface IInputActionHasDeclaration4 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
using System;
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IInputActionHasDeclaration4 : IInputActionHasDeclaration3
    {
        IVariableToDeclare[] GetFbVariablesToDeclare(int nProjectHandle, Guid gdOwningObject, IVisualElem optionalElem);
    }
}
