/*
 * Static helpers that keep a task configuration object directly under an application object, with
 * at most one per application. AcceptsParentObject and CheckRelationships both use
 * GetTaskConfigCount, which counts the parent's sub-objects whose type implements
 * ITaskConfigObject. AcceptsParentObject allows a new one only when that count is zero, and
 * CheckRelationships reports 0 only when it is exactly one. FindApplicationObject walks parent
 * links upward from a child in the primary project until it reaches an application object. I18N
 * reads localized strings from this assembly's resources.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	internal abstract class Common
	{
		public static string I18N(string st, params object[] args)
		{
			// With no arguments the resource string is returned unformatted, so any braces in it
			// are not treated as format placeholders.
			if (args == null || args.Length == 0)
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), st);
			}
			return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), st), args);
		}

		public static bool AcceptsChildObject(Type childObjectType)
		{
			return true;
		}

		public static bool AcceptsParentObject(IObject parentObject)
		{
			if (parentObject != null && ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName))
			{
				// A count below one means the application has no task configuration yet, so adding
				// a second one is refused.
				return GetTaskConfigCount(parentObject) < 1;
			}
			return false;
		}

		public static int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			if (parentObject != null)
			{
				// Returns -1 when the parent is not an application object or holds zero, or two or
				// more, task configurations, and 0 when it holds exactly one.
				if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName) || GetTaskConfigCount(parentObject) != 1)
				{
					return -1;
				}
				return 0;
			}
			return -1;
		}

		private static int GetTaskConfigCount(IObject parentObject)
		{
			Debug.Assert(parentObject != null);
			Debug.Assert(parentObject.MetaObject != null);
			Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
			int count = 0;
			if (subObjectGuids != null)
			{
				foreach (Guid guid in subObjectGuids)
				{
					// Each sub-object GUID is resolved through the parent's project handle, and
					// only the stub's type is checked.
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, guid);
					Debug.Assert(metaObjectStub != null);
					if (ReflectionHelper.CheckImplementsInterface(metaObjectStub.ObjectType, typeof(ITaskConfigObject).FullName))
					{
						count++;
					}
				}
			}
			return count;
		}

		public static IApplicationObject FindApplicationObject(Guid guidChild)
		{
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guidChild);
			if (metaObjectStub == null)
			{
				return null;
			}
			Guid parentObjectGuid = metaObjectStub.ParentObjectGuid;
			// The walk stops at an empty parent GUID and returns null if any link cannot be read
			// or no ancestor is an application object.
			while (parentObjectGuid != Guid.Empty)
			{
				IMetaObject objectToRead = SystemInstances.ObjectMgr.GetObjectToRead(handle, parentObjectGuid);
				if (objectToRead == null)
				{
					return null;
				}
				if (objectToRead.Object is IApplicationObject)
				{
					return objectToRead.Object as IApplicationObject;
				}
				parentObjectGuid = objectToRead.ParentObjectGuid;
			}
			return null;
		}
	}
}
