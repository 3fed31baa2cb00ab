// Part of the stand-in for the platform: the interface INamedStyleObject of the visualization (part 073 names it, and 064; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface INamedStyleObject
    {
        string CanonicalName { get; }
        object FallbackValue { get; }
    }
}
