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
    }

    public interface IVisualizationProfileManager4 : IVisualizationProfileManager2
    {
        /// <summary>Adds the libraries that the newest visualization profile needs to the application.</summary>
        void AddNecessaryLibrariesFromNewestProfile(int nProjectHandle, Guid parentApplicationGuid);

        IVisualizationProfile FindNewestProfile();
    }
}
