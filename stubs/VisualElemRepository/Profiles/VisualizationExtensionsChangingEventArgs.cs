// Part of the stand-in for the platform: the event VisualizationExtensionsChangingEventArgs of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public class VisualizationExtensionsChangingEventArgs : System.EventArgs
    {
        public VisualizationExtensionsChangingEventArgs() { }
        public VisualizationExtensionsChangingEventArgs(IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions) { OldExtensions = oldExtensions; NewExtensions = newExtensions; }
        public IVisualizationProfile[] OldExtensions { get; }
        public IVisualizationProfile[] NewExtensions { get; }
        /// <summary>Set by a listener to veto the change; thrown after all listeners ran.</summary>
        public System.Exception CancelException { get; set; }
    }
}
