// Part of the stand-in for the platform: the interface IVisuAccessRightHotkeyInfo of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisuAccessRightHotkeyInfo
    {
        int GroupId { get; set; }
        string GroupName { get; set; }
        bool IsOperable { get; set; }
    }
}
