// Part of the stand-in for the platform: the event VisualizationProfileChangingEventArgs of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public class VisualizationProfileChangingEventArgs : System.EventArgs
    {
        public VisualizationProfileChangingEventArgs() { }
        public VisualizationProfileChangingEventArgs(IVisualizationProfile oldProfile, IVisualizationProfile newProfile) { OldProfile = oldProfile; NewProfile = newProfile; }
        public IVisualizationProfile OldProfile { get; }
        public IVisualizationProfile NewProfile { get; }
        /// <summary>Set by a listener to veto the change; thrown after all listeners ran.</summary>
        public System.Exception CancelException { get; set; }
    }
}
