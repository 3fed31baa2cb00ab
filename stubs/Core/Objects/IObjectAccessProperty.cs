// Part of the stand-in for the platform: the property of a meta object that holds the access rights
// of the user groups on the object.
using System;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObjectAccessProperty : IObjectProperty
    {
        /// <summary>The permission of the named access kind, or Guid.Empty where none is set.</summary>
        Guid GetPermissionId(string stAccessKind);
        void SetPermissionId(string stAccessKind, Guid permissionId);
        bool IsPermissionSpecified(Guid groupId, Guid permissionId);
        bool IsPermissionGranted(Guid groupId, Guid permissionId);
        void GrantPermission(Guid groupId, Guid permissionId);
        void DenyPermission(Guid groupId, Guid permissionId);
        /// <summary>Makes the permission of the group not specified again.</summary>
        void ClearPermission(Guid groupId, Guid permissionId);
    }

    public interface IObjectAccessProperty2 : IObjectAccessProperty
    {
        /// <summary>Takes the access groups of this (pasted) property into the object's rights.</summary>
        void MergeGroups(int nProjectHandle, Guid objectGuid);
    }
}
