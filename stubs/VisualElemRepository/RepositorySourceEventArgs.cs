// Part of the stand-in for the platform: the event RepositorySourceEventArgs of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class RepositorySourceEventArgs : System.EventArgs
    {
        public RepositorySourceEventArgs() { }
        public RepositorySourceEventArgs(IRepositorySource src) { RepositorySource = src; }
        public IRepositorySource RepositorySource { get; }
    }
}
