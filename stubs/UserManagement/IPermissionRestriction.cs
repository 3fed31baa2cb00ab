// Part of the stand-in for the platform: an object whose access is denied unless a group is granted it.
namespace PELTELOR.ElreVia.UserManagement
{
    public interface IPermissionRestriction
    {
        bool DeniedPerDefault { get; }
    }
}
