// Part of the stand-in for the platform: how the elements of a repository profile are drawn (part 122 names it;
// no part defines it): by converted .NET code (IL) or by the C runtime.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public enum RepositoryDrawingMode
    {
        IL,
        C
    }
}
