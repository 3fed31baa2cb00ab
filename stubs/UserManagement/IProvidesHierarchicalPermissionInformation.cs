// Part of the stand-in for the platform: a permission checker whose permissions form a tree.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.UserManagement
{
    public interface IProvidesHierarchicalPermissionInformation
    {
        /// <summary>The parent of the permission, or null for a root.</summary>
        IPermission GetParentPermissionId(int nProjectHandle, Guid permissionId);
        IEnumerable<IPermission> GetChildPermissionIds(int nProjectHandle, Guid permissionId);
    }
}
