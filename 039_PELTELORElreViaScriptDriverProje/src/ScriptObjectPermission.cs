/*
 * Represents a script-visible permission for one access kind on one object. It also answers two
 * questions: what state a group has for that permission, and whether access is allowed. To find
 * the permission's Guid it first asks the engine's object permission checker. If that yields
 * nothing, it falls back to the object's access property, and it creates and saves the property or
 * the id when either is missing. check_permission_extended hands the access check to the core
 * engine.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	class ScriptObjectPermission : AbstractScriptPermission, IScriptObjectPermission
	{
		readonly IScriptObject _target;
		readonly ObjectPermissionKind _kind;

		internal ScriptObjectPermission(IScriptObject target, ObjectPermissionKind kind) :
			base(Common.ObjectChecker)
		{
			_target = target;
			_kind = kind;
		}

		public IExtendedObject<IScriptObject> target_object
		{
			get { return _target.Extender; }
		}

		public ObjectPermissionKind access_kind
		{
			get { return _kind; }
		}

		/// <summary>
		/// resolve_effective takes precedence over resolve_inherited. Only when both are false is
		/// the setting stored on the object itself read.
		/// </summary>
		public override PELTELOR.ElreVia.UserManagement.PermissionState get_permission_state(IScriptGroup group, bool resolve_effective, bool resolve_inherited)
		{
			if (resolve_effective)
				return Checker.GetPermissionState(group.id, PermissionId, true);

			if (resolve_inherited)
				return Checker.GetPermissionState(group.id, PermissionId, false);

			IMetaObjectStub obj = SystemInstances.ObjectMgr.GetMetaObjectStub(_target.handle, _target.guid);
			IObjectAccessProperty prop = obj.GetProperty(Common.ObjectAccessPropertyGuid) as IObjectAccessProperty;

			// With no access property, or no id for this kind, nothing is set explicitly. Unlike
			// the fallback path, this read never creates either one.
			if (prop == null)
				return UserManagement.PermissionState.NotSpecified;

			Guid permissionId = prop.GetPermissionId(_kind.ToString());

			if (permissionId == Guid.Empty)
				return UserManagement.PermissionState.NotSpecified;

			// A permission that is specified but not granted is an explicit deny.
			if (prop.IsPermissionSpecified(group.id, permissionId))
			{
				if (prop.IsPermissionGranted(group.id, permissionId))
					return UserManagement.PermissionState.Alllowed;
				else
					return UserManagement.PermissionState.Denied;
			}

			return UserManagement.PermissionState.NotSpecified;
		}

		protected override Guid PermissionId
		{
			get
			{
				// try to get the permission guid for the target and kind from the CoreEngine's IObjectPermissionChecker
				Guid id = Guid.Empty;
				UserManagement.IObjectPermissionChecker enginePermissionChecker = Checker as UserManagement.IObjectPermissionChecker;
				if (enginePermissionChecker != null)
					id = enginePermissionChecker.GetPermissionId(_target.handle, _target.guid, _kind);
				
				// if that fails, we use the default way
				if (id == Guid.Empty)
					id = GetPermissionGuidFallback(_target.handle, _target.guid, _kind);

				return id;
			}
		}

		protected override int ProjectHandle
		{
			get { return _target.handle; }
		}

		public Exception check_permission_extended()
		{
			// Engines that don't implement IEngine2 yield null, so no access exception is
			// reported.
			IEngine2 engine2 = Common.CoreEngine as IEngine2;
			if (engine2 != null)
				return engine2.CheckObjectAccess(_target.handle, _target.guid, _kind);

			return null;
		}

		private Guid GetPermissionGuidFallback(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
		{
			IMetaObjectStub obj = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			bool modified = false;

			IObjectAccessProperty prop = obj.GetProperty(Common.ObjectAccessPropertyGuid) as IObjectAccessProperty;
			if (prop == null)
			{
				// modified marks that the new property must be written back to the object.
				prop = (IObjectAccessProperty)ComponentManager.Singleton.CreateInstance(Common.ObjectAccessPropertyGuid);
				modified = true;
			}

			// gets the permission id for the kind
			Guid permissionId = prop.GetPermissionId(kind.ToString());
			if (permissionId == Guid.Empty)
			{
				// A random id is created once and stored, so later calls read back the same id.
				permissionId = Guid.NewGuid();
				prop.SetPermissionId(kind.ToString(), permissionId);
				modified = true;
			}

			if (modified)
			{
				IMetaObject objToModify = null;
				try
				{
					objToModify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
					objToModify.AddProperty(prop);
				}
				finally
				{
					// This runs even if AddProperty throws, so an object fetched for modification
					// is still passed back through SetObject.
					if (objToModify != null && objToModify.IsToModify)
						SystemInstances.ObjectMgr.SetObject(objToModify, true, null);
				}
			}

			return permissionId;
		}
	}
}
