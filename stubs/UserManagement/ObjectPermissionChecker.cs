// Part of the stand-in for the platform: the permission checker of object access ({C7083CF9-...}, the
// "Access control" page of part 135 asks for it). Its permission ids are those of the objects' access
// properties; the states set through it are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UserManagement
{
    [TypeGuid("{C7083CF9-901C-4b35-B9F3-F3F3D148746C}")]
    public class ObjectPermissionCheckerFactory : IPermissionCheckerFactory
    {
        private static readonly ObjectPermissionChecker s_checker = new ObjectPermissionChecker();

        public IPermissionChecker Create()
        {
            return s_checker;
        }

        public string Name
        {
            get { return "Objects"; }
        }
    }

    public class ObjectPermissionChecker : IObjectPermissionChecker
    {
        private static readonly Guid GUID_OBJECTACCESSPROPERTY = new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}");
        private readonly Dictionary<Tuple<Guid, Guid>, PermissionState> _states = new Dictionary<Tuple<Guid, Guid>, PermissionState>();

        public PermissionState GetPermissionState(Guid groupId, Guid permissionId, bool bResolveEffective)
        {
            PermissionState state;
            if (_states.TryGetValue(Tuple.Create(groupId, permissionId), out state))
                return state;
            return bResolveEffective ? PermissionState.Granted : PermissionState.NotSpecified;
        }

        /// <summary>No object permission is listed in the permissions dialog (they are set per object).</summary>
        public IPermission[] GetAllPermissions()
        {
            return new IPermission[0];
        }

        public void SetPermissionState(Guid[] groupIds, Guid[] permissionIds, PermissionState state)
        {
            foreach (Guid groupId in groupIds)
                foreach (Guid permissionId in permissionIds)
                {
                    if (state == PermissionState.NotSpecified)
                        _states.Remove(Tuple.Create(groupId, permissionId));
                    else
                        _states[Tuple.Create(groupId, permissionId)] = state;
                }
        }

        /// <summary>The permission of the kind in the object's access property, or Guid.Empty.</summary>
        public Guid GetPermissionId(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
        {
            if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                return Guid.Empty;
            IObjectAccessProperty prop = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
            return prop != null ? prop.GetPermissionId(kind.ToString()) : Guid.Empty;
        }

        /// <summary>The object whose access property holds the permission, or Guid.Empty.</summary>
        public Guid GetObjectGuid(int nProjectHandle, Guid permissionId, out ObjectPermissionKind kind)
        {
            foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
                foreach (ObjectPermissionKind k in Enum.GetValues(typeof(ObjectPermissionKind)).Cast<ObjectPermissionKind>())
                {
                    if (permissionId != Guid.Empty && GetPermissionId(nProjectHandle, objectGuid, k) == permissionId)
                    {
                        kind = k;
                        return objectGuid;
                    }
                }
            kind = ObjectPermissionKind.View;
            return Guid.Empty;
        }
    }
}
