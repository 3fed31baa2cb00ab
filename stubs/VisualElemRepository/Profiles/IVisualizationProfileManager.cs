// Part of the stand-in for the platform: the visualization profile manager (a system instance; part
// 122's VisualProfileManager), as far as the library manager editor (part 083) asks it.
using System;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfileManager
    {
        /// <summary>The visualization profile that the primary project uses.</summary>
        IVisualizationProfile ActiveProfile { get; }

        /// <summary>Raised after the primary project uses another visualization profile.</summary>
        event VisualizationProfileChangedEventHandler AfterActiveProfileChanged;

        IVisualizationProfile[] AvailableProfiles { get; }

        /// <summary>The profile that the primary project was loaded with.</summary>
        IVisualizationProfile LoadedProfile { get; }

        // What the visualization (part 073) asks of the profile manager.
        /// <summary>Adds the libraries that the active profile needs to the application.</summary>
        void AddNecessaryLibraries(Guid gdParentApplication);

        /// <summary>Raised before the primary project uses another visualization profile.</summary>
        event VisualizationProfileChangingEventHandler BeforeActiveProfileChanging;

        /// <summary>Whether the information of the profiles is read (else ActiveProfileInformationLoaded follows).</summary>
        bool ProfileInformationLoaded { get; }

        event VisualizationProfileEventHandler ActiveProfileInformationLoaded;
    }

    public interface IVisualizationProfileManager4 : IVisualizationProfileManager2
    {
        /// <summary>Adds the libraries that the newest visualization profile needs to the application.</summary>
        void AddNecessaryLibrariesFromNewestProfile(int nProjectHandle, Guid parentApplicationGuid);

        IVisualizationProfile FindNewestProfile();
    }
}
