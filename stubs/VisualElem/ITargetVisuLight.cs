// Part of the stand-in for the platform: the interface ITargetVisuLight of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITargetVisuLight
    {
        void Initialize(int nProjectHandle, System.Guid objectGuid);

        bool IsTargetVisuLight();

        bool IsSupportedElementMember(IVisualElem elem, long Id, bool bForPropertyView);
    }
}
