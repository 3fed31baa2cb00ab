// Part of the stand-in for the platform: the delegate RepositorySourceUpdatedEventHandler of the visualization (part 073 names it, and 122; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public delegate void RepositorySourceUpdatedEventHandler(object sender, RepositorySourceUpdatedEventArgs e);
}
