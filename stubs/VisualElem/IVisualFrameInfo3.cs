// Part of the stand-in for the platform: the interface IVisualFrameInfo3 of the visualization parts (064's
// VisualFrameInfo implements it, 064 and 073 use it; no part defines it), as far as 064 uses it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualFrameInfo3 : IVisualFrameInfo
    {
        void SetContainedVisualizations(string[] stsNewVisus, int nProjectHandle, System.Guid gdUsingApplication);
        void UpdateReferenceNames(string[] stsNewNames);
    }
}
