// Part of the stand-in for the platform: the object access property {66E0AA87-...} of an object (kept by its
// meta object and saved with it): the permission id of each access kind ("View", "Modify", ...) and, per user
// group and permission, whether it is granted or denied (not specified where the group has no entry).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    [TypeGuid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}")]
    [StorageVersion("3.3.0.0")]
    public class ObjectAccessProperty : GenericObject2, IObjectAccessProperty
    {
        [DefaultSerialization("PermissionIds")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Dictionary<string, Guid> _permissionIds = new Dictionary<string, Guid>();

        /// <summary>Granted (true) or denied (false) by "group/permission".</summary>
        [DefaultSerialization("Permissions")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private Dictionary<string, bool> _permissions = new Dictionary<string, bool>();

        private static string Key(Guid groupId, Guid permissionId)
        {
            return groupId + "/" + permissionId;
        }

        public Guid GetPermissionId(string stAccessKind)
        {
            Guid permissionId;
            return _permissionIds.TryGetValue(stAccessKind, out permissionId) ? permissionId : Guid.Empty;
        }

        public void SetPermissionId(string stAccessKind, Guid permissionId)
        {
            _permissionIds[stAccessKind] = permissionId;
        }

        public bool IsPermissionSpecified(Guid groupId, Guid permissionId)
        {
            return _permissions.ContainsKey(Key(groupId, permissionId));
        }

        public bool IsPermissionGranted(Guid groupId, Guid permissionId)
        {
            bool bGranted;
            return _permissions.TryGetValue(Key(groupId, permissionId), out bGranted) && bGranted;
        }

        public void GrantPermission(Guid groupId, Guid permissionId)
        {
            _permissions[Key(groupId, permissionId)] = true;
        }

        public void DenyPermission(Guid groupId, Guid permissionId)
        {
            _permissions[Key(groupId, permissionId)] = false;
        }

        public void ClearPermission(Guid groupId, Guid permissionId)
        {
            _permissions.Remove(Key(groupId, permissionId));
        }
    }
}
