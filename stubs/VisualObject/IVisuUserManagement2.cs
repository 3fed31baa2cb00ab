// Part of the stand-in for the platform: the interface IVisuUserManagement2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisuUserManagement2 : IVisuUserManagement
    {
        bool ChangeToStartVisuAtLogout { get; set; }
    }
}
