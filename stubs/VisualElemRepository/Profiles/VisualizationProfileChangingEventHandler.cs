// Part of the stand-in for the platform: the delegate VisualizationProfileChangingEventHandler of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public delegate void VisualizationProfileChangingEventHandler(object sender, VisualizationProfileChangingEventArgs e);
}
