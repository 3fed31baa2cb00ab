// Part of the stand-in for the platform: the interface IReferencedLibrariesSearcher of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IReferencedLibrariesSearcher
    {
        void Initialize(int iProjectHandle, System.Guid gdApp);

        PELTELOR.ElreVia.Core.IProject[] AllLibraryProjects { get; }
    }
}
