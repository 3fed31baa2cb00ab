// Part of the stand-in for the platform: the dynamic array information of a repository profile (part 122 names it;
// no part defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface IDynamicArrayInformation
    {
    }
}
