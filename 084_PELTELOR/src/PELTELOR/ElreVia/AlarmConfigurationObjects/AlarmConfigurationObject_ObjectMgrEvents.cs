/*
 * Reacts to object-manager add, modify and remove events. When an alarm class or alarm group
 * directly under this configuration changes, the configuration is fetched for modification and
 * written back. Add and modify look up the changed object's stub to find its parent; remove
 * receives the parent GUID directly.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public partial class AlarmConfigurationObject
	{
		protected override void OnObjectMgr_ObjectModified(Int32 nProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.
				GetMetaObjectStub(nProjectHandle, objectGuid);
			this.CheckChildElementModified(metaObjectStub.ProjectHandle, metaObjectStub.ParentObjectGuid,
				metaObjectStub.ObjectType);
		}

		protected override void OnObjectMgr_ObjectRemoved(Type objectType, Int32 iProjectHandle,
			Guid objectGuid, Guid parentObjectGuid, String objectName)
		{
			CheckChildElementModified(iProjectHandle, parentObjectGuid, objectType);
		}

		protected override void OnObjectMgr_ObjectAdded(Int32 iProjectHandle, Guid objectGuid)
		{
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.
				GetMetaObjectStub(iProjectHandle, objectGuid);
			this.CheckChildElementModified(metaObjectStub.ProjectHandle, metaObjectStub.ParentObjectGuid, 
				metaObjectStub.ObjectType);
		}

		/// <summary>
		/// Other object types, and children of other parents, are ignored. If fetching for
		/// modification throws, the exception is swallowed and nothing is written back.
		/// </summary>
		private void CheckChildElementModified(Int32 iProjectHandle, Guid parentObjectGuid, Type objectType)
		{
			if (typeof(IAlarmClassObject).IsAssignableFrom(objectType) ||
				typeof(IAlarmGroupObject).IsAssignableFrom(objectType))
			{
				if (_metaObject != null && parentObjectGuid.Equals(_metaObject.ObjectGuid))
				{
					IMetaObject metaObj = null;
					try
					{
						// trigger checkconsistency
						metaObj = SystemInstances.ObjectMgr.GetObjectToModify(
							iProjectHandle, parentObjectGuid);
					}
					catch (Exception)
					{
					}

					if (metaObj != null)
					{
						SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
					}
				}
			}
		}
	}
}
