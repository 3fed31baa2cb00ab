// Part of the stand-in for the platform: the interface IVisualizationProfileManager2 of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfileManager2 : IVisualizationProfileManager
    {
    }
}
