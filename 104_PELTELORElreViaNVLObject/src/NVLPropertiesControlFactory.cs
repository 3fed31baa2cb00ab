/*
 * Builds the properties editor for an NVL object. It walks up from the object to its enclosing
 * application and device, then gathers two inputs for NVLPropertiesControl: the application's task
 * names and the sender GVLs found elsewhere in the primary project. Create drives this sequence
 * and returns null as soon as any lookup fails, so no control is built for an NVL that is not
 * nested under both an application and a device. The lookups read through
 * SystemInstances.ObjectMgr and keep no state between calls.
 */
namespace PELTELOR.ElreVia.NVLObject
{
#region using

using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.GVLObject;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

#endregion

	[TypeGuid("{69F8F001-C432-4351-BFEC-7AEC8B2ABD71}")]
	public class NVLPropertiesControlFactory : IPropertiesEditorViewFactory
	{
		#region IEditorViewFactory Members

		/// <summary>
		/// The application supplies task names and protocol settings, and the device decides which
		/// GVLs count as belonging to other devices.
		/// </summary>
		public IPropertiesEditorView Create(IMetaObjectStub mos)
		{
			IMetaObject imo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
			if (imo == null)
				return null;
			
			// This is a direct cast, so an object of another type throws InvalidCastException
			// instead of returning null.
			INVLObject mino = (INVLObject)imo.Object;
			if (mino == null)
				return null;

			IApplicationObject2 appl = this.FindApplication(mino);
			if (appl == null)
				return null;
			
			// FindDeviceObject starts at the NVL itself, while FindApplication starts at its
			// parent.
			IDeviceObject device = FindDeviceObject(imo.ProjectHandle, imo.ObjectGuid);
			if (device == null)
				return null;

			ArrayList alTaskNames = this.GetTaskNames(appl);

			Hashtable htGVLs = NVLPropertiesControlFactory.GetAllSenderGVLs(device, appl);
			
			return new NVLPropertiesControl(alTaskNames, htGVLs);
		}

   		public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
		{
			return (objectType != null && typeof(INVLObject).IsAssignableFrom(objectType));
		}

