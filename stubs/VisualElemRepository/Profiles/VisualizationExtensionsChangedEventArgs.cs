// Part of the stand-in for the platform: the event after the active visualization extensions changed (part 122
// raises it; no part defines it): the extensions before and after.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public class VisualizationExtensionsChangedEventArgs : System.EventArgs
    {
        public VisualizationExtensionsChangedEventArgs(IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions)
        {
            OldExtensions = oldExtensions;
            NewExtensions = newExtensions;
        }

        public IVisualizationProfile[] OldExtensions { get; }

        public IVisualizationProfile[] NewExtensions { get; }
    }

    public delegate void VisualizationExtensionsChangedEventHandler(object sender, VisualizationExtensionsChangedEventArgs e);
}
