// Part of the stand-in for the platform: the compile information of a repository content (part 122's
// RepositoryContent names it and gives none; no part defines it).
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface ICompileInfo
    {
    }
}
