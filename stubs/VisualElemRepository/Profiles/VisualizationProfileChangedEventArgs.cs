// Part of the stand-in for the platform: the arguments of the visualization profile manager's profile change
// (part 122 raises them, 064 listens), with the profiles before and after.
using System;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public class VisualizationProfileChangedEventArgs : EventArgs
    {
        public VisualizationProfileChangedEventArgs(IVisualizationProfile oldProfile, IVisualizationProfile newProfile)
        {
            OldProfile = oldProfile;
            NewProfile = newProfile;
        }

        public IVisualizationProfile OldProfile { get; private set; }

        public IVisualizationProfile NewProfile { get; private set; }
    }

    public delegate void VisualizationProfileChangedEventHandler(object sender, VisualizationProfileChangedEventArgs e);
}
