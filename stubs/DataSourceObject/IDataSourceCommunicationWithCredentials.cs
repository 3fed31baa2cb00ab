// Part of the stand-in for the platform: the interface IDataSourceCommunicationWithCredentials of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.DataSourceObject
{
    public interface IDataSourceCommunicationWithCredentials : IDataSourceCommunication
    {
        LoginType LoginType { get; set; }
        string Password { set; }
        string Username { get; set; }
    }
}
