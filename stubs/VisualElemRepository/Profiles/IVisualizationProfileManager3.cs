// Part of the stand-in for the platform: the interface IVisualizationProfileManager3 of the visualization (part 122
// implements it; no part defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfileManager3 : IVisualizationProfileManager2
    {
    }
}
