// Part of the stand-in for the platform: the permission checker of object access ({C7083CF9-...}, the
// "Access control" page of part 135 asks for it). Its permission ids are those of the primary project's
// objects' access properties, and the states are kept there, with the objects.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UserManagement
{
    // Its factory's type GUID, which scripts take for the object access type (the factory, declared first, is the type created by it).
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

    // Its factory's type GUID, which scripts take for the object access type (the factory, declared first, is the type created by it).
    [TypeGuid("{C7083CF9-901C-4b35-B9F3-F3F3D148746C}")]
    public class ObjectPermissionChecker : IObjectPermissionChecker
    {
        private static readonly Guid GUID_OBJECTACCESSPROPERTY = new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}");
        private static readonly Guid GUID_PERMISSIONSCOMMAND = new Guid("{7A979090-1138-4b26-AABC-9A10983D6B4D}");
        private static readonly ObjectPermissionKind[] KINDS = Enum.GetValues(typeof(ObjectPermissionKind)).Cast<ObjectPermissionKind>().Distinct().ToArray();

        /// <summary>The primary project, whose objects' permissions the checker governs.</summary>
        private static int ProjectHandle
        {
            get { return SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1; }
        }

        private static IObjectAccessProperty GetProperty(int nProjectHandle, Guid objectGuid)
        {
            return SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty;
        }

        /// <summary>The permission in the object's access property, else one made of the object and kind (which the
        /// property takes when a state is set through the checker).</summary>
        internal static Guid GetListedPermissionId(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
        {
            IObjectAccessProperty prop = GetProperty(nProjectHandle, objectGuid);
            Guid permissionId = prop != null ? prop.GetPermissionId(kind.ToString()) : Guid.Empty;
            if (permissionId != Guid.Empty)
                return permissionId;
            byte[] bytes = objectGuid.ToByteArray();
            bytes[15] ^= (byte)(1 + (int)kind);
            return new Guid(bytes);
        }

        /// <summary>The state in the object's access property; resolved, one not specified is its parent's in the project
        /// structure (a folder's objects have no parent object of their own there), and granted at the top.</summary>
        public PermissionState GetPermissionState(Guid groupId, Guid permissionId, bool bResolveEffective)
        {
            ObjectPermissionKind kind;
            int nProjectHandle = ProjectHandle;
            Guid objectGuid = GetObjectGuid(nProjectHandle, permissionId, out kind);
            while (objectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
            {
                IObjectAccessProperty prop = GetProperty(nProjectHandle, objectGuid);
                Guid id = prop != null ? prop.GetPermissionId(kind.ToString()) : Guid.Empty;
                if (prop != null && prop.IsPermissionSpecified(groupId, id))
                    return prop.IsPermissionGranted(groupId, id) ? PermissionState.Granted : PermissionState.Denied;
                if (!bResolveEffective)
                    break;
                IPSNode parent = SystemInstances.ObjectMgr.GetProjectStructure(nProjectHandle).FindNode(objectGuid, true).ParentNode;
                objectGuid = parent != null ? parent.ObjectGuid : Guid.Empty;
            }
            return bResolveEffective ? PermissionState.Granted : PermissionState.NotSpecified;
        }

        /// <summary>The permissions of the primary project's objects, one for each access kind.</summary>
        public IPermission[] GetAllPermissions()
        {
            int nProjectHandle = ProjectHandle;
            if (nProjectHandle == -1)
                return new IPermission[0];
            return SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle)
                .SelectMany(objectGuid => KINDS.Select(kind => (IPermission)new ObjectPermission(GetListedPermissionId(nProjectHandle, objectGuid, kind),
                    KindText(kind), SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name)))
                .ToArray();
        }

        /// <summary>The kind as the permissions dialog names it: the text of 135 (whose command opens the dialog).</summary>
        private static string KindText(ObjectPermissionKind kind)
        {
            Type command = ComponentManager.Singleton.GetPlugInType(GUID_PERMISSIONSCOMMAND);
            return command != null ? SystemInstances.Engine.ResourceManager.GetString(command.Assembly.GetType("PELTELOR.ElreVia.UserManagementUI.Strings"), kind.ToString()) : kind.ToString();
        }

        /// <summary>Sets the states in the access properties of the objects (created where they have none).</summary>
        public void SetPermissionState(Guid[] groupIds, Guid[] permissionIds, PermissionState state)
        {
            int nProjectHandle = ProjectHandle;
            foreach (Guid permissionId in permissionIds)
            {
                ObjectPermissionKind kind;
                Guid objectGuid = GetObjectGuid(nProjectHandle, permissionId, out kind);
                if (objectGuid == Guid.Empty)
                    continue;
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
                try
                {
                    IObjectAccessProperty prop = metaObject.GetProperty(GUID_OBJECTACCESSPROPERTY) as IObjectAccessProperty
                        ?? (IObjectAccessProperty)ComponentManager.Singleton.CreateInstance(GUID_OBJECTACCESSPROPERTY);
                    prop.SetPermissionId(kind.ToString(), permissionId);
                    foreach (Guid groupId in groupIds)
                    {
                        if (state == PermissionState.NotSpecified)
                            prop.ClearPermission(groupId, permissionId);
                        else if (state == PermissionState.Granted)
                            prop.GrantPermission(groupId, permissionId);
                        else
                            prop.DenyPermission(groupId, permissionId);
                    }
                    metaObject.AddProperty(prop);
                }
                finally
                {
                    SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
            }
        }

        /// <summary>The permission of the kind, as GetAllPermissions lists it (also where the object's access property
        /// holds none for the kind), or Guid.Empty for no object.</summary>
        public Guid GetPermissionId(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
        {
            if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                return Guid.Empty;
            return GetListedPermissionId(nProjectHandle, objectGuid, kind);
        }

        /// <summary>The object whose permission (listed by GetAllPermissions) it is, or Guid.Empty.</summary>
        public Guid GetObjectGuid(int nProjectHandle, Guid permissionId, out ObjectPermissionKind kind)
        {
            if (nProjectHandle != -1 && permissionId != Guid.Empty)
                foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
                    foreach (ObjectPermissionKind k in KINDS)
                    {
                        if (GetListedPermissionId(nProjectHandle, objectGuid, k) == permissionId)
                        {
                            kind = k;
                            return objectGuid;
                        }
                    }
            kind = ObjectPermissionKind.View;
            return Guid.Empty;
        }

        /// <summary>An access kind of an object, as the permissions dialog lists it.</summary>
        private class ObjectPermission : IPermission
        {
            internal ObjectPermission(Guid id, string stActionName, string stTargetName)
            {
                Id = id;
                ActionName = stActionName;
                TargetName = stTargetName;
            }

            public Guid Id { get; private set; }

            public string ActionName { get; private set; }

            public string TargetName { get; private set; }

            public bool Editable
            {
                get { return true; }
            }
        }
    }
}
