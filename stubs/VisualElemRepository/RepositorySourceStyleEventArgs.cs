// Part of the stand-in for the platform: the class RepositorySourceStyleEventArgs of the visualization (part 073 names it, and 121; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class RepositorySourceStyleEventArgs : System.EventArgs
    {
    }
}
