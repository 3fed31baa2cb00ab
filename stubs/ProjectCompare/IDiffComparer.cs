// Part of the stand-in for the platform: compares two items of a structure for the project compare
// (PELTELOR.ElreVia.ProjectCompare); the SFC chart's elements have one (part 117).
namespace PELTELOR.ElreVia.ProjectCompare
{
    public interface IDiffComparer
    {
        bool Equals(object leftElement, object rightElement, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);

        int GetHashCode(object item, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties);
    }
}
