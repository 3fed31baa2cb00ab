// Part of the stand-in for the platform: the interface ISQLitePreparedStatement of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.SQLite3
{
    public interface ISQLitePreparedStatement
    {
    }
}
