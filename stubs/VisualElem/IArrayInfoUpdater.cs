// Part of the stand-in for the platform: the interface IArrayInfoUpdater of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IArrayInfoUpdater
    {
        bool IsToUpdateForWrongBorders(IVisualElemMemberProvider visualElemMemberProvider, int projectHandle, System.Guid objectGuid);
        bool UpdateArrayVarInfo(IVisualElemMemberProvider visualElemMemberProvider, int projectHandle, System.Guid objectGuid);
    }
}
