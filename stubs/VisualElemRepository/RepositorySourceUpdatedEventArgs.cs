// Part of the stand-in for the platform: the event RepositorySourceUpdatedEventArgs of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class RepositorySourceUpdatedEventArgs : System.EventArgs
    {
        public RepositorySourceUpdatedEventArgs() { }
        public RepositorySourceUpdatedEventArgs(IRepositorySource src, IVisualElementIdentification[] installed, IVisualElementIdentification[] uninstalled)
        {
            Repository = src;
            InstalledElements = installed;
            UninstalledElements = uninstalled;
        }
        public IRepositorySource Repository { get; }
        public IVisualElementIdentification[] InstalledElements { get; }
        public IVisualElementIdentification[] UninstalledElements { get; }
    }
}