		public System.Drawing.Icon LargeIcon
		{
			get {return this.SmallIcon;}
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.GVLObject.Resources.NVLSmall.ico"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NVLPropertiesControlFactory_Description"); }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NVLPropertiesControlFactory_Name"); }
		}

		#endregion

		/// <summary>
		/// Returns the first ancestor whose object is an IApplicationObject, converted with 'as',
		/// so one that is not also an IApplicationObject2 yields null. An unreadable ancestor or
		/// reaching Guid.Empty at the root also yields null.
		/// </summary>
		public IApplicationObject2 FindApplication(INVLObject nvl)
		{
			int projectHandle = nvl.MetaObject.ProjectHandle;
			Guid guid = nvl.MetaObject.ParentObjectGuid;

			// Vaterobjekt bis zur Wurzel aufsteigen, solange bis wir die zugehörige Application finden
			while (guid != Guid.Empty)
			{
				IMetaObject imo = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, guid);
				if (imo == null)
					return null;

				IApplicationObject appl = imo.Object as IApplicationObject;
				if (appl != null)
					return appl as IApplicationObject2;
				else
					guid = imo.ParentObjectGuid;
			}

			return null;
		}

		/// <summary>
		/// The walk begins at the given object itself, so passing a device's own guid returns that
		/// device.
		/// </summary>
		public static IDeviceObject FindDeviceObject(int nProjectHandle, Guid guid)
		{
			// Vaterobjekt bis zur Wurzel aufsteigen, solange bis wir das DeviceObject finden
			Guid parentGuid = guid;
			while (parentGuid != Guid.Empty)
			{
				IMetaObject imo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentGuid);
				if (imo == null)
					return null;
				
				IDeviceObject device = imo.Object as IDeviceObject;
				if (device != null)
					return device;
				else
					parentGuid = imo.ParentObjectGuid;
			}

			return null;
		}

		/// <summary>
		/// Only direct children of the application are inspected, and the stub type check runs
		/// first so that only task configuration objects are fully loaded. Names are appended in
		/// child order, then task order, with duplicates kept.
		/// </summary>
		public ArrayList GetTaskNames(IApplicationObject2 appl)
		{
			ArrayList alTaskNames = new ArrayList();

			Guid[] aTaskConfigs = appl.MetaObject.SubObjectGuids;
			foreach (Guid guidTaskConfig in aTaskConfigs)
			{
				IMetaObjectStub imoTaskConfig = SystemInstances.ObjectMgr.GetMetaObjectStub(appl.MetaObject.ProjectHandle, guidTaskConfig);
				Type trueType = imoTaskConfig.ObjectType;
				if (!typeof(ITaskConfigObject).IsAssignableFrom(trueType))
					continue;

				IMetaObject imoTaskConfigReal = SystemInstances.ObjectMgr.GetObjectToRead(appl.MetaObject.ProjectHandle, guidTaskConfig);
				ITaskConfigObject tc = (ITaskConfigObject)imoTaskConfigReal.Object;
				foreach (ITaskObject t in tc.Tasks)
				{
					alTaskNames.Add(t.Name);
				}
			}

			return alTaskNames;
		}

		/// <summary>
		/// Maps each GVL's full name to its guid. An empty table comes back when there is no
		/// primary project, no object list, or appl has no protocols.
		/// </summary>
		public static Hashtable GetAllSenderGVLs(IDeviceObject myDevice, IApplicationObject2 appl)
		{
			Hashtable ht = new Hashtable();

			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			if (primaryProject == null)
				return ht;
			
			int handle = primaryProject.Handle;

			Guid[] aObjects = SystemInstances.ObjectMgr.GetAllObjects(handle);
			if (aObjects == null)
				return ht;
			
			INetVarTargetSettings nets = appl.NetVarTargetSettings;
			if (nets == null || nets.ProtocolCount == 0)
				return ht;
			
			ArrayList protocolNames = nets.GetProtocolNames();
			
			foreach (Guid guidObject in aObjects)
			{
				IMetaObjectStub obj = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guidObject);

				string name = obj.Name;

				if (!typeof(IApplicationObject).IsAssignableFrom(obj.ObjectType))
					continue;

				if (typeof(IHiddenObject).IsAssignableFrom(obj.ObjectType))
					continue;

				IDeviceObject deviceOfOtherAppl = FindDeviceObject(obj.ProjectHandle, obj.ObjectGuid);

				if (deviceOfOtherAppl == null)
					continue;
				
				// Applications under the caller's own device are skipped, so only GVLs of other
				// devices are offered.
				if (deviceOfOtherAppl.MetaObject.ObjectGuid == myDevice.MetaObject.ObjectGuid)
					continue;
				
				foreach (Guid guidGVL in obj.SubObjectGuids)
				{
					IMetaObjectStub imoGVL = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, guidGVL);

					if (!typeof(IGVLObject2).IsAssignableFrom(imoGVL.ObjectType))
						continue;

					if (typeof(IHiddenObject).IsAssignableFrom(imoGVL.ObjectType))
						continue;

					IMetaObject gvl = SystemInstances.ObjectMgr.GetObjectToRead(handle, imoGVL.ObjectGuid);
					IGVLObject2 gvlReal = gvl.Object as IGVLObject2;

					if (gvlReal.NetVarProperties == null)
						continue;
					
					if (!gvlReal.NetVarProperties.Enabled)
						continue;

					// For example, if appl lists a single protocol, an enabled GVL that names a
					// different protocol is dropped here.
					if (protocolNames.IndexOf(gvlReal.NetVarProperties.ProtocolName) < 0)
						continue;

					string stFullName = SystemInstances.ObjectMgr.GetFullName(handle, guidGVL);

					// Hashtable.Add throws ArgumentException if two GVLs share a full name.
					ht.Add(stFullName, gvl.ObjectGuid);
				}
			}

			return ht;
		}
	}
}
