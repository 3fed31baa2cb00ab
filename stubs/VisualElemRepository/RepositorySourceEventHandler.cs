// Part of the stand-in for the platform: the delegate RepositorySourceEventHandler of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public delegate void RepositorySourceEventHandler(object sender, RepositorySourceEventArgs e);
}
