// Part of the stand-in for the platform: the features a visualization profile may bring (part 122 asks for the
// oldest profile with one; no part defines them).
namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    public enum VisualizationProfileFeatures
    {
        NONE,
        BMP_SCALING
    }
}
