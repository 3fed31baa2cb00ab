// Part of the stand-in for the platform: the kinds of access to an object that the user management
// governs (IEngine2.CheckObjectAccess, object permissions of scripts).
namespace PELTELOR.ElreVia.Core
{
    public enum ObjectPermissionKind
    {
        View,
        Modify,
        Remove,
        AddRemoveChildren,
        Read = View
    }
}
