// Part of the stand-in for the platform: the interface IVisualObject3 of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualObject3 : IVisualObject2
    {
        void UpdateLanguageModelGuids();

        int MajorLanguageModelVersion { get; set; }
    }
}
