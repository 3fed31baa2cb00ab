// Part of the stand-in for the platform: the visualization profile manager while part 122 (its
// VisualProfileManager, the visual element repository) is not built. Without that repository no
// visualization profile is installed: none is available and the projects use none. A profile manager
// of a loaded plug-in takes precedence over this one (InstanceFactory).
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    [SystemInterface("PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager")]
    public class VisualizationProfileManager : IVisualizationProfileManager
    {
        public IVisualizationProfile ActiveProfile
        {
            get { return null; }
        }

        public event VisualizationProfileChangedEventHandler AfterActiveProfileChanged;

        public IVisualizationProfile[] AvailableProfiles
        {
            get { return new IVisualizationProfile[0]; }
        }

        public IVisualizationProfile LoadedProfile
        {
            get { return null; }
        }

        /// <summary>No profile is active: no library to add.</summary>
        public void AddNecessaryLibraries(System.Guid gdParentApplication)
        {
        }

        /// <summary>Never raised: the projects don't change their profile here.</summary>
        public event VisualizationProfileChangingEventHandler BeforeActiveProfileChanging;

        /// <summary>There are no profiles to read: their information is complete from the start.</summary>
        public bool ProfileInformationLoaded
        {
            get { return true; }
        }

        public event VisualizationProfileEventHandler ActiveProfileInformationLoaded;
    }
}
