// Part of the stand-in for the platform: the interface IVisualizationProfileManager5 of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfileManager5 : IVisualizationProfileManager4
    {
        /// <summary>The visualization extensions that the primary project uses.</summary>
        IVisualizationProfile[] ActiveExtensions { get; }

        event VisualizationExtensionsChangingEventHandler BeforeActiveExtensionsChanging;
    }
}
