// Part of the stand-in for the platform: a member of the structured type that a data source builds
// for an object (PELTELOR.ElreVia.DataSourceObject), with its variable and offset.
namespace PELTELOR.ElreVia.DataSourceObject
{
    public interface IDutEntryMember
    {
        string GetVariable();

        long GetOffset();
    }
}
