// Part of the stand-in for the platform: the targets a managed library is restricted to (none here:
// part 027's libraries have no constraint).
namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryTargetConstraint
    {
    }
}
