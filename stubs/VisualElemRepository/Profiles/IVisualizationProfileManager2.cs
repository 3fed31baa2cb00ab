// Part of the stand-in for the platform: the interface IVisualizationProfileManager2 of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public interface IVisualizationProfileManager2 : IVisualizationProfileManager
    {
        /// <summary>Updates the visualization from the profile it was made with to the destination profile.</summary>
        void ExecuteUpdates(PELTELOR.ElreVia.VisualObject.IVisualObject visu, IVisualizationProfile currentObjectProfile, IVisualizationProfile destinationProfile);
    }
}
