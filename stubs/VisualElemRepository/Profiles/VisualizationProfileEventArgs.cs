// Part of the stand-in for the platform: the event VisualizationProfileEventArgs of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public class VisualizationProfileEventArgs : System.EventArgs
    {
        public VisualizationProfileEventArgs() { }
        public VisualizationProfileEventArgs(IVisualizationProfile profile) { Profile = profile; }
        public IVisualizationProfile Profile { get; }
    }
}
