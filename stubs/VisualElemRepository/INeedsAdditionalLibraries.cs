// Part of the stand-in for the platform: an element or input that names further libraries to load with it (part 122
// asks its elements and inputs for them; no part defines it).
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface INeedsAdditionalLibraries
    {
        string[] AdditionalLibrariesToLoad { get; }
    }
}
